/*
 * Checks the Utils helpers for generated passwords, e-mail checks, initials and the offline PIN;
 * the PIN test saves and restores Properties.Settings.Default.OfflinePIN around its run.
 */
using System;
using System.Linq;
using Xunit;

namespace ElroNex.Tests
{
    public class UtilsTests
    {
        /// <summary>
        /// The three character sets the generator may draw from, used to check which kinds appear
        /// in its output.
        /// </summary>
        private const string Letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
        private const string Digits = "0123456789";
        private const string Symbols = "*$-+?_&=!%{}/";

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void GeneratePasswordUsesOnlyTheChosenCharacters(bool numbers, bool symbols)
        {
            // The Any checks below rely on 500 characters being enough for every enabled set to
            // show up at least once.
            string password = Utils.GeneratePassword(500, numbers, symbols);

            string allowed = Letters + (numbers ? Digits : "") + (symbols ? Symbols : "");
            Assert.Equal(500, password.Length);
            Assert.All(password, c => Assert.Contains(c, allowed));
            Assert.Equal(numbers, password.Any(c => Digits.Contains(c)));
            Assert.Equal(symbols, password.Any(c => Symbols.Contains(c)));
        }

        [Fact]
        public void GeneratePasswordRejectsNegativeLength()
        {
            Assert.Throws<ArgumentException>(() => Utils.GeneratePassword(-1, true, true));
        }

        /// <summary>
        /// The last two addresses fail on an overly long domain and on a domain without a dot.
        /// </summary>
        [Theory]
        [InlineData("ann.lee@example.com", true)]
        [InlineData("", false)]
        [InlineData("ann@aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa.com", false)]
        [InlineData("ann@example", false)]
        public void IsValidEmail(string email, bool valid)
        {
            Assert.Equal(valid, Utils.IsValidEmail(email));
        }

        /// <summary>
        /// Initials take the first letters of the first two words, skipping extra spaces. A single
        /// word gives up to its first two letters, upper-cased, and blank text gives an empty
        /// string.
        /// </summary>
        [Theory]
        [InlineData(" john  smith ", "JS")]
        [InlineData("alpha", "AL")]
        [InlineData("x", "X")]
        [InlineData("   ", "")]
        public void GetInitials(string description, string initials)
        {
            Assert.Equal(initials, Utils.GetInitials(description));
        }

        [Fact]
        public void IsValidPINMatchesOnlyTheSavedPIN()
        {
            string saved = Properties.Settings.Default.OfflinePIN;
            Properties.Settings.Default.OfflinePIN = "2580";
            try
            {
                Assert.True(Utils.IsValidPIN("2580"));
                Assert.False(Utils.IsValidPIN("0852"));
            }
            finally
            {
                Properties.Settings.Default.OfflinePIN = saved;
            }
        }
    }
}
