/*
 * Checks Cryptor.Instance: EncryptText output differs from its input and DecryptText with the same
 * second argument restores it, while DecryptText throws CryptographicException for a one-character
 * change or for text that was never encrypted.
 */
using System.Security.Cryptography;
using Xunit;

namespace ElroNex.Tests
{
    public class CryptorTests
    {
        [Fact]
        public void EncryptedTextDecryptsWithTheSameKey()
        {
            // The en dash and ü put non-ASCII characters through the round trip.
            string text = "{\"description\":\"Bank – PIN ü\"}";

            string cipher = Cryptor.Instance.EncryptText(text, "");

            Assert.NotEqual(text, cipher);
            Assert.Equal(text, Cryptor.Instance.DecryptText(cipher, ""));
        }

        [Fact]
        public void ChangedCipherTextIsRejected()
        {
            string cipher = Cryptor.Instance.EncryptText("{\"description\":\"secret\"}", "");
            // A character in the IV: without the tag check this would decrypt to damaged text.
            string changed = cipher.Substring(0, 10) + (cipher[10] == 'A' ? 'B' : 'A') + cipher.Substring(11);

            // An 'A' becomes 'B' and anything else becomes 'A', so index 10 always changes.
            Assert.Throws<CryptographicException>(() => Cryptor.Instance.DecryptText(changed, ""));
        }

        [Fact]
        public void PlainTextIsRejected()
        {
            Assert.Throws<CryptographicException>(() => Cryptor.Instance.DecryptText("{\"id\":1}", ""));
        }
    }
}
