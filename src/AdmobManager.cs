/*
 * Runs AdMob banner, interstitial and rewarded video ads for the game through one lazily created
 * manager object that survives scene loads. Each load method first builds one shared ad request,
 * then creates or reloads its ad, and load events set the public flags that the show methods
 * check. When the app regains focus, it pauses the game and tries an interstitial after a short
 * delay, unless a rewarded video or interstitial has just taken the focus. Interstitials wait 90
 * seconds since the last one and, on a first run, 300 seconds since the game started. Audio is
 * muted while an interstitial shows and is restored after it closes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using GoogleMobileAds.Api;
using UnityEngine.Events;

public class AdmobManager : MonoBehaviour {

	public delegate void VoidCallback();

		//Admob
	private static AdmobManager _sharedInstance;
	private const string RECT_BANNER_UNIT_ID = "YOUR_RECT_BANNER_UNIT_ID";
	private const string BAND_BANNER_UNIT_ID = "YOUR_BAND_BANNER_UNIT_ID";
	private const string INTERSTITIAL_UNIT_ID = "YOUR_INTERSTITIAL_UNIT_ID";
	private const string REWARDVIDEO_UNIT_ID = "YOUR_REWARDVIDEO_UNIT_ID";
	private BannerView _bandBannerAdTop;	
	private BannerView _bandBannerAdBottom;
	private BannerView _rectBannerAd;
	private RewardBasedVideoAd _rewardVideoAd;
	private InterstitialAd _interstitialAd;
	// The last registered video handlers, removed when the next video registers its own.
	private System.EventHandler<GoogleMobileAds.Api.Reward> _rewardedHandler;
	private System.EventHandler<System.EventArgs> _closedHandler;
	/// <summary>
	/// Set when the component is created, so no interstitial can show within 90 seconds of the
	/// manager being made.
	/// </summary>
	private System.DateTime _interstitialTime = System.DateTime.Now;

	/// <summary>
	/// Set by ShowRewardVideo and cleared on the next focus gain, so the return from the video does
	/// not pause the game or show an interstitial.
	/// </summary>
	public bool isWatchRewardAd = false;
	public bool isLoadedBandBanner = false;
	public bool isLoadedRectBanner = false;
	public bool isLoadedBandBottomBanner = false;
	/// <summary>
	/// Set when an interstitial closes and cleared in the same way on the next focus gain.
	/// </summary>
	public bool isShowInterstitial = false;
	/// <summary>
	/// While true, PauseGame does not pause and ShowInterstitial shows nothing; each
	/// ShowInterstitial run clears it at its end.
	/// </summary>
	public bool isShowIAP = false;
	public bool isLoadedRewardAd = false;

	/// <summary>
	/// One request is shared by every ad; whichever load method runs first builds it.
	/// </summary>
	AdRequest request = null;

	/// <summary>
	/// Creates the manager on first call and starts loading an interstitial at once, so one is
	/// usually ready before the first focus gain.
	/// </summary>
	public static AdmobManager GetSharedInstance() {
		if (_sharedInstance == null)
		{
			GameObject AdmobGobj = new GameObject("AdmobManager");
			_sharedInstance = AdmobGobj.AddComponent<AdmobManager>();	
			_sharedInstance.LoadInterstitial();
			GameObject.DontDestroyOnLoad(AdmobGobj); 
		}
		return _sharedInstance;
	}

	private void OnApplicationFocus(bool hasFocus) {
		if (hasFocus)  {
			//엡이 백그라운드에서 돌아옴
			Debug.Log("Your app is NO LONGER in the background");

			// The ad flags are checked first and each is consumed once, so one focus gain caused
			// by a full-screen ad is ignored.
			if(isWatchRewardAd) {
				isWatchRewardAd = false;
				return;
			}

			if(isShowInterstitial) {
				isShowInterstitial = false;	
				return;
			}

			StartCoroutine(PauseGame());

			// In the menu, coming back from the achievements view clears that flag and isShowIAP
			// and shows no interstitial.
			if (GameData.currScene == PublicEnums.SCENESTATE.MenuScene) {
				if(MenuSceneUIController._sharedInstance != null){
					if(MenuSceneUIController._sharedInstance._isShowAchievement){
						MenuSceneUIController._sharedInstance._isShowAchievement = false;
						isShowIAP = false;
					}else{
						StartCoroutine(ShowInterstitial(0.1f));
					}
				}else {
					StartCoroutine(ShowInterstitial(0.1f));
				}
				return;
			}

			// Every other scene always tries; ShowInterstitial applies the time limits.
			StartCoroutine(ShowInterstitial(0.1f));


		}else {
			//엡이 백그라운드로 실행
			 Debug.Log("Your app is now in the background");
		}
	}

	public void LoadBandBannerTop() {
		if(request == null) {
			AdRequest.Builder builder = new AdRequest.Builder();
			request = builder.Build();
		}
		// A new banner is hidden before loading, so it stays off screen until ShowBanner; its
		// events keep isLoadedBandBanner current.
		if(_bandBannerAdTop == null) {
			_bandBannerAdTop = new BannerView(BAND_BANNER_UNIT_ID, AdSize.SmartBanner, AdPosition.Top);
			_bandBannerAdTop.Hide();
			_bandBannerAdTop.LoadAd(request);
			_bandBannerAdTop.OnAdFailedToLoad += delegate(object sender, AdFailedToLoadEventArgs e) {
				Debug.Log("Load Failed BandBannerViewAd [" + e.Message + "]" );	
				isLoadedBandBanner = false;
			};
			_bandBannerAdTop.OnAdLoaded += delegate(object sender, System.EventArgs e) {
				isLoadedBandBanner = true;
			};
		}else {
			// An existing banner is reloaded only when its last load failed or has not finished.
			if(!isLoadedBandBanner){
				_bandBannerAdTop.Hide();
				_bandBannerAdTop.LoadAd(request);
				_bandBannerAdTop.OnAdFailedToLoad += delegate(object sender, AdFailedToLoadEventArgs e) {
					Debug.Log("Load Failed BandBannerViewAd [" + e.Message + "]" );
					isLoadedBandBanner = false;
				};
				_bandBannerAdTop.OnAdLoaded += delegate(object sender, System.EventArgs e) {
					isLoadedBandBanner = true;
				};		
			}
		}
	}

	public void LoadBandBannerBottom() {
		if(request == null) {
			AdRequest.Builder builder = new AdRequest.Builder();
			request = builder.Build();
		}
		if(_bandBannerAdBottom == null) {
			// Same as the top banner, but placed at the bottom with its own loaded flag.
			_bandBannerAdBottom = new BannerView(BAND_BANNER_UNIT_ID, AdSize.SmartBanner, AdPosition.Bottom);
			_bandBannerAdBottom.Hide();
			_bandBannerAdBottom.LoadAd(request);
			_bandBannerAdBottom.OnAdFailedToLoad += delegate(object sender, AdFailedToLoadEventArgs e) {
				Debug.Log("Load Failed BandBannerViewAd [" + e.Message + "]" );	
				isLoadedBandBottomBanner = false;
			};
			_bandBannerAdBottom.OnAdLoaded += delegate(object sender, System.EventArgs e) {
				isLoadedBandBottomBanner = true;
			};
		}else {
			if(!isLoadedBandBottomBanner){
				_bandBannerAdBottom.Hide();
				_bandBannerAdBottom.LoadAd(request);
				_bandBannerAdBottom.OnAdFailedToLoad += delegate(object sender, AdFailedToLoadEventArgs e) {
					Debug.Log("Load Failed BandBannerViewAd [" + e.Message + "]" );
					isLoadedBandBottomBanner = false;
				};
				_bandBannerAdBottom.OnAdLoaded += delegate(object sender, System.EventArgs e) {
					isLoadedBandBottomBanner = true;
				};		
			}
		}
	}

	public void LoadRectBanner() {
		if(request == null) {
			AdRequest.Builder builder = new AdRequest.Builder();
			request = builder.Build();
		}
		if(_rectBannerAd == null) {
			// On a later reload, the handlers added here are still attached, so they keep updating
			// isLoadedRectBanner.
			_rectBannerAd = new BannerView(RECT_BANNER_UNIT_ID, AdSize.MediumRectangle, AdPosition.Bottom);
			_rectBannerAd.Hide();
			_rectBannerAd.LoadAd(request);
			_rectBannerAd.OnAdFailedToLoad += delegate(object sender, AdFailedToLoadEventArgs e) {
				Debug.Log("Load Failed RectBannerViewAd [" + e.Message + "]" );
				isLoadedRectBanner = false;					
			};
			_rectBannerAd.OnAdLoaded += delegate(object sender, System.EventArgs e) {
				isLoadedRectBanner = true;								
			};
		}else {
			if(!isLoadedRectBanner) {
				_rectBannerAd.Hide();
				_rectBannerAd.LoadAd(request);
			}
		}
	}

	public void LoadRewarVideo() {		
		Debug.Log("LoadRewardVideo");
		if(request == null) {
			AdRequest.Builder builder = new AdRequest.Builder();
			request = builder.Build();
		}
		if(_rewardVideoAd == null){
			// The SDK gives one shared rewarded video object; handlers are added only on this
			// first call.
			_rewardVideoAd = RewardBasedVideoAd.Instance;
			_rewardVideoAd.LoadAd(request, REWARDVIDEO_UNIT_ID);
			_rewardVideoAd.OnAdFailedToLoad += delegate(object sender, AdFailedToLoadEventArgs e) {
				Debug.Log("Load Failed RewardVideoAd [" + e.Message + "]" );						
			};
			_rewardVideoAd.OnAdLoaded += delegate(object sender, System.EventArgs e) {
				Debug.Log("OnAdLoaded");
				isLoadedRewardAd = true;
			};			
		}else {
			// The closed handler set in AdClosedRewardVideo clears isLoadedRewardAd, so the next
			// call reaches this reload.
			if(!isLoadedRewardAd) {
				_rewardVideoAd = RewardBasedVideoAd.Instance;
				_rewardVideoAd.LoadAd(request, REWARDVIDEO_UNIT_ID);
				Debug.Log("NewLoadRewardADLoaded");	
			}
		}			
	}

	public void LoadInterstitial() {
		if(request == null) {
			AdRequest.Builder builder = new AdRequest.Builder();
			request = builder.Build();
		}
		// A loaded interstitial is kept; one not yet loaded is destroyed and replaced by a fresh
		// load.
		if(_interstitialAd != null) {
			if(!_interstitialAd.IsLoaded()) {
				_interstitialAd.Destroy();
				_interstitialAd = new InterstitialAd(INTERSTITIAL_UNIT_ID);
				_interstitialAd.LoadAd(request);
			}
		}else {
			_interstitialAd = new InterstitialAd(INTERSTITIAL_UNIT_ID);
			_interstitialAd.LoadAd(request);
			_interstitialAd.OnAdFailedToLoad += delegate(object sender, AdFailedToLoadEventArgs e) {
				Debug.Log("Load Failed InterstitialAd [" + e.Message + "]" );	
				_interstitialAd.Destroy();
			};
		}
	}

	/// <summary>
	/// Top banner: shown when loaded, otherwise the callback runs instead. Bottom banner: shown
	/// whenever it exists, with no callback. Rect banner: the callback runs only after it is shown.
	/// </summary>
	public void ShowBanner(PublicEnums.ADTYPE adType, VoidCallback successCallback = null) {
		if(adType == PublicEnums.ADTYPE.BandBannerTop) {
			if(_bandBannerAdTop != null) {
				if(isLoadedBandBanner) {
					_bandBannerAdTop.Show();
				}else {
					if(successCallback != null) {
						successCallback();
					}
				}
			}else {
				if(successCallback != null) {
					successCallback();
				}
			}
		}else if(adType == PublicEnums.ADTYPE.BandBannerBottom) {
			if(_bandBannerAdBottom != null) {
				_bandBannerAdBottom.Show();
			}
		}else if(adType == PublicEnums.ADTYPE.RectBanner) {
			if(_rectBannerAd != null) {
				if(isLoadedRectBanner) {
					_rectBannerAd.Show();
					if(successCallback != null) {					
						successCallback();
					}
				}
			}
		}
	}

	public void HideBanner(PublicEnums.ADTYPE adType) {
		if(adType == PublicEnums.ADTYPE.BandBannerTop) {
			if(_bandBannerAdTop != null) {
				_bandBannerAdTop.Hide();
			}
		}else if(adType == PublicEnums.ADTYPE.BandBannerBottom) {
			if(_bandBannerAdBottom != null) {
				_bandBannerAdBottom.Hide();
			}
		}else if(adType == PublicEnums.ADTYPE.RectBanner) {
			if(_rectBannerAd != null) {
				_rectBannerAd.Hide();
			}
		}
		
	}

	/// <summary>
	/// Gives false until LoadRewarVideo has created the video object.
	/// </summary>
	public bool IsLoadedRewardVideo() {
		if(_rewardVideoAd != null) {
			return isLoadedRewardAd;
		}	

		return false;
	}

	/// <summary>
	/// Call before ShowRewardVideo to wire the reward. Previous handlers are removed first, so only
	/// the latest callback can fire. Nothing is wired if no video is loaded.
	/// </summary>
	public void AdClosedRewardVideo(VoidCallback successCallback) {
		if(_rewardVideoAd != null) {
			if(_rewardVideoAd.IsLoaded()) {
				_rewardVideoAd.OnAdRewarded -= _rewardedHandler;
				_rewardVideoAd.OnAdClosed -= _closedHandler;
				_rewardVideoAd.OnAdRewarded += _rewardedHandler = delegate(object sender, GoogleMobileAds.Api.Reward e) {
					if(successCallback != null) {
						successCallback();
						// Clearing the callback stops a second reward event from paying twice.
						successCallback = null;
					}
				};
				
				_rewardVideoAd.OnAdClosed += _closedHandler = delegate(object sender, System.EventArgs e) {			
                    // Clearing the flag lets LoadRewarVideo start the next load.
                    isLoadedRewardAd = false;
					LoadRewarVideo();
				};
			}else {
				Debug.Log("RewardVideoAd Not Loaded!! ");
			}
		}
	}

	public void ShowRewardVideo() {
		if(_rewardVideoAd != null) {
			if(_rewardVideoAd.IsLoaded()) {
				// Set before Show so the focus return after the video is ignored.
				isWatchRewardAd = true;
				_rewardVideoAd.Show();
			}
		}
	}

	public IEnumerator ShowInterstitial(float delay) {
		yield return new WaitForSeconds (delay);

		System.TimeSpan timeSpan = System.DateTime.Now - _interstitialTime;
		System.TimeSpan startGameSpan = System.DateTime.Now - GameData._startGameTime;

		Debug.Log(timeSpan.TotalSeconds);

		// For example, if the last interstitial closed 100 seconds ago, 100 >= 90 passes. On a
		// first run with the game started 200 seconds ago, 200 < 300 still blocks it.
		if(timeSpan.TotalSeconds >= (60+30)) {
			if(!isShowIAP){
				bool isShowInterstitialAd = false;
				if(GameData._isFirstRunApp) {
					if(startGameSpan.TotalSeconds >= 300) {
						isShowInterstitialAd = true;                        
                    }
                }else {
					isShowInterstitialAd = true;                    
                }

				if(isShowInterstitialAd) {
                    if(_interstitialAd != null) {
					    if(_interstitialAd.IsLoaded()) {
    					    AudioManager.GetSharedInstance().SetMute(true);
                            AudioManager.GetSharedInstance().SetSfxMute(true);
    					    _interstitialAd.Show();
    					    // On close, the handler marks the focus return to be skipped, restarts
    					    // the 90 second wait, restores sound and loads the next interstitial.
    					    _interstitialAd.OnAdClosed += delegate(object sender, System.EventArgs e) {			
                                isShowInterstitial = true;
                                _interstitialTime = System.DateTime.Now;
						        StartCoroutine(ProcessSound());
                                LoadInterstitial();
					        };
					    }else {
						    // Polls up to five times at 0.1 second steps, about half a second in
						    // all, for the ad to finish loading.
						    int repeatCount = 0;
						    while(repeatCount < 5) {
							    yield return new WaitForSeconds(0.1f);
							    if(_interstitialAd.IsLoaded()) {
    								AudioManager.GetSharedInstance().SetMute(true);
                                    AudioManager.GetSharedInstance().SetSfxMute(true);
                                    _interstitialAd.Show();
    								_interstitialAd.OnAdClosed += delegate(object sender, System.EventArgs e) {			                        
                                        isShowInterstitial = true;
                                        _interstitialTime = System.DateTime.Now;
								        StartCoroutine(ProcessSound());
                                        LoadInterstitial();
								    };
								    break;
							    }
							    repeatCount++;
						    }
    						// After five misses, the timer is reset so the next try waits another
    						// 90 seconds, and the ad is replaced with a new load.
    						if(repeatCount >= 5) {
    							Debug.Log("Destroy! InterstitialAd [Not Loaded]");
                                _interstitialTime = System.DateTime.Now;
                                _interstitialAd.Destroy();
    							LoadInterstitial();
						    }
					    }
                    }
				}
			}
		}

		// Reached on every path, including when the time check fails, so isShowIAP blocks at most
		// one attempt.
		isShowIAP = false;
	}

	/// <summary>
	/// Restarts the 90 second wait, delaying the next interstitial.
	/// </summary>
	public void ResetInterstitialTimer() {
		_interstitialTime = System.DateTime.Now;
	}

	/// <summary>
	/// Pauses only in the game scene, while the stage has not ended and no IAP flow is active.
	/// </summary>
	public IEnumerator PauseGame() {
		yield return new WaitForSeconds(0.1f);

		if(GameData.currScene == PublicEnums.SCENESTATE.GameScene) {
			if(StageManager.GetInstance()._stageState != PublicEnums.STAGESTATE.End) {
                if (!isShowIAP) {
					StageManager.GetInstance().PauseGame(false);	
				}	            
			}
		}
	}

	/// <summary>
	/// Unmutes only the channels the player has turned on in GameData, so a muted setting stays
	/// muted after an ad.
	/// </summary>
	public IEnumerator ProcessSound() {
		yield return new WaitForSeconds(0.1f);
		if(GameData._isOnBGM) {
    			AudioManager.GetSharedInstance().SetMute(false);	
		}

		if (GameData._isOnSFX) {
                    AudioManager.GetSharedInstance().SetSfxMute(false);
		}		
	}
}
