// Stand-ins for the ad and analytics services: Unity Ads (UnityEngine.Advertisements), the AdMob
// plugin (admob) and Unity Analytics (UnityEngine.Analytics). Ads load only while the device is
// online; showing one prints it, and a shown AdMob interstitial is shut at once, raising onAdClosed.
// Analytics events print.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        private static string gameId;

        public static bool isSupported => Application.platform == RuntimePlatform.Android;

        public static void Initialize(string gameId)
        {
            Advertisement.gameId = gameId;
        }

        public static bool IsReady(string placementId) => gameId != null && Application.internetReachability != NetworkReachability.NotReachable;

        public static void Show(string placementId)
        {
            Console.WriteLine("Unity Ads shows " + placementId);
        }
    }
}

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Console.WriteLine("Analytics event " + customEventName);
        }
    }
}

namespace admob
{
    public static class AdmobEvent
    {
        public const string onAdClosed = "onAdClosed";
    }

    public class Admob
    {
        public event Action<string, string> interstitialEventHandler;

        private string interstitialId;
        private bool interstitialLoaded;

        // One a launch, as each run of the app has its own plugin.
        public static Admob Instance() => new Admob();

        public void initAdmob(string bannerId, string interstitialId)
        {
            this.interstitialId = interstitialId;
        }

        public void loadInterstitial()
        {
            interstitialLoaded = interstitialId != null && Application.internetReachability != NetworkReachability.NotReachable;
        }

        public bool isInterstitialReady() => interstitialLoaded;

        public void showInterstitial()
        {
            Console.WriteLine("AdMob shows interstitial " + interstitialId);
            interstitialLoaded = false;
            interstitialEventHandler?.Invoke(AdmobEvent.onAdClosed, "");
        }
    }
}
