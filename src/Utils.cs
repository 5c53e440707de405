/*
 * Holds static helpers shared across the application: email validation, AES and DPAPI encryption,
 * password hashing and generation, offline cache control, settings resets, connectivity probing,
 * application folder paths, and version and initials formatting. IsValidEmail and its DomainMapper
 * callback communicate through the static invalid flag. The DPAPI helpers bind their ciphertext to
 * the current Windows user and use User.Instance.email as entropy, so the email must be set, and
 * must be the same, for both encryption and decryption. Clearing on logout closes the offline
 * database before its file is deleted, then resets the stored offline and token settings and saves
 * them once.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using ElroNex.Database;
using ElroNex.DataObjects;
using ElroNex.WebServiceAPI;
using static ElroNex.ErrorObj;

namespace ElroNex
{
    internal static class Utils
    {
        /// <summary>
        /// DomainMapper sets this during the Regex.Replace call in IsValidEmail, and IsValidEmail
        /// clears it at the start of each check.
        /// </summary>
        private static bool invalid = false;

        public static bool IsUserSessionActive = true;

        /// <summary>
        /// Check if the value is a valid email address
        /// </summary>
        /// <param name="strIn"></param>
        public static bool IsValidEmail(string strIn)
        {
            invalid = false;
            if (String.IsNullOrEmpty(strIn))
                return false;

            // Use IdnMapping class to convert Unicode domain names.
            try
            {
                strIn = Regex.Replace(strIn, @"(@)(.+)$", DomainMapper,
                                      RegexOptions.None, TimeSpan.FromMilliseconds(200));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }

            // When IdnMapping rejects the domain, the input fails without reaching the pattern
            // check.
            if (invalid)
                return false;

            // Return true if strIn is in valid e-mail format.
            try
            {
                // The local part is either quoted or made of word and symbol characters that start
                // and end with an alphanumeric and contain no consecutive dots. The domain is
                // either a bracketed four-number literal or dot-separated labels ending in a 2 to
                // 24 character label. Case is ignored.
                return Regex.IsMatch(strIn,
                    @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
                    @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$",
                    RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
        }

        private static string DomainMapper(Match match)
        {
            // IdnMapping class with default property values.
            IdnMapping idn = new IdnMapping();

            // Group 2 is the text after the @ and group 1 is the @ itself; rejoining them keeps
            // the unconverted domain when conversion fails.
            string domainName = match.Groups[2].Value;
            try
            {
                domainName = idn.GetAscii(domainName);
            }
            catch (ArgumentException)
            {
                invalid = true;
            }
            return match.Groups[1].Value + domainName;
        }

        /// <summary>
        /// The key is hashed with SHA-256, so a key of any length becomes the 32 bytes used for
        /// AES-256. The IV must be the 16-byte block size, and the provider's default CBC mode and
        /// PKCS7 padding apply.
        /// </summary>
        public static byte[] encrypt(byte[] plain, byte[] Key, byte[] IV)
        {
            byte[] encrypted;
            using (MemoryStream mstream = new MemoryStream())
            {
                using (AesCryptoServiceProvider aesProvider = new AesCryptoServiceProvider())
                {
                    SHA256Managed sha256 = new SHA256Managed();
                    byte[] KeyHashed = sha256.ComputeHash(Key);
                    using (CryptoStream cryptoStream = new CryptoStream(mstream, aesProvider.CreateEncryptor(KeyHashed, IV), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(plain, 0, plain.Length);
                    }
                    // ToArray runs after the CryptoStream has been disposed, which writes the
                    // final padded block; reading any earlier would lose that block.
                    encrypted = mstream.ToArray();
                }
            }
            return encrypted;
        }

        /// <summary>
        /// Uses the same SHA-256 key derivation as encrypt, but reads the plaintext as text through
        /// a StreamReader and re-encodes it as UTF-8, so only UTF-8 text plaintext comes back byte
        /// for byte.
        /// </summary>
        public static byte[] decrypt(byte[] encrypted, byte[] Key, byte[] IV)
        {
            byte[] decrypedPeer;
            using (MemoryStream mStream = new MemoryStream(encrypted))
            {
                using (AesCryptoServiceProvider aesProvider = new AesCryptoServiceProvider())
                {
                    SHA256Managed sha256 = new SHA256Managed();
                    byte[] KeyHashed = sha256.ComputeHash(Key);

                    using (CryptoStream cryptoStream = new CryptoStream(mStream, aesProvider.CreateDecryptor(KeyHashed, IV), CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(cryptoStream))
                        {
                            string decryptedFromStream = srDecrypt.ReadToEnd();
                            decrypedPeer = Encoding.UTF8.GetBytes(decryptedFromStream);
                        }
                    }
                }
            }

            return decrypedPeer;
        }

        public static string EncryptDPAPI(string text)
        {
            // Null or empty text returns "" without calling DPAPI; otherwise a non-empty
            // User.Instance.email is required.
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }

            if (User.Instance.email.Length == 0)
            {
                throw new Exception("User.Instance.email not set DPAPI operation");
            }

            // ProtectedData class can only encrypt and descrypt byte arrays
            // Hence, the following conversions are needed.
            byte[] entropy = System.Text.Encoding.UTF8.GetBytes(User.Instance.email);

            // The text is encoded as UTF-16 before protection, and DecryptDPAPI decodes it with
            // the same encoding; the Base64 result can be stored as a string setting.
            byte[] encryptedFromDPAPI = ProtectedData.Protect(
                System.Text.Encoding.Unicode.GetBytes(text),
                entropy,
                DataProtectionScope.CurrentUser);

            // Convert byte to string using Base64 encoding scheme
            return Convert.ToBase64String(encryptedFromDPAPI);
        }

        /// <summary>
        /// Returns the processorID of the first processor that WMI lists, or an empty string if
        /// none are listed.
        /// </summary>
        internal static string GetUniqueId()
        {
            string cpuInfo = string.Empty;
            ManagementClass mc = new ManagementClass("win32_processor");
            ManagementObjectCollection moc = mc.GetInstances();

            foreach (ManagementObject mbo in moc)
            {
                if (cpuInfo == "")
                {
                    cpuInfo = mbo.Properties["processorID"].Value.ToString();
                    break;
                }
            }

            return cpuInfo;
        }

        public static string DecryptDPAPI(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }

            if (User.Instance.email.Length == 0)
            {
                throw new Exception("User.Instance.email not set DPAPI operation");
            }

            // ProtectedData class can only encrypt and descrypt byte arrays
            // Hence, the following conversions are needed.
            byte[] entropy = System.Text.Encoding.UTF8.GetBytes(User.Instance.email);

            // Unprotect succeeds only for the same Windows user and the same email entropy that
            // produced the data; otherwise it throws. Input that is not valid Base64 throws
            // earlier.
            byte[] decryptedFromDPAPI = ProtectedData.Unprotect(
                Convert.FromBase64String(text),
                entropy,
                DataProtectionScope.CurrentUser);

            // convert string back
            return Encoding.Unicode.GetString(decryptedFromDPAPI);
        }


        /// <summary>
        /// Hashes the UTF-8 password with MD5, then hashes those 16 bytes with SHA-256; the 32-byte
        /// result becomes a 44-character Base64 string, so the same password always gives the same
        /// hash.
        /// </summary>
        public static string GetPasswordHash(string password)
        {
            SHA256Managed sha256 = new SHA256Managed();
            MD5Cng md5 = new MD5Cng();

            byte[] data = md5.ComputeHash(Encoding.UTF8.GetBytes(password));

            return Convert.ToBase64String(sha256.ComputeHash(data));
        }

        internal static async void CacheData()
        {
            // Returns at once while App.IsDownloadingOfflineData is set, so a repeated call does
            // not start a second download alongside the first.
            if (App.IsDownloadingOfflineData)
            {
                return;
            }

            // Show Progress Bar
            ((App)Application.Current).ShowGlobalProgress();
            // As an async void method, it hands control back to the caller at this await; the
            // progress bar hides only after the download completes.
            await OfflineDataManager.DownloadData();
            // Hide Progress Bar      
            ((App)Application.Current).HideGlobalProgress();
        }

        internal static void ClearCache()
        {
            OfflineDataManager.ClearData();
        }

        /// <summary>
        /// Looks up the loaded value by name and restores its declared default, ignoring a name
        /// that is not found. The change stays in memory until Settings.Default.Save is called.
        /// </summary>
        internal static void ResetOneSetting(string propertyName)
        {
            var property = Properties.Settings.Default.PropertyValues
                .OfType<SettingsPropertyValue>()
                .FirstOrDefault(p => p.Name == propertyName);

            if (property != null)
            {
                property.PropertyValue = property.Property.DefaultValue;
                property.Deserialized = false;
            }
        }

        internal static void ClearSettingsOnLogout()
        {
            // The offline database file is removed first; the offline flag, data, PIN and refresh
            // token are then reset and saved together in one Save call.
            DeleteCache();
            ResetOneSetting("IsOfflineEnabled");
            ResetOneSetting("OfflineData");
            ResetOneSetting("OfflinePIN");
            ResetOneSetting("RefreshToken");
            Properties.Settings.Default.Save();
        }

        // check for internet
        internal static bool IsInternetConnected()
        {
            try
            {
                WebClientPool client = new WebClientPool();
                // Any exception counts as a failed probe; the second host is tried only after the
                // first fails, and an exception there returns false.
                client.GetIdleWebClientObject().DownloadString(" http://www.google.com");
                return true;
            }
            catch (Exception exc)
            {
                try
                {
                    WebClientPool client = new WebClientPool();
                    client.GetIdleWebClientObject().DownloadString("http://app.vaultsync.example");
                    return true;
                }
                catch (Exception exc1)
                {
                    return false;
                }
            }
        }

        internal static string GetTempPath()
        {
            string path = System.IO.Path.GetTempPath();

            // GetTempPath already ends with a separator, so the folder name is appended directly;
            // the folder is created if missing, and the returned path ends with a backslash.
            path = path + @"ElroNex\";

            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }

            return path;
        }

        internal static string GetAppDataPath()
        {
            string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);

            // GetFolderPath returns no trailing separator, hence the leading backslash here.
            path = path + @"\ElroNex\";

            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }

            return path;
        }

        internal static void DeleteTemp()
        {
            string path = GetTempPath();
            try
            {
                // The recursive delete removes the folder that GetTempPath has just ensured
                // exists; only DirectoryNotFoundException is caught and logged, and other IO
                // errors propagate.
                System.IO.Directory.Delete(path, true);
            }
            catch (DirectoryNotFoundException x)
            {
                ElroNex.Log.Instance.WriteLine($"DeleteTemp() - {x.Message} {path}");
            }
        }

        internal static void DeleteAppData()
        {
            string path = GetAppDataPath();
            try
            {
                System.IO.Directory.Delete(path, true);
            }
            catch (DirectoryNotFoundException x)
            {
                Log.Instance.WriteLine($"DeleteAppData() - {x.Message} {path}");
            }
        }

        internal static void DeleteCache()
        {
            // The database is closed before its file is deleted, since Windows does not allow
            // deleting a file that is still open.
            OfflineDatabase.Instance.Close();
            System.IO.File.Delete(OfflineDatabase.dbPathName);
        }

        internal static string GetAppversion()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            return $"{version.Major}.{version.Minor}";
        }

        public static string GeneratePassword(int length, bool bNeedNumbers, bool bNeedSymbols)
        { // common/allowed
            // The alphabet has 52 letters, digits add 10 and symbols add 13, so asking for both
            // gives 75 characters.
            string allowedchars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            if (bNeedNumbers) { allowedchars += "0123456789"; }
            if (bNeedSymbols) { allowedchars += "*$-+?_&=!%{}/"; }

            if (length < 0) throw new ArgumentException("length must not be negative", "length");
            // The cap keeps length * 8 within int range for the byte buffer: 268435455 * 8 =
            // 2147483640.
            if (length > 268435455 /*int.MaxValue / 8*/) throw new ArgumentException("length is too big", "length");
            var chars = allowedchars.ToArray();
            byte[] data = new byte[length * 8];
            new RNGCryptoServiceProvider().GetBytes(data);
            var result = new char[length];
            for (int i = 0; i < length; i++)
            {
                UInt64 value = BitConverter.ToUInt64(data, i * 8);
                // Each character uses 8 random bytes read as a 64-bit number, taken modulo the
                // alphabet size; for example, with 75 characters a value of 80 maps to index 5,
                // which is 'F'.
                result[i] = chars[value % (uint)chars.Length];
            }
            return new string(result);
        }

        public static bool IsValidPIN(string enteredPin)
        {
            // The entered PIN must equal the stored OfflinePIN exactly, as a string.
            if (enteredPin == Properties.Settings.Default.OfflinePIN)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Takes the first letters of the first two words, or else the first two characters of a
        /// single word, or else its only character, in upper case. For example, "red fox" gives
        /// "RF", "bob" gives "BO" and "x" gives "X"; blank input returns "".
        /// </summary>
        public static string GetInitials(string inputenteredDescription)
        {
            var enteredDescription = inputenteredDescription.Trim();
            string initials = "";
            if (!string.IsNullOrEmpty(enteredDescription.Trim()))
            {
                char[] delimiterChars = { ' ' };
                // Only spaces separate words, and RemoveEmptyEntries drops runs of them, so "a  b"
                // still yields two words.
                string[] words = enteredDescription.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);

                if (words.Length >= 2)
                {
                    initials = words[0][0].ToString() + words[1][0].ToString();
                }
                else if (enteredDescription.Length >= 2)
                {
                    initials = enteredDescription[0].ToString() + enteredDescription[1].ToString();
                }
                else
                {
                    initials = enteredDescription[0].ToString();
                }
                return initials.ToUpper();
            }
            return initials;
        }
    }
}
