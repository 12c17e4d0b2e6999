// Stand-ins for the ad networks (AdNetworksManager for the idle game, AdManager for the 2048 game's
// ad SDK) and the online stats service (NetworkStatsSender). Nothing is shown or sent: each prints
// what it would do. An ad closes at once.
using System;
using UnityEngine;

public class AdNetworksManager : MonoBehaviour
{
    public class Ad
    {
        public bool isShowing;
    }

    private static AdNetworksManager _instance;
    public static AdNetworksManager instance => _instance != null ? _instance : _instance = new GameObject(nameof(AdNetworksManager)).AddComponent<AdNetworksManager>();

    public readonly Ad interstitial = new Ad();
    public readonly Ad rewardedVideo = new Ad();
    private const string KEY_ADS_DISABLED = "adsDisabled";

    public void DisableAds()
    {
        PlayerPrefs.SetInt(KEY_ADS_DISABLED, 1);
        Debug.Log("[ads] ads removed");
    }
    public void ShowBanner() => Show("banner");
    public void ShowInterstitial() => Show("interstitial");
    private void Show(string ad)
    {
        if (PlayerPrefs.GetInt(KEY_ADS_DISABLED) == 0) Debug.Log("[ads] " + ad + " shown");
    }
}

public class AdManager : MonoBehaviour
{
    private static AdManager _instance;
    public static AdManager Instance => _instance != null ? _instance : _instance = new GameObject(nameof(AdManager)).AddComponent<AdManager>();

    // Settings of the stand-in: whether ads are loaded, and whether the next video is watched to the end.
    public bool rewardLoaded = true;
    public bool interLoaded = true;
    public bool rewardWatched = true;

    public bool IsRewardLoaded() => rewardLoaded;
    public bool IsInterLoaded() => interLoaded;

    public void ShowFull(Action onClose)
    {
        Debug.Log("[ads] full-screen ad shown");
        onClose?.Invoke();
    }
    public void ShowReward(Action<bool> callback)
    {
        Debug.Log("[ads] rewarded video " + (rewardWatched ? "watched" : "closed early"));
        callback(rewardWatched);
    }
    public void HideBanner() => Debug.Log("[ads] banner hidden");
}

public class NetworkStatsSender
{
    public static NetworkStatsSender instance { get; } = new NetworkStatsSender();

    public void SubmitAmount(int amount, bool isUnlock) => Debug.Log($"[stats] submit {amount} ({isUnlock})");
}
