/*
 * Holds game settings and state as static fields shared by every scene without an instance. Some
 * of them start from values stored in PlayerPrefs when the static fields are initialised. The two
 * methods read and write the number of stars each chapter requires.
 */
using UnityEngine;
using System;

public class GameData
{
    public static PublicEnums.SCENESTATE prevScene;
    public static PublicEnums.SCENESTATE currScene;
    public static PublicEnums.GAMEMODE gameMode;

    public static bool _isFirstRunMenu = true;
    /// <summary>
    /// True only when no FIRST_RUN key is stored.
    /// </summary>
    public static bool _isFirstRunApp = (PlayerPrefs.HasKey("FIRST_RUN") == true) ? false : true;
    public static bool _isLoadedData = false;

    /// <summary>
    /// The stored keys record muting, so the value is inverted: a stored 1 means muted and gives
    /// false, any other stored value gives true, and a missing key means sound on.
    /// </summary>
    public static bool _isOnBGM = PlayerPrefs.HasKey("IsBgmMute") ? (PlayerPrefs.GetInt("IsBgmMute") == 1 ? false : true) : true;
    public static bool _isOnSFX = PlayerPrefs.HasKey("IsSfxMute") ? (PlayerPrefs.GetInt("IsSfxMute") == 1 ? false : true) : true;

    public static bool _isScrollNextPage = false;
    public static bool _isMapEditer = false;

    public static int _selectedPackIndex = 0;
    public static int _selectedStageIndex = 1;

    public static int _openPackageMaxIdx = 3;

    public static int _testStage = 80;
    /// <summary>
    /// Stages per pack; EditController.StartMapTest divides map numbers by this value.
    /// </summary>
    public static int _maxPackStage = 80;

    public static DateTime _rewardItemAds = DateTime.Now;
    public static DateTime _startGameTime = DateTime.Now;

    /// <summary>
    /// Chapters 1 and 2 read a stored count with defaults of 240 and 480; every other index returns
    /// 0.
    /// </summary>
    public static int GetRequiredStarCount(int chapterIndex)
    {
        switch (chapterIndex)
        {
            case 1:
                return PlayerPrefs.GetInt("RequiredStarCount1", 240);
            case 2:
                return PlayerPrefs.GetInt("RequiredStarCount2", 480);
            default:
                return 0;
        }
    }

    /// <summary>
    /// Stores the count under RequiredStarCount plus the index, such as RequiredStarCount2; only
    /// indices 1 and 2 are read back by GetRequiredStarCount.
    /// </summary>
    public static void SetRequiredStarCount(int chapterIndex, int count)
    {
        PlayerPrefs.SetInt("RequiredStarCount" + chapterIndex, count);
    }
}
