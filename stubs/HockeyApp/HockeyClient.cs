// Stand-in for the HockeyApp crash-report client (not served here): it keeps the app id it is given
// and has no crash reports to send.
using System.Threading.Tasks;

namespace HockeyApp
{
    public class HockeyClient
    {
        public static HockeyClient Current { get; } = new HockeyClient();

        public string AppId { get; private set; }

        public void Configure(string appId)
        {
            AppId = appId;
        }

        public Task<bool> SendCrashesAsync(bool sendAutomatically)
        {
            return Task.FromResult(false);
        }
    }
}
