// Stand-in for the Google Mobile Ads (AdMob) Unity plugin, GoogleMobileAds.Api: a plain stand-in, not the real library; no network, no ads.
using System;
using UnityEngine;

// OnAdFailedToLoad is never raised: every ad loads.
#pragma warning disable 67

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize("SmartBanner");
        public static readonly AdSize MediumRectangle = new AdSize("MediumRectangle");

        private readonly string name;

        private AdSize(string name)
        {
            this.name = name;
        }

        public override string ToString()
        {
            return name;
        }
    }

    public enum AdPosition { Top, Bottom }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
    }

    /// <summary>
    /// Loads at once: LoadAd raises OnAdLoaded on the next frame, so handlers attached right after
    /// LoadAd still hear it. Show and Hide print and record IsVisible (a new banner shows itself,
    /// as on a phone, until hidden).
    /// </summary>
    public class BannerView
    {
        private readonly AdSize size;
        private readonly AdPosition position;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public bool IsVisible { get; private set; }

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
            size = adSize;
            this.position = position;
            IsVisible = true;
        }

        public void LoadAd(AdRequest request)
        {
            Player.Later(() =>
            {
                if (OnAdLoaded != null)
                {
                    OnAdLoaded(this, EventArgs.Empty);
                }
            });
        }

        public void Show()
        {
            IsVisible = true;
            Debug.Log("[ads] banner " + size + " " + position + " shown");
        }

        public void Hide()
        {
            IsVisible = false;
            Debug.Log("[ads] banner " + size + " " + position + " hidden");
        }
    }

    /// <summary>
    /// Loaded at once by LoadAd (OnAdLoaded on the next frame). Show prints, and the ad closes on the
    /// next frame (OnAdClosed), so a handler attached right after Show still hears it; a shown ad is
    /// no longer loaded.
    /// </summary>
    public class InterstitialAd
    {
        private bool loaded;
        private bool destroyed;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdClosed;

        public InterstitialAd(string adUnitId)
        {
        }

        public void LoadAd(AdRequest request)
        {
            if (destroyed)
            {
                return;
            }
            loaded = true;
            Player.Later(() =>
            {
                if (!destroyed && OnAdLoaded != null)
                {
                    OnAdLoaded(this, EventArgs.Empty);
                }
            });
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        public void Show()
        {
            if (!loaded)
            {
                return;
            }
            loaded = false;
            Debug.Log("[ads] interstitial shown");
            // A full-screen ad takes the app's focus and gives it back when it closes.
            Player.Focus(false);
            Player.Later(() =>
            {
                Debug.Log("[ads] interstitial closed");
                if (OnAdClosed != null)
                {
                    OnAdClosed(this, EventArgs.Empty);
                }
                Player.Focus(true);
            });
        }

        public void Destroy()
        {
            loaded = false;
            destroyed = true;
        }
    }

    /// <summary>
    /// The one rewarded video. Loaded at once by LoadAd (OnAdLoaded on the next frame). Show prints,
    /// and on the next frame the video rewards (OnAdRewarded) and then closes (OnAdClosed); a shown
    /// video is no longer loaded.
    /// </summary>
    public class RewardBasedVideoAd
    {
        private static readonly RewardBasedVideoAd instance = new RewardBasedVideoAd();

        private bool loaded;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;

        private RewardBasedVideoAd()
        {
        }

        public static RewardBasedVideoAd Instance
        {
            get { return instance; }
        }

        public void LoadAd(AdRequest request, string adUnitId)
        {
            loaded = true;
            Player.Later(() =>
            {
                if (OnAdLoaded != null)
                {
                    OnAdLoaded(this, EventArgs.Empty);
                }
            });
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        public void Show()
        {
            if (!loaded)
            {
                return;
            }
            loaded = false;
            Debug.Log("[ads] rewarded video shown");
            Player.Focus(false);
            Player.Later(() =>
            {
                Debug.Log("[ads] rewarded video rewarded and closed");
                if (OnAdRewarded != null)
                {
                    OnAdRewarded(this, new Reward());
                }
                if (OnAdClosed != null)
                {
                    OnAdClosed(this, EventArgs.Empty);
                }
                Player.Focus(true);
            });
        }
    }
}
