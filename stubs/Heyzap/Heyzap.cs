// Stand-in for the Heyzap ad-mediation SDK (HeyzapAds, HZIncentivizedAd, HZInterstitialAd): there is never an ad to show.
using UnityEngine;

namespace Heyzap
{
    public static class HeyzapAds
    {
        public static void Start(string publisherId, int options)
        {
            Debug.Log("[Heyzap] Start: " + publisherId + ", options " + options);
        }

        public static void ShowMediationTestSuite()
        {
            Debug.Log("[Heyzap] ShowMediationTestSuite");
        }
    }

    public static class HZIncentivizedAd
    {
        public delegate void AdDisplayListener(string adState, string adTag);

        private static AdDisplayListener _listener;

        public static void SetDisplayListener(AdDisplayListener listener)
        {
            _listener = listener;
        }

        public static bool IsAvailable()
        {
            return false;
        }

        public static void Fetch()
        {
            Debug.Log("[Heyzap] HZIncentivizedAd.Fetch: no ad");
            tell("fetch_failed");
        }

        public static void Show()
        {
            Debug.Log("[Heyzap] HZIncentivizedAd.Show: no ad");
            tell("failed");
        }

        // The network answers on the next frame, as the SDK's messages arrive after the call returns.
        private static void tell(string adState)
        {
            EngineLoop.Post(() =>
            {
                if (_listener != null)
                    _listener(adState, "default");
            });
        }
    }

    public static class HZInterstitialAd
    {
        public static void Show()
        {
            Debug.Log("[Heyzap] HZInterstitialAd.Show: no ad");
        }
    }
}
