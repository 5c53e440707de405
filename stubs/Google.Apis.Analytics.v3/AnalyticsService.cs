// Stand-in for the Google Analytics v3 client (not served here): only the service object that the
// program builds and whose HttpClient it posts with, on the served Google.Apis BaseClientService.
using System.Collections.Generic;
using Google.Apis.Services;

namespace Google.Apis.Analytics.v3
{
    public class AnalyticsService : BaseClientService
    {
        public AnalyticsService(Initializer initializer) : base(initializer)
        {
        }

        public override string Name => "analytics";

        public override string BaseUri => "https://www.googleapis.com/analytics/v3/";

        public override string BasePath => "analytics/v3/";

        public override IList<string> Features => new string[0];
    }
}
