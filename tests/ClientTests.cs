/*
 * Drives the example client through App, one typed command per step, and checks the printed
 * screens, the log returned by End and the JSON store file left in the run's folder. Each test
 * starts from a store written by App.WriteStore or from an empty temporary folder, so tests share
 * no state. A second App on the same folder shows what a run remembered. Damaging the store
 * between commands makes the next request fail.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class ClientTests
{
    [Fact]
    public void StartSignsInGrantsTokensOnceAndSortsTipsIntoRanges()
    {
        // The store has no player entry, so the client signs this device in as new, and the 3
        // tokens on the first screen are the ones granted to a new player.
        var folder = App.WriteStore(null, "1.20", "1.40", "1.50", "2.50");
        var app = new App(folder, "client");
        Assert.Contains("TokenAmountText: 3", app.Screen);
        Assert.Contains("matchSlider: slider 1 (1..2)", app.Screen);
        Assert.Contains("MEDIUM ODDS", app.Do("slide oddSlider 2"));
        Assert.Contains("matchSlider: slider 1 (1..2)", app.Screen);
        Assert.Contains("HIGH ODDS", app.Do("slide oddSlider 3"));
        app.End();
        // A second run on the same folder still shows 3 tokens, so the grant was stored with the
        // player and is not given twice.
        var again = new App(folder, "client");
        Assert.Contains("TokenAmountText: 3", again.Screen);
        again.End();

        // A fresh folder has no store file and so no tips: the Generate button never appears, and
        // notifications show as on by default.
        var noTips = new App(App.NewFolder(), "client");
        var empty = noTips.Screen;
        noTips.End();
        Assert.Contains("NotificationsOn:", empty);
        Assert.DoesNotContain("NotificationsOff:", empty);
        Assert.DoesNotContain("Generate:", empty);

        // With an unreadable store, sign-in fails: the screen stays on the connecting text, and
        // the error appears only in the log.
        var damaged = App.NewFolder();
        App.DamageStore(damaged);
        var stuck = new App(damaged, "client");
        Assert.Contains("loadingInfoText: Connecting to Servers...", stuck.Screen);
        Assert.Contains("log: Error Authenticating Device...", stuck.End());

        // Only the second match's id is damaged, so the failure comes from the lookup of matches
        // by id and shows as No connection.
        var unreadable = App.WriteStore(null, "1.30", "1.50");
        App.DamageEntry(unreadable, "matches", 1);
        var failed = new App(unreadable, "client");
        Assert.Contains("Message: No connection.", failed.Screen);
        failed.End();
    }

    [Fact]
    public void GenerateChargesByMatchCountStoresTheCombineAndRefusesOneAlreadyHeld()
    {
        // Twelve tips at 1.10 and 10 tokens. The prices traced here are 1 token for 3 matches, 2
        // for 6 and 3 for 11.
        var odds = Enumerable.Repeat("1.10", 12).ToArray();
        var app = new App(App.WriteStore(10, odds), "client");
        Assert.Contains("matchSlider: slider 1 (1..12)", app.Screen);
        app.Do("slide matchSlider 3");
        Assert.Contains("MatchNumberText: 3 MATCHES", app.Screen);
        Assert.Contains("Generate Combine for 1 Token", app.Screen);
        Assert.Contains("Generate Combine for 2 Tokens", app.Do("slide matchSlider 6"));
        Assert.Contains("Generate Combine for 3 Tokens", app.Do("slide matchSlider 11"));

        // Twelve matches cost 3 tokens, so 10 - 3 = 7 remain. The total odd is 1.10^12 = 3.138...,
        // shown rounded as 3.14.
        var details = app.Do("slide matchSlider 12", "click Generate");
        Assert.Equal(12, Regex.Matches(details, "Teams: Home").Count);
        Assert.Contains("Total Odd : 3.14", details);
        Assert.Contains("TokenAmountText: 7", details);
        var combine = app.Store["players"][App.Device]["combines"][0];
        Assert.Equal(1, (int)combine["_idCombine"]);
        // The combine takes the latest match's time: tip 12 has i = 11, so its date is
        // 12/(10+11)/2026, which is 12/21/2026.
        Assert.Equal("12/21/2026 19:45:00", (string)combine["combine"]["datetime"]);
        Assert.Equal(7, (int)app.Store["players"][App.Device]["token"]);
        Assert.Equal(new[] { "Stats", "Stats2" }, app.Store["stats"].AsArray().Select(s => (string)s["event"]));

        // Generating the same twelve matches again is refused without a charge, so tokens stay at
        // 7 and only one combine is stored.
        var again = app.Do("click createCombineBTN", "click Generate");
        Assert.Contains("You already have this combine.", again);
        Assert.Contains("TokenAmountText: 7", again);
        Assert.Single(app.Store["players"][App.Device]["combines"].AsArray());

        App.DamageStore(app.Folder);
        Assert.Contains("Message: No connection.", app.Do("click createCombineBTN", "click Generate"));
        app.End();
    }

    [Fact]
    public void WithoutTokensTheWarningLeadsToTheStore()
    {
        var app = new App(App.WriteStore(0, "1.30"), "client");
        Assert.Contains("You don't have any 'Token' to create a combine", app.Do("click Generate"));
        Assert.Contains("WarningButtonText: Store", app.Screen);
        Assert.Contains("InfoText: BUY TOKEN", app.Do("click warningBTN"));
        // With no combines, My Combines shows the warning instead of a list, and with no tokens
        // its button still says Store.
        Assert.Contains("WarningButtonText: Store", app.Do("click myCombinesBTN"));
        Assert.DoesNotContain("MY COMBINES", app.Screen);
        Assert.Empty(app.Store["players"][App.Device]["combines"].AsArray());
        app.End();
    }

    [Fact]
    public void MyCombinesListsShowsAndDisablesCombines()
    {
        var app = new App(App.WriteStore(null, "1.30"), "client");
        // A new player has tokens but no combines, so the warning on My Combines offers Generate
        // instead.
        Assert.Contains("WarningButtonText: Generate", app.Do("click myCombinesBTN"));
        var list = app.Do("click warningBTN", "click Generate", "click myCombinesBTN");
        // The stored 12/10/2026 is shown with the day first, as 10.12.2026.
        Assert.Contains("Date: 10.12.2026", list);
        Assert.Contains("TotalOddsText: 1.30", list);
        Assert.Contains("MatchCount: 1 Matches", list);
        Assert.Contains("OddRange: Low Odds", list);

        var details = app.Do("click Card");
        foreach (var shown in new[] { "Flag: image default", "League: League", "Time: 19:45", "Teams: Home1 - Away1", "Tip: Tip1", "OddText: 1.30", "Total Odd : 1.30" })
            Assert.Contains(shown, details);

        // No returns to the list with the card still pressable. Yes empties the list, and the
        // store keeps the combine with its show flag set to 0.
        Assert.Contains("Disable this combine?", app.Do("click myCombinesBTN", "click Disable"));
        Assert.Contains("Card: (button)", app.Do("click No"));
        Assert.Contains("WarningButtonText: Generate", app.Do("click Disable", "click Yes"));
        Assert.Equal(0, (int)app.Store["players"][App.Device]["combines"][0]["show"]);
        app.End();
    }

    [Fact]
    public void StoreOffersSevenPackagesAndOnlyAPaidPurchaseAddsTokens()
    {
        var folder = App.WriteStore(null, "1.30");
        var app = new App(folder, "client");
        Assert.Equal(7, Regex.Matches(app.Do("click buyTokenBTN"), @"Buy\d+: \(button\)").Count);
        // The stub store declines the purchase, so the tokens stay at 3, the failure is logged and
        // no stats are written.
        Assert.Contains("TokenAmountText: 3", app.Do("click Buy005"));
        Assert.Contains("OnPurchaseFailed: FAIL. Product: 'item_c_a', PurchaseFailureReason: PaymentDeclined", app.End());
        Assert.Null(app.Store["stats"]);

        // In the run started by App.Paid, the same five-token package goes through: 3 + 5 = 8
        // tokens and a NEWTOKEN stat of 5.
        var paid = App.Paid(folder);
        Assert.Contains("TokenAmountText: 8", paid.Do("click buyTokenBTN", "click Buy005"));
        Assert.Equal(5, (int)paid.Store["stats"][0]["NEWTOKEN"]);
        paid.End();
    }

    [Fact]
    public void SettingsSwitchesAreRememberedAndTheWindowClosesByItself()
    {
        var app = new App(App.NewFolder(), "client");
        Assert.Contains("soundSwitch: (button) image #00FF00FF", app.Do("click SettingsBTN"));
        Assert.Contains("soundSwitch: (button) image #FF0000FF", app.Do("click soundSwitch"));
        Assert.Contains("notificationSwitch: (button) image #FF0000FF", app.Do("click notificationSwitch"));
        // wait 3 runs 3 / (1/30) = 90 frames, long enough for the settings window to close by
        // itself.
        Assert.DoesNotContain("soundSwitch", app.Do("wait 3"));
        Assert.Contains("log: OneSignal subscription off", app.End());

        // A new run on the same folder starts with notifications off and both switches red, so
        // both settings were saved.
        var again = new App(app.Folder, "client");
        Assert.Contains("NotificationsOff:", again.Screen);
        var window = again.Do("click SettingsBTN");
        Assert.Contains("soundSwitch: (button) image #FF0000FF", window);
        Assert.Contains("notificationSwitch: (button) image #FF0000FF", window);
        Assert.Contains("InfoText: BUY TOKEN", again.Do("click TurnOn"));
        Assert.Contains("notificationSwitch: (button) image #00FF00FF", again.Screen);
        Assert.Contains("log: OneSignal subscription on", again.End());
    }

    [Fact]
    public void BottomButtonsAndEscapeNavigateAndYesQuits()
    {
        var app = new App(App.WriteStore(null, "1.30"), "client");
        Assert.Contains("myCombinesBTN: (button) image #FFCC00FF", app.Do("click myCombinesBTN"));
        Assert.Contains("InfoText: BUY TOKEN", app.Do("click buyTokenBTN"));
        Assert.Contains("Generate: (button)", app.Do("key Escape"));
        Assert.Contains("InfoText: BUY TOKEN", app.Do("click buyTokenBTN2"));
        Assert.Contains("Generate: (button)", app.Do("click createCombineBTN"));
        // Escape from a page goes back to the main screen, and Escape on the main screen asks
        // Quit? before anything ends.
        Assert.Contains("Quit?", app.Do("key Escape"));
        Assert.Contains("Generate: (button)", app.Do("click No"));
        app.Do("key Escape", "click Yes");
        Assert.True(app.Exited);
    }

    [Fact]
    public void LaunchStartsOneSignalShowsTheUserIdAndTurnsTheGearWhileLoading()
    {
        var app = new App(App.WriteStore(null, "1.30"), "client");
        Assert.Contains("UserID: " + (string)app.Store["players"][App.Device]["userId"], app.Screen);
        app.Do("click Generate", "click myCombinesBTN", "click Disable");
        App.DamageStore(app.Folder);
        // With the store damaged before Yes, the disable request cannot finish, so the loading
        // screen and its gear stay up.
        var loading = app.Do("click Yes");
        Assert.Contains("loadingInfoText: Disabing Combine...", loading);
        int before = int.Parse(Regex.Match(loading, @"loadingGearIcon: .* turned (\d+)").Groups[1].Value);
        int after = int.Parse(Regex.Match(app.Do("wait 1"), @"loadingGearIcon: .* turned (\d+)").Groups[1].Value);
        // wait 1 is 30 frames, and the printed angle is rounded to whole degrees, so a turn of
        // about 40 degrees per second is accepted anywhere from 39 to 41.
        Assert.InRange(after - before, 39, 41);
        Assert.Contains("log: OneSignal started with app id YOUR_ONESIGNAL_APP_ID", app.End());
    }
}
