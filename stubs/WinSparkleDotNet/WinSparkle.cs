// Stand-in for the WinSparkleDotNet update checker (not served here): it keeps the appcast URL and
// application details it is given; the checks themselves are left to the real library.
namespace WinSparkleDotNet
{
    public class WinSparkle
    {
        public string AppCastUrl { get; private set; }
        public string CompanyName { get; private set; }
        public string AppName { get; private set; }
        public string AppVersion { get; private set; }
        public bool AutomaticCheckForUpdates { get; set; }

        public void SetAppCastUrl(string url)
        {
            AppCastUrl = url;
        }

        public void SetAppDetails(string companyName, string appName, string appVersion)
        {
            CompanyName = companyName;
            AppName = appName;
            AppVersion = appVersion;
        }

        public void Init()
        {
        }

        public void CheckUpdateWithoutUi()
        {
        }

        public void CheckUpdateWithUi()
        {
        }
    }
}
