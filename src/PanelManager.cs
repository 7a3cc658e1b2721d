/*
 * Runs a Unity admin screen that adds matches, with their tips and odds, to a GameSparks backend
 * and edits the ones already stored there. On startup it waits for GS.Available and asks the
 * object tagged "Manager" to authenticate; every later send waits on
 * GameSparksManager.authenticated. Saving a new match validates the form's date and time, then
 * SendToServer runs a fixed chain of requests: read the last match id, add one, write it back, add
 * the match, then the same read, add one, write and add steps for each tip, and finally reload the
 * scene. Editing fetches the current matches and builds a row plus a tips container for each one,
 * with buttons that update the match, toggle its two flags, and load, add, save or delete tips.
 * Each coroutine waits with WaitWhile on a flag that the request callback clears only on success;
 * SendToServer, FetchMatches and UpdateTipsEnum share the processing field.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using GameSparks.Core;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class PanelManager : MonoBehaviour {

    /// <summary>
    /// Sets a 500x700 windowed resolution, hides the two sections and the error box until they are
    /// needed, and wires the two main buttons. tipPrefabs is created here because AddTipPrefab and
    /// SaveMatch use it without a null check.
    /// </summary>
    private void Awake()
    {
        Screen.SetResolution(500, 700, false);
        errorMessage.gameObject.SetActive(false);
        addMatchSection.gameObject.SetActive(false);
        editMatchesSection.gameObject.SetActive(false);

        addMatchBTN.onClick.AddListener(delegate { AddMatchButton(); });
        editMatchBTN.onClick.AddListener(delegate { EditMatchesButton(); });

        tipPrefabs = new List<GameObject>();

        StartCoroutine(InitGameSparks());
    }

    private void Update()
    {
        if(Input.GetKeyDown(KeyCode.Tab) && AddMatchInputFields.Count > 0)
        {
            // The index is static and is shared with the InputFieldID components, which set it
            // when a field is selected. Pressing Tab moves to the next field and wraps
            // back to 0 past the last one. The list is only filled by InitAddMatchInputFields, so
            // Tab does nothing before "Add match" is opened.
            AddMatchInputFieldIndex++;

            if(AddMatchInputFieldIndex == AddMatchInputFields.Count)
            {
                AddMatchInputFieldIndex = 0;
            }

            AddMatchInputFields[AddMatchInputFieldIndex].Select();
        }
    }

    /// <summary>
    /// Shows the loading panel, waits one frame, then polls every frame until GS.Available is true.
    /// Only after that does it ask the GameSparksManager on the object tagged "Manager" to
    /// authenticate, and then it hides the panel.
    /// </summary>
    IEnumerator InitGameSparks()
    {
        loading.SetActive(true);

        yield return null;
     
        while(GS.Available == false)
        {
            yield return null;
        }

        // Throws if no object carries the "Manager" tag or that object has no GameSparksManager,
        // and in that case the loading panel stays visible.
        GameObject.FindGameObjectWithTag("Manager").GetComponent<GameSparksManager>().AuthenticateDevice();
        loading.SetActive(false);
    }

    /// <summary>
    /// The main buttons stay disabled until the scene reloads, through SaveMatch or ResetScene, so
    /// only one section is in use at a time.
    /// </summary>
    void AddMatchButton()
    {
        addMatchSection.gameObject.SetActive(true);
        SetButtons(false);
        InitAddMatchInputFields();
    }

    /// <summary>
    /// Builds the Tab order for the add form. The form's first child holds six rows, and child 1 of
    /// each row is the InputField. Each field gets a fieldID equal to its list position, 0 to 5,
    /// which leaves lastAddedInputFieldIndex at 5 so that tip rows continue from 6.
    /// </summary>
    void InitAddMatchInputFields()
    {
        AddMatchInputFields = new List<InputField>();
        addMatchSection.transform.GetChild(0).GetChild(0).GetChild(1).GetComponent<InputField>().Select(); //first input of add match, in order to tab to another inputs only
        AddMatchInputFieldIndex = 0;

        // The six lookups go by child position, so reordering the rows in the hierarchy changes
        // the Tab order and the fieldIDs.
        AddMatchInputFields.Add(addMatchSection.transform.GetChild(0).GetChild(0).GetChild(1).GetComponent<InputField>());
        AddMatchInputFields.Add(addMatchSection.transform.GetChild(0).GetChild(1).GetChild(1).GetComponent<InputField>());
        AddMatchInputFields.Add(addMatchSection.transform.GetChild(0).GetChild(2).GetChild(1).GetComponent<InputField>());
        AddMatchInputFields.Add(addMatchSection.transform.GetChild(0).GetChild(3).GetChild(1).GetComponent<InputField>());
        AddMatchInputFields.Add(addMatchSection.transform.GetChild(0).GetChild(4).GetChild(1).GetComponent<InputField>());
        AddMatchInputFields.Add(addMatchSection.transform.GetChild(0).GetChild(5).GetChild(1).GetComponent<InputField>());

        for(int i = 0; i < AddMatchInputFields.Count; i++)
        {
            lastAddedInputFieldIndex = i;
            // Each of these fields must already carry an InputFieldID, or this line throws because
            // GetComponent returns null.
            AddMatchInputFields[i].GetComponent<InputFieldID>().fieldID = lastAddedInputFieldIndex;
            
            EventTrigger trigger = AddMatchInputFields[i].gameObject.AddComponent<EventTrigger>();
            // The EventTrigger sits on the same GameObject as the field, so trigger.GetComponent
            // finds that field's InputFieldID. Its OnSelect then runs when the field is selected,
            // by click or by Tab.
            AddSelectListener(trigger, trigger.GetComponent<InputFieldID>().OnSelect);
        }
    }
    /// <summary>
    /// Starts the fetch before disabling the buttons. FetchMatches waits for authentication itself,
    /// so the section can be opened before login has finished.
    /// </summary>
    void EditMatchesButton()
    {
        editMatchesSection.gameObject.SetActive(true);
        StartCoroutine(FetchMatches());
        SetButtons(false);
    }

    /// <summary>
    /// The button is disabled while the tips toggle. Hiding re-enables it at once, but showing
    /// re-enables it only in the callback after the tips arrive, so a second click cannot start a
    /// second load. The flag is flipped before either branch runs, so it always holds the state
    /// being moved to.
    /// </summary>
    void ShowTips(Match m, Button b)
    {
        b.enabled = false;
        if(m.__isTipsShown)
        {
            m.__isTipsShown = !m.__isTipsShown;
            HideTipsOfMatch(m, b);
        }
        else
        {
            m.__isTipsShown = !m.__isTipsShown;
            StartCoroutine(ShowTipsOfMatch(m, b));
        }
    }

    /// <summary>
    /// Uses enabled rather than interactable, so the buttons stop reacting to clicks without
    /// changing how they look.
    /// </summary>
    void SetButtons(bool val)
    {
        addMatchBTN.enabled = val;
        editMatchBTN.enabled = val;
    }

    public GameObject TipPrefab;
    public RectTransform TipsParent;
    /// <summary>
    /// Holds the tip rows created by AddTipPrefab, in creation order. SaveMatch reads tips from it
    /// in that order.
    /// </summary>
    List<GameObject> tipPrefabs;

    /// <summary>
    /// Adds one tip row to the add form. Its tip field (child 0) and odd field (child 1) each get a
    /// new InputFieldID with the next fieldID and are appended to AddMatchInputFields, so Tab moves
    /// into them after the six fixed fields. For example, after InitAddMatchInputFields the first
    /// row gets ids 6 and 7 and the second gets 8 and 9.
    /// </summary>
    public void AddTipPrefab()
    {
        GameObject tipPrefab = Instantiate(TipPrefab, Vector3.one, Quaternion.identity, TipsParent);
        // Sets the local scale to 1 no matter what scale the parent has.
        tipPrefab.transform.localScale = Vector3.one;
        tipPrefab.transform.GetChild(0).gameObject.AddComponent<InputFieldID>();
        lastAddedInputFieldIndex++;
        tipPrefab.transform.GetChild(0).GetComponent<InputFieldID>().fieldID = lastAddedInputFieldIndex;
        // If this runs before InitAddMatchInputFields, the ids continue from whatever
        // lastAddedInputFieldIndex already holds.
        AddMatchInputFields.Add(tipPrefab.transform.GetChild(0).GetComponent<InputField>());

        EventTrigger trigger = tipPrefab.transform.GetChild(0).gameObject.AddComponent<EventTrigger>();
        AddSelectListener(trigger, trigger.GetComponent<InputFieldID>().OnSelect);

        tipPrefab.transform.GetChild(1).gameObject.AddComponent<InputFieldID>();
        lastAddedInputFieldIndex++;
        tipPrefab.transform.GetChild(1).GetComponent<InputFieldID>().fieldID = lastAddedInputFieldIndex;
        AddMatchInputFields.Add(tipPrefab.transform.GetChild(1).GetComponent<InputField>());

        trigger = tipPrefab.transform.GetChild(1).gameObject.AddComponent<EventTrigger>();
        AddSelectListener(trigger, trigger.GetComponent<InputFieldID>().OnSelect);

        tipPrefabs.Add(tipPrefab);
    }       


    /// <summary>
    /// Reads the add form and validates date and time before anything is sent. A bad date or time
    /// hides the loading panel, shows "Wrong date or time" and returns, so no request goes out.
    /// Otherwise SendToServer takes over.
    /// </summary>
    public void SaveMatch()
    {
        loading.SetActive(true);

        Match match = new Match();
        // Both this id and each tip's _idMatch and _id below are overwritten in SendToServer by
        // ids taken from the server.
        match._id = 1;
        match.flag = addMatchSection.GetChild(0).FindChild("Flag").GetChild(1).GetComponent<InputField>().text;
        match.league = addMatchSection.GetChild(0).FindChild("League").GetChild(1).GetComponent<InputField>().text;
        GetMatchDate(match);
        GetMatchTime(match);
        try
        {
            // Every parse failure lands in this catch: too short a string throws
            // IndexOutOfRangeException, non-digits throw FormatException and an impossible date
            // throws ArgumentOutOfRangeException.
            SetMatchDateTime(match);
        }
        catch (Exception)
        {
            loading.SetActive(false);
            ShowError("Wrong date or time");
            return;
        }
        match.home = addMatchSection.GetChild(0).FindChild("Home").GetChild(1).GetComponent<InputField>().text;
        match.away = addMatchSection.GetChild(0).FindChild("Away").GetChild(1).GetComponent<InputField>().text;

        List<Tip> tips = new List<Tip>();
        for(int i = 0; i < tipPrefabs.Count; i++)
        {
            Tip t = new Tip();
            // Child 0 of a tip row is the tip text and child 1 the odd. Both are sent as plain
            // text, with no check on the values.
            t.tip = tipPrefabs[i].transform.GetChild(0).GetComponent<InputField>().text;
            t.odd = tipPrefabs[i].transform.GetChild(1).GetComponent<InputField>().text;
            t._idMatch = match._id;
            t._id = i;

            tips.Add(t);
        }

        StartCoroutine(SendToServer(match, tips));
    }

    void GetMatchDate(Match m)
    {
        m.dateString = addMatchSection.GetChild(0).FindChild("Date").GetChild(1).GetComponent<InputField>().text;
    }

    void GetMatchTime(Match m)
    {
        m.timeString = addMatchSection.GetChild(0).FindChild("Time").GetChild(1).GetComponent<InputField>().text;
    }

    /// <summary>
    /// Parses by fixed position: date as dd?MM?yyyy and time as HH?mm, where the characters at date
    /// positions 2 and 5 and time position 2 are never checked. For example, "25/12/2024" and
    /// "18:30" give day 25, month 12, year 2024, hour 18 and minute 30. Longer strings work too,
    /// since characters past the read positions are ignored.
    /// </summary>
    void SetMatchDateTime(Match m)
    {
       // Convert.ToInt16 accepts a sign, so "-1/..." reads a negative day, which the DateTime
       // constructor then rejects.
       int d = Convert.ToInt16(m.dateString[0].ToString() + m.dateString[1].ToString()); // DAY
       int mo = Convert.ToInt16(m.dateString[3].ToString() + m.dateString[4].ToString()); // MONTH
       int y = Convert.ToInt16(m.dateString[6].ToString() + m.dateString[7].ToString() + m.dateString[8].ToString() + m.dateString[9].ToString()); // YEAR

       int h = Convert.ToInt16(m.timeString[0].ToString() + m.timeString[1].ToString()); // HOUR
       int min = Convert.ToInt16(m.timeString[3].ToString() + m.timeString[4].ToString()); // MINUTE

       // Throws ArgumentOutOfRangeException when the parsed parts are not a real date, for example
       // month 13 or day 31 in April. SaveMatch and UpdateMatchEnum catch it and show an error, so
       // the save or update stops before any request is sent.
       DateTime dt = new DateTime(y, mo, d, h, min, 0);
       m.datetime = dt;
    }

    /// <summary>
    /// Wait flag shared by SendToServer, FetchMatches and UpdateTipsEnum. Each step sets it to true
    /// before sending, and the callback clears it only on success. After an error it stays true, so
    /// the WaitWhile never ends and no later step runs.
    /// </summary>
    bool processing;
    Match match;
    List<Tip> tipList;
    /// <summary>
    /// Working ids that the callbacks fill in. Each is the server's last id plus one.
    /// </summary>
    int matchID, tipID;

    /// <summary>
    /// Sends the match and then its tips in strict order, each step waiting for the one before. For
    /// each id it reads the last stored value, adds one and writes that back before using it. For
    /// example, a stored last match id of 41 gives matchID 42, SetMatchID is sent 42, and the match
    /// and all its tips are saved with match id 42.
    /// </summary>
    IEnumerator SendToServer(Match m, List<Tip> ti)
    {
        // Kept in fields so that the callbacks and the later steps of the coroutine use the same
        // objects.
        match = m;
        tipList = ti;
        while(GameSparksManager.authenticated == false)
        {
            yield return null;
        }

        /************************************GET LAST MATCH ID************************************/
        processing = true; 
        new GameSparks.Api.Requests.LogEventRequest()
            .SetEventKey("GetLastMatchID")
            .Send((response) => {
                if(!response.HasErrors)
                {
                    var scriptData = response.ScriptData;
                    List<GSData> data = scriptData.GetGSDataList("matchID");

                    // Uses the first entry of the "matchID" list. An empty list throws here, and a
                    // value above 32767 makes Convert.ToInt16 throw OverflowException; either way
                    // processing stays set.
                    matchID = Convert.ToInt16(data[0].BaseData["matchID"]);
                    matchID++;
                    processing = false;
                }
                else
                {
                    ShowError("GetLastMatchID Error");
                }
            });

        yield return new WaitWhile(() => { return processing; });
        /************************************************************************************/

        /*************************SET THIS LAST MATCH ID ON TABLE********************************/
        processing = true;
        new GameSparks.Api.Requests.LogEventRequest()
            .SetEventKey("SetMatchID")
            .SetEventAttribute("ID", matchID)
            .Send((response) => {
                if (!response.HasErrors)
                {
                    processing = false;
                }
                else
                {
                    ShowError("GetLastMatchID Error");
                }
            });

        yield return new WaitWhile(() => { return processing; });
        /************************************************************************************/

        /********************SAVE MATCH**************************/
        processing = true;
        // The id from SetMatchID replaces the one SaveMatch set.
        match._id = matchID;
        new GameSparks.Api.Requests.LogEventRequest()
            .SetEventKey("AddMatch")
            .SetEventAttribute("ID", match._id)
            .SetEventAttribute("FLAG", match.flag)
            .SetEventAttribute("LEAGUE", match.league)
            .SetEventAttribute("HOME", match.home)
            .SetEventAttribute("AWAY", match.away)
            .SetEventAttribute("DATETIME", match.datetime.ToString())
            .Send((response) => {
                if (!response.HasErrors)
                {
                    processing = false;
                }
                else
                {
                    ShowError("AddMatch Error");
                }
            });

        yield return new WaitWhile(() => { return processing; });
        /***************************************************************/

        for(int i = 0; i < tipList.Count; i++)
        {
            // Each tip reserves its own id through the same read, add one and write steps. For
            // example, a stored last tip id of 7 gives ids 8, 9 and 10 to three tips in turn.
            processing = true;
            /********************************************GET LAST TIP ID**********************************************/
            new GameSparks.Api.Requests.LogEventRequest()
                .SetEventKey("GetLastTipID")
                .Send((response) => {
                    if (!response.HasErrors)
                    {
                        var scriptData = response.ScriptData;
                        List<GSData> data = scriptData.GetGSDataList("tipID");

                        tipID = Convert.ToInt16(data[0].BaseData["tipID"]);
                        tipID++;
                        processing = false;
                    }
                    else
                    {
                        ShowError("GetLastTipID Error");
                    }
                });

            yield return new WaitWhile(() => { return processing; });
            /**********************************************************************************************************/

            processing = true;
            /***********************************SET THIS LAST TIP ID ON TABLE**********************************/
            new GameSparks.Api.Requests.LogEventRequest()
                .SetEventKey("SetTipID")
                .SetEventAttribute("ID", tipID)
                .Send((response) => {
                    if (!response.HasErrors)
                    {
                        processing = false;
                    }
                    else
                    {
                        ShowError("Cant updated last tip id");
                    }
                });

            yield return new WaitWhile(() => { return processing; });
            /***************************************************************************************************/

            processing = true;
            /**********************************SAVING TIP****************************************************/
            tipList[i]._idMatch = matchID;
            // Ids are set just before sending, so tips that were never reached keep the values
            // SaveMatch gave them.
            tipList[i]._id = tipID;
            new GameSparks.Api.Requests.LogEventRequest()
            .SetEventKey("AddTip")
            .SetEventAttribute("ID", tipList[i]._id)
            .SetEventAttribute("IDMATCH", tipList[i]._idMatch)
            .SetEventAttribute("TIP", tipList[i].tip)
            .SetEventAttribute("ODD", tipList[i].odd)
            .Send((response) => {
                if (!response.HasErrors)
                {
                    processing = false;
                }
                else
                {
                    ShowError("AddTip Error");
                }
            });

            yield return new WaitWhile(() => { return processing; });
            /*********************************************************************************************/

        }

        // Reloading the active scene rebuilds this component and the UI from scratch. That clears
        // the form, the tip rows and the disabled main buttons.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        Debug.Log("match and tips added");
    }

    /// <summary>
    /// Same reload as at the end of SendToServer, without saving anything.
    /// </summary>
    public void ResetScene() { SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex); }

    public void ExitApp() { Application.Quit(); }

    List<Match> fetchedMatches;

    /// <summary>
    /// Loads the current matches and builds the edit list. For each match it adds a row and then a
    /// tips container under the same parent, so every match row is directly followed by its own
    /// tips container.
    /// </summary>
    IEnumerator FetchMatches()
    {
        while (GameSparksManager.authenticated == false)
            yield return null;

        // Starts a new list each time, but rows already built by an earlier call stay under
        // matchPrefabsParent.
        fetchedMatches = new List<Match>();
        processing = true;
        new GameSparks.Api.Requests.LogEventRequest()
            .SetEventKey("GetActualMatches")
            .Send((response) =>
            {
                if (!response.HasErrors)
                {
                    var scriptData = response.ScriptData;
                    List<GSData> data = scriptData.GetGSDataList("matches");

                    for(int i = 0; i < data.Count; i++)
                    {
                        Match m = new Match();
                        // Expects each entry to have _id, actual, drawable, away, home, flag,
                        // league and datetime. A missing key throws inside the callback, and
                        // processing is then never cleared.
                        m._id = Convert.ToInt16(data[i].BaseData["_id"]);
                        m.actual = Convert.ToInt16(data[i].BaseData["actual"]);
                        m.drawable = Convert.ToInt16(data[i].BaseData["drawable"]);
                        m.away = data[i].BaseData["away"].ToString();
                        m.home = data[i].BaseData["home"].ToString();
                        m.flag = data[i].BaseData["flag"].ToString();
                        m.league = data[i].BaseData["league"].ToString();
                        m.datetime = Convert.ToDateTime(data[i].BaseData["datetime"]);
                        // Writes the same layout that SetMatchDateTime parses, so a fetched match
                        // can be saved without editing its date or time.
                        m.dateString = m.datetime.ToString("dd/MM/yyyy");
                        m.timeString = m.datetime.ToString("HH:mm");

                        fetchedMatches.Add(m);
                    }

                    processing = false;
                }
                else
                {
                    ShowError("Fetch Matches failed");
                }  
            });

        yield return new WaitWhile(() => { return processing; });

        for (int i = 0; i < fetchedMatches.Count; i++)
        {
            Match fm = fetchedMatches[i];

            // Row layout by child index: 1 flag, 2 league, 3 home, 4 away, 5 drawable toggle, 6
            // actual toggle, 7 date, 8 time, 9 update button, 10 tips button.
            Transform childMatch = Instantiate(matchPrefab, matchPrefabsParent).GetComponent<Transform>();
            childMatch.localScale = Vector3.one;
            childMatch.GetChild(1).GetComponent<InputField>().text = fm.flag;
            childMatch.GetChild(2).GetComponent<InputField>().text = fm.league;
            childMatch.GetChild(3).GetComponent<InputField>().text = fm.home;
            childMatch.GetChild(4).GetComponent<InputField>().text = fm.away;
            // A value of 1 shows green and any other value shows red. ToggleDrawableValue and
            // ToggleActualValue use the same colours.
            if(fm.drawable == 1)
            {
                childMatch.GetChild(5).GetComponent<Image>().color = Color.green;
            }
            else
            {
                childMatch.GetChild(5).GetComponent<Image>().color = Color.red;
            }
            if (fm.actual == 1)
            {
                childMatch.GetChild(6).GetComponent<Image>().color = Color.green;
            }
            else
            {
                childMatch.GetChild(6).GetComponent<Image>().color = Color.red;
            }

            Image imageDrawable = childMatch.GetChild(5).GetComponent<Image>();
            Image imageActual = childMatch.GetChild(6).GetComponent<Image>();
            // fm and childMatch are declared inside the loop body, so each listener captures the
            // match and row of its own pass, not the last one.
            childMatch.GetChild(5).GetComponent<Button>().onClick.AddListener(delegate { ToggleDrawableValue(fm, imageDrawable); });
            childMatch.GetChild(6).GetComponent<Button>().onClick.AddListener(delegate { ToggleActualValue(fm, imageActual); });
            childMatch.GetChild(7).GetComponent<InputField>().text = fm.dateString;
            childMatch.GetChild(8).GetComponent<InputField>().text = fm.timeString;
            childMatch.GetChild(9).GetComponent<Button>().onClick.AddListener(delegate { UpdateMatch(childMatch, fm); });
            childMatch.GetChild(10).GetComponent<Button>().onClick.AddListener(delegate { ShowTips(fm, childMatch.GetChild(10).GetComponent<Button>()); });

            // The container's child 0 is the buttons row, with the add button at child 0 and the
            // save button at child 1. It stays hidden until ShowTipsOfMatch has loaded the tips.
            Transform tipParent = Instantiate(tipEditParent, matchPrefabsParent).GetComponent<Transform>();
            tipParent.localScale = Vector3.one;
            
            tipParent.GetChild(0).GetChild(0).GetComponent<Button>().onClick.AddListener(delegate { AddNewTip(tipParent); });
            var buttonToPass = tipParent.GetChild(0).GetChild(1).GetComponent<Button>();
            // Passes fm._id as it is now. The update sends the match id that was fetched, so it is
            // not affected by later changes to the row.
            tipParent.GetChild(0).GetChild(1).GetComponent<Button>().onClick.AddListener(delegate { UpdateTips(tipParent, buttonToPass, fm._id); });
            tipParent.GetChild(0).gameObject.SetActive(false);

            // Links the match to its container, which ShowTipsOfMatch and HideTipsOfMatch reuse.
            fm.__tipsParent = tipParent;
        }

    }

    /// <summary>
    /// Flips drawable between 0 and 1 and recolours the toggle. Any other value stays unchanged and
    /// shows red. The new value only reaches the server when the row's update button sends
    /// UpdateMatch.
    /// </summary>
    void ToggleDrawableValue(Match m, Image image)
    {
        if(m.drawable == 1)
        {
            m.drawable = 0;
        }
        else if(m.drawable == 0)
        {
            m.drawable = 1;
        }

        if (m.drawable == 1)
        {
            image.color = Color.green;
        }
        else
        {
            image.color = Color.red;
        }
    }
    /// <summary>
    /// Works like ToggleDrawableValue, but for the actual flag.
    /// </summary>
    void ToggleActualValue(Match m, Image image)
    {
        if (m.actual == 1)
        {
            m.actual = 0;
        }
        else if (m.actual == 0)
        {
            m.actual = 1;
        }

        if (m.actual == 1)
        {
            image.color = Color.green;
        }
        else
        {
            image.color = Color.red;
        }
    }

    /// <summary>
    /// Shows the processing popup before the coroutine starts. It is hidden again on a parse
    /// failure or on success.
    /// </summary>
    void UpdateMatch(Transform g, Match m)
    {
        SetProcessingPopUp(true);
        StartCoroutine(UpdateMatchEnum(g, m));
    }

    /// <summary>
    /// Copies every editable field of the row back into the match, parses date and time, and sends
    /// the whole match. The drawable and actual values sent are the ones the toggles have stored in
    /// m.
    /// </summary>
    IEnumerator UpdateMatchEnum(Transform g, Match m)
    {
        // The Match fields are written before validation, so after a bad date m holds the new text
        // but keeps its old datetime.
        m.flag = g.GetChild(1).GetComponent<InputField>().text;
        m.league = g.GetChild(2).GetComponent<InputField>().text;
        m.home = g.GetChild(3).GetComponent<InputField>().text;
        m.away = g.GetChild(4).GetComponent<InputField>().text;
        m.dateString = g.GetChild(7).GetComponent<InputField>().text;
        m.timeString = g.GetChild(8).GetComponent<InputField>().text;
        try
        {
            SetMatchDateTime(m);
        }
        catch (Exception)
        {
            SetProcessingPopUp(false);
            ShowError("Wrong date or time");
            yield break;
        }

        // Its own flag too, so that an update never clears the flag a save is waiting on.
        bool updating = true;
        new GameSparks.Api.Requests.LogEventRequest()
            .SetEventKey("UpdateMatch")
            .SetEventAttribute("ID", m._id)
            .SetEventAttribute("FLAG", m.flag)
            .SetEventAttribute("LEAGUE", m.league)
            .SetEventAttribute("HOME", m.home)
            .SetEventAttribute("AWAY", m.away)
            .SetEventAttribute("DRAWABLE", m.drawable)
            .SetEventAttribute("ACTUAL", m.actual)
            .SetEventAttribute("DATETIME", m.datetime.ToString())
            .Send((response) => {
                if (!response.HasErrors)
                {
                    SetProcessingPopUp(false);
                    updating = false;
                }
                else
                {
                    ShowError("UPDATE MATCH ERROR");
                }
            });

        // On a server error updating stays true, so the coroutine keeps waiting and the popup
        // stays open behind the error.
        yield return new WaitWhile(() => { return updating; });

    }

    /// <summary>
    /// Clears the old tip rows and builds one editable row per tip returned for the match. At the
    /// end the buttons row is moved to the last place, where AddNewTip and UpdateTipsEnum expect
    /// it.
    /// </summary>
    IEnumerator ShowTipsOfMatch(Match m, Button b)
    {
        // Its own flag, so that loading tips never clears the flag a save is waiting on.
        bool loadingTips = true;

        if (m.__tipsParent != null)
        {
            m.__tipsParent.gameObject.SetActive(true);
        }
        //this if statement is used to destroy previous tip list before showing new one
        //if we dont destroy he previous list it is going to show them of previously clicked match as well
        if (m.__tipsParent.childCount > 1)
        {
            // Unity delays Destroy until the end of the frame, so childCount does not drop inside
            // this loop, and the last child, the buttons row, is the only one kept.
            for (int i = 0; i < m.__tipsParent.childCount; i++)
            {
                if(i == m.__tipsParent.childCount - 1) // do not delete add button
                {
                    continue;
                }
                Destroy(m.__tipsParent.GetChild(i).gameObject);
            }
        }
        // The callback has no error branch, so after a failure the button stays disabled and the
        // coroutine keeps waiting.
        new GameSparks.Api.Requests.LogEventRequest()
            .SetEventKey("GetTipsOfMatch")
            .SetEventAttribute("ID", m._id)
            .Send((response) => {
                if (!response.HasErrors)
                {
                    m.tips = new List<Tip>();
                    var scriptData = response.ScriptData;
                    List<GSData> data = scriptData.GetGSDataList("tips");
                    for(int i = 0; i < data.Count; i++)
                    {
                        Tip ti = new Tip();
                        ti._idMatch = m._id;
                        ti._id = Convert.ToInt16(data[i].BaseData["_id"]);
                        ti.tip = data[i].BaseData["tip"].ToString();
                        ti.odd = data[i].BaseData["odd"].ToString();

                        // By the time this callback runs the old rows are gone, so the new rows
                        // follow the buttons row, which is child 0 until the move below.
                        Transform tipPrefab = Instantiate(tipPrefabEdit, m.__tipsParent).GetComponent<Transform>();
                        tipPrefab.localScale = Vector3.one;
                        tipPrefab.GetChild(0).GetComponent<InputField>().text = ti.tip;
                        tipPrefab.GetChild(1).GetComponent<InputField>().text = ti.odd;
                        // isNew false tells UpdateTipsEnum to send UpdateTip with this id rather
                        // than create a new tip.
                        tipPrefab.GetComponent<TipBehavior>().id = ti._id;
                        tipPrefab.GetComponent<TipBehavior>().isNew = false;
                        // ti and tipPrefab are declared inside the loop, so each delete button
                        // refers to its own tip and row.
                        tipPrefab.GetChild(2).GetComponent<Button>().onClick.AddListener(delegate { AskForDeleteTipApproval(ti, tipPrefab.gameObject); });
                        m.tips.Add(ti);
                        
                    }

                    // Shows the buttons row and moves it after all the tip rows, so it is the last
                    // child.
                    m.__tipsParent.GetChild(0).gameObject.SetActive(true);
                    m.__tipsParent.GetChild(0).SetAsLastSibling();
                
                    b.enabled = true;
                    loadingTips = false;
                }
            });

        yield return new WaitWhile(() => { return loadingTips; });
    }

    /// <summary>
    /// The approval dialog is shared by all tips. Removing the old listeners first stops an earlier
    /// tip's delete from also firing. Child 1 of the dialog's panel confirms and child 2 cancels.
    /// </summary>
    void AskForDeleteTipApproval(Tip ti, GameObject t)
    {
        deleteTipApproval.transform.GetChild(0).GetChild(1).GetComponent<Button>().onClick.RemoveAllListeners();
        deleteTipApproval.transform.GetChild(0).GetChild(2).GetComponent<Button>().onClick.RemoveAllListeners();
        deleteTipApproval.transform.GetChild(0).GetChild(1).GetComponent<Button>().onClick.AddListener(delegate { AnswerToDeleteTipApproval(true, ti, t); });
        deleteTipApproval.transform.GetChild(0).GetChild(2).GetComponent<Button>().onClick.AddListener(delegate { AnswerToDeleteTipApproval(false, ti, t); });
        SetDeleteTipApproval(true);
    }

    /// <summary>
    /// On confirm, closes the dialog, shows the popup and deletes the tip by id. The row is
    /// destroyed only after the server succeeds. Both outcomes hide the popup, and the match's tips
    /// list is left as it was.
    /// </summary>
    void AnswerToDeleteTipApproval(bool val, Tip t, GameObject toDelete)
    {
        if(val == true)
        {
            SetProcessingPopUp(true);
            SetDeleteTipApproval(false);
            new GameSparks.Api.Requests.LogEventRequest()
            .SetEventKey("DeleteTip")
            .SetEventAttribute("ID", t._id)
            .Send((response) => {
                if (!response.HasErrors)
                {
                    Destroy(toDelete);
                    SetProcessingPopUp(false);
                }
                else
                {
                    ShowError("Could not delete");
                    SetProcessingPopUp(false);
                }
            });
        }
        else
        {
            SetDeleteTipApproval(false);
        }
    }

    /// <summary>
    /// Only hides the container. Its rows stay until the next ShowTipsOfMatch clears them.
    /// </summary>
    void HideTipsOfMatch(Match m, Button b)
    {
        b.enabled = true;
        m.__tipsParent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Adds an empty row marked isNew so that UpdateTipsEnum creates it on the server. Its delete
    /// button only destroys the row, since nothing has been saved for it yet.
    /// </summary>
    void AddNewTip(Transform parent)
    {
        Transform tipPrefab = Instantiate(tipPrefabEdit, parent).GetComponent<Transform>();
        tipPrefab.GetComponent<TipBehavior>().isNew = true;
        tipPrefab.localScale = Vector3.one;
        // Right after Instantiate the new row is last and the buttons row is just before it. For
        // example, two tips and the buttons row make 4 children after the add, and index 2 puts
        // the new row before the buttons row, which moves to 3.
        tipPrefab.SetSiblingIndex(parent.childCount - 2);
        tipPrefab.GetChild(2).GetComponent<Button>().onClick.AddListener(delegate { DeleteNewAddedTip(tipPrefab.gameObject); });
    }
    /// <summary>
    /// The save button stays non-interactable until the coroutine has handled every row, so the
    /// same rows cannot be saved twice at once.
    /// </summary>
    void UpdateTips(Transform parent, Button b, int matchID)
    {
        b.interactable = false;
        StartCoroutine(UpdateTipsEnum(parent, b, matchID));
    }
    /// <summary>
    /// Walks every tip row in sibling order, one request chain at a time. New rows get an id
    /// through the same read, add one, write and add steps as SendToServer. Existing rows are sent
    /// as UpdateTip with their stored id.
    /// </summary>
    IEnumerator UpdateTipsEnum(Transform parent, Button b, int matchID)
    {
        for(int i = 0; i < parent.childCount - 1; i++) //-1 -> skip the buttons row, which is the last child
        {
            // Depends on every child except the last having a TipBehavior. Otherwise this throws
            // and the save button stays disabled.
            if (parent.GetChild(i).GetComponent<TipBehavior>().isNew == true)
            {
                // Uses the shared processing flag, so it must not run while SendToServer or
                // FetchMatches is waiting on it.
                processing = true;
                /********************************************GET LAST TIP ID**********************************************/
                new GameSparks.Api.Requests.LogEventRequest()
                    .SetEventKey("GetLastTipID")
                    .Send((response) => {
                        if (!response.HasErrors)
                        {
                            var scriptData = response.ScriptData;
                            List<GSData> data = scriptData.GetGSDataList("tipID");

                            tipID = Convert.ToInt16(data[0].BaseData["tipID"]);
                            tipID++;
                            processing = false;
                        }
                        else
                        {
                            ShowError("GetLastTipID Error");
                        }
                    });

                yield return new WaitWhile(() => { return processing; });
                /**********************************************************************************************************/

                processing = true;
                /***********************************SET THIS LAST TIP ID ON TABLE**********************************/
                new GameSparks.Api.Requests.LogEventRequest()
                    .SetEventKey("SetTipID")
                    .SetEventAttribute("ID", tipID)
                    .Send((response) => {
                        if (!response.HasErrors)
                        {
                            processing = false;
                        }
                        else
                        {
                            ShowError("Cant updated last tip id");
                        }
                    });

                yield return new WaitWhile(() => { return processing; });
                /***************************************************************************************************/

                processing = true;
                /**********************************SAVING TIP****************************************************/
                Tip tipToSend = new Tip();
                tipToSend._id = tipID;
                tipToSend._idMatch = matchID;
                tipToSend.tip = parent.GetChild(i).GetChild(0).GetComponent<InputField>().text;
                tipToSend.odd = parent.GetChild(i).GetChild(1).GetComponent<InputField>().text;

                new GameSparks.Api.Requests.LogEventRequest()
                .SetEventKey("AddTip")
                .SetEventAttribute("ID", tipToSend._id)
                .SetEventAttribute("IDMATCH", tipToSend._idMatch)
                .SetEventAttribute("TIP", tipToSend.tip)
                .SetEventAttribute("ODD", tipToSend.odd)
                .Send((response) => {
                    if (!response.HasErrors)
                    {
                        processing = false;
                    }
                    else
                    {
                        ShowError("AddTip Error");
                    }
                });

                yield return new WaitWhile(() => { return processing; });
                // Stores the new id and clears isNew, so saving again updates this tip instead of
                // adding it a second time.
                parent.GetChild(i).GetComponent<TipBehavior>().isNew = false;
                parent.GetChild(i).GetComponent<TipBehavior>().id = tipToSend._id;
                /*********************************************************************************************/
            }
            else
            {
                // Rows loaded by ShowTipsOfMatch keep the id read from the server, and that id is
                // sent back here unchanged.
                processing = true;
                Tip tipToSend = new Tip();
                tipToSend._id = parent.GetChild(i).GetComponent<TipBehavior>().id;
                tipToSend._idMatch = matchID;
                tipToSend.tip = parent.GetChild(i).GetChild(0).GetComponent<InputField>().text;
                tipToSend.odd = parent.GetChild(i).GetChild(1).GetComponent<InputField>().text;

                new GameSparks.Api.Requests.LogEventRequest()
                .SetEventKey("UpdateTip")
                .SetEventAttribute("ID", tipToSend._id)
                .SetEventAttribute("IDMATCH", tipToSend._idMatch)
                .SetEventAttribute("TIP", tipToSend.tip)
                .SetEventAttribute("ODD", tipToSend.odd)
                .Send((response) => {
                    if (!response.HasErrors)
                    {
                        processing = false;
                    }
                    else
                    {
                        ShowError("UpdateTip Error");
                    }
                });

                yield return new WaitWhile(() => { return processing; });
            }

        }

        // Reached only after every row has succeeded. An error leaves the button non-interactable.
        b.interactable = true;
    }

    /// <summary>
    /// Removes the row locally without any request. Used only for rows that were never saved.
    /// </summary>
    void DeleteNewAddedTip(GameObject toDelete)
    {
        Destroy(toDelete);
    }

    /// <summary>
    /// Static, so it is shared across instances and with InputFieldID. Update moves it on Tab.
    /// </summary>
    public static int AddMatchInputFieldIndex = 0;
    public Transform addMatchSection, editMatchesSection, errorMessage;
    public Transform matchPrefabsParent;
    public GameObject matchPrefab;
    public GameObject tipPrefabEdit, tipEditParent;
    public GameObject deleteTipApproval;
    public GameObject processingPopUp;
    public Button addMatchBTN, editMatchBTN;
    /// <summary>
    /// Tab order for the add form: the six fixed fields first, then the tip and odd fields of each
    /// tip row in creation order.
    /// </summary>
    public List<InputField> AddMatchInputFields;
    /// <summary>
    /// Last fieldID handed out. InitAddMatchInputFields leaves it at 5, and AddTipPrefab adds 2 for
    /// each row.
    /// </summary>
    public int lastAddedInputFieldIndex;

    /// <summary>
    /// Child 0 of the error box holds the Text. Later errors replace the message, and CloseError
    /// hides the box.
    /// </summary>
    void ShowError(string msg)
    {
        errorMessage.GetChild(0).GetComponent<Text>().text = msg;
        errorMessage.gameObject.SetActive(true);
    }
    public void CloseError()
    {
        errorMessage.gameObject.SetActive(false);
    }

    void SetDeleteTipApproval(bool val)
    {
        deleteTipApproval.SetActive(val);
    }

    void SetProcessingPopUp(bool val)
    {
        processingPopUp.SetActive(val);
    }

    /// <summary>
    /// Builds one entry for the given event type and appends it to the trigger's list. Entries
    /// already there are kept, so each call adds another listener.
    /// </summary>
    public static void AddEventTriggerListener(EventTrigger trigger, EventTriggerType eventType, System.Action<BaseEventData> callback)
    {
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = eventType;
        entry.callback = new EventTrigger.TriggerEvent();
        entry.callback.AddListener(new UnityEngine.Events.UnityAction<BaseEventData>(callback));
        trigger.triggers.Add(entry);
    }

    /// <summary>
    /// Works like AddEventTriggerListener with the event type fixed to Select.
    /// </summary>
    public static void AddSelectListener(EventTrigger trigger, System.Action<BaseEventData> callback)
    {
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.Select;
        entry.callback = new EventTrigger.TriggerEvent();
        entry.callback.AddListener(new UnityEngine.Events.UnityAction<BaseEventData>(callback));
        trigger.triggers.Add(entry);
    }

    /// <summary>
    /// Shown while GameSparks starts up and while SaveMatch runs. A successful save clears it by
    /// reloading the scene.
    /// </summary>
    public GameObject loading;
}
