/*
 * Keeps the player's progress in one PlayerStatistics object, which is serialized with
 * BinaryFormatter, Base64-encoded and stored in PlayerPrefs under "StageClearState". A single
 * persistent instance is created on demand, and it loads that data in Awake. The Save* methods
 * change the object and then call SaveData so the stored copy follows each change. Several of them
 * report achievements through GooglePlayServiceManager only when the local user is authenticated,
 * and they record the flag or count inside the success callback. Query methods work out the
 * furthest open pack, the furthest stage and the star total from the nested lists. Mission types
 * come from a JSON array, stage maps from an HTTP request backed by a local file and a resource,
 * and server save data from a JSON POST whose Base64 reply can be applied through OverwriteData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using MinimalJson;
using UnityEngine;
using UnityEngine.SocialPlatforms;

/// <summary>
/// Outer lists are indexed by pack and inner lists by stage. The two per-stage lists and
/// _chapterClearStateList gain one entry per pack together, so their counts stay equal.
/// </summary>
[Serializable]
public class PlayerStatistics
{
    public int _makePuppyBalloonCount = 0;
    public int _makeSnakeBalloonCount = 0;
    public int _makeElephantBalloonCount = 0;
    public int _makeButterflyBalloonCount = 0;
    public int _makeTuttleBalloonCount = 0;

    public bool _chapterOneStar240 = false;
    public bool _chapterTwoStar240 = false;
    public bool _chapterThreeStar240 = false;
    public bool _chapterFourStar240 = false;
    public bool _chapterFiveStar240 = false;

    public bool _isFirstCombo = false;
    public bool _isFirstMakeElephant = false;

    /// <summary>
    /// Indexed as [pack][stage]. Each inner list is sized from MenuSceneManager._chapterStageCount
    /// at the moment its pack is added.
    /// </summary>
    public List<List<bool>> _stageClearStateList = new List<List<bool>>();
    public List<List<int>> _stageStarStateList = new List<List<int>>();

    /// <summary>
    /// One entry per pack, true once that pack is open. Only pack 0 starts open, because new
    /// entries are added as (i == 0).
    /// </summary>
    public List<bool> _chapterClearStateList = new List<bool>();

    /// <summary>
    /// Three counters are created on first load, indexed by (int)ITEMTYPE - 1, so an item type with
    /// value 1 uses slot 0.
    /// </summary>
    public List<int> _items = new List<int>();
}

public class GameDataManager : MonoBehaviour
{
    /// <summary>
    /// Created lazily by GetSharedInstance and kept across scene loads.
    /// </summary>
    private static GameDataManager _sharedInstance = null;

    public delegate void VoidCallback();

    public delegate void ByteCallback(byte[] bytes);

    private VoidCallback _restoreCallback;


    /// <summary>
    /// Replaced with a new object by LoadData and OverwriteData after deserialization, so a
    /// reference taken earlier no longer points at the live data.
    /// </summary>
    public PlayerStatistics _playerStat = new PlayerStatistics();

    /// <summary>
    /// Holds one mission type per stage, in JSON array order, and is cleared before each refill.
    /// GetMainMissionData reads from it.
    /// </summary>
    public List<PublicEnums.MISSIONTYPE> _mainMissionData = new List<PublicEnums.MISSIONTYPE>();

    /// <summary>
    /// Endpoint used by LoadGameDataFromServer, together with the key below.
    /// </summary>
    private readonly string _serverUrl = "https://api.example/live";
    private readonly string _serverAppKey = "YOUR_APP_KEY";

    /// <summary>
    /// Holds the last map text produced by GetStageData. Callers should read it after
    /// stageLoadFinishCallback fires.
    /// </summary>
    public string _stageData;


    /// <summary>
    /// On the first call this creates a GameObject, adds the component and marks it
    /// DontDestroyOnLoad, so the same instance and its loaded data survive scene changes. Unity
    /// runs Awake during AddComponent, so the data is already loaded when this returns.
    /// </summary>
    public static GameDataManager GetSharedInstance()
    {
        if (_sharedInstance == null)
        {
            var gameDataManagerGameObject = new GameObject("GameDataManager");
            _sharedInstance = gameDataManagerGameObject.AddComponent<GameDataManager>();
            DontDestroyOnLoad(gameDataManagerGameObject);
        }

        return _sharedInstance;
    }

    private void Awake()
    {
        GameData._isLoadedData = true;
        LoadData();
    }

    public void SaveData()
    {
        // Serializes and stores the whole object on every call; nothing is saved incrementally.
        var binary = ObjectToByteArray(_playerStat);
        var string64 = Convert.ToBase64String(binary);

        PlayerPrefs.SetString("StageClearState", string64);
    }


    public void LoadData()
    {
        // A missing or empty key is treated as a first run and builds a fresh layout. For example,
        // if _chapterStageCount were {20, 20, 15}, three packs would get 20, 20 and 15 false/0
        // entries, and only pack 0 would be open.
        if (PlayerPrefs.GetString("StageClearState", string.Empty) == string.Empty)
        {
            //On First Load
            for (var i = 0; i < MenuSceneManager._chapterStageCount.Length; i++)
            {
                var isClearList = new List<bool>();
                var starScoreList = new List<int>();

                for (var j = 0; j < MenuSceneManager._chapterStageCount[i]; j++)
                {
                    isClearList.Add(false);
                    starScoreList.Add(0);
                }

                _playerStat._stageClearStateList.Add(isClearList);
                _playerStat._stageStarStateList.Add(starScoreList);
                _playerStat._chapterClearStateList.Add(i == 0);
            }

            // One zeroed counter per item slot, matching the (int)ITEMTYPE - 1 indexing used by
            // SaveGetItem and SaveUseItem.
            for (var i = 0; i < 3; i++)
            {
                _playerStat._items.Add(0);
            }
        }
        else
        {
            // Deserializes through PlayerStatisticsBinder. Malformed Base64 or a disallowed type
            // throws from here, and LoadData does not catch it.
            var playerData = Convert.FromBase64String(PlayerPrefs.GetString("StageClearState"));
            _playerStat = (PlayerStatistics) ByteArrayToObject(playerData);

            //pack count changed(add) then Set
            if (_playerStat._chapterClearStateList.Count < MenuSceneManager._chapterStageCount.Length)
            {
                var packCount = _playerStat._chapterClearStateList.Count;
                for (var i = packCount; i < MenuSceneManager._chapterStageCount.Length; i++)
                {
                    var isClearList = new List<bool>();
                    var starScoreList = new List<int>();

                    for (var j = 0; j < MenuSceneManager._chapterStageCount[i]; j++)
                    {
                        isClearList.Add(false);
                        starScoreList.Add(0);
                    }

                    _playerStat._stageClearStateList.Add(isClearList);
                    _playerStat._stageStarStateList.Add(starScoreList);
                    _playerStat._chapterClearStateList.Add(i == 0);
                }

                // Stores the extended layout right away, so the next load sees the full pack
                // count.
                SaveData();
            }
        }

        //Load Mission Data

        var missionAsset = Resources.Load("Data/mission") as TextAsset;
        // Mission data is read from the Resources asset Data/mission on every LoadData. Each array
        // element is an int cast to MISSIONTYPE.
        var jsondata = JsonArray.readFrom(missionAsset.text);

        // Clearing first keeps repeated loads from appending duplicate entries.
        _mainMissionData.Clear();
        for (var i = 0; i < jsondata.size(); i++)
        {
            _mainMissionData.Add((PublicEnums.MISSIONTYPE) jsondata[i].asInt());
        }
    }

    /// <summary>
    /// A first clear needs the pack to be open and, for any stage after the first, the previous
    /// stage to be cleared. If that check fails, nothing changes, although SaveData still runs. For
    /// a stage that is already cleared, only a higher star score is kept: with 2 stars stored, a
    /// new score of 3 replaces it, while a score of 1 changes nothing and skips saving. Indices are
    /// not bounds-checked, so an out-of-range pack or stage throws.
    /// </summary>
    public void SaveClearStage(int packIdx, int stageIdx, int starScore)
    {
        var isAlreadyClear = _playerStat._stageClearStateList[packIdx][stageIdx];

        if (!isAlreadyClear)
        {
            if (stageIdx > 0)
            {
                if (_playerStat._stageClearStateList[packIdx][stageIdx - 1] && _playerStat._chapterClearStateList[packIdx])
                {
                    _playerStat._stageClearStateList[packIdx][stageIdx] = true;
                    _playerStat._stageStarStateList[packIdx][stageIdx] = starScore;
                }
            }
            else
            {
                if (_playerStat._chapterClearStateList[packIdx])
                {
                    _playerStat._stageClearStateList[packIdx][stageIdx] = true;
                    _playerStat._stageStarStateList[packIdx][stageIdx] = starScore;
                }
            }

            SaveData();
        }
        else
        {
            if (_playerStat._stageStarStateList[packIdx][stageIdx] < starScore)
            {
                _playerStat._stageStarStateList[packIdx][stageIdx] = starScore;
                SaveData();
            }
        }
    }

    /// <summary>
    /// Item type values must stay between 1 and the number of slots (three after a first load),
    /// because the index is the type value minus one.
    /// </summary>
    public void SaveGetItem(PublicEnums.ITEMTYPE itemType, int count)
    {
        _playerStat._items[(int) itemType - 1] += count;
        SaveData();
    }

    /// <summary>
    /// Decrements and then clamps at zero, so using an item with a count of 0 leaves it at 0 (it is
    /// still saved).
    /// </summary>
    public void SaveUseItem(PublicEnums.ITEMTYPE itemType)
    {
        _playerStat._items[(int) itemType - 1]--;

        if (_playerStat._items[(int) itemType - 1] < 0)
        {
            _playerStat._items[(int) itemType - 1] = 0;
        }

        SaveData();
    }

    /// <summary>
    /// Pack packIdx opens only if pack packIdx - 1 is already open, so packIdx must be at least 1.
    /// After saving, it reports the unlock achievement, then refreshes whichever of the two UI
    /// controllers exists in the current scene.
    /// </summary>
    public void SaveOpenPack(int packIdx)
    {
        if (_playerStat._chapterClearStateList[packIdx - 1])
        {
            _playerStat._chapterClearStateList[packIdx] = true;
            SaveData();
            Debug.Log("OpenPack");
            // Reports the unlock achievement for this pack. That call returns at once if the user
            // is not authenticated.
            GetSharedInstance().SaveUnLockChapter(packIdx);

            if (StageUIController._sharedInstance != null)
            {
                StageUIController._sharedInstance.RefreshStageSelectUIAll(packIdx);
            }

            if (MenuSceneUIController._sharedInstance != null)
            {
                MenuSceneUIController._sharedInstance.SetUIByLoadedData();
            }
        }
        else
        {
            Debug.Log("Not Opened PrePack!!");
        }
    }

    /// <summary>
    /// Returns before doing anything unless the local user is authenticated, so balloon counts only
    /// grow while signed in. Blue maps to the elephant counter, Yellow to butterfly, Green to
    /// _makeTuttleBalloonCount, Red to puppy and Pink to snake. Each colour branch works the same
    /// way as the elephant one.
    /// </summary>
    public void SaveMakeBalloon(PublicEnums.BLOCKTYPE balloonType)
    {
        if (!Social.localUser.authenticated)
        {
            return;
        }

        if (balloonType == PublicEnums.BLOCKTYPE.Blue)
        {
            // Runs alongside the count logic below. Until a report succeeds and sets the flag,
            // every Blue balloon reports this achievement again.
            if (!_playerStat._isFirstMakeElephant)
            {
                GooglePlayServiceManager.GetSharedInstance().UnlockAchievement("YOUR_ACHIEVEMENT_FIRST_ELEPHANT_ID",
                    delegate
                    {
                        _playerStat._isFirstMakeElephant = true;
                        SaveData();
                        Debug.Log("Success Unlock [First Balloon]");
                    }, delegate { });
            }

            // The step that would reach exactly 1000 happens only inside the achievement success
            // callback. At 999, a failed report leaves the count at 999, so the next balloon tries
            // again. At 1000 the else branch still adds one, giving 1001, and from 1001 on the
            // count stops.
            if (_playerStat._makeElephantBalloonCount + 1 == 1000)
            {
                GooglePlayServiceManager.GetSharedInstance().UnlockAchievement("YOUR_ACHIEVEMENT_1000_ELEPHANT_ID",
                    delegate
                    {
                        _playerStat._makeElephantBalloonCount++;
                        SaveData();
                        Debug.Log("Success Unlock [Elephant Balloon]");
                    }, delegate { });
            }
            else if (_playerStat._makeElephantBalloonCount <= 1000)
            {
                _playerStat._makeElephantBalloonCount++;
                SaveData();
            }
        }
        else if (balloonType == PublicEnums.BLOCKTYPE.Yellow)
        {
            if (_playerStat._makeButterflyBalloonCount + 1 == 1000)
            {
                GooglePlayServiceManager.GetSharedInstance().UnlockAchievement("YOUR_ACHIEVEMENT_1000_BUTTERFLY_ID",
                    delegate
                    {
                        _playerStat._makeButterflyBalloonCount++;
                        SaveData();
                        Debug.Log("Success Unlock [Butterfly Balloon]");
                    }, delegate { });
            }
            else if (_playerStat._makeButterflyBalloonCount <= 1000)
            {
                _playerStat._makeButterflyBalloonCount++;
                SaveData();
            }
        }
        else if (balloonType == PublicEnums.BLOCKTYPE.Green)
        {
            if (_playerStat._makeTuttleBalloonCount + 1 == 1000)
            {
                GooglePlayServiceManager.GetSharedInstance().UnlockAchievement("YOUR_ACHIEVEMENT_1000_TUTTLE_ID",
                    delegate
                    {
                        _playerStat._makeTuttleBalloonCount++;
                        SaveData();
                        Debug.Log("Success Unlock [Tuttle Balloon]");
                    }, delegate { });
            }
            else if (_playerStat._makeTuttleBalloonCount <= 1000)
            {
                _playerStat._makeTuttleBalloonCount++;
                SaveData();
            }
        }
        else if (balloonType == PublicEnums.BLOCKTYPE.Red)
        {
            if (_playerStat._makePuppyBalloonCount + 1 == 1000)
            {
                GooglePlayServiceManager.GetSharedInstance().UnlockAchievement("YOUR_ACHIEVEMENT_1000_DOG_ID",
                    delegate
                    {
                        _playerStat._makePuppyBalloonCount++;
                        SaveData();
                        Debug.Log("Success Unlock [Puppy Balloon]");
                    }, delegate { });
            }
            else if (_playerStat._makePuppyBalloonCount <= 1000)
            {
                _playerStat._makePuppyBalloonCount++;
                SaveData();
            }
        }
        else if (balloonType == PublicEnums.BLOCKTYPE.Pink)
        {
            if (_playerStat._makeSnakeBalloonCount + 1 == 1000)
            {
                GooglePlayServiceManager.GetSharedInstance().UnlockAchievement("YOUR_ACHIEVEMENT_1000_SNAKE_ID",
                    delegate
                    {
                        _playerStat._makeSnakeBalloonCount++;
                        SaveData();
                        Debug.Log("Success Unlock [Snake Balloon]");
                    }, delegate { });
            }
            else if (_playerStat._makeSnakeBalloonCount <= 1000)
            {
                _playerStat._makeSnakeBalloonCount++;
                SaveData();
            }
        }
    }

    /// <summary>
    /// Pack indices 1 to 4 map to _chapterOneStar240 through _chapterFourStar240. Each flag is set
    /// only after a successful report, so an unlock keeps being reported until it succeeds. Any
    /// other index, or an unauthenticated user, does nothing.
    /// </summary>
    public void SaveUnLockChapter(int packIdx)
    {
        if (!Social.localUser.authenticated)
        {
            return;
        }

        if (packIdx == 1 && !_playerStat._chapterOneStar240)
        {
            GooglePlayServiceManager.GetSharedInstance().UnlockAchievement("YOUR_ACHIEVEMENT_2_UNLOCK_ID",
                delegate
                {
                    _playerStat._chapterOneStar240 = true;
                    SaveData();
                    Debug.Log("Success Unlock [Chapter 2 Unlock]");
                }, delegate { });
        }
        else if (packIdx == 2 && !_playerStat._chapterTwoStar240)
        {
            GooglePlayServiceManager.GetSharedInstance().UnlockAchievement("YOUR_ACHIEVEMENT_3_UNLOCK_ID",
                delegate
                {
                    _playerStat._chapterTwoStar240 = true;
                    SaveData();
                    Debug.Log("Success Unlock [Chapter 3 Unlock]");
                }, delegate { });
        }
        else if (packIdx == 3 && !_playerStat._chapterThreeStar240)
        {
            GooglePlayServiceManager.GetSharedInstance().UnlockAchievement("YOUR_ACHIEVEMENT_4_UNLOCK_ID",
                delegate
                {
                    _playerStat._chapterThreeStar240 = true;
                    SaveData();
                    Debug.Log("Success Unlock [Chapter 4 Unlock]");
                }, delegate { });
        }
        else if (packIdx == 4 && !_playerStat._chapterFourStar240)
        {
            GooglePlayServiceManager.GetSharedInstance().UnlockAchievement("YOUR_ACHIEVEMENT_5_UNLOCK_ID",
                delegate
                {
                    _playerStat._chapterFourStar240 = true;
                    SaveData();
                    Debug.Log("Success Unlock [Chapter 5 Unlock]");
                }, delegate { });
        }
    }

    /// <summary>
    /// Reports the first-combo achievement until a success callback sets _isFirstCombo. Once the
    /// flag is set, later combos return without reporting.
    /// </summary>
    public void SaveCombo()
    {
        if (!Social.localUser.authenticated)
        {
            return;
        }

        if (!_playerStat._isFirstCombo)
        {
            GooglePlayServiceManager.GetSharedInstance().UnlockAchievement("YOUR_ACHIEVEMENT_FIRST_COMBO_ID",
                delegate
                {
                    _playerStat._isFirstCombo = true;
                    SaveData();
                    Debug.Log("Success Unlock [Amazing Pop]");
                }, delegate { });
        }
    }

    /// <summary>
    /// Scans from the last pack backwards and returns the highest open pack index. If no pack is
    /// open or the list is empty, it returns 0.
    /// </summary>
    public int GetLastPackIdx()
    {
        var lastPackIdx = 0;
        for (var i = _playerStat._chapterClearStateList.Count - 1; i >= 0; i--)
        {
            if (_playerStat._chapterClearStateList[i])
            {
                lastPackIdx = i;
                break;
            }
        }

        return lastPackIdx;
    }

    /// <summary>
    /// Finds the highest open pack and counts how many of its stages, from the first, are cleared
    /// without a gap. That count is the index of the first uncleared stage.
    /// </summary>
    public int GetLastStageIdx()
    {
        var lastStageIdx = 0;
        for (var i = _playerStat._chapterClearStateList.Count - 1; i >= 0; i--)
        {
            if (_playerStat._chapterClearStateList[i])
            {
                var stageList = GetSharedInstance()._playerStat._stageClearStateList[i];
                for (var j = 0; j < stageList.Count; j++)
                {
                    if (!stageList[j])
                    {
                        break;
                    }

                    lastStageIdx = j + 1;
                }

                break;
            }
        }

        // Clamps the result to that pack's last stage. For example, with 20 stages all cleared the
        // count is 20, and since 20 < 21 it becomes 19. With only the first 5 cleared it stays 5.
        if (MenuSceneManager._chapterStageCount[GetLastPackIdx()] < lastStageIdx + 1)
        {
            lastStageIdx = MenuSceneManager._chapterStageCount[GetLastPackIdx()] - 1;
        }

        return lastStageIdx;
    }

    /// <summary>
    /// Counts leading cleared stages in the given pack without clamping, so it can equal the pack's
    /// stage count when every stage is cleared.
    /// </summary>
    public int GetLastStageIdxByPackIdx(int packIdx)
    {
        var lastStageIdx = 0;
        var stageList = GetSharedInstance()._playerStat._stageClearStateList[packIdx];
        for (var i = 0; i < stageList.Count; i++)
        {
            if (!stageList[i])
            {
                break;
            }

            lastStageIdx = i + 1;
        }

        return lastStageIdx;
    }

    /// <summary>
    /// Sums every stored star score across all packs. Uncleared stages hold 0 and add nothing.
    /// </summary>
    public int GetTotalStar()
    {
        var totalScore = 0;

        for (var i = 0; i < _playerStat._stageStarStateList.Count; i++)
        {
            for (var j = 0; j < _playerStat._stageStarStateList[i].Count; j++)
            {
                totalScore += _playerStat._stageStarStateList[i][j];
            }
        }

        return totalScore;
    }

    /// <summary>
    /// Maps a stage's mission type to a mission icon index; out-of-range stages and unlisted
    /// types give 0.
    /// </summary>
    public int GetMainMissionData(int stageIdx)
    {
        var missionIconIdx = 0;

        if (stageIdx < _mainMissionData.Count)
        {
            var type = _mainMissionData[stageIdx];
            if (type == PublicEnums.MISSIONTYPE.Blue ||
                type == PublicEnums.MISSIONTYPE.Green ||
                type == PublicEnums.MISSIONTYPE.Pink ||
                type == PublicEnums.MISSIONTYPE.Red ||
                type == PublicEnums.MISSIONTYPE.Yellow)
            {
                missionIconIdx = 0;
            }
            else if (type == PublicEnums.MISSIONTYPE.Cloud)
            {
                missionIconIdx = 1;
            }
            else if (type == PublicEnums.MISSIONTYPE.Rock)
            {
                missionIconIdx = 2;
            }
            else if (type == PublicEnums.MISSIONTYPE.RedFish ||
                     type == PublicEnums.MISSIONTYPE.PurpleFish)
            {
                missionIconIdx = 3;
            }
            else if (type == PublicEnums.MISSIONTYPE.NightSky)
            {
                missionIconIdx = 4;
            }
            else if (type == PublicEnums.MISSIONTYPE.Cart)
            {
                missionIconIdx = 5;
            }
            else if (type == PublicEnums.MISSIONTYPE.Eagle)
            {
                missionIconIdx = 6;
            }
            else if (type == PublicEnums.MISSIONTYPE.DarkCloud)
            {
                missionIconIdx = 7;
            }
            else if (type == PublicEnums.MISSIONTYPE.DarkCloudMaker)
            {
                missionIconIdx = 8;
            }
        }

        return missionIconIdx;
    }

    /// <summary>
    /// Coroutine that reads mission.json from StreamingAssets through a file URL. If the request
    /// reports an error, an empty string is passed to the parser. It clears and refills the same
    /// list as LoadData, so whichever load finishes last decides its contents.
    /// </summary>
    public IEnumerator LoadMainMissionData()
    {
        var data =
            new WWW("file:///" + Application.streamingAssetsPath + "/mission.json");
        var missionData = string.Empty;

        yield return data;
        if (string.IsNullOrEmpty(data.error))
        {
            missionData = data.text;
        }

        var jsondata = JsonArray.readFrom(missionData);

        _mainMissionData.Clear();
        for (var i = 0; i < jsondata.size(); i++)
        {
            _mainMissionData.Add((PublicEnums.MISSIONTYPE) jsondata[i].asInt());
        }
    }

    /// <summary>
    /// Replaces the player data with deserialized bytes (for example bytes decoded by
    /// LoadAsyncProtocol), adds any missing packs the same way LoadData does, and stores the result
    /// in PlayerPrefs.
    /// </summary>
    public void OverwriteData(byte[] loadedData)
    {
        _playerStat = (PlayerStatistics) ByteArrayToObject(loadedData);

        //pack count changed(add) then Set
        if (_playerStat._chapterClearStateList.Count < MenuSceneManager._chapterStageCount.Length)
        {
            var packCount = _playerStat._chapterClearStateList.Count;
            for (var i = packCount; i < MenuSceneManager._chapterStageCount.Length; i++)
            {
                var isClearList = new List<bool>();
                var starScoreList = new List<int>();

                for (var j = 0; j < MenuSceneManager._chapterStageCount[i]; j++)
                {
                    isClearList.Add(false);
                    starScoreList.Add(0);
                }

                _playerStat._stageClearStateList.Add(isClearList);
                _playerStat._stageStarStateList.Add(starScoreList);
                _playerStat._chapterClearStateList.Add(i == 0);
            }

            SaveData();
        }

        SaveData();
    }


    /// <summary>
    /// Serializes the whole object graph into bytes that ByteArrayToObject can read back.
    /// </summary>
    public byte[] ObjectToByteArray(object obj)
    {
        var binaryFormatter = new BinaryFormatter();
        using (var memoryStream = new MemoryStream())
        {
            binaryFormatter.Serialize(memoryStream, obj);
            return memoryStream.ToArray();
        }
    }

    /// <summary>
    /// The bytes are written into a stream and then the stream is rewound. Without the Seek, the
    /// position would sit at the end and Deserialize would have nothing to read.
    /// </summary>
    public object ByteArrayToObject(byte[] arrBytes)
    {
        using (var memoryStream = new MemoryStream())
        {
            var binaryFormatter = new BinaryFormatter();
            binaryFormatter.Binder = new PlayerStatisticsBinder();
            memoryStream.Write(arrBytes, 0, arrBytes.Length);
            memoryStream.Seek(0, SeekOrigin.Begin);
            return binaryFormatter.Deserialize(memoryStream);
        }
    }

    /// <summary>
    /// Resolves each serialized type name, first with its assembly name and then without it. A type
    /// that cannot be resolved, or that is not in the set, causes a SerializationException. The set
    /// holds PlayerStatistics, the list types it uses, and the arrays that List&lt;T&gt; keeps its
    /// items in.
    /// </summary>
    private sealed class PlayerStatisticsBinder : SerializationBinder
    {
        private static readonly HashSet<Type> AllowedTypes = new HashSet<Type>
        {
            typeof(PlayerStatistics),
            typeof(List<bool>), typeof(List<int>),
            typeof(List<List<bool>>), typeof(List<List<int>>),
            typeof(bool[]), typeof(int[]),
            typeof(List<bool>[]), typeof(List<int>[])
        };

        public override Type BindToType(string assemblyName, string typeName)
        {
            var type = Type.GetType(typeName + ", " + assemblyName) ?? Type.GetType(typeName);
            if (type == null || !AllowedTypes.Contains(type))
            {
                throw new SerializationException("Unexpected type in saved data: " + typeName);
            }

            return type;
        }
    }

    /// <summary>
    /// Builds a JSON body with appkey, username, order 0 and data, then POSTs it through
    /// AsyncProtocol as a coroutine. LoadGameDataFromServer sends order 1 to the same kind of
    /// endpoint.
    /// </summary>
    private void PostGameData(string url, string appKey, string userName, string gameData,
        VoidCallback successCallback, VoidCallback failedCallback)
    {
        // Appends the current second (0 to 59) as a query value, so repeated requests use varying
        // URLs.
        url = url + "?dnl=" + DateTime.Now.Second;

        var contents = new JsonObject();
        contents.add("appkey", appKey);
        contents.add("username", userName);
        contents.add("order", 0);
        contents.add("data", gameData);

        var headers = new Dictionary<string, string>();
        headers.Add("Content-Type", "text/json");
        headers.Add("Content-Length", contents.ToString().Length.ToString());
        headers.Add("Cache-Control", "no-store");

        // The body is the UTF-8 encoding of the same JSON text used for the header values.
        var requestData = System.Text.Encoding.UTF8.GetBytes(contents.ToString());
        StartCoroutine(AsyncProtocol(url, headers, requestData, successCallback, failedCallback));
    }

    private IEnumerator AsyncProtocol(string connectUrl, Dictionary<string, string> header, byte[] body,
        VoidCallback successCallback, VoidCallback failedCallback)
    {
        var www = new WWW(connectUrl, body, header);

        var progressTime = 0f;
        // Stops waiting after about 5 seconds; a request still unfinished then is reported as a
        // failure.
        while (!www.isDone && www.error == null && progressTime < 5f)
        {
            progressTime += Time.deltaTime;
            yield return 0;
        }

        // A request still unfinished after the wait and a finished request that reports an error
        // both count as failure. Each callback is optional and checked for null.
        if (!www.isDone || www.error != null)
        {
            Debug.LogError(www.error);
            if (failedCallback != null)
            {
                failedCallback();
            }
        }
        else
        {
            Debug.Log("GameData Save Success");
            if (successCallback != null)
            {
                successCallback();
            }
        }
    }

    /// <summary>
    /// Uses Social.localUser.id as the username on Android and iOS, and
    /// SystemInfo.deviceUniqueIdentifier on other platforms. The request is sent with order 1, and
    /// a successful reply reaches successCallback as decoded bytes, in the form OverwriteData
    /// takes.
    /// </summary>
    public void LoadGameDataFromServer(ByteCallback successCallback, VoidCallback failedCallback)
    {
        var url = _serverUrl;
        var appKey = _serverAppKey;

        url = url + "?dnl=" + DateTime.Now.Second;

        var contents = new JsonObject();
        contents.add("appkey", appKey);
        Debug.Log("Load Data User ID : " + Social.localUser.id);
        if (Application.platform == RuntimePlatform.Android)
        {
            contents.add("username", Social.localUser.id);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            contents.add("username", Social.localUser.id);
        }
        else
        {
            contents.add("username", SystemInfo.deviceUniqueIdentifier);
        }

        contents.add("order", 1);

        var headers = new Dictionary<string, string>();
        headers.Add("Content-Type", "text/json");
        headers.Add("Content-Length", contents.ToString().Length.ToString());
        headers.Add("Cache-Control", "no-store");

        var requestData = System.Text.Encoding.UTF8.GetBytes(contents.ToString());
        StartCoroutine(LoadAsyncProtocol(url, headers, requestData, successCallback, failedCallback));
    }

    /// <summary>
    /// Polls every frame for up to about 5 seconds, in the same way as AsyncProtocol. It then tells
    /// a missing-data reply apart from real data before decoding.
    /// </summary>
    private IEnumerator LoadAsyncProtocol(string connectUrl, Dictionary<string, string> header, byte[] body,
        ByteCallback successCallback, VoidCallback failedCallback)
    {
        var www = new WWW(connectUrl, body, header);

        var progressTime = 0f;
        while (!www.isDone && www.error == null && progressTime < 5f)
        {
            progressTime += Time.deltaTime;
            yield return 0;
        }

        if (!www.isDone || www.error != null)
        {
            Debug.LogError("Load Failed : " + www.error);
            if (failedCallback != null)
            {
                failedCallback();
            }
        }
        else
        {
            // Strips every double quote, so a JSON string reply such as "abc=" becomes abc=. The
            // bare text error, with or without quotes, means no stored data and goes to
            // failedCallback.
            var responseData = www.text.Replace("\"", string.Empty);
            if (responseData == "error")
            {
                Debug.Log("Not Found Data");
                if (failedCallback != null)
                {
                    failedCallback();
                }
            }
            else
            {
                Debug.Log("Load Success : " + responseData);
                if (successCallback != null)
                {
                    // Base64 decoding happens only when a success callback exists. Text that is
                    // not valid Base64 throws a FormatException inside the coroutine.
                    var loadedData = Convert.FromBase64String(responseData.Replace("\"", string.Empty));
                    successCallback(loadedData);
                }
            }
        }
    }

    /// <summary>
    /// Starts the fetch coroutine. The callback fires after _stageData is set, whether the text
    /// came from the network, the local file or the bundled resource.
    /// </summary>
    public void LoadStageData(int chapterIndex, int stageIndex, VoidCallback stageLoadFinishCallback)
    {
        StartCoroutine(GetStageData(chapterIndex, stageIndex, stageLoadFinishCallback));
    }

    private IEnumerator GetStageData(int chapterIndex, int stageIndex, VoidCallback stageLoadFinishCallback)
    {
        // The map number is chapterIndex * GameData._maxPackStage + stageIndex. If _maxPackStage
        // were 30, chapter 1 stage 4 would request map34.json.
        var path = "map" + (chapterIndex * GameData._maxPackStage + stageIndex) + ".json";
        Debug.Log(path);

        // Adds a random query value from 0 to 99 so that repeated requests use varying URLs.
        var www = new WWW(Path.Combine("http://maps.example", path) + "?a=" +
                          UnityEngine.Random.Range(0, 100));

        // If the countdown runs out, the loop breaks while the request is still unfinished, and
        // the code below falls back to the local copy.
        var timeout = 5.0f;
        while (!www.isDone)
        {
            if (timeout < 0)
            {
                Debug.Log("Get Map Data Timeout");
                break;
            }

            timeout -= Time.deltaTime;
            yield return null;
        }

        if (www.error != null)
        {
            Debug.Log("Get Map Data error : " + www.error);
        }

        // A successful download is written to persistent storage under the same map number. Any
        // other outcome reads that stored copy instead.
        if (www.error == null && www.isDone)
        {
            _stageData = www.text;
            Debug.Log("Get Map Data Success!");
            WriteFile(chapterIndex * GameData._maxPackStage + stageIndex, _stageData);
        }
        else
        {
            _stageData = ReadFile(chapterIndex * GameData._maxPackStage + stageIndex);
            Debug.Log(_stageData);
        }

        if (stageLoadFinishCallback != null)
        {
            stageLoadFinishCallback();
        }
    }

    /// <summary>
    /// FileMode.Create replaces any earlier copy. WriteLine writes the map text followed by a
    /// newline.
    /// </summary>
    private void WriteFile(int stageIndex, string mapData)
    {
        var path = Application.persistentDataPath + "/map" + stageIndex + ".json";

        var fs = new FileStream(path, FileMode.Create, FileAccess.Write);
        var sw = new StreamWriter(fs);
        sw.WriteLine(mapData);
        sw.Close();
        fs.Close();
    }

    /// <summary>
    /// Prefers the copy in persistentDataPath; when no file exists, it loads the Resources asset
    /// Data/map with the same number.
    /// </summary>
    private string ReadFile(int stageIndex)
    {
        var path = Application.persistentDataPath + "/map" + stageIndex + ".json";
        Debug.Log(path);

        var mapData = string.Empty;

        if (File.Exists(path))
        {
            var fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            var sr = new StreamReader(fs);
            // Reads back the single line that WriteFile wrote.
            mapData = sr.ReadLine();
            sr.Close();
            fs.Close();

            return mapData;
        }
        else
        {
            Debug.Log("Read Failed");
            var mapAsset = Resources.Load("Data/map" + stageIndex) as TextAsset;
            return mapAsset.text;
        }
    }
}
