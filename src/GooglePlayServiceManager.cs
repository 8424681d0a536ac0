/*
 * Wraps the Google Play Games platform for Unity behind a lazily created, persistent singleton.
 * Awake builds a default client configuration, initializes PlayGamesPlatform and activates it, so
 * later Social calls go to it. The public methods turn Social's bool callbacks into separate
 * optional success and failure callbacks.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine;

public class GooglePlayServiceManager : MonoBehaviour
{
    public delegate void VoidCallback();

    public delegate void ByteCallback(byte[] bytes);

    private static GooglePlayServiceManager _sharedInstance;


    private string _fileName;
    private byte[] _savedData;


    private VoidCallback _saveSuccessCallback;
    private VoidCallback _saveFailedCallback;

    private ByteCallback _loadSuccessCallback;
    private VoidCallback _loadFailedCallback;


    /// <summary>
    /// Unity runs Awake during AddComponent, so the platform is activated on the first call to this
    /// method.
    /// </summary>
    public static GooglePlayServiceManager GetSharedInstance()
    {
        if (_sharedInstance == null)
        {
            var googlePlayServiceManagerGameObject = new GameObject("GooglePlayServiceManager");
            _sharedInstance = googlePlayServiceManagerGameObject.AddComponent<GooglePlayServiceManager>();
            DontDestroyOnLoad(googlePlayServiceManagerGameObject);
        }

        return _sharedInstance;
    }

    private void Awake()
    {
        // Create client configuration
        var config = new PlayGamesClientConfiguration.Builder().Build();

        // Initialize and activate the platform
        PlayGamesPlatform.InitializeInstance(config);

        // Enable debugging output (recommended)
        PlayGamesPlatform.DebugLogEnabled = true;

        // Activate the Google Play Games platform
        PlayGamesPlatform.Activate();
    }

    /// <summary>
    /// Picks the callback from Social.localUser.authenticated rather than from the success
    /// argument. Both callbacks may be null.
    /// </summary>
    public void GooglePlayAuthenticate(VoidCallback successCallback, VoidCallback failedCallback)
    {
        Social.localUser.Authenticate(delegate(bool success)
        {
            Debug.Log("GooglePlay Authenticat : " + Social.localUser.authenticated);

            if (Social.localUser.authenticated)
            {
                if (successCallback != null)
                {
                    successCallback();
                }
            }
            else
            {
                if (failedCallback != null)
                {
                    failedCallback();
                }
            }
        });
    }

    /// <summary>
    /// The cast depends on Awake having activated PlayGamesPlatform as Social.Active.
    /// </summary>
    public void GooglePlayLogOut()
    {
        ((PlayGamesPlatform) Social.Active).SignOut();
    }

    /// <summary>
    /// Reports 100 percent progress, which unlocks the achievement in one step. The bool result
    /// chooses which callback runs.
    /// </summary>
    public void UnlockAchievement(string achievementId, VoidCallback successCallback, VoidCallback failedCallback)
    {
        Social.ReportProgress(achievementId, 100f, delegate(bool success)
        {
            Debug.Log("Achievement Unlock : " + success);

            if (success)
            {
                if (successCallback != null)
                {
                    successCallback();
                }
            }
            else
            {
                if (failedCallback != null)
                {
                    failedCallback();
                }
            }
        });
    }

    public void ShowAchievement()
    {
        // Resets AdmobManager's interstitial timer before opening the achievements UI.
        AdmobManager.GetSharedInstance().ResetInterstitialTimer();
        Social.ShowAchievementsUI();
    }
}
