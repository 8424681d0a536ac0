/*
 * Edits map data files. Start builds a fixed 8 by 9 grid of editable cells under Canvas/Boards,
 * finds the form's input fields by object name and wires up the buttons. SaveData turns the
 * visible cells and the form text into one JSON file under the streaming assets folder. LoadData
 * reads such a file back, resizing the grid through ChangeBoardSize before InitBoard fills the
 * cells. The boards array, the current size in _boardX and _boardY, and the main mission index
 * chosen through the toggles are the state these methods share, and StartMapTest and
 * GoNewMenuScene pass control to other scenes through static fields in GameData.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;

using System.Collections;
using System.Collections.Generic;

using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class EditController : MonoBehaviour 
{
    /// <summary>
    /// Resources path of the prefab that is cloned once for each grid cell in Start.
    /// </summary>
    private const string boardPath = "Prefabs/EditBoard";
    private const string breachableBlockPath = "Prefabs/BreachableBlock";
    /// <summary>
    /// Cell spacing in canvas units: cells sit 80 apart horizontally and 60 apart vertically, both
    /// in Start and in ChangeBoardSize.
    /// </summary>
    private const int BlockSizeX = 80;
    private const int BlockSizeY = 60;
    /// <summary>
    /// Number of mission input fields and toggles, named InputMission0 to InputMission16; SaveData
    /// writes exactly this many mission values.
    /// </summary>
    private const int MaxMission = 17;

    /// <summary>
    /// The three edit modes, which ChangeType steps through in the order BoardEdit, BoardTypeEdit,
    /// BlockTypeEdit and then back to BoardEdit.
    /// </summary>
    public enum EDITERSTATE
    {
        BoardEdit,
        BoardTypeEdit,
        BlockTypeEdit
    };


    /// <summary>
    /// Holds the child named board of each cell, indexed [x, y]. Its parent carries the EditBoard
    /// component, and whether the child is active decides whether SaveData writes real types or
    /// "-1" for that cell.
    /// </summary>
    GameObject[,] boards = new GameObject[8,9];

    private InputField _inputFileName;
    private InputField _inputBoardX;
    private InputField _inputBoardY;
    private InputField _inputMapIdx;
    private InputField[] _inputMission = new InputField[MaxMission];
    private InputField _inputMove;
    private InputField[] _inputRatio = new InputField[7];
    private InputField _inputDropCards;
    private InputField _inputDropBoxs;
    private InputField[] _inputStar = new InputField[3];
    private UnityEngine.EventSystems.EventTrigger buttonTrigger;
    private GameObject buttonChangeState;
    
    /// <summary>
    /// Current grid size, 8 by 9 until ChangeBoardSize reads the X and Y fields. SaveData and
    /// InitBoard index boards up to these values, so they must stay within 8 and 9.
    /// </summary>
    private int _boardX = 8;
    private int _boardY = 9;

    /// <summary>
    /// Mission chosen through the toggles, taken from the number at the end of the toggle's parent
    /// name and saved as main_mission.
    /// </summary>
    private int _mainMissionIndex = 0;
    
    /// <summary>
    /// Set only by ChangeType, which keeps it in step with the label on the EditerState button.
    /// </summary>
    public EDITERSTATE state;

    private static EditController _instance;

    /// <summary>
    /// On the first call, finds the object named EditController and caches its component; later
    /// calls return the cached component.
    /// </summary>
    public static EditController GetInstance()
    {
        if(_instance == null)
        {
            _instance = GameObject.Find ("EditController").GetComponent<EditController>();
        }

        return _instance;
    }

    /// <summary>
    /// Reads main_mission from each map asset, Data/map1 through Data/map{max}, and writes the
    /// values in map order as a JSON array to Data/mission.json under Assets/Resources. A map
    /// without that key adds 0. Start calls this every time the scene opens.
    /// </summary>
    private void LogAllMainMissions(int min = 0, int max = 240)
    {

        MinimalJson.JsonArray dataList = new MinimalJson.JsonArray ();

        string filepath = "Data/map";
        for (int i = 0; i < max; ++i) 
        {
            // When i = 0 this loads Data/map1. Every map up to max must exist as a TextAsset,
            // because data.text is read without a null check.
            TextAsset data = Resources.Load(filepath + (i + 1).ToString()) as TextAsset;
            MinimalJson.JsonObject boardDatajson = MinimalJson.JsonObject.readFrom(data.text);
            int missionIndex = 0;
            if (boardDatajson.get ("main_mission") != null) 
            {
                missionIndex = boardDatajson.get ("main_mission").asInt();
            }
            dataList.add(missionIndex);
        }

        string missionFilePath = "Assets/Resources/Data/mission.json";
        
        // The old file is deleted first because FileMode.OpenOrCreate does not truncate, so
        // shorter new text would leave old bytes at the end.
        if(File.Exists(missionFilePath))
        {
            File.Delete(missionFilePath);
        }
        
        FileStream stream = new FileStream (missionFilePath, FileMode.OpenOrCreate);
        BinaryWriter writer = new BinaryWriter(stream);
        byte[] jsondata = Encoding.UTF8.GetBytes(dataList.ToString());
        // Write(byte[]) writes the raw UTF-8 bytes with no length prefix, so the file holds plain
        // JSON text.
        writer.Write(jsondata);
        
        writer.Flush();
        stream.Close();
        writer.Close();

        Debug.Log (dataList);
    }

    /// <summary>
    /// Hooks up each mission toggle so that switching it on records that toggle's mission number.
    /// </summary>
    private void InitToggleButtons()
    {
        for (int i = 0; i < MaxMission; ++i) 
        {
            string toggleName = "InputMission" + i + "/Toggle";
            var toggle = GameObject.Find (toggleName).GetComponent<Toggle> ();

            // toggle is declared inside the loop, so each listener captures its own toggle and not
            // the last one.
            toggle.onValueChanged.AddListener(
                (value) => {
                // The listener ignores the event value and reads isOn again. The parent name, such
                // as InputMission12, carries the index.
                this.OnToggleValueChanged(toggle.isOn, toggle.transform.parent.name);
            }
            );
        }
    }

    /// <summary>
    /// Turns one mission toggle on. When this changes its state, the listener added in
    /// InitToggleButtons stores the index in _mainMissionIndex.
    /// </summary>
    private void SetToggleOn(int index)
    {
        string toggleName = "InputMission" + index + "/Toggle";
        var toggle = GameObject.Find (toggleName).GetComponent<Toggle> ();
        toggle.isOn = true;
    }

    /// <summary>
    /// Only a toggle switching on changes the index; switching one off keeps the previous value.
    /// </summary>
    private void OnToggleValueChanged(bool on, string name)
    {
        if (on) 
        {
            var prefixLength = ("InputMission").Length;
            // For InputMission12, the text after the 12-character prefix is "12", which gives
            // index 12. If the suffix is not a number, TryParse sets the index to 0.
            if (int.TryParse (name.Substring (prefixLength), out _mainMissionIndex)) 
            {

            }
        }
    }
    
    // Use this for initialization
    void Start () 
    {
        LogAllMainMissions (0, 240);

        InitToggleButtons ();

        // Component Setting
        buttonChangeState = GameObject.Find("EditerState");
        // Pressing and then releasing the EditerState object moves to the next edit mode through
        // ChangeType.
        buttonTrigger = buttonChangeState.AddComponent<EventTrigger>();
        EventTrigger.Entry entryUp = new EventTrigger.Entry();
        entryUp.eventID = EventTriggerType.PointerUp;
        entryUp.callback.AddListener(
            (eventdata)=>{ this.ChangeType();}
        );
        buttonTrigger.triggers.Add(entryUp);

        // Form fields are found by object name, so renaming any of them in the scene makes its
        // lookup here fail.
        _inputFileName = GameObject.Find("InputField").GetComponent<InputField>();
        _inputBoardX = GameObject.Find("InputX").GetComponent<InputField>();
        _inputBoardY = GameObject.Find("InputY").GetComponent<InputField>();
        _inputMapIdx = GameObject.Find("InputMapIdx").GetComponent<InputField>();
        for(int i = 0; i < MaxMission; ++i)
        {
            string inputPath = "InputMission" + i;
            _inputMission[i] = GameObject.Find(inputPath).GetComponent<InputField>();
        }
        for(int i = 0; i < 7; ++i)
        {
            string inputPath = "InputRatio" + i;
            _inputRatio[i] = GameObject.Find(inputPath).GetComponent<InputField>();
        }
        for(int i = 0; i < 3; ++i)
        {
            string inputPath = "Star" + (i+1) + "/InputPercent";
            _inputStar[i] = GameObject.Find(inputPath).GetComponent<InputField>();
        }
        _inputMove = GameObject.Find("InputMoveCount").GetComponent<InputField>();

        _inputDropCards = GameObject.Find("InputDropCards").GetComponent<InputField>();
        _inputDropBoxs = GameObject.Find("InputDropBoxs").GetComponent<InputField>();

        // Instatiate Boards
        Transform boardTransform = GameObject.Find("Canvas/Boards").transform;
        UnityEngine.Object boardProto = Resources.Load(boardPath);
        // Starting offsets that centre the default 8 by 9 grid. Width 8 is even, so x starts at
        // -70 * 4 = -280; height 9 is odd, so y starts at 60 * 4 = 240. ChangeBoardSize gives the
        // same -280 and 240 for this size, so the cells span -280 to 280 and 240 to -240.
        float blockX = _boardX % 2 == 0 ? -70 * (_boardX / 2) : -BlockSizeX * (_boardX / 2);
        float blockY = _boardY % 2 == 0 ? 50 * (_boardY / 2) : BlockSizeY * (_boardY / 2);

        // All 72 cells are created whatever the size; ChangeBoardSize later hides the ones outside
        // the chosen size.
        for(int y = 0; y < 9; ++y)
        {
            for(int x = 0; x < 8; ++x)
            {
                // The name joins the two digits, so cell (3, 7) is named Board37.
                string name = "Board" + x + y;
                GameObject Newboard = Instantiate(boardProto) as GameObject;
                Newboard.transform.SetParent(boardTransform);
                Newboard.transform.localPosition = new Vector3(blockX + BlockSizeX * (float)x, blockY - BlockSizeY * (float)y);
                Newboard.transform.localScale = Vector3.one;
                Newboard.name = name;

                Newboard.AddComponent<EditBoard>();
                // Only the board child is stored; the EditBoard added above stays on its parent
                // and is reached elsewhere through transform.parent.
                boards[x, y] = Newboard.transform.FindChild("board").gameObject;
            }
        }

        // Set Button
        GameObject.Find("SaveButton").GetComponent<Button>().onClick.AddListener(() => { this.SaveData(); });
        // LoadData runs as a coroutine because it waits for the file request to finish.
        GameObject.Find("LoadButton").GetComponent<Button>().onClick.AddListener(() => { StartCoroutine(LoadData()); });
        GameObject.Find("ChangeButton").GetComponent<Button>().onClick.AddListener(() => { ChangeBoardSize(); });
        GameObject.Find("MapTestButton").GetComponent<Button>().onClick.AddListener(() => { StartMapTest(); });
        GameObject.Find("MenuSceneButton").GetComponent<Button>().onClick.AddListener(() => { GoNewMenuScene(); });
    }
    
    /// <summary>
    /// Builds the map JSON from the visible grid and the form, then writes it to {streaming
    /// assets}/{name}.json, using DefaultData when the name field is empty. Every mission, ratio,
    /// star and move field must hold an integer, because int.Parse throws on empty or non-numeric
    /// text.
    /// </summary>
    public void SaveData()
    {
        string directoryPath = string.Format("{0}", Application.streamingAssetsPath);
        string fileName = "DefaultData";
        if(!string.IsNullOrEmpty(_inputFileName.text))
        {
            fileName = _inputFileName.text;
        }
        string filePath = string.Format("{0}/{1}.json", directoryPath, fileName);

        // Deleted first for the same reason as in LogAllMainMissions: OpenOrCreate keeps old bytes
        // past the new end.
        if(File.Exists(filePath))
        {
            File.Delete(filePath);
        }
        
        //--- board data set ---//
        MinimalJson.JsonArray boardDataList = new MinimalJson.JsonArray ();
        // Cells are written in row-major order, y outer and x inner, so cell (x, y) lands at index
        // y * _boardX + x, the same index InitBoard reads back.
        for(int y = 0; y < _boardY; ++y)
        {
            for(int x = 0; x < _boardX; ++x)
            {
                // A hidden board child is saved as "-1" for both types, which InitBoard treats as
                // an empty cell.
                string blockTypeStr = boards[x, y].activeSelf ? boards[x, y].transform.parent.GetComponent<EditBoard>().GetBlockType() : "-1";
                string boardTypeStr = boards[x, y].activeSelf ? boards[x, y].transform.parent.GetComponent<EditBoard>().GetBoardType() : "-1";
                
                MinimalJson.JsonObject boardData = new MinimalJson.JsonObject();
                boardData.add("x", x);
                boardData.add("y", y);
                boardData.add("board_type", boardTypeStr);
                boardData.add("block_type", blockTypeStr);
                
                boardDataList.add(boardData);
            }
        }

        var boardSize = new MinimalJson.JsonObject ();
        boardSize.add ("x", _boardX);
        boardSize.add ("y", _boardY);
        
        //--- mission data set ---//
        MinimalJson.JsonArray missionDataList = new MinimalJson.JsonArray();
        for(int i = 0; i < MaxMission; ++i)
        {
            missionDataList.add(int.Parse(_inputMission[i].text));
        }

        //--- ratio data set ---//
        MinimalJson.JsonArray ratioDataList = new MinimalJson.JsonArray();
        for(int i = 0; i < 7; ++i)
        {
            ratioDataList.add(int.Parse(_inputRatio[i].text));
        }

        MinimalJson.JsonArray dropCardDataList = new MinimalJson.JsonArray ();
        if(!string.IsNullOrEmpty(_inputDropCards.text))
        {
            // Card ids are separated by "|": "3|5|7" becomes [3, 5, 7].
            string[] dropCards = _inputDropCards.text.Split('|');
            if(dropCards.Length > 0)
            {
                for(int j = 0; j < dropCards.Length; ++j)
                {
                    dropCardDataList.add(int.Parse(dropCards[j]));
                }
            }
        }
        
        // Box text is separated by "|". The first segment is a single number saved as
        // appeared_max, and each later segment is min, max and then pairs, separated by commas.
        MinimalJson.JsonArray dropBoxDataList = new MinimalJson.JsonArray();
        if(!string.IsNullOrEmpty(_inputDropBoxs.text))
        {
            string[] dropBoxs = _inputDropBoxs.text.Split('|');
            
            if(dropBoxs.Length > 0)
            {
                for(int j = 0; j < dropBoxs.Length; ++j)
                {
                    if(j != 0)
                    {
                        // For example, the segment "1,3,10,4,11,5" gives min 1, max 3 and boxList
                        // ["10|4", "11|5"]. Each segment needs an even number of fields, because k
                        // + 1 is read without a bounds check.
                        string[] dropBoxInfo = dropBoxs[j].Split(',');
                        var boxInfo = new MinimalJson.JsonObject();
                        boxInfo.add("min", int.Parse(dropBoxInfo[0]));
                        boxInfo.add("max", int.Parse(dropBoxInfo[1]));
                        var boxList = new MinimalJson.JsonArray();
                        
                        for(int k = 2; k < dropBoxInfo.Length; k += 2)
                        {
                            boxList.add(dropBoxInfo[k] + "|" + dropBoxInfo[k+1]);
                        }
                        boxInfo.add("boxList", boxList);
                        dropBoxDataList.add(boxInfo);
                    }
                    else
                    {
                        // For the text "2|1,3,10,4,11,5", the first entry is {appeared_max: 2},
                        // followed by the object built above.
                        var boxInfo = new MinimalJson.JsonObject();
                        boxInfo.add("appeared_max", int.Parse(dropBoxs[0]));
                        dropBoxDataList.add(boxInfo);
                    }
                }
            }
        }
         
        MinimalJson.JsonObject mapDataJson = new MinimalJson.JsonObject ();
        mapDataJson.add ("board", boardDataList);
        mapDataJson.add ("board_size", boardSize);
        mapDataJson.add ("mission", missionDataList);
        mapDataJson.add ("move_count", int.Parse(_inputMove.text));
        mapDataJson.add ("block_ratio", ratioDataList);
        mapDataJson.add ("drop_cards", dropCardDataList);
        mapDataJson.add ("drop_boxs", dropBoxDataList);
        mapDataJson.add ("star1", int.Parse(_inputStar[0].text));
        mapDataJson.add ("star2", int.Parse(_inputStar[1].text));
        mapDataJson.add ("star3", int.Parse(_inputStar[2].text));
        // This value comes from the toggles, not from a text field.
        mapDataJson.add ("main_mission", _mainMissionIndex);
        
        Debug.Log (mapDataJson.ToString());
        
        FileStream stream = new FileStream(filePath, FileMode.OpenOrCreate);
        BinaryWriter writer = new BinaryWriter(stream);
        byte[] jsondata = Encoding.UTF8.GetBytes(mapDataJson.ToString());
        writer.Write(jsondata);
        
        writer.Flush();
        stream.Close();
        writer.Close();
    }
    
    /// <summary>
    /// Reads the named map file (DefaultData when the field is empty) and fills the grid and every
    /// form field from it, reversing SaveData. Nothing happens when the file does not exist.
    /// </summary>
    public IEnumerator LoadData()
    {
        string directoryPath = string.Format("{0}", Application.streamingAssetsPath);
        string fileName = "DefaultData";
        if(!string.IsNullOrEmpty(_inputFileName.text))
        {
            fileName = _inputFileName.text;
        }
        string filePath = string.Format("{0}/{1}.json", directoryPath, fileName);
        
        if(File.Exists(filePath))
        {
            string mapData = string.Empty;
            WWW data = new WWW("file:///" + Application.streamingAssetsPath + "/"+ fileName + ".json");
            yield return data;
            
            if(string.IsNullOrEmpty(data.error))
            {
                mapData = data.text;
                Debug.Log(mapData);
            }

            MinimalJson.JsonObject jsondata = MinimalJson.JsonObject.readFrom (mapData);
            var boardSizeJson = MinimalJson.JsonObject.readFrom(jsondata.get("board_size").ToString());
            _inputBoardX.text = boardSizeJson.get("x").asInt().ToString();
            _inputBoardY.text = boardSizeJson.get("y").asInt().ToString();
            // The size must be applied before InitBoard, which uses _boardX and _boardY to index
            // the saved list and touches only cells inside them. With width 7, cell (2, 3) is
            // entry 3 * 7 + 2 = 23.
            ChangeBoardSize();
            
            MinimalJson.JsonArray stageDatajson = MinimalJson.JsonArray.readFrom(jsondata.get("board").ToString());
            InitBoard(stageDatajson);
            
            MinimalJson.JsonArray missionDatajson = MinimalJson.JsonArray.readFrom(jsondata.get("mission").ToString());
            // Loops over the saved count, which must not be more than the 17 mission fields.
            for(int i = 0; i < missionDatajson.size(); ++i)
            {
                _inputMission[i].text = missionDatajson[i].asInt().ToString();
            }
            
            MinimalJson.JsonArray ratioDatajson = MinimalJson.JsonArray.readFrom(jsondata.get("block_ratio").ToString());
            for(int i = 0; i < ratioDatajson.size(); ++i)
            {
                _inputRatio[i].text = ratioDatajson[i].asInt().ToString();
            }

            // Star values are read only when star1 is present, so a file without it leaves the
            // star fields as they were.
            if(jsondata.get("star1") != null)
            {
                for(int i = 0; i < 3; ++i)
                {
                    _inputStar[i].text = jsondata.get("star" + (i+1)).asInt().ToString();
                }
            }
            
            // Rebuilds the "|"-joined text that SaveData parses: [3, 5, 7] becomes "3|5|7".
            if(jsondata.get("drop_cards") != null)
            {
                MinimalJson.JsonArray dropCardJson = MinimalJson.JsonArray.readFrom(jsondata.get("drop_cards").ToString());
                _inputDropCards.text = string.Empty;
                for(int i = 0; i < dropCardJson.size(); ++i)
                {
                    if(i > 0)
                    {
                        _inputDropCards.text += "|";
                    }
                    _inputDropCards.text += dropCardJson[i].asInt().ToString();
                }
            }
            
            if(jsondata.get("drop_boxs") != null)
            {
                MinimalJson.JsonArray dropBoxJson = MinimalJson.JsonArray.readFrom(jsondata.get("drop_boxs").ToString());
                _inputDropBoxs.text = string.Empty;
                for(int i = 0; i < dropBoxJson.size(); ++i)
                {
                    if(i > 0)
                    {
                        _inputDropBoxs.text += "|";
                    }

                    // Reverses the save format: {min 1, max 3, boxList ["10|4", "11|5"]} becomes
                    // "1,3,10,4,11,5", with the "|" inside each pair turned back into ",".
                    if(i != 0)
                    {
                        MinimalJson.JsonObject dropBoxInfoJson = dropBoxJson[i].asObject();
                        _inputDropBoxs.text += dropBoxInfoJson.get("min").asInt().ToString() + ",";
                        _inputDropBoxs.text += dropBoxInfoJson.get("max").asInt().ToString() + ",";
                        MinimalJson.JsonArray boxListJson = dropBoxInfoJson.get("boxList").asArray();
                        for(int j = 0; j < boxListJson.size(); ++j)
                        {
                            if(j > 0)
                            {
                                _inputDropBoxs.text += ",";
                            }
                            _inputDropBoxs.text += boxListJson[j].asString().Replace('|', ',');
                        }
                    }
                    else
                    {
                        var boxInfo = dropBoxJson[i].asObject();
                        _inputDropBoxs.text += boxInfo.get("appeared_max").asInt().ToString();
                    }
                }
            }
            
            // move_count is read without a null check, so the file must contain it.
            _inputMove.text = jsondata.get("move_count").asInt().ToString();
            _inputFileName.text = fileName;

            // A file without main_mission selects toggle 0.
            var missionIndex = 0;
            if(jsondata.get("main_mission") != null)
            {
                missionIndex = jsondata.get("main_mission").asInt();
            }
            SetToggleOn(missionIndex);
        }
    }

    /// <summary>
    /// Reads the X and Y fields into the grid size, shows the cells inside it, hides the rest and
    /// centres the shown cells again. Does nothing when either field is empty; any other
    /// non-numeric text makes int.Parse throw.
    /// </summary>
    public void ChangeBoardSize()
    {
        if(string.IsNullOrEmpty(_inputBoardX.text) 
           || string.IsNullOrEmpty(_inputBoardY.text))
        {
            return;
        }

        _boardX = int.Parse(_inputBoardX.text);
        _boardY = int.Parse(_inputBoardY.text);

        // Even sizes shift by half a cell so the grid stays centred. Width 6 starts at -80 * 3 +
        // 40 = -200 and ends at 200, while width 5 starts at -160 and ends at 160. Height 4 starts
        // at 60 * 2 - 30 = 90 and ends at -90.
        int blockX = _boardX % 2 == 0 ? -BlockSizeX * (_boardX / 2) + 40 : -BlockSizeX * (_boardX / 2);
        int blockY = _boardY % 2 == 0 ? BlockSizeY * (_boardY / 2) - 30 : BlockSizeY * (_boardY / 2);

        // Walks all 72 cells, not only the new size, so cells left outside a smaller grid are
        // hidden.
        for(int y = 0; y < 9; ++y)
        {
            for(int x = 0; x < 8; ++x)
            {
                if(x >= _boardX || y >= _boardY)
                {
                    boards[x, y].SetActive(false);
                    boards[x, y].transform.parent.gameObject.SetActive(false);
                }
                else
                {
                    // Showing a cell again also shows a board child that InitBoard had hidden as
                    // empty; LoadData runs InitBoard after this, so that step hides it again.
                    boards[x, y].SetActive(true);
                    boards[x, y].transform.parent.gameObject.SetActive(true);
                    boards[x, y].transform.parent.localPosition = new Vector3(blockX + BlockSizeX * (float)x, blockY - BlockSizeY * (float)y);
                }
            }
        }
    }

    /// <summary>
    /// Applies a saved board list to the cells inside the current size, using entry y * _boardX + x
    /// for cell (x, y). The list must hold at least _boardX * _boardY entries.
    /// </summary>
    public void InitBoard(MinimalJson.JsonArray data)
    {
        for(int y = 0; y < _boardY; ++y)
        {
            for(int x = 0; x < _boardX; ++x)
            {
                string blockType = data[y * _boardX + x].asObject().get("block_type").asString();
                string boardType;
                // Entries without board_type use "0".
                if(data[y * _boardX + x].asObject().get("board_type") != null)
                {
                    boardType = data[y * _boardX + x].asObject().get("board_type").asString();
                }
                else
                {
                    boardType = "0";
                }

                // "-1" marks an empty cell: only the board child is hidden while its parent stays,
                // and SaveData then writes "-1" for it again.
                if(blockType == "-1")  
                {
                    boards[x, y].SetActive(false);
                }
                else
                {
                    boards[x, y].SetActive(true);
                    boards[x, y].transform.parent.GetComponent<EditBoard>().SetBlockType(blockType);
                    boards[x, y].transform.parent.GetComponent<EditBoard>().SetBoardType(boardType);
                }
            }
        }
    }

    /// <summary>
    /// Moves to the next edit mode based on the EditerState button's label, from Board to BoardType
    /// to BlockType and back, then tells every cell's EditBoard to switch, hidden cells included.
    /// If the label holds any other text, the mode stays the same but the cells are still told to
    /// switch.
    /// </summary>
    public void ChangeType()
    {
        Text text = buttonChangeState.transform.FindChild("Text").GetComponent<Text>();

        if(text.text == "Board")
        {
            text.text = "BoardType";
            state = EDITERSTATE.BoardTypeEdit;
        }
        else if(text.text == "BoardType")
        {
            text.text = "BlockType";
            state = EDITERSTATE.BlockTypeEdit;
        }
        else if(text.text == "BlockType")
        {
            text.text = "Board";
            state = EDITERSTATE.BoardEdit;
        }
        
        for(int y = 0; y < 9; ++y)
        {
            for(int x = 0; x < 8; ++x)
            {
                boards[x, y].transform.parent.GetComponent<EditBoard>().ChangeType();
            }
        }
    }
    
    /// <summary>
    /// Starts GameScene with the typed 1-based map number split into pack and stage; an empty field
    /// does nothing.
    /// </summary>
    public void StartMapTest()
    {
        if(!string.IsNullOrEmpty(_inputMapIdx.text))
        {
            int mapIdx = int.Parse(_inputMapIdx.text);
            // With _maxPackStage at 80, map 80 gives stage 80 in pack 0, and map 81 gives stage 1
            // in pack 1.
            GameData._selectedStageIndex = (mapIdx - 1) % GameData._maxPackStage + 1;
            
            GameData._selectedPackIndex = (mapIdx - 1) / GameData._maxPackStage;
            GameData._isMapEditer = true;
            SceneManager.LoadScene("GameScene");
        }
    }
    
    /// <summary>
    /// Sets the same editor flag as StartMapTest before loading NewMenuScene.
    /// </summary>
    public void GoNewMenuScene()
    {
        GameData._isMapEditer = true;
        SceneManager.LoadScene("NewMenuScene");
    }
}
