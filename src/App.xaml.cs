/*
 * Starts the WPF application and holds process-wide helpers that the windows call through static
 * members. OnStartup picks the first window from the saved offline PIN and starts tracking
 * connectivity. It then sends pending crash reports, sets up silent update checks, decrypts a
 * client certificate from an embedded resource and registers a server-certificate callback for
 * HttpWebRequest traffic. App_Startup sets up the per-install GUID and the analytics service that
 * the nested GAPostData classes later read and post through. It also writes a browser-emulation
 * registry value for this executable.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows;
using Google.Apis.Services;
using Google.Apis.Analytics.v3;
using System.Net;
using WinSparkleDotNet;
using Microsoft.Win32;
using System.IO;
using System.Net.NetworkInformation;
using System.Web;
using System.Net.Http;
using System.Net.Security;
using System.Security.Authentication;
using HockeyApp;

namespace ElroNex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
	public partial class App : Application
	{
        private NetworkAvailabilityChangedEventHandler NetworkChangeHandler =
                new NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);
        /// <summary>
        /// Initialisation vector handed to Utils.decrypt together with the key derived in OnStartup
        /// to unpack the embedded certificate.
        /// </summary>
        public static byte[] iv = new byte[] { 1, 3, 5, 7, 17, 19, 23, 25, 35, 49, 55, 65, 71, 83, 89, 97 };
		private X509Certificate2 clientCert = null;
		static WinSparkle sparkle = new WinSparkle ();
		static BaseClientService.Initializer initializer = new BaseClientService.Initializer();
		static Google.Apis.Analytics.v3.AnalyticsService GAService = null; 
		/// <summary>
		/// Written both from background tasks and from network event handlers, so readers see the
		/// most recent result from either source.
		/// </summary>
		internal static bool IsInternetConnected = false;
        public static bool IsDownloadingOfflineData = false;


        private void App_Startup(object sender, StartupEventArgs e){
			ServicePointManager.DefaultConnectionLimit = 1000;
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

			// check GUID
			if (ElroNex.Properties.Settings.Default ["GUID"] != null && ElroNex.Properties.Settings.Default ["GUID"].ToString ().Length == 0) {
				ElroNex.Properties.Settings.Default ["GUID"] = System.Guid.NewGuid ().ToString ();
                ElroNex.Properties.Settings.Default.Save ();
			}

            initializer.ApiKey = Constants.GoogleSecretKey;
			initializer.ApplicationName = "elronex.io";

			// GAService must exist before any GAPostData.SendAsync call, because SendAsync posts
			// through its HttpClient.
			GAService = new AnalyticsService (initializer);

            var thisAppName = Assembly.GetExecutingAssembly();
            RegistryKey Regkey;

            // On a 64-bit OS the key is created under WOW6432Node. CreateSubKey opens the key if
            // it already exists, and SetValue overwrites any earlier value for this module name.
            if (Environment.Is64BitOperatingSystem)
                Regkey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION");
            else
                Regkey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION");

            // Ví dụ : <add key="OutlookBrowser.exe" value="9999"/> => giả lập phiên bản 9999 
            Regkey.SetValue(thisAppName.ManifestModule.Name, 8000, RegistryValueKind.DWord);
            Regkey.Close();
        }

        public static string LoadString(string resId)
        {
            // FindResource throws if no resource with this key exists, and the cast requires the
            // resource to be a string.
            return (string)Current.FindResource(resId);
        }

        public static void ShowMessage(string messageRes, bool isRawMessage = false)
        {
            string message = messageRes;

            if (!isRawMessage)
            {
                message = LoadString(messageRes);
            }

            var window = new MessageWindow(message);

            // Requires at least one open MetroWindow, since First throws on an empty sequence. The
            // dialog is owned by the first one found.
            var metroWindow = Current.Windows
                .OfType<MahApps.Metro.Controls.MetroWindow>()
                .First();

            window.Owner = metroWindow;
            window.ShowDialog();
        }

        internal static void ShowToast(string messageRes, bool isRawMessage = false)
        {
            string message = messageRes;

            if (!isRawMessage)
            {
                message = LoadString(messageRes);
            }

            // Unlike ShowMessage, this uses a standard message box and needs no open window.
            MessageBox.Show(message);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            // A new delegate over the same instance method compares equal to the one added in
            // OnStartup, so this removes that subscription.
            NetworkChange.NetworkAddressChanged -= new NetworkAddressChangedEventHandler(NetworkChange_NetworkAddressChanged);
        }

        void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            // The connectivity check runs off the UI thread, and its result replaces the shared
            // flag whenever the address changes.
            Task.Factory.StartNew(() =>
            {
                IsInternetConnected = Utils.IsInternetConnected();
            });
        }

        private void setStartUpUri() {
            if(!string.IsNullOrEmpty(ElroNex.Properties.Settings.Default.OfflinePIN)){
                // A saved non-empty offline PIN sends the user to the PIN check window; otherwise
                // startup opens the sign-in window.
                this.StartupUri = new Uri("Windows/CheckPINWindow.xaml", UriKind.Relative);
            } else {
                this.StartupUri = new Uri("SignInWindow.xaml", UriKind.Relative);
            }
        }

        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // StartupUri is set here, after base.OnStartup, and the window it names opens once
            // startup has finished.
            setStartUpUri();

            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkChange_NetworkAddressChanged);
            Task.Factory.StartNew(() =>
            {
                IsInternetConnected = Utils.IsInternetConnected();
            });
            
            HockeyApp.HockeyClient.Current.Configure("YOUR_HOCKEYAPP_APP_ID");
            // Everything after this await, including the certificate callback registration, runs
            // only after pending crash reports have been sent.
            await HockeyApp.HockeyClient.Current.SendCrashesAsync(true);

            sparkle.SetAppCastUrl("https://www.syvara.com/update.xml");
			sparkle.AutomaticCheckForUpdates = true;
			Version version = Assembly.GetExecutingAssembly().GetName().Version;
			string ver = version.Major + "." + version.Minor + "." + version.Build + "." + version.Revision;
			sparkle.SetAppDetails("EvveRia, Inc", "Elronex", ver);
			sparkle.Init();
			sparkle.CheckUpdateWithoutUi();

			byte[] passWord = new byte[20];
			// Fills only the first 10 of the 20 key bytes: byte i accumulates 0 + 1 + ... + (16i -
			// 1), wrapping modulo 256 on each addition.
			for (int i = 0; i < 10; i++) {
				for (int j = 0; j < i * 16; j++) {
					passWord [i] += (byte)(j);
				}
			}
			byte[] decryptedCert = Utils.decrypt (GetResource ("ElroNex.Resources.elronex_id_new.wav"), passWord, iv);
			try{
				// If the decrypted bytes are not a valid certificate, the error is written to the
				// console and clientCert stays null.
				clientCert = new X509Certificate2 (decryptedCert);
			} catch(Exception ex){
				Console.WriteLine ("crash X509Certificate2 - " + ex.Message);
			}

            ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(VerifyServerCertificate);
        }

        public static void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            IsInternetConnected = e.IsAvailable;
        }

        public bool VerifyServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPoicyErrors)
        {
            bool isCertificateValid = true;
            switch (sslPoicyErrors)
            {
                // Exits the process only when the errors equal exactly one of these single flags.
                // Combined flags skip the switch and are rejected by the next check.
                case SslPolicyErrors.RemoteCertificateNotAvailable:
                case SslPolicyErrors.RemoteCertificateNameMismatch:
                case SslPolicyErrors.RemoteCertificateChainErrors:
                    Environment.Exit(0);
                    return false;
            }

            if (sslPoicyErrors != SslPolicyErrors.None)
            {
                return false;
            }

			// Requests whose URL does not contain URI_BASE are accepted without further checks.
			// Matching URLs are accepted only when RequestRequiresCheck returns true.
			if (!((HttpWebRequest)sender).RequestUri.OriginalString.Contains(Constants.Instance.URI_BASE))
			{
				return true;
			} 
			else if (!RequestRequiresCheck(((HttpWebRequest)sender).RequestUri))
			{
				return false;
			}
			else
			{
				return isCertificateValid;
			}
        }

		private bool RequestRequiresCheck(Uri uri)
		{
			// True only for absolute https URLs that start with URI_BASE, compared
			// case-insensitively. For example, an http URL to the same host returns false, and the
			// caller then rejects it.
			if (uri.IsAbsoluteUri && uri.AbsoluteUri.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase))
			{
                if(uri.AbsoluteUri.StartsWith(Constants.Instance.URI_BASE, StringComparison.CurrentCultureIgnoreCase)){
                    return true;
                }
			}
			return false;
		}

        public byte[] GetResource(string ResourceName)
        {

            Assembly thisExe = Assembly.GetEntryAssembly();
            string[] file = thisExe.GetManifestResourceNames();

            using (System.IO.Stream stream = thisExe.GetManifestResourceStream(ResourceName))
            {
                // Reads the whole resource into one array in a single Read call, sized from the
                // stream length.
                byte[] ba = new Byte[(int)stream.Length];
                stream.Read(ba, 0, (int)stream.Length);
                return ba;
            }
        }

        /// <summary>
        /// Base form-encoded payload for an analytics hit. Every field is fixed when the object is
        /// constructed, so the GUID setting must already hold a value.
        /// </summary>
        public class GAPostData
        {
            private string ProtocolVersion = "1";
            private string TrackingId = Constants.GoogleTrackingID;
            private string ClientID = ElroNex.Properties.Settings.Default["GUID"].ToString();
            private string AppName = "ElroNex---Windows";
            private string AppVersion = "";
            private string ScreenResolution = "";
            private string UserLanguage = System.Globalization.CultureInfo.CurrentCulture.ToString();

            public GAPostData()
            {
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                AppVersion = version.Major + "." + version.Minor + "." + version.Build + "." + version.Revision;
                ScreenResolution = (int)SystemParameters.PrimaryScreenWidth + "x" + (int)SystemParameters.PrimaryScreenHeight;
            }

            public override string ToString()
            {
                return "v=" + ProtocolVersion +
                "&ds=app" +
                "&tid=" + TrackingId +
                "&cid=" + ClientID +
                "&an=" + AppName +
                "&av=" + AppVersion +
                "&sr=" + ScreenResolution;
            }

            public async Task SendAsync()
            {
                HttpContent hc = new StringContent(this.ToString());
                // Posts the string built by the most-derived ToString, so subclasses add their
                // hit-specific fields just by overriding it.
                var response = await GAService.HttpClient.PostAsync("https://www.google-analytics.com/collect", hc);
                response.ToString();
            }
        }

        public class GAPostDataScreenView : GAPostData {
            private string HitType = Constants.HitType_ScreenView;
            public string ScreenName { get; set; }

            public override string ToString()
            {
                // Adds the hit type and screen name to the base fields; the screen name arrives
                // already escaped from SendAnalyticsScreenView.
                return base.ToString() +
                "&t=" + HitType +
                "&cd=" + ScreenName;
            }

        }

        public class GAPostDataEvent : GAPostData
        {
            private string HitType = Constants.HitType_Event;
            public string Category { get; set; }
            public string Action { get; set; }

            public override string ToString()
            {
                // Adds the hit type, event category and event action; SendAnalyticsEvent escapes
                // the category and action first.
                return base.ToString() +
                "&t=" + HitType +
                "&ec=" + Category +
                "&ea=" + Action;
            }
        }

        public static async void SendAnalyticsScreenView(string screenName)
        {
            GAPostDataScreenView data = new GAPostDataScreenView();
            data.ScreenName = Uri.EscapeDataString(screenName);
            // SendAsync is not awaited, so this returns before the post completes, and any failure
            // inside it goes unobserved here.
            data.SendAsync();
        }

        public static async void SendAnalyticsEvent(string eventCategory, string eventAction)
        {
            GAPostDataEvent data = new GAPostDataEvent();
            data.Category = Uri.EscapeDataString(eventCategory);
            data.Action = Uri.EscapeDataString(eventAction);
            // Not awaited, as in SendAnalyticsScreenView.
            data.SendAsync();
        }

        internal static void Update()
        {
            // Unlike the silent check made at startup, this check shows the update UI.
            sparkle.CheckUpdateWithUi();
        }

        /// <summary>
        /// Assumes MainWindow is the MainWindow class. The cast fails while another window, such as
        /// the sign-in window, is the main window.
        /// </summary>
        internal void ShowGlobalProgress()
        {
            ((MainWindow)this.MainWindow).ShowGlobalProgress(true);
        }

        internal void HideGlobalProgress()
        {
            ((MainWindow)this.MainWindow).ShowGlobalProgress(false);
        }
    }
}
