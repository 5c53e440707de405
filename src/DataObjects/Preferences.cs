/*
 * Exposes the offline-mode flag through one shared instance whose property reads and writes the
 * application settings directly. A write changes only the in-memory setting; it outlasts a restart
 * only if Settings.Default.Save is called.
 */
namespace ElroNex.DataObjects
{
    class Preferences
    {
        //Create Singleton
        private static Preferences _instance = new Preferences();

        internal static Preferences Instance
        {
            get
            {
                return _instance;
            }
        }

        internal bool IsOfflineEnabled
        {
            get
            {
                return Properties.Settings.Default.IsOfflineEnabled;
            }
            set
            {
                Properties.Settings.Default.IsOfflineEnabled = value;
            }
        }
    }
}
