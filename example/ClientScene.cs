// The client app's scene: its objects, the fields Unity's inspector would set, and the inspector's
// listeners.
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Ui;

/// <summary>
/// Build creates every object through Ui's helpers, sets the components' public fields directly and
/// wires clicks and slider changes to AppManager, Purchaser and Settings methods; the screens hang
/// under Canvas, while the camera, Manager, OneSignal, Settings and the three prefabs are roots of
/// their own.
/// </summary>
static class ClientScene
{
    public static void Build()
    {
        // AppManager, Purchaser and an AudioSource share the camera object, so GetComponent from
        // any one of them reaches the others.
        var camera = Obj("MainCamera");
        var app = camera.AddComponent<AppManager>();
        var purchaser = camera.AddComponent<Purchaser>();
        camera.AddComponent<AudioSource>();
        var manager = Obj("Manager");
        // FindGameObjectWithTag("Manager") returns the first scene object with this tag;
        // PanelScene tags its manager the same way.
        manager.tag = "Manager";
        manager.AddComponent<GameSparksManager>();
        manager.AddComponent<GameSparksUnity>();
        Obj("OneSignal").AddComponent<OneSignalManager>();
        var settings = Obj("Settings").AddComponent<Settings>();
        app.settings = settings;
        app.NormalButtonColor = new Color(1, 1, 1);
        app.PressedButtonColor = new Color(1, 0.8f, 0);

        var canvas = Obj("Canvas");
        var header = Obj("Header", canvas);
        app.InfoText = Label("InfoText", header);
        app.TokenAmountText = Label("TokenAmountText", header, "0");
        // buyTokenBTN2, like warningBTN and the three bottom-bar buttons, gets no onClick listener
        // here and is only handed to AppManager through its field.
        app.buyTokenBTN2 = Btn("buyTokenBTN2", header);
        Btn("SettingsBTN", header, settings.ToggleSettingsWindow);
        Label("UserID", header).gameObject.AddComponent<UserIDShow>();

        var generate = app.GenerateGO = Obj("GenerateGO", canvas);
        // _OnMatchValueChanged is called with no argument because Ui.Slider's listener drops the
        // new value; the slider steps through whole numbers 1 to 15, and oddSlider below does the
        // same over 1 to 3.
        app.matchSlider = Slider("matchSlider", generate, 1, 15, app._OnMatchValueChanged);
        app.MatchNumberText = Label("MatchNumberText", generate, "1 MATCH");
        app.oddSlider = Slider("oddSlider", generate, 1, 3, app._OnOddValueChanged);
        app.OddRangeText = Label("OddRangeText", generate, "LOW ODDS");
        app.GenerateText = Label("GenerateText", Btn("Generate", generate, app.GenerateCombine).gameObject, "Generate Combine for 1 Token");

        var loading = app.LoadingGO = Obj("LoadingGO", canvas);
        app.loadingInfoText = Label("loadingInfoText", loading);
        app.loadingAppIcon = Add<Image>("loadingAppIcon", loading).gameObject;
        app.loadingGearIcon = Add<Image>("loadingGearIcon", loading).gameObject;
        app.loadingGearIcon.AddComponent<GearRotate>();

        var store = app.StoreGO = Obj("StoreGO", canvas);
        // labels holds one price label per package in package order, so labels[0] belongs to
        // Buy001 and becomes PriceLabel1, and labels[6] belongs to Buy100 and becomes PriceLabel7;
        // its length must match packages.
        var labels = new TextMeshProUGUI[7];
        string[] packages = { "001", "003", "005", "010", "025", "050", "100" };
        for (int i = 0; i < packages.Length; i++)
        {
            // A fresh local on each pass gives each lambda its own package string; capturing i
            // instead would see 7, its value after the loop, on every click.
            string package = packages[i];
            var button = Btn("Buy" + package, store, () => purchaser.BuyConsumable(package));
            // The token count comes from the package code: "005" parses to 5 and is labelled 5
            // Tokens, while "001" gives 1 and the singular 1 Token.
            int tokens = int.Parse(package);
            Label("Tokens", button.gameObject, tokens + (tokens == 1 ? " Token" : " Tokens"));
            labels[i] = Label("PriceLabel" + (i + 1), button.gameObject);
        }
        (purchaser.PriceLabel1, purchaser.PriceLabel2, purchaser.PriceLabel3, purchaser.PriceLabel4) = (labels[0], labels[1], labels[2], labels[3]);
        (purchaser.PriceLabel5, purchaser.PriceLabel6, purchaser.PriceLabel7) = (labels[4], labels[5], labels[6]);

        app.ShowCombineGO = Obj("ShowCombineGO", canvas);
        // Scroll returns the Content object, so showCombineContentParent holds that GameObject
        // while myCombinesParent below holds its Transform.
        app.showCombineContentParent = Scroll("ShowCombineScroll", app.ShowCombineGO);
        app.MyCombinesGO = Obj("MyCombinesGO", canvas);
        app.myCombinesParent = Scroll("MyCombinesScroll", app.MyCombinesGO).transform;

        var warning = app.WarningGO = Obj("WarningGO", canvas);
        app.WarningInfoText = Label("WarningInfoText", warning);
        app.warningBTN = Btn("warningBTN", warning);
        app.WarningButtonText = Label("WarningButtonText", app.warningBTN.gameObject);

        var popup = app.PopupGO = Obj("PopupGO", canvas);
        Label("Question", popup, "Disable this combine?");
        Btn("Yes", popup, () => app.DisableAnswer(true));
        Btn("No", popup, () => app.DisableAnswer(false));

        var quit = app.quitPopUp = Obj("quitPopUp", canvas);
        Label("Question", quit, "Quit?");
        Btn("Yes", quit, () => app.QuitAnswer(true));
        Btn("No", quit, () => app.QuitAnswer(false));

        app.AlreadyGO = Obj("AlreadyGO", canvas);
        Label("Message", app.AlreadyGO, "You already have this combine.");
        Btn("OK", app.AlreadyGO, app.CreateCombineButton);

        app.NoConnectionGO = Obj("NoConnectionGO", canvas);
        Label("Message", app.NoConnectionGO, "No connection.");

        var noDrawable = app.NoDrawableGO = Obj("NoDrawableGO", canvas);
        Label("NotificationsOn", noDrawable, "No matches yet. We will notify you.");
        var off = Label("NotificationsOff", noDrawable, "No matches yet. Turn notifications on to hear of new ones.").gameObject;
        // TurnOn is a child of the NotificationsOff label, so deactivating that label's object
        // also takes the button out of the hierarchy; NotificationsOn has no button.
        Btn("TurnOn", off, app.SetNotificationOn);

        // The window is built under Canvas but held only by Settings; SettingsBTN in the header
        // already calls ToggleSettingsWindow.
        var window = settings.settingsWindow = Obj("SettingsWindow", canvas);
        settings.onColor = Color.green;
        settings.offColor = Color.red;
        settings.notificationSwitch = Switch("notificationSwitch", window, settings.ToggleNotification);
        settings.soundSwitch = Switch("soundSwitch", window, settings.ToggleSound);

        var bar = Obj("BottomBar", canvas);
        app.createCombineBTN = Btn("createCombineBTN", bar);
        app.myCombinesBTN = Btn("myCombinesBTN", bar);
        app.buyTokenBTN = Btn("buyTokenBTN", bar);
        // Apart from the two switches, these are the only buttons given an Image.
        foreach (var button in new[] { app.createCombineBTN, app.myCombinesBTN, app.buyTokenBTN })
            button.gameObject.AddComponent<Image>();

        // The prefabs are roots outside Canvas; the Disable and Card buttons get no listeners
        // here, and TotalOddsText sits one level deeper than the other card labels.
        var combine = app.CombinePrefab = Obj("CombinePrefab");
        var top = Obj("Top", combine);
        Label("Date", top);
        Btn("Disable", top);
        var card = Btn("Card", combine).gameObject;
        Label("TotalOddsText", Obj("TotalOdds", card));
        Label("MatchCount", card);
        Label("OddRange", card);

        var match = app.matchPrefab = Obj("matchPrefab");
        var info = Obj("Info", match);
        Add<Image>("Flag", info);
        Label("League", info);
        Label("Time", info);
        var bet = Obj("Bet", match);
        Label("Teams", bet);
        Label("Tip", bet);
        Label("OddText", Obj("Odd", bet));

        app.totalOddsPrefab = Obj("totalOddsPrefab");
        Label("TotalOdd", app.totalOddsPrefab);
        foreach (var prefab in new[] { combine, match, app.totalOddsPrefab }) UnityPlayer.Prefab(prefab);
    }

    /// <summary>
    /// toggle becomes the click listener; the cast holds because a GameObject's first component,
    /// which transform returns, is always a RectTransform.
    /// </summary>
    static RectTransform Switch(string name, GameObject parent, UnityEngine.Events.UnityAction toggle)
    {
        var go = Btn(name, parent, toggle).gameObject;
        go.AddComponent<Image>();
        Label("State", go);
        return (RectTransform)go.transform;
    }
}
