namespace ElroNex
{
    /// <summary>
    /// Service addresses and fixed keys. The addresses are built from the ServerURL user setting
    /// each time they are read, so a server chosen in ServerURLWindow is used at once.
    /// </summary>
    public class Constants
    {
        public static readonly Constants Instance = new Constants();

        public const string GoogleClientID = "YOUR_GOOGLE_CLIENT_ID";
        public const string GoogleSecretKey = "YOUR_GOOGLE_SECRET_KEY";
        public const string GoogleTrackingID = "YOUR_GOOGLE_TRACKING_ID";
        // Must match the redirect_uri that LoginViewModel sends with the code exchange.
        public const string GoogleRedirectURI = "urn:ietf:wg:oauth:2.0:oob";

        public const string HitType_ScreenView = "screenview";
        public const string HitType_Event = "event";
        public const string EventCategory_Record = "Record";
        public const string EventAction_Viewed = "Viewed";
        public const string EventAction_Edited = "Edited";
        public const string EventAction_Commented = "Commented";

        // What MaskConverter shows in place of a masked value.
        public const string PasswordMaskStr = "********";

        private Constants() { }

        /// <summary>
        /// The server address without a trailing slash, e.g. "https://app.vaultsync.example". An
        /// empty setting falls back to the setting's default.
        /// </summary>
        public string URI_BASE
        {
            get
            {
                string url = Properties.Settings.Default.ServerURL;
                if (string.IsNullOrWhiteSpace(url))
                {
                    url = (string)Properties.Settings.Default.Properties["ServerURL"].DefaultValue;
                }
                return url.Trim().TrimEnd('/');
            }
        }

        public string API_BASE
        {
            get { return URI_BASE + "/api/"; }
        }

        /// <summary>
        /// Version 2 of the API, used by the records, folders and record types calls.
        /// </summary>
        public string API_BASE2
        {
            get { return URI_BASE + "/api/v2/"; }
        }
    }
}
