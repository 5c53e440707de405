/*
 * Signs a user in with Google and then with the service, keeping the Google tokens on the shared
 * User instance and the profile fields on this singleton. A fresh sign-in exchanges an
 * authorization code for tokens, while auto-login trades a stored refresh token for new ones. Both
 * then fetch the profile and run the service-login step, which checks the trial, retries once
 * after a token refresh and passes the reply to User.ParseLoginResponse. An expired trial, a
 * missing ID token on auto-login and a logout all end by starting a new copy of the program and
 * shutting this one down.
 */
using ElroNex.DataObjects;
using ElroNex.WebServiceAPI;
using ElroNex.Windows;
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace ElroNex.ViewModels
{
    class LoginViewModel
    {        
        //Create Singleton 
        private static LoginViewModel _LInstance = new LoginViewModel();

        /// <summary>
        /// The single shared instance holds UserName, Email and GoogleUserId, so those values
        /// survive between the profile fetch and the service login.
        /// </summary>
        internal static LoginViewModel LInstance
        {
            get
            {
                return _LInstance;
            }
        }

        /// <summary>
        /// Stored settings are cleared first, so the session ends even when offline; the network
        /// sign-out steps run only with an internet connection.
        /// </summary>
        private async void LogoutUser(MetroWindow aClass)
        {
            Utils.ClearSettingsOnLogout();

            if (App.IsInternetConnected)
            {
                // Only a non-null, empty password loads the Google sign-out page, in a new
                // WebBrowser control; a null password skips it.
                if (User.Instance.Password != null && User.Instance.Password.Length == 0)
                {
                    var wbSignout = new WebBrowser();
                    wbSignout.Navigate("https://accounts.google.com/Logout?");
                }

                await TeamsServiceAPI.Logout();
            }

            Utils.IsUserSessionActive = false;

            // Starting a new process from the application's own assembly location and then
            // shutting down restarts the program instead of returning to a window in this process.
            aClass.Close();

            Process.Start(System.Windows.Application.ResourceAssembly.Location);
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Trades the refresh token for new Google access and ID tokens, then runs the same profile
        /// fetch and service login as a fresh sign-in. The HTTP call is synchronous and blocks the
        /// calling thread until the token endpoint answers.
        /// </summary>
        internal async Task AutoLoginUsingIDToken(MetroWindow aClass, string refreshToken)
        {
            using (var client = new System.Net.WebClient())
            {
                string query = "client_id=" + Constants.GoogleClientID + "&" +
                                "client_secret=" + Constants.GoogleSecretKey + "&" +
                                "grant_type=refresh_token&refresh_token=" + refreshToken;

                client.Headers.Add(HttpRequestHeader.ContentType, "application/x-www-form-urlencoded");
                client.Headers.Add(HttpRequestHeader.AcceptCharset, "UTF-8");
                byte[] queryBytes = Encoding.ASCII.GetBytes(query);
                byte[] response = client.UploadData("https://www.googleapis.com/oauth2/v3/token", null, queryBytes);

                var result = JsonConvert.DeserializeObject<JObject>(Encoding.ASCII.GetString(response));

                // A missing or empty ID token ends the session through LogoutUser instead of
                // trying the service login.
                if (result["id_token"] == null || result["id_token"].ToString().Length == 0)
                {
                    LogoutUser(aClass);
                    return;
                }

                User.Instance.GoogleAccessToken = result["access_token"].ToString();
                User.Instance.GoogleIdToken = result["id_token"].ToString();
                // The refresh token passed in is kept as is; only the access and ID tokens are
                // read from this reply.
                User.Instance.GoogleRefreshToken = refreshToken;

                GetUserDetailFromAccessToken();

                await CallElroNexAPIForGoogleLogin(aClass);
            }
        }

        public string UserName = "";
        public string Email = "";
        public string GoogleUserId;

        /// <summary>
        /// Fills UserName, Email and GoogleUserId from the profile endpoint using the current
        /// access token; this must run before CallElroNexAPIForGoogleLogin, which sends these
        /// fields.
        /// </summary>
        internal void GetUserDetailFromAccessToken()
        {
            using (var client = new System.Net.WebClient())
            {
                client.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                client.Headers.Add(HttpRequestHeader.AcceptCharset, "UTF-8");
                byte[] response = client.DownloadData("https://www.googleapis.com/plus/v1/people/me?fields=displayName%2Cemails%2Fvalue%2Cid&access_token=" + User.Instance.GoogleAccessToken);

                var result = JsonConvert.DeserializeObject<JObject>(Encoding.UTF8.GetString(response));
                UserName = result["displayName"].ToString();
                // Only the first address in emails is kept; a profile with an empty emails array
                // throws here.
                Email = result["emails"][0]["value"].ToString();
                GoogleUserId = result["id"].ToString();
            }
        }

        /// <summary>
        /// The code exchange and profile fetch run on a worker task so their blocking web calls
        /// stay off the caller's thread; the service login follows once that task completes.
        /// </summary>
        internal async Task GoogleLoginProcess(MetroWindow aClass, string authCode)
        {
            using (var client = new System.Net.WebClient())
            {
                await Task.Factory.StartNew(() =>
                {
                    string query = "code=" + authCode +
                                    "&client_id=" + Constants.GoogleClientID +
                                    "&client_secret=" + Constants.GoogleSecretKey +
                                    "&redirect_uri=urn:ietf:wg:oauth:2.0:oob&grant_type=authorization_code";

                    client.Headers.Add(HttpRequestHeader.ContentType, "application/x-www-form-urlencoded");
                    client.Headers.Add(HttpRequestHeader.AcceptCharset, "UTF-8");
                    byte[] queryBytes = Encoding.ASCII.GetBytes(query);
                    byte[] response = client.UploadData("https://www.googleapis.com/oauth2/v3/token", null, queryBytes);

                    var result = JsonConvert.DeserializeObject<JObject>(Encoding.ASCII.GetString(response));

                    User.Instance.GoogleAuthCode = authCode;
                    User.Instance.GoogleAccessToken = result["access_token"].ToString();
                    User.Instance.GoogleRefreshToken = result["refresh_token"].ToString();
                    User.Instance.GoogleIdToken = result["id_token"].ToString();
                    // The new refresh token is saved to the application settings so it outlasts
                    // this run. The auth code is kept on User too, and the retry in the service
                    // login sends it.
                    Properties.Settings.Default.RefreshToken = User.Instance.GoogleRefreshToken;
                    Properties.Settings.Default.Save();

                    GetUserDetailFromAccessToken();

                    return;
                });
                await CallElroNexAPIForGoogleLogin(aClass);
            }
        }

        /// <summary>
        /// Logs in to the service with the Google identity, then handles an expired trial (on the
        /// first reply and on a retried one), one token-refresh retry, and the multi-factor prompt.
        /// </summary>
        internal async Task CallElroNexAPIForGoogleLogin(MetroWindow aClass)
        {
            // Captured once, so the first trial check and the retried one compare against the same
            // moment.
            DateTime _currentDateTime = System.DateTime.Now;

            var result = await TeamsServiceAPI.LoginWithGoogle(User.Instance.GoogleRefreshToken, UserName, Email, GoogleUserId, User.Instance.GoogleIdToken);
            // A null reply shows an error and closes the window; DialogResult is set to false only
            // when it already holds a value.
            if (result == null)
            {
                App.ShowMessage("Failed to login. Please try again.", true);
                if (aClass.DialogResult != null)
                {
                    aClass.DialogResult = false;
                }

                aClass.Close();
                return;
            }

            CheckTrialEnded(aClass, result, _currentDateTime);

            // Any error other than a forced multi-factor request is retried once with refreshed
            // Google tokens; the retried reply gets the same trial check.
            if (result["status"].ToString() == "error" && result["multiFactorForced"] == null)
            {
                await RefreshToken();

                result = await TeamsServiceAPI.LoginWithGoogle(User.Instance.GoogleAuthCode, UserName, Email, GoogleUserId, User.Instance.GoogleIdToken);
                CheckTrialEnded(aClass, result, _currentDateTime);
            }

            // oauth_upgrade is copied as text and defaults to "0" when the reply lacks it.
            User.Instance.oauthCode = result["oauth_upgrade"] != null ? result["oauth_upgrade"].ToString() : "0";

            // ParseLoginResponse receives err set to Success; the branch below reads whatever code
            // err holds afterwards.
            ErrorObj err = new ErrorObj() { Code = ErrorObj.ErrorCode.Success, Message = "" };
            User.Instance.ParseLoginResponse(err, result);
            // A Failure with multi-factor forced opens the code window; the caller opens the main
            // window and closes the login window once this returns.
            if (err.Code != ErrorObj.ErrorCode.Success)
            {
                if (err.Code == ErrorObj.ErrorCode.Failure && User.Instance.IsMultiFactorForced)
                {
                    ElroNex.Windows.MultiFactorCodeWindow multiFactorWindow = new ElroNex.Windows.MultiFactorCodeWindow();
                    multiFactorWindow.ShowDialog();
                }
                else
                {
                    App.ShowMessage(err.Message, true);
                }
            }
        }

        /// <summary>
        /// Shows the trial-ended notice and restarts the application when the login reply's
        /// trial has ended by the given moment.
        /// </summary>
        internal void CheckTrialEnded(MetroWindow aClass, JObject result, DateTime _currentDateTime)
        {
            if (result["user"] != null)
            {
                var user = result["user"] as JObject;
                // Only a user whose stripe_active value is "0" is checked; any other value, or a
                // reply with no user object, passes straight through.
                if (user["stripe_active"].ToString() == "0")
                {
                    // Convert.ToDateTime parses with the current culture's date rules. For
                    // example, a trial_ends_at 30 minutes before the captured moment gives
                    // TotalHours of -0.5, so the notice appears; an end exactly at that moment
                    // gives 0 and also counts as ended.
                    TimeSpan _diff = (Convert.ToDateTime(user["trial_ends_at"].ToString()) - _currentDateTime);

                    if (_diff.TotalHours <= 0)
                    {
                        TrialEnded _tEnded = new TrialEnded();
                        _tEnded.Owner = aClass;
                        _tEnded.ShowDialog();

                        // Subscribe is set by the dialog's buttons. Choosing subscribe also opens
                        // a web address built from this.Email, and both choices then restart the
                        // program.
                        if (User.Instance.Subscribe)
                        {
                            Process.Start("https://app.vault.example/billing/subscribe/" + this.Email);
                            Process.Start(System.Windows.Application.ResourceAssembly.Location);
                            System.Windows.Application.Current.Shutdown();
                        }
                        else
                        {
                            Process.Start(System.Windows.Application.ResourceAssembly.Location);
                            System.Windows.Application.Current.Shutdown();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs a refresh-token grant on a worker task and replaces only the access and ID tokens
        /// on User; the stored refresh token stays unchanged.
        /// </summary>
        internal Task RefreshToken()
        {
            return Task.Factory.StartNew(() =>
            {
                using (var client = new System.Net.WebClient())
                {
                    string query = "refresh_token=" + User.Instance.GoogleRefreshToken +
                                   "&client_id=" + Constants.GoogleClientID +
                                   "&client_secret=" + Constants.GoogleSecretKey +
                                   "&redirect_uri=urn:ietf:wg:oauth:2.0:oob&grant_type=refresh_token";

                    client.Headers.Add(HttpRequestHeader.ContentType, "application/x-www-form-urlencoded");
                    client.Headers.Add(HttpRequestHeader.AcceptCharset, "UTF-8");
                    byte[] queryBytes = Encoding.ASCII.GetBytes(query);
                    byte[] response = client.UploadData("https://www.googleapis.com/oauth2/v3/token", null, queryBytes);

                    var result = JsonConvert.DeserializeObject<JObject>(Encoding.ASCII.GetString(response));

                    User.Instance.GoogleAccessToken = result["access_token"].ToString();
                    User.Instance.GoogleIdToken = result["id_token"].ToString();
                }

                return;
            });
        }
    }
}
