/*
 * Sends authenticated HTTP requests to the web service. It first fetches a session token and a
 * session cookie from session/token, then sends them as headers on POST, multipart POST, GET and
 * file-download calls made through pooled WebClient objects. The token and cookie are static, so
 * every call shares them, and any response whose Set-Cookie holds pwdman_session replaces the
 * cookie. Each request method fetches a token when none is held and returns "" or false if it
 * still has none. On a WebException, HandleWebException either shows a message on the UI thread
 * or, for HTTP 401, awaits UnauthorizedCallback and returns 401; the caller then resends with
 * whatever token and cookie are held at that point.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ElroNex.WebServiceAPI
{
    class NetworkCall
    {
        /// <summary>
        /// One pool per NetworkCall object; calls made through the shared Instance all draw from
        /// this one pool.
        /// </summary>
        private WebClientPool WebClientPool = new WebClientPool();

        /// <summary>
        /// Kept as only the part of the last Set-Cookie header that starts at pwdman_session; a
        /// response without such a header leaves it as it is.
        /// </summary>
        internal static string cookie = "";
        /// <summary>
        /// session_token from the last GetCSRFToken that got status 200; empty means no session,
        /// and every request method fetches a token on demand while it is empty.
        /// </summary>
        internal static string token = "";
        /// <summary>
        /// Sent in the multipart Content-Type header. The body comes from the caller's
        /// MultipartFormDataContent, so that content must be built with this same boundary string
        /// for the server to find its parts.
        /// </summary>
        internal static string Boundary = "----WebKitFormBoundary7MA4YWxkTrZu0gW";
        /// <summary>
        /// Filled from Utils.GetUniqueId on the first PostRequest and kept for the rest of the
        /// process.
        /// </summary>
        internal static string DeviceID = null;
        internal static NetworkCall Instance = new NetworkCall();

        /// <summary>
        /// Awaited when a request gets HTTP 401; when it completes, the request loop resends using
        /// the current token and cookie.
        /// </summary>
        internal IUnauthorizedCallback UnauthorizedCallback;

        private static string user_agent = null;
        private string UserAgent
        {
            get
            {
                // Built once and cached in the static field. It combines the app version, the OS
                // version string and the runtime's major.minor version; for example, runtime
                // version 4.0 gives a string ending in "; .Net 4.0".
                if (user_agent == null)
                {
                    string version = Utils.GetAppversion();
                    user_agent = "ElroNex/" + version + "; " + Environment.OSVersion.ToString() + "; .Net " + Environment.Version.Major + "." + Environment.Version.Minor;
                }
                return user_agent;
            }
        }

        /// <summary>
        /// Clears token and cookie first, so a failed fetch leaves both empty. Returns true for any
        /// non-empty body that parses, false for an empty body, a WebException, or a JSON or
        /// null-field error; any other exception propagates to the caller.
        /// </summary>
        internal async static Task<bool> GetCSRFToken()
        {
            cookie = "";
            token = "";

            using (WebClient client = new WebClient())
            {
                try
                {
                    byte[] arr = await client.DownloadDataTaskAsync(Constants.Instance.API_BASE + "session/token");
                    if (arr.Length > 0)
                    {
                        JObject jObject = JObject.Parse(UTF8Encoding.UTF8.GetString(arr));
                        // A status_code other than 200 leaves token empty but still returns true,
                        // so callers test token rather than the return value.
                        if (Convert.ToInt16(jObject["result"]["status_code"]) == 200)
                        {
                            token = jObject["session_token"].ToString();
                        }
                        if (client.ResponseHeaders != null)
                        {
                            string cook = client.ResponseHeaders.Get("Set-Cookie");
                            // Keeps the header from pwdman_session to its end: "a=1;
                            // pwdman_session=xyz; path=/" becomes "pwdman_session=xyz; path=/". If
                            // the header lacks pwdman_session, the cookie keeps its value, which
                            // is "" here because it was cleared above.
                            cookie = cook != null && cook.Contains("pwdman_session") ? cook.Substring(cook.IndexOf("pwdman_session")) : cookie;
                        }
                        return true;
                    }
                }
                catch (WebException ex)
                {
                    Log.Instance.WriteLine("GetCSRFToken() - " + ex.Message);
                    // Only a certificate trust failure is shown to the user, through the UI
                    // dispatcher, together with the inner exception's message; other web failures
                    // are only logged.
                    if (ex.Status == WebExceptionStatus.TrustFailure)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            // just for this specific message, so as to show a different message
                            App.ShowMessage(ex.Message + "\n" + ex.InnerException.Message, true);
                        });
                    }
                }
                catch (Exception ex) when (ex is JsonException || ex is NullReferenceException)
                {
                    // A body that is not JSON, or lacks the result or session_token field, is a
                    // failed fetch.
                }
            }
            return false;
        }

        /// <summary>
        /// Posts postData as a UTF-8 JSON body (UploadData uses POST by default) and returns the
        /// response body decoded as UTF-8. Returns "" when no token can be had or when a failure is
        /// anything other than a 401.
        /// </summary>
        internal async Task<String> PostRequest(string uri, string postData)
        {
            if (String.IsNullOrEmpty(token))
            {
                await GetCSRFToken();
            }

            // If no token could be fetched, no request is sent.
            if (!String.IsNullOrEmpty(token))
            {
                // Keep repeating the request if we end up with 401s in case the user is able to log back
                // in successfully.
                bool bExceptionOccurred = false;

                // Leaves through the return on success, or through the break when
                // HandleWebException yields anything but 401.
                do
                {
                    WebExceptionStatus StatusCode = WebExceptionStatus.Success; // Initialize to 'SUCCESS'
                    String StatusMessage = String.Empty;
                    System.Net.WebResponse Response = null;

                    try
                    {
                        bExceptionOccurred = false;

                        // Headers are not cleared here; the pool clears them when it hands back a
                        // reused client, and a new client starts with none.
                        WebClient client = WebClientPool.GetIdleWebClientObject();
                        client.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                        client.Headers.Add(HttpRequestHeader.AcceptCharset, "UTF-8");
                        // The custom header name "user_agent" is used here, while the other
                        // methods set the standard User-Agent header.
                        client.Headers.Add("user_agent", UserAgent);

                        // creating hash
                        SHA1Managed sha1 = new SHA1Managed();
                        if (DeviceID == null)
                        {
                            DeviceID = Utils.GetUniqueId();
                        }
                        string data = "?" + DeviceID;
                        // SHA-1 of the UTF-8 bytes of "?" + DeviceID, written as 40 uppercase hex
                        // digits once BitConverter's dashes are removed.
                        string hash = BitConverter.ToString(sha1.ComputeHash(UTF8Encoding.UTF8.GetBytes(data))).Replace("-", "");
                        client.Headers.Add("uniqueIdentifier", hash);
                        client.Headers.Add("platform", "windows");

                        // The cookie is sent only when one is held; GetRequest and DownloadFile
                        // send the header even when it is empty.
                        if (cookie.Length > 0)
                        {
                            client.Headers.Add(HttpRequestHeader.Cookie, cookie);
                        }
                        client.Headers.Add("token", token);
                        byte[] byteArray = UTF8Encoding.UTF8.GetBytes(postData);
                        byte[] response = await client.UploadDataTaskAsync(uri, byteArray);
                        if (client.ResponseHeaders != null)
                        {
                            string cook = client.ResponseHeaders.Get("Set-Cookie");
                            cookie = cook != null && cook.Contains("pwdman_session") ? cook.Substring(cook.IndexOf("pwdman_session")) : cookie;
                        }

                        string res = UTF8Encoding.UTF8.GetString(response);
                        WebClientPool.ReturnToPool(client);
                        return res;
                    }
                    catch (WebException ex)
                    {
                        // The failure details are copied out so that the handler can be awaited
                        // after the try block.
                        bExceptionOccurred = true;
                        StatusCode = ex.Status;
                        StatusMessage = ex.Message;
                        Response = ex.Response;
                    }

                    if (!bExceptionOccurred)
                    {
                        break;
                    }

                    int HandleWebExceptionResponse = await HandleWebException(StatusCode, StatusMessage, Response);

                    if (HandleWebExceptionResponse != 401)
                    {
                        break;
                    }

                    // Give the user a chance to log back in using UnauthorizedCallback.
                    // If login is successful, token and cookie globals will have a value assigned
                    // thereby causing the request to work properly without any parameter changes.
                } while (true);
            }
            return "";
        }

        /// <summary>
        /// Same token, retry and cookie handling as PostRequest, but it buffers the whole multipart
        /// content into memory and uploads those bytes. It sends Accept: application/json and no
        /// uniqueIdentifier header.
        /// </summary>
        internal async Task<String> PostRequestMultipart(string uri, MultipartFormDataContent multipartContent)
        {
            if (String.IsNullOrEmpty(token))
            {
                await GetCSRFToken();
            }

            if (!String.IsNullOrEmpty(token))
            {
                // Keep repeating the request if we end up with 401s in case the user is able to log back
                // in successfully.
                bool bExceptionOccurred = false;

                do
                {
                    WebExceptionStatus StatusCode = WebExceptionStatus.Success; // Initialize to 'SUCCESS'
                    String StatusMessage = String.Empty;
                    System.Net.WebResponse Response = null;

                    try
                    {
                        bExceptionOccurred = false;

                        WebClient client = WebClientPool.GetIdleWebClientObject();
                        client.Headers.Clear(); // Mustt avoid cookies being added multiple times
                        // A null proxy connects directly, replacing the system proxy that the pool
                        // gives to new clients.
                        client.Proxy = null;
                        client.Headers.Add(HttpRequestHeader.Accept, "application/json");
                        client.Headers.Add(HttpRequestHeader.ContentType, "multipart/form-data; boundary=" + Boundary);
                        client.Headers.Add(HttpRequestHeader.UserAgent, UserAgent);//in a webclient
                        if (cookie.Length > 0)
                        {
                            client.Headers.Add(HttpRequestHeader.Cookie, cookie);
                        }
                        client.Headers.Add("token", token);
                        client.Headers.Add("platform", "windows");
                        client.Headers.ToString();


                        byte[] byteArray = await multipartContent.ReadAsByteArrayAsync();
                        byte[] response = await client.UploadDataTaskAsync(uri, byteArray);
                        string res = UTF8Encoding.UTF8.GetString(response);
                        if (client.ResponseHeaders != null)
                        {
                            string cook = client.ResponseHeaders.Get("Set-Cookie");
                            cookie = cook != null && cook.Contains("pwdman_session") ? cook.Substring(cook.IndexOf("pwdman_session")) : cookie;
                        }
                        WebClientPool.ReturnToPool(client);
                        return res;
                    }
                    catch (WebException ex)
                    {
                        bExceptionOccurred = true;
                        StatusCode = ex.Status;
                        StatusMessage = ex.Message;
                        Response = ex.Response;
                    }

                    if (!bExceptionOccurred)
                    {
                        break;
                    }

                    int HandleWebExceptionResponse = await HandleWebException(StatusCode, StatusMessage, Response);

                    if (HandleWebExceptionResponse != 401)
                    {
                        break;
                    }

                } while (true);
            }
            return "";
        }

        /// <summary>
        /// GETs uri and returns the body decoded as UTF-8, with the same token fetch, cookie update
        /// and 401 retry loop as PostRequest; returns "" when no token can be had or when a failure
        /// is not a 401.
        /// </summary>
        internal async Task<String> GetRequest(String uri)
        {
            if (String.IsNullOrEmpty(token))
            {
                await GetCSRFToken();
            }

            if (!String.IsNullOrEmpty(token))
            {
                // Keep repeating the request if we end up with 401s in case the user is able to log back
                // in successfully.
                bool bExceptionOccurred = false;

                do
                {
                    WebExceptionStatus StatusCode = WebExceptionStatus.Success; // Initialize to 'SUCCESS'
                    String StatusMessage = String.Empty;
                    System.Net.WebResponse Response = null;

                    try
                    {
                        bExceptionOccurred = false; // Reset in case we're looping

                        WebClient client = WebClientPool.GetIdleWebClientObject();
                        client.Headers.Clear(); // Mustt avoid cookies being added multiple times
                        client.Proxy = null;
                        client.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                        client.Headers.Add(HttpRequestHeader.AcceptCharset, "UTF-8");
                        client.Headers.Add(HttpRequestHeader.UserAgent, UserAgent); //in webclient
                        // Sent even when cookie is empty.
                        client.Headers.Add(HttpRequestHeader.Cookie, cookie);
                        client.Headers.Add("token", token);
                        client.Headers.Add("platform", "windows");

                        byte[] response = await client.DownloadDataTaskAsync(uri);
                        if (client.ResponseHeaders != null)
                        {
                            string cook = client.ResponseHeaders.Get("Set-Cookie");
                            cookie = cook != null && cook.Contains("pwdman_session") ? cook.Substring(cook.IndexOf("pwdman_session")) : cookie;
                        }
                        WebClientPool.ReturnToPool(client);
                        return UTF8Encoding.UTF8.GetString(response);
                    }
                    catch (WebException ex)
                    {
                        bExceptionOccurred = true;
                        StatusCode = ex.Status;
                        StatusMessage = ex.Message;
                        Response = ex.Response;
                    }

                    if (!bExceptionOccurred)
                    {
                        break;
                    }

                    int HandleWebExceptionResponse = await HandleWebException(StatusCode, StatusMessage, Response);

                    if (HandleWebExceptionResponse != 401)
                    {
                        break;
                    }

                } while (true);
            }

            return "";
        }

        /// <summary>
        /// Saves url to pathToSave and returns true. There is no retry loop and no
        /// HandleWebException here: any exception deletes the file at pathToSave and returns false,
        /// and no token also returns false.
        /// </summary>
        internal async Task<bool> DownloadFile(String url, String pathToSave)
        {
            if (String.IsNullOrEmpty(token))
            {
                await GetCSRFToken();
            }
            if (!String.IsNullOrEmpty(token))
            {                
                try
                {
                    WebClient client = WebClientPool.GetIdleWebClientObject();
                    client.Headers.Clear(); // Mustt avoid cookies being added multiple times
                    client.Proxy = null;
                    client.Headers.Add(HttpRequestHeader.Cookie, cookie);
                    client.Headers.Add(HttpRequestHeader.UserAgent, UserAgent); //in a webclient
                    client.Headers.Add("token", token);
                    await client.DownloadFileTaskAsync(new Uri(url), pathToSave);
                    WebClientPool.ReturnToPool(client);
                    return true;
                }
                catch (Exception)
                {
                    // File.Delete does not throw when the file was never created.
                    File.Delete(pathToSave);
                }
            }
            return false;
        }

        // Returns 401 => Unauthorized (Trigger a retry)
        // Returns 0 => no retry, so exit the loop        
        private async Task<int> HandleWebException(WebExceptionStatus status, String exceptionMessage, System.Net.WebResponse response)
        {
            // Getting an exception here means the status is anything besides
            // 'WebExceptionStatus.Success' which is a member of the enumeration
            // 'WebExceptionStatus'.

            switch (status)
            {
                // Connection-level failures show the message on the UI thread, clear any override
                // cursor, and return 0, so the request is not retried.
                case (WebExceptionStatus.NameResolutionFailure):
                case (WebExceptionStatus.ConnectFailure):
                case (WebExceptionStatus.ConnectionClosed):
                case (WebExceptionStatus.SecureChannelFailure):
                case (WebExceptionStatus.KeepAliveFailure):
                case (WebExceptionStatus.ProxyNameResolutionFailure):
                case (WebExceptionStatus.UnknownError):
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            App.ShowMessage(exceptionMessage, true);
                            Mouse.OverrideCursor = null;
                        });

                        break;
                    }
                case (WebExceptionStatus.ProtocolError):
                    {
                        // http://msdn.microsoft.com/en-us/library/system.net.webexceptionstatus(v=vs.110).aspx
                        if (response != null)
                        {
                            // Treats the response as HttpWebResponse. Only a 401 awaits the login
                            // callback and returns 401 to trigger a resend; any other status shows
                            // the message. A null response shows nothing and returns 0.
                            if (((HttpWebResponse)response).StatusCode == System.Net.HttpStatusCode.Unauthorized)
                            {
                                await UnauthorizedCallback.OnUnauthorized();
                                return 401; //i.e. Unauthorized
                            }
                            else
                            {
                                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                {
                                    App.ShowMessage(exceptionMessage, true);
                                    Mouse.OverrideCursor = null;
                                });
                            }
                        }
                        break;
                    }
                // These statuses, and any not listed above, return 0 without telling the user, so
                // the calling request method returns "".
                case (WebExceptionStatus.TrustFailure):
                case (WebExceptionStatus.ServerProtocolViolation):
                case (WebExceptionStatus.Pending):
                case (WebExceptionStatus.Timeout):
                default:
                    {
                        break;
                    }

            }
            return 0;
        }

    }
}
