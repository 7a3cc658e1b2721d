/*
 * Runs a single-scene app that connects to GameSparks, authenticates the device, loads matches,
 * tips and the player's saved combines, and lets the player spend tokens to generate a random
 * combine of tips. Start waits in turn for the SDK, for authentication and for both fetches, then
 * sorts tips into low, medium and high odd pools and sizes the match slider from them. Every
 * screen change sets appState and then calls UpdateCurrentScreen, which hides all screens and
 * enables one. Combine generation runs as a coroutine that uses the shared processing flag to wait
 * for each server callback before its next step. Failed fetches and failed combine-creation
 * requests end on the no-connection screen, which also stops all running coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameSparks.Api.Requests;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class AppManager : MonoBehaviour
{        
    /// <summary>
    /// Each value maps to one screen object enabled in UpdateCurrentScreen; for warning, the caller
    /// sets the text and button action before switching.
    /// </summary>
    private enum AppState
    {
        generate,       
        loading,        
        store,  
        showCombine, 
        myCombines,
        warning,
        popup,
        quit, 
        noDrawable,
        alreadyHave,
        noConnection
    }    

    /// <summary>
    /// Set only in the success callbacks of the two fetches; Start polls both and continues once
    /// they are true.
    /// </summary>
    private bool isDrawablesFetched;
    private bool isMyCombinesFetched;
    
    /// <summary>
    /// Local copy of the server balance, lowered at once by ReduceToken and then overwritten by the
    /// GetToken response.
    /// </summary>
    private int tokenAmount;

    /// <summary>
    /// Busy flag shared with GenerateCombineEnum: set true before the id requests and the combine
    /// upload, and cleared in their success callbacks or in FetchCombines, so WaitWhile(() =&gt;
    /// processing) holds the coroutine until the matching reply arrives.
    /// </summary>
    private bool processing;

    //UI
    [Header("Sliders")]
    public Slider matchSlider;
    public Slider oddSlider;    
    [Header("Texts")]
    public TextMeshProUGUI GenerateText;
    public TextMeshProUGUI MatchNumberText;
    public TextMeshProUGUI OddRangeText;

    /// <summary>
    /// Holds the match count and odd range (1 low, 2 medium, 3 high) read from the sliders when a
    /// combine is generated.
    /// </summary>
    private CombineToCreate combineToCreate;
    private UCombine CombineToSend;

    private AudioSource audio;

    /// <summary>
    /// Tip ids chosen for the combine being generated; cleared at the start of each generation.
    /// </summary>
    private List<int> tempTipIDList = new List<int>();

    /// <summary>
    /// Odd-range pools built by LimitTipCounts; the ranges overlap, so one tip can sit in two
    /// pools.
    /// </summary>
    private List<UTip> lowTipsList = new List<UTip>();
    private List<UTip> mediumTipsList = new List<UTip>();
    private List<UTip> highTipsList = new List<UTip>();

    private int combineID;

    private GameSparksManager manager;

    [Header("Screens")]
    public GameObject NoDrawableGO;
    public GameObject LoadingGO;
    public GameObject GenerateGO;
    public GameObject StoreGO;
    public GameObject ShowCombineGO;
    public GameObject MyCombinesGO;
    public GameObject WarningGO;
    public GameObject PopupGO;
    public GameObject AlreadyGO;
    public GameObject NoConnectionGO;

    [Header("Main Elements")]
    public TextMeshProUGUI InfoText;
    public TextMeshProUGUI TokenAmountText;
    
    [Header("Warning Screen Elements")]
    public TextMeshProUGUI WarningInfoText;
    public TextMeshProUGUI WarningButtonText;

    [Header("Buttons")]
    public Button myCombinesBTN;
    public Button createCombineBTN;
    public Button buyTokenBTN;
    public Button buyTokenBTN2;
    public Button warningBTN;

    [Header("MyCombines")]    
    public Transform myCombinesParent;
    public GameObject CombinePrefab;

    [Header("Colors")]
    public Color NormalButtonColor;
    public Color PressedButtonColor;

    [Header("LoadingScreen")]
    public int loadingIndex;
    public TextMeshProUGUI loadingInfoText;
    public GameObject loadingAppIcon;
    public GameObject loadingGearIcon;

    /// <summary>
    /// The copy lists are working sets that PickTipsForRange removes from, so the pools themselves
    /// survive every generation unchanged.
    /// </summary>
    private List<UMatch> fetchedMatches = new List<UMatch>();
    private List<UTip> fetchedTips = new List<UTip>();
    private List<UCombine> fetchedCombines = new List<UCombine>();
    private List<UTip> copyLowTips = new List<UTip>();
    private List<UTip> copyMediumTips = new List<UTip>();
    private List<UTip> copyHighTips = new List<UTip>();

    /// <summary>
    /// Lookup by _id; entries go in through Dictionary.Add, which throws if two entries share an
    /// id.
    /// </summary>
    private Dictionary<int, UMatch> fetchedMatchesDict = new Dictionary<int, UMatch>();
    private Dictionary<int, UTip> fetchedTipsDict = new Dictionary<int, UTip>();
    private Dictionary<int, UCombine> fetchedCombinesDict = new Dictionary<int, UCombine>();

    private AppState appState;

    public Settings settings;

    /// <summary>
    /// Set by GenerateCombine from the match count and reused by the coroutine for the upload and
    /// the local deduction.
    /// </summary>
    private int tokenCost;

    public GameObject quitPopUp;

    [Header("Combine Prefabs")]
    public GameObject matchPrefab;
    public GameObject totalOddsPrefab;
    public GameObject showCombineContentParent;

    /// <summary>
    /// Number of distinct matches with at least one tip in each pool, capped at 15; becomes
    /// matchSlider.maxValue for the selected range.
    /// </summary>
    private int lowLimit;
    private int mediumLimit;
    private int highLimit;
    

    /// <summary>
    /// Runs as a coroutine so it can wait across frames; CallInits must come first because it
    /// assigns the AudioSource used on the next line.
    /// </summary>
    IEnumerator Start()
    {   
        //Set Reference
        manager = GameObject.FindGameObjectWithTag("Manager").GetComponent<GameSparksManager>();     

        CallInits();

        // Muted during startup so no button sound plays until loading is done; the volume is
        // restored on the last line.
        audio.volume = 0;

        // Redraws the connecting screen every frame until the GameSparks SDK reports itself
        // available.
        while (!GameSparks.Core.GS.Available)
        {   
            loadingIndex = 3;

            appState = AppState.loading;
            UpdateCurrentScreen();

            yield return null;
        }

        createCombineBTN.GetComponent<Image>().color = PressedButtonColor;

        manager.AuthenticateDevice();

        // Waits on the static flag in GameSparksManager before any request that needs a signed-in
        // player.
        while(!GameSparksManager.authenticated)
        {
            yield return null;
        }
         
        // The three requests run side by side; only the two fetches are waited on, and the balance
        // fills in whenever its reply comes.
        GetTokenAmount();        

        FetchDrawables();
        FetchCombines();

        while(!isDrawablesFetched || !isMyCombinesFetched)
        {
            yield return null;
        }

        // Must run after the tips arrive and before _OnOddValueChanged, which copies the computed
        // limits into the slider maximum.
        LimitTipCounts();

        _OnOddValueChanged();        

        // Reached only after both fetches succeed, since a failed fetch leaves its flag false and
        // NoConnectionWarning stops this coroutine.
        if (fetchedTips.Count > 0)
        {
            appState = AppState.generate;
            UpdateCurrentScreen();
        }
        else
        {
            appState = AppState.noDrawable;
            UpdateCurrentScreen();
        }

        audio.volume = 1;
    }

    /// <summary>
    /// Lowers the shown balance at once, then asks the server for the real value, which replaces
    /// it; for example 5 tokens and a cost of 2 show 3 straight away.
    /// </summary>
    public void ReduceToken(int cost)
    {
        tokenAmount -= cost;
        TokenAmountText.text = tokenAmount.ToString();        

        GetTokenAmount();
    }

    /// <summary>
    /// Sends the AddToken event with the amount and, on success, refreshes the balance from the
    /// server instead of adding it locally.
    /// </summary>
    public void AddToken(int amount)
    {
        appState = AppState.loading;
        UpdateCurrentScreen();

        new LogEventRequest().SetEventKey("AddToken").SetEventAttribute("AMOUNT", amount).Send((response) =>
        {   
            if (!response.HasErrors)
            {
                appState = AppState.generate;
                UpdateCurrentScreen();

                GetTokenAmount();
            }
        });
    }

    /// <summary>
    /// Reads "token" from the event's script data; a null value counts as 0, and Convert.ToInt16
    /// limits the balance to -32768..32767, throwing OverflowException beyond that.
    /// </summary>
    public void GetTokenAmount()
    {
        new LogEventRequest().SetEventKey("GetToken").Send((response) =>
        {
            if (!response.HasErrors)
            {
                if (response.ScriptData.BaseData["token"] != null)
                {
                    tokenAmount = System.Convert.ToInt16(response.ScriptData.BaseData["token"].ToString());                    
                }
                else
                {
                    tokenAmount = 0;
                }

                TokenAmountText.text = tokenAmount.ToString();
            }
        });
    }

    /// <summary>
    /// Parses each match and tip JSON with JsonUtility, then sets _id and datetime from the raw
    /// data, because JsonUtility cannot fill a DateTime; date and time strings are formatted as
    /// "dd.MM.yyyy" and "HH:mm".
    /// </summary>
    private void FetchDrawables()
    {                     

        new LogEventRequest().SetEventKey("FetchDrawables").Send((response) =>
        {
            if (!response.HasErrors)
            {
                List<GameSparks.Core.GSData> matches = response.ScriptData.GetGSDataList("matches");

                for (int i = 0; i < matches.Count; i++)
                {
                    var match = JsonUtility.FromJson<UMatch>(matches[i].JSON);

                    // Convert.ToInt16 limits ids to the Int16 range.
                    match._id = System.Convert.ToInt16(matches[i].BaseData["_id"]);
                    match.datetime = System.Convert.ToDateTime(matches[i].BaseData["datetime"].ToString());
                    match.date = match.datetime.ToString("dd.MM.yyyy");
                    match.time = match.datetime.ToString("HH:mm");

                    fetchedMatches.Add(match);
                    fetchedMatchesDict.Add(match._id, match);
                }                

                List<GameSparks.Core.GSData> tips = response.ScriptData.GetGSDataList("tips");

                for(int i = 0; i < tips.Count; i++)
                {
                    var tip = JsonUtility.FromJson<UTip>(tips[i].JSON);

                    tip._id = System.Convert.ToInt16(tips[i].BaseData["_id"]);                    

                    fetchedTips.Add(tip);
                    fetchedTipsDict.Add(tip._id, tip);
                }                

                // Set even when no tips arrived, so Start still continues and shows the
                // no-drawable screen.
                isDrawablesFetched = true;

                if (fetchedTips.Count <= 0)
                {
                    NoDrawableWarning();
                }
            }
            else
            {
                NoConnectionWarning();
            }
        });
    }

    public void NoDrawableWarning()
    {
        appState = AppState.noDrawable;
        UpdateCurrentScreen();
    }

    /// <summary>
    /// StopAllCoroutines ends Start's wait loops and any running GenerateCombineEnum, so no later
    /// step overwrites this screen.
    /// </summary>
    private void NoConnectionWarning()
    {
        StopAllCoroutines();

        appState = AppState.noConnection;
        UpdateCurrentScreen();
    }

    /// <summary>
    /// Both collections are cleared before the request is sent, so they stay empty until the reply
    /// arrives; the callback also clears processing, which GenerateCombineEnum waits on after
    /// uploading.
    /// </summary>
    private void FetchCombines()
    {
        fetchedCombines.Clear();
        fetchedCombinesDict.Clear();

        new LogEventRequest().SetEventKey("FetchCombines").Send((response) =>
        {
            if (!response.HasErrors)
            {
                List<GameSparks.Core.GSData> combines = response.ScriptData.GetGSDataList("result");

                for (int i = 0; i < combines.Count; i++)
                {
                    // Each result entry wraps the combine under a nested "combine" object; its id
                    // comes from _idCombine when present, otherwise from _id.
                    GameSparks.Core.GSData combineData = (GameSparks.Core.GSData)combines[i].BaseData["combine"];

                    UCombine combine_ = JsonUtility.FromJson<UCombine>(combineData.JSON);      

                    if (combines[i].BaseData.ContainsKey("_idCombine"))            
                        combine_._idCombine = System.Convert.ToInt16(combines[i].BaseData["_idCombine"].ToString());
                    else
                        combine_._idCombine = System.Convert.ToInt16(combines[i].BaseData["_id"].ToString());                    

                    fetchedCombines.Add(combine_);
                    fetchedCombinesDict.Add(combine_._idCombine, combine_);
                }

                // The list is sorted by id, highest first, for display; the dictionary holds the
                // same objects and does not depend on the order.
                fetchedCombines = fetchedCombines.OrderByDescending(o => o._idCombine).ToList();
                isMyCombinesFetched = true;

                processing = false;
            }
            else
            {
                NoConnectionWarning();
            }
        });
    }

    /// <summary>
    /// InitVariables must run before Start touches the AudioSource.
    /// </summary>
    private void CallInits()
    {
        InitScreen();
        InitButtons();
        InitVariables();
    }

    private void InitScreen()
    {   
        // Index 3 selects the app icon and the connecting text when UpdateCurrentScreen draws the
        // loading screen.
        loadingIndex = 3;

        loadingInfoText.text = "Connecting to Server...";

        appState = AppState.loading;
        UpdateCurrentScreen();
    }

    /// <summary>
    /// Each navigation listener plays the click, resets the three main button colours, highlights
    /// its own button and switches the screen; the second store button highlights buyTokenBTN.
    /// </summary>
    private void InitButtons()
    {
        myCombinesBTN.onClick.AddListener(() =>
        {
            ButtonSound();

            ResetButtonColors();
            myCombinesBTN.GetComponent<Image>().color = PressedButtonColor;

            appState = AppState.myCombines;
            UpdateCurrentScreen();
        });

        createCombineBTN.onClick.AddListener(() =>
        {
            ButtonSound();

            ResetButtonColors();
            createCombineBTN.GetComponent<Image>().color = PressedButtonColor;

            // Switches to the generate screen only when tips exist; otherwise it shows the
            // no-drawable screen.
            if (fetchedTips.Count > 0)
            {
                appState = AppState.generate;
                UpdateCurrentScreen();
            }
            else
            {
                appState = AppState.noDrawable;
                UpdateCurrentScreen();
            }
        });

        buyTokenBTN.onClick.AddListener(() =>
        {
            ButtonSound();

            ResetButtonColors();
            buyTokenBTN.GetComponent<Image>().color = PressedButtonColor;

            appState = AppState.store;
            UpdateCurrentScreen();
        });

        buyTokenBTN2.onClick.AddListener(() =>
        {
            ButtonSound();

            ResetButtonColors();
            buyTokenBTN.GetComponent<Image>().color = PressedButtonColor;

            appState = AppState.store;
            UpdateCurrentScreen();
        });

        ResetButtonColors();
        createCombineBTN.GetComponent<Image>().color = PressedButtonColor;
    }

    private void InitVariables()
    {
        // The AudioSource must be on this same GameObject; ButtonSound uses it.
        audio = GetComponent<AudioSource>();
        combineToCreate = new CombineToCreate();

        // Defaults are one match in the low range until GenerateCombine reads the sliders.
        combineToCreate.matchNumber = 1;
        combineToCreate.oddRange = 1;
    }    

    /// <summary>
    /// Does the same as the createCombineBTN listener, as a public method.
    /// </summary>
    public void CreateCombineButton()
    {
        ButtonSound();

        ResetButtonColors();
        createCombineBTN.GetComponent<Image>().color = PressedButtonColor;

        if (fetchedTips.Count > 0)
        {
            appState = AppState.generate;
            UpdateCurrentScreen();
        }
        else
        {
            appState = AppState.noDrawable;
            UpdateCurrentScreen();
        }
    }

    /// <summary>
    /// Hides every screen and both loading icons, then enables only the screen for appState;
    /// changing appState does nothing visible until this runs.
    /// </summary>
    private void UpdateCurrentScreen()
    {
        DisableAllScreen();

        loadingAppIcon.SetActive(false);
        loadingGearIcon.SetActive(false);

        switch (appState)
        {
            case AppState.generate:
                GenerateGO.SetActive(true);
                InfoText.text = DateTime.Now.ToShortDateString();
                break;
            case AppState.loading:
                // Loading text and icon depend on loadingIndex: 0 generating, 1 disabling, 2
                // checking the connection, 3 connecting; any other value leaves the previous text.
                switch (loadingIndex)
                {
                    case 0:
                        loadingGearIcon.SetActive(true);
                        loadingInfoText.text = "Generating Combine...";
                        break;
                    case 1:
                        loadingGearIcon.SetActive(true);
                        loadingInfoText.text = "Disabing Combine...";
                        break;
                    case 2:
                        loadingGearIcon.SetActive(true);
                        loadingInfoText.text = "Checking Internet Connection...";
                        break;
                    case 3:
                        loadingAppIcon.SetActive(true);
                        loadingInfoText.text = "Connecting to Servers...";
                        break;
                    default:
                        break;
                }

                LoadingGO.SetActive(true);                
                InfoText.text = string.Empty;
                break;
            case AppState.store:
                StoreGO.SetActive(true);
                InfoText.text = "BUY TOKEN";
                break;
            case AppState.showCombine:
                ShowCombineGO.SetActive(true);
                InfoText.text = "COMBINE DETAILS";
                break;
            case AppState.myCombines:              
                // ShowMyCombines may switch appState to warning and redraw on its own; this check
                // stops the outer call from then enabling the list over the warning.
                ShowMyCombines();                
                if (appState != AppState.myCombines)
                    break;
                MyCombinesGO.SetActive(true);
                // Resets the list scroll to value 1, the top for a bottom-to-top scrollbar.
                myCombinesParent.parent.parent.GetComponent<ScrollRect>().verticalScrollbar.value = 1;
                InfoText.text = "MY COMBINES";
                break;
            case AppState.warning:                
                WarningGO.SetActive(true);
                break;            
            case AppState.popup:
                PopupGO.SetActive(true);
                break;
            case AppState.quit:
                quitPopUp.SetActive(true);
                break;
            case AppState.noDrawable:
                NoDrawableGO.SetActive(true);
                // Both children are hidden first so exactly one shows, chosen by
                // settings.NotificationStatus.
                NoDrawableGO.transform.GetChild(0).gameObject.SetActive(false);
                NoDrawableGO.transform.GetChild(1).gameObject.SetActive(false);
                if (settings.NotificationStatus)
                    NoDrawableGO.transform.GetChild(0).gameObject.SetActive(true);
                else
                    NoDrawableGO.transform.GetChild(1).gameObject.SetActive(true);
                break;
            case AppState.alreadyHave:
                AlreadyGO.SetActive(true);
                break;
            case AppState.noConnection:
                NoConnectionGO.SetActive(true);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Turns notifications on through Settings and then moves to the store screen.
    /// </summary>
    public void SetNotificationOn()
    {
        settings.SetNotificationOn();
        appState = AppState.store;
        UpdateCurrentScreen();
    }

    /// <summary>
    /// Lists all eleven screen objects, one for each AppState value.
    /// </summary>
    private void DisableAllScreen()
    {
        GenerateGO.SetActive(false);
        LoadingGO.SetActive(false);
        StoreGO.SetActive(false);
        ShowCombineGO.SetActive(false);
        MyCombinesGO.SetActive(false);
        WarningGO.SetActive(false);
        PopupGO.SetActive(false);
        quitPopUp.SetActive(false);
        NoDrawableGO.SetActive(false);
        AlreadyGO.SetActive(false);
        NoConnectionGO.SetActive(false);
    }

    /// <summary>
    /// Rebuilds the combine list from fetchedCombines, or shows a warning when there are none;
    /// Destroy is deferred to the end of the frame, so childCount stays fixed while the loop runs.
    /// </summary>
    private void ShowMyCombines()
    {
        for(int i = 0; i < myCombinesParent.childCount; i++)
        {
            Destroy(myCombinesParent.GetChild(i).gameObject);
        }

        if (fetchedCombines.Count == 0)
        {
            // With no combines, a zero balance points the warning button to the store, otherwise
            // to generate; RemoveAllListeners leaves the button with a single action.
            if (tokenAmount <= 0)
            {
                appState = AppState.warning;
                WarningInfoText.text = "You don't have any 'Token' to create a combine, go to Store to buy some.";
                WarningButtonText.text = "Store";
                warningBTN.onClick.RemoveAllListeners();
                warningBTN.onClick.AddListener(() =>
                {
                    appState = AppState.store;
                    UpdateCurrentScreen();
                });
                UpdateCurrentScreen();
            }
            else
            {
                appState = AppState.warning;
                WarningInfoText.text = "You don't have any combines to view. Generate a new combine now";
                WarningButtonText.text = "Generate";
                warningBTN.onClick.RemoveAllListeners();
                warningBTN.onClick.AddListener(() =>
                {
                    appState = AppState.generate;
                    UpdateCurrentScreen();
                });
                UpdateCurrentScreen();
            }
            
        }
        else
        {
            for (int i = 0; i < fetchedCombines.Count; i++)
            {
                Transform comb = Instantiate(CombinePrefab, myCombinesParent).GetComponent<Transform>();

                comb.localScale = Vector3.one;

                // The dictionary returns the same object as the list entry; rows follow the list's
                // highest-id-first order.
                UCombine combine = fetchedCombinesDict[fetchedCombines[i]._idCombine];

                // combine.datetime holds the latest match date that was set when the combine was
                // generated.
                comb.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = Convert.ToDateTime(combine.datetime).ToString("dd.MM.yyyy");

                // combine is declared inside the loop, so each closure keeps its own row's combine
                // and id.
                comb.GetChild(0).GetChild(1).GetComponent<Button>().onClick.AddListener(() =>
                {
                    DisableCombine(combine._idCombine);
                    ButtonSound();
                });

                // Font size shrinks with the digit count: above 999.99 it is 25, above 99.99 it is
                // 30, otherwise the prefab size; for example 154.30 gets 30.
                float totalOdd = Convert.ToSingle(combine.totalOdds);


                comb.GetChild(1).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = totalOdd.ToString("F2");

                if (totalOdd > 999.99f)
                {
                    comb.GetChild(1).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().fontSize = 25;
                }
                else if (totalOdd > 99.99f)
                {
                    comb.GetChild(1).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().fontSize = 30;
                }

                comb.GetChild(1).GetChild(1).GetComponent<TextMeshProUGUI>().text = combine.matches.Count.ToString() + " Matches";

                // Only range values 1–3 get a label; any other value keeps the prefab text.
                switch (combine.oddRange)
                {
                    case 1:
                        comb.GetChild(1).GetChild(2).GetComponent<TextMeshProUGUI>().text = "Low Odds";
                        break;
                    case 2:
                        comb.GetChild(1).GetChild(2).GetComponent<TextMeshProUGUI>().text = "Medium Odds";
                        break;
                    case 3:
                        comb.GetChild(1).GetChild(2).GetComponent<TextMeshProUGUI>().text = "High Odds";
                        break;
                    default:
                        break;
                }

                comb.GetChild(1).GetComponent<Button>().onClick.AddListener(() =>
                {
                    ButtonSound();
                    ShowCombine(combine._idCombine);
                });
            }
        }
    }
    
    /// <summary>
    /// Cost follows the match count: 1–5 matches cost 1 token, 6–10 cost 2, more cost 3, so 7
    /// matches cost 2; the label in _OnMatchValueChanged uses the same thresholds.
    /// </summary>
    public void GenerateCombine()
    {
        loadingIndex = 0;

        combineToCreate.matchNumber = (int)matchSlider.value;
        combineToCreate.oddRange = (int)oddSlider.value;

        

        if (combineToCreate.matchNumber <= 5)
            tokenCost = 1;
        else if (combineToCreate.matchNumber <= 10)
            tokenCost = 2;
        else
            tokenCost = 3;

        // Checks the local balance; the coroutine runs up to its first wait, including tip picking
        // and the id request, before the loading screen is drawn.
        if (tokenAmount >= tokenCost)
        {
            StartCoroutine(GenerateCombineEnum());

            appState = AppState.loading;
            UpdateCurrentScreen();
        }
        else
        {
            appState = AppState.warning;
            WarningInfoText.text = "You don't have any 'Token' to create a combine, go to Store to buy some.";
            WarningButtonText.text = "Store";
            warningBTN.onClick.RemoveAllListeners();
            warningBTN.onClick.AddListener(() =>
            {
                appState = AppState.store;
                UpdateCurrentScreen();
            });
            UpdateCurrentScreen();
        }
    }
    
    /// <summary>
    /// Steps in order: copy pools, pick tips, fetch and store the next id, reject a set already
    /// owned, build and upload the combine, then wait for the refetch and show it.
    /// </summary>
    private IEnumerator GenerateCombineEnum()
    {        
        List<Tip> newTipList = new List<Tip>();

        tempTipIDList.Clear();

        copyLowTips.Clear();
        copyMediumTips.Clear();
        copyHighTips.Clear();

        // Picking removes from these copies, so the pools stay complete for the next generation.
        for (int i = 0; i < lowTipsList.Count; i++)
            copyLowTips.Add(lowTipsList[i]);

        for (int i = 0; i < mediumTipsList.Count; i++)
            copyMediumTips.Add(mediumTipsList[i]);

        for (int i = 0; i < highTipsList.Count; i++)
            copyHighTips.Add(highTipsList[i]);

        PickTipsForRange();

        GetLastCombineID();

        // Resumes once the id callback clears processing; on failure NoConnectionWarning stops
        // this coroutine, so it never resumes.
        yield return new WaitWhile(() => processing);

        SetNewCombineID();

        yield return new WaitWhile(() => processing);

        // Existing combines and the new pick are compared as sorted id arrays, so order does not
        // matter: picks 12 and 5 sort to [5,12] and match an existing [5,12].
        List<int[]> currentCombines = new List<int[]>();

        for (int i = 0; i < fetchedCombines.Count; i++)
        {
            currentCombines.Add(new int[fetchedCombines[i].matches.Count]);

            for (int j = 0; j < fetchedCombines[i].matches.Count; j++)
            {
                currentCombines[i][j] = fetchedCombines[i].matches[j]._idTip;
            }

            System.Array.Sort(currentCombines[i]);
        }

        int[] tempTipIDArray = tempTipIDList.ToArray();
        System.Array.Sort(tempTipIDArray);

        for (int i = 0; i < currentCombines.Count; i++)
        {
            if (tempTipIDArray.Length == currentCombines[i].Length && tempTipIDArray.SequenceEqual(currentCombines[i]))
            {                
                appState = AppState.alreadyHave;
                UpdateCurrentScreen();
                yield break;
            }
        }

        List<UTip> tempTipList = new List<UTip>();
        List<UMatch> tempMatchList = new List<UMatch>();

        // Maps each tip id to its tip and match; a tip whose _idMatch is missing from
        // fetchedMatchesDict throws KeyNotFoundException.
        for (int i = 0; i < tempTipIDList.Count; i++)
        {
            tempTipList.Add(fetchedTipsDict[tempTipIDList[i]]);
            tempMatchList.Add(fetchedMatchesDict[fetchedTipsDict[tempTipIDList[i]]._idMatch]);
        }

        UCombine combine = new UCombine(combineID, tempTipList, tempMatchList);

        combine.oddRange = combineToCreate.oddRange;

        List<DateTime> tempDateList = new List<DateTime>();

        for (int i = 0; i < combine.matches.Count; i++)
        {
            tempDateList.Add(Convert.ToDateTime(combine.matches[i].datetime));
        }

        // Sorts by calendar day, latest first; the stable sort keeps list order among same-day
        // matches, and the first entry's full DateTime becomes the combine date, so at least one
        // match is needed.
        tempDateList = tempDateList.OrderByDescending(o => o.Date).ToList();

        combine.datetime = tempDateList[0].ToString();        

        // Total odd is the product of the match odds; 1.5 × 2.0 × 1.2 gives 3.6, stored as "3.60".
        float totalOdd = 1;

        for (int i = 0; i < combine.matches.Count; i++)
        {
            totalOdd *= Convert.ToSingle(combine.matches[i].odd);
        }

        combine.totalOdds = totalOdd.ToString("F2");

        string jstr = JsonUtility.ToJson(combine, true);

        // Cleared only by FetchCombines' callback after the upload succeeds, so the final wait
        // covers both the upload and the refetch.
        processing = true;

        new LogEventRequest().SetEventKey("AddCombinev2")
                             .SetEventAttribute("ID", combineID)
                             .SetEventAttribute("COMBINE", jstr)
                             .SetEventAttribute("COST", tokenCost)
                             .Send((response) =>
                             {
                                 if (!response.HasErrors)
                                 {
                                     ReduceToken(tokenCost);
                                     FetchCombines();
                                 }
                                 else
                                 {
                                     NoConnectionWarning();
                                 }
                             });

        // The two Stats events are sent without waiting and with no response handling, using the
        // UTC day as "dd.MM.yyyy".
        DateTime dtime = DateTime.UtcNow;
        string dateStr_ = dtime.ToString("dd.MM.yyyy");

        new LogEventRequest()
            .SetEventKey("Stats")
            .SetEventAttribute("MATCH", (int)matchSlider.value)
            .SetEventAttribute("RANGE", combineToCreate.oddRange)
            .SetEventAttribute("DATE", dateStr_)
            .Send((response2) =>
            {
                
            });

        new LogEventRequest()
            .SetEventKey("Stats2")
            .SetEventAttribute("SPENTTOKEN", tokenCost)
            .SetEventAttribute("NEWTOKEN", 0)
            .SetEventAttribute("DATE", dateStr_)
            .Send((response2) =>
            {

            });

        yield return new WaitWhile(() => processing);

        // Looks up combineID in the refetched dictionary, so the server must return the new
        // combine under that id or the lookup throws.
        ShowCombine(combineID);
    }

    /// <summary>
    /// Escape on any screen other than generate, loading or no-connection, including the quit
    /// prompt, returns to generate; on generate it opens the quit prompt.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if(appState != AppState.generate && appState != AppState.loading && appState != AppState.noConnection)
            {
                appState = AppState.generate;
                UpdateCurrentScreen();
            }
            else if(appState == AppState.generate)
            {
                appState = AppState.quit;
                UpdateCurrentScreen();
            }
            else if(appState == AppState.quit)
            {
                appState = AppState.generate;
                UpdateCurrentScreen();
            }
        }
    }

    /// <summary>
    /// True quits the application; false goes back to the generate screen.
    /// </summary>
    public void QuitAnswer(bool val)
    {
        if (val)
            Application.Quit();
        else
        {
            appState = AppState.generate;
            UpdateCurrentScreen();
        }
    }

    /// <summary>
    /// Resets only the three main navigation buttons; callers then highlight the active one.
    /// </summary>
    private void ResetButtonColors()
    {
        myCombinesBTN.GetComponent<Image>().color = NormalButtonColor;
        createCombineBTN.GetComponent<Image>().color = NormalButtonColor;
        buyTokenBTN.GetComponent<Image>().color = NormalButtonColor;
    }

    /// <summary>
    /// Reads the first entry of the "combineID" list and adds one, so a stored 41 yields 42 for the
    /// new combine.
    /// </summary>
    private void GetLastCombineID()
    {
        processing = true;

        new LogEventRequest().SetEventKey("GetLastCombineID").Send((response) =>
        {
            if (!response.HasErrors)
            {
                List<GameSparks.Core.GSData> result = response.ScriptData.GetGSDataList("combineID");

                combineID = System.Convert.ToInt16(result[0].BaseData["combineID"]);
                combineID++;

                processing = false;
            }
            else
            {
                NoConnectionWarning();
            }
        });
    }

    /// <summary>
    /// Stores the incremented id on the server before the combine is uploaded.
    /// </summary>
    private void SetNewCombineID()
    {
        processing = true;

        new LogEventRequest().SetEventKey("SetCombineID").SetEventAttribute("ID", combineID).Send((response) =>
        {
            if (!response.HasErrors)
            {
                processing = false;
            }
            else
            {
                NoConnectionWarning();
            }
        });
    }

    /// <summary>
    /// Each round picks a random tip and removes every other tip of the same match, so a combine
    /// holds at most one tip per match; the slider maximum equals the distinct-match limit, so the
    /// pool does not run out.
    /// </summary>
    private void PickTipsForRange()
    {
        switch (combineToCreate.oddRange)
        {
            case 1:
                for (int i = 0; i < combineToCreate.matchNumber; i++)
                {
                    // Random.Range with ints excludes the maximum, so the index lies in
                    // 0..Count-1.
                    int tipIndex = UnityEngine.Random.Range(0, copyLowTips.Count);
                    tempTipIDList.Add(copyLowTips[tipIndex]._id);
                    int matchID = copyLowTips[tipIndex]._idMatch;
                    // Example: tips for matches 3, 3 and 7; picking one tip of match 3 removes the
                    // other, leaving only the match 7 tip.
                    copyLowTips.RemoveAt(tipIndex);

                    for(int j = 0; j < copyLowTips.Count; j++)
                    {
                        if(copyLowTips[j]._idMatch == matchID)
                        {
                            copyLowTips.RemoveAt(j);
                            // Stepping back after RemoveAt re-checks the element that shifted into
                            // slot j.
                            j--;
                        }
                    }
                }
                break;
            case 2:
                for (int i = 0; i < combineToCreate.matchNumber; i++)
                {
                    int tipIndex = UnityEngine.Random.Range(0, copyMediumTips.Count);
                    tempTipIDList.Add(copyMediumTips[tipIndex]._id);
                    int matchID = copyMediumTips[tipIndex]._idMatch;
                    copyMediumTips.RemoveAt(tipIndex);

                    for (int j = 0; j < copyMediumTips.Count; j++)
                    {
                        if (copyMediumTips[j]._idMatch == matchID)
                        {
                            copyMediumTips.RemoveAt(j);
                            j--;
                        }
                    }
                }
                break;
            case 3:
                for (int i = 0; i < combineToCreate.matchNumber; i++)
                {
                    int tipIndex = UnityEngine.Random.Range(0, copyHighTips.Count);
                    tempTipIDList.Add(copyHighTips[tipIndex]._id);
                    int matchID = copyHighTips[tipIndex]._idMatch;
                    copyHighTips.RemoveAt(tipIndex);

                    for (int j = 0; j < copyHighTips.Count; j++)
                    {
                        if (copyHighTips[j]._idMatch == matchID)
                        {
                            copyHighTips.RemoveAt(j);
                            j--;
                        }
                    }
                }
                break ;
            default:
                break;
        }        
    }

    /// <summary>
    /// Clears the detail rows and adds one row per match of the stored combine, then a total-odds
    /// row after them; no navigation button stays highlighted.
    /// </summary>
    private void ShowCombine(int id)
    {
        ResetButtonColors();

        for (int i = 0; i < showCombineContentParent.transform.childCount; i++)
        {
            Destroy(showCombineContentParent.transform.GetChild(i).gameObject);
        }

        for (int i = 0; i < fetchedCombinesDict[id].matches.Count; i++)
        {
            Transform tip = Instantiate(matchPrefab, showCombineContentParent.transform).GetComponent<Transform>();
            tip.localScale = Vector3.one;

            string flag_ = fetchedCombinesDict[id].matches[i].flag;

            // Uses Resources/Flags/<flag> when that sprite exists, otherwise
            // Resources/Flags/default.
            if (Resources.Load<Sprite>(@"Flags/" + flag_) != null)
            {
                tip.GetChild(0).GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>(@"Flags/" + flag_);
            }
            else
            {
                tip.GetChild(0).GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>(@"Flags/default");
            }

            tip.GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>().text = fetchedCombinesDict[id].matches[i].league;
            tip.GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>().text = Convert.ToDateTime(fetchedCombinesDict[id].matches[i].datetime).ToString("HH:mm");

            tip.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = fetchedCombinesDict[id].matches[i].home + " - " + fetchedCombinesDict[id].matches[i].away;
            tip.GetChild(1).GetChild(1).GetComponent<TextMeshProUGUI>().text = fetchedCombinesDict[id].matches[i].tip;
            tip.GetChild(1).GetChild(2).GetChild(0).GetComponent<TextMeshProUGUI>().text = Convert.ToSingle(fetchedCombinesDict[id].matches[i].odd).ToString("F2");

            tip.SetAsLastSibling();
        }

        Transform totalOdd_ = Instantiate(totalOddsPrefab, showCombineContentParent.transform).GetComponent<Transform>();
        totalOdd_.localScale = Vector3.one;
        totalOdd_.GetChild(0).GetComponent<TextMeshProUGUI>().text = "Total Odd : " + fetchedCombinesDict[id].totalOdds;

        showCombineContentParent.transform.parent.parent.GetComponent<ScrollRect>().verticalScrollbar.value = 1;

        appState = AppState.showCombine;
        UpdateCurrentScreen();
    }

    /// <summary>
    /// Buckets tips by odd: low ≤ 1.45, medium 1.35–2.2, high ≥ 2.0; the ranges overlap, so 1.40
    /// goes to low and medium and 2.1 to medium and high.
    /// </summary>
    private void LimitTipCounts()
    {
        lowTipsList = new List<UTip>();
        mediumTipsList = new List<UTip>();
        highTipsList = new List<UTip>();

        for(int i = 0; i < fetchedTips.Count; i++)
        {
            if (Convert.ToSingle(fetchedTips[i].odd) <= 1.45f)
            {
                lowTipsList.Add(fetchedTips[i]);
            }
            if (Convert.ToSingle(fetchedTips[i].odd) >= 1.35f && Convert.ToSingle(fetchedTips[i].odd) <= 2.2f)
            {
                mediumTipsList.Add(fetchedTips[i]);
            }
            if (Convert.ToSingle(fetchedTips[i].odd) >= 2f)
            {
                highTipsList.Add(fetchedTips[i]);
            }
        }

        // Sorting by match id puts tips of the same match next to each other, so counting changes
        // between neighbours gives the distinct-match count; ids 3,3,5,8,8 give 3.
        lowTipsList = lowTipsList.OrderBy(o => o._idMatch).ToList();
        mediumTipsList = mediumTipsList.OrderBy(o => o._idMatch).ToList();
        highTipsList = highTipsList.OrderBy(o => o._idMatch).ToList();

        // The counters start from their field values, which are zero when this runs once from
        // Start.
        for (int i = 0; i < lowTipsList.Count; i++)
        {
            if(i == 0)
            {
                lowLimit++;
            }
            else
            {
                if (lowTipsList[i]._idMatch != lowTipsList[i - 1]._idMatch)
                {
                    lowLimit++;
                }
            }
        }

        for (int i = 0; i < mediumTipsList.Count; i++)
        {
            if (i == 0)
            {
                mediumLimit++;
            }
            else
            {
                if (mediumTipsList[i]._idMatch != mediumTipsList[i - 1]._idMatch)
                {
                    mediumLimit++;
                }
            }
        }

        for (int i = 0; i < highTipsList.Count; i++)
        {
            if (i == 0)
            {
                highLimit++;
            }
            else
            {
                if (highTipsList[i]._idMatch != highTipsList[i - 1]._idMatch)
                {
                    highLimit++;
                }
            }
        }

        // Caps each limit at 15 matches, which becomes the largest slider value.
        lowLimit = Mathf.Clamp(lowLimit, 0, 15);
        mediumLimit = Mathf.Clamp(mediumLimit, 0, 15);
        highLimit = Mathf.Clamp(highLimit, 0, 15);
    }

    /// <summary>
    /// Holds the id of the combine waiting for the confirm popup, between DisableCombine and
    /// DisableAnswer.
    /// </summary>
    private int disableParam;

    private void DisableCombine(int idparam)
    {
        // Prepares the disabling text for the loading screen shown after the user confirms.
        loadingIndex = 1;

        disableParam = idparam;

        appState = AppState.popup;
        UpdateCurrentScreen();        
    }

    /// <summary>
    /// On confirmation it sends DisableCombine, and on success removes the entry from
    /// fetchedCombines (not from the dictionary) and redraws My Combines; declining returns to the
    /// list.
    /// </summary>
    public void DisableAnswer(bool val)
    {
        if (val)
        {
            appState = AppState.loading;
            UpdateCurrentScreen();

            new LogEventRequest().SetEventKey("DisableCombine").SetEventAttribute("ID", disableParam).Send((response) =>
            {
                if (!response.HasErrors)
                {
                    for (int i = 0; i < fetchedCombines.Count; i++)
                    {
                        if (fetchedCombines[i]._idCombine == disableParam)
                        {
                            fetchedCombines.RemoveAt(i);

                            appState = AppState.myCombines;
                            UpdateCurrentScreen();
                        }
                    }
                }
            });
        }
        else
        {
            appState = AppState.myCombines;
            UpdateCurrentScreen();            
        }
    }

    /// <summary>
    /// Shows singular "MATCH" only for 1 and sets the cost label with the same thresholds as
    /// GenerateCombine.
    /// </summary>
    public void _OnMatchValueChanged()
    {
        float value = matchSlider.value;

        if (value == 1)
            MatchNumberText.text = value.ToString() + " MATCH";
        else
            MatchNumberText.text = value.ToString() + " MATCHES";

        if (value <= 5)
            GenerateText.text = @"Generate Combine for 1 Token";
        else if (value <= 10)
            GenerateText.text = @"Generate Combine for 2 Tokens";
        else
            GenerateText.text = @"Generate Combine for 3 Tokens";
    }

    /// <summary>
    /// Sets the range label and caps matchSlider.maxValue at that pool's distinct-match limit;
    /// values other than 1–3 change nothing.
    /// </summary>
    public void _OnOddValueChanged()
    {
        float value = oddSlider.value;

        if (value == 1)
        {
            OddRangeText.text = "LOW ODDS";

            matchSlider.maxValue = lowLimit;
        }
        else if (value == 2)
        {
            OddRangeText.text = "MEDIUM ODDS";

            matchSlider.maxValue = mediumLimit;
        }
        else if (value == 3)
        {
            OddRangeText.text = "HIGH ODDS";

            matchSlider.maxValue = highLimit;
        }
    }

    /// <summary>
    /// Plays the AudioSource found on this object; it stays silent while Start keeps the volume at
    /// 0.
    /// </summary>
    public void ButtonSound()
    {
        audio.Play();
    }
}
