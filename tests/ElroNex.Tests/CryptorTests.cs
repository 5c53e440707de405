using System.Security.Cryptography;
using Xunit;

namespace ElroNex.Tests
{
    public class CryptorTests
    {
        [Theory]
        [InlineData("")]
        [InlineData("ann@example.com")]
        public void EncryptedTextDecryptsWithTheSameKey(string key)
        {
            string text = "{\"description\":\"Bank – PIN ü\"}";

            string cipher = Cryptor.Instance.EncryptText(text, key);

            Assert.NotEqual(text, cipher);
            Assert.Equal(text, Cryptor.Instance.DecryptText(cipher, key));
        }

        [Fact]
        public void WrongKeyDoesNotGiveTheTextBack()
        {
            string cipher = Cryptor.Instance.EncryptText("secret", "ann@example.com");

            Assert.Throws<CryptographicException>(() => Cryptor.Instance.DecryptText(cipher, "bob@example.com"));
        }

        [Fact]
        public void PlainTextIsRejected()
        {
            Assert.Throws<CryptographicException>(() => Cryptor.Instance.DecryptText("{\"id\":1}", ""));
        }
    }
}
