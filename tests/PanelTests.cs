/*
 * Drives the match panel and the client through the App harness, asserting on the rendered screen
 * text and on the JSON lists in the store folder. Do runs scripted clicks, typing and keys and
 * returns the screen after them. End closes the app and returns its log. Store damage helpers
 * force read or write failures so error paths can be checked, and restoring the store lets the
 * same app carry on. Tests that reopen the same folder check what survives a restart.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class PanelTests
{
    /// <summary>
    /// Opens the add form and fills every field, then adds two tips; the second AddTip creates a
    /// second Tip/Odd pair, which is addressed with the #2 suffix.
    /// </summary>
    static readonly string[] FillForm =
    {
        "click addMatchBTN", "type Flag/Input turkiye", "type League/Input Super Lig", "type Date/Input 25/12/2026",
        "type Time/Input 19:45", "type Home/Input Galatasaray", "type Away/Input Fenerbahce",
        "click AddTip", "type Tip Home Wins", "type Odd 1.30", "click AddTip", "type Tip#2 Draw", "type Odd#2 2.50"
    };

    [Fact]
    public void StartSetsTheWindowHidesTheSectionsAndSignsIn()
    {
        var app = new App(App.NewFolder(), "panel");
        Assert.StartsWith("window 500x700", app.Screen);
        Assert.Contains("addMatchBTN: (button)", app.Screen);
        Assert.DoesNotContain("Input:", app.Screen);
        Assert.DoesNotContain("Loading...", app.Screen);
        Assert.Contains("UserID: " + (string)app.Store["players"][App.Device]["userId"], app.Screen);
        app.End();
    }

    [Fact]
    public void SaveStoresTheMatchWithIdsFromTheCountersUnlessItsDateOrTimeCantBeRead()
    {
        // The seeded store holds one match, as the single-entry check below confirms, so the
        // counters hand out 2 to the new match and 2 and 3 to its tips.
        var app = new App(App.WriteStore(null, "1.50"), "panel");
        app.Do(FillForm);
        // The first value is a day past the end of its month and the second an hour with one
        // digit; each must be rejected without saving and without leaving the loading overlay.
        // Close dismisses the error, and a valid date is typed back in before the next case.
        foreach (var wrong in new[] { "type Date/Input 31/04/2026", "type Time/Input 9:05" })
        {
            var error = app.Do(wrong, "click Save");
            Assert.Contains("ErrorText: Wrong date or time", error);
            Assert.DoesNotContain("Loading...", error);
            app.Do("click Close", "type Date/Input 25/12/2026");
        }
        Assert.Single(app.Store["matches"].AsArray());
        var saved = app.Do("type Time/Input 19:45", "click Save");
        Assert.DoesNotContain("Input:", saved);
        Assert.Contains("addMatchBTN: (button)", saved);

        var match = app.Store["matches"][1];
        Assert.Equal(2, (int)match["_id"]);
        Assert.Equal("Galatasaray", (string)match["home"]);
        // A day/month/year date typed with an hour:minute time is stored month first, with seconds
        // appended.
        Assert.Equal("12/25/2026 19:45:00", (string)match["datetime"]);
        Assert.Equal(new[] { "2:1.30", "3:2.50" }, app.Store["tips"].AsArray().Where(t => (int)t["_idMatch"] == 2).Select(t => $"{t["_id"]}:{t["odd"]}"));
        app.End();

        // Damaging entry 0 of a list makes the write to that list fail; the form stays open, which
        // the Date label still on screen shows.
        foreach (var (list, error) in new[] { ("matches", "ErrorText: AddMatch Error"), ("tips", "ErrorText: AddTip Error") })
        {
            var folder = App.WriteStore(null, "1.50");
            App.DamageEntry(folder, list, 0);
            var failed = new App(folder, "panel");
            var screen = failed.Do("click addMatchBTN", "type Date/Input 25/12/2026", "type Time/Input 19:45", "click AddTip", "click Save");
            Assert.Contains(error, screen);
            Assert.Contains("Label: Date", screen);
            failed.End();
        }
    }

    [Fact]
    public void TabMovesThroughTheFieldsAndTipsAndGoesOnFromAClickedField()
    {
        var app = new App(App.NewFolder(), "panel");
        // Opening the form selects Flag, and Tab steps field by field. After a clicked field, Tab
        // continues from that field, moves on into the tip rows, and wraps from the last Odd back
        // to Flag.
        Assert.Matches(@"Label: Flag\s+Input: \[\] \(selected\)", app.Do("click addMatchBTN"));
        Assert.Matches(@"Label: League\s+Input: \[\] \(selected\)", app.Do("key Tab"));
        Assert.Matches(@"Label: Away\s+Input: \[\] \(selected\)", app.Do("click Home/Input", "key Tab"));
        Assert.Contains("Tip: [] (selected)", app.Do("click AddTip", "key Tab"));
        Assert.Contains("Odd: [] (selected)", app.Do("key Tab"));
        Assert.Matches(@"Label: Flag\s+Input: \[\] \(selected\)", app.Do("key Tab"));
        app.End();
    }

    [Fact]
    public void EditMatchesTogglesAndUpdatesAndDropsMatchesNoLongerActual()
    {
        // Two matches are seeded, so the edit list shows two Match labels; the shown values come
        // from that seed.
        var folder = App.WriteStore(null, "1.30", "1.50");
        var app = new App(folder, "panel");
        var list = app.Do("click editMatchBTN");
        Assert.Equal(2, Regex.Matches(list, "Label: Match").Count);
        foreach (var shown in new[] { "Flag: [nowhere]", "League: [League]", "Home: [Home1]", "Away: [Away2]", "Date: [10/12/2026]", "Time: [19:45]", "Drawable: (button) image #00FF00FF" })
            Assert.Contains(shown, list);
        // Clicking Drawable turns its image from green to red, and Update then stores drawable as
        // 0 along with the edited team and time.
        Assert.Contains("Drawable: (button) image #FF0000FF", app.Do("click Drawable", "type Home Besiktas", "type Time 20:30", "click Update"));
        var match = app.Store["matches"][0];
        Assert.Equal(0, (int)match["drawable"]);
        Assert.Equal("Besiktas", (string)match["home"]);
        Assert.Equal("12/10/2026 20:30:00", (string)match["datetime"]);
        // An invalid date is caught at Update, and the processing overlay is cleared when the
        // error shows.
        var wrong = app.Do("type Date 31/04/2026", "click Update");
        Assert.Contains("ErrorText: Wrong date or time", wrong);
        Assert.DoesNotContain("Processing...", wrong);
        app.End();

        // Reopening the folder proves the edits were persisted; unticking Actual and updating
        // drops that match from the next start's list.
        var again = new App(folder, "panel");
        list = again.Do("click editMatchBTN");
        Assert.Contains("Home: [Besiktas]", list);
        Assert.Contains("Drawable: (button) image #FF0000FF", list);
        again.Do("click Actual", "click Update");
        again.End();
        var third = new App(folder, "panel");
        Assert.Single(Regex.Matches(third.Do("click editMatchBTN"), "Label: Match"));
        third.End();
    }

    [Fact]
    public void TipsOfAMatchShowUpdateAddOnceAndDelete()
    {
        var app = new App(App.WriteStore(null, "1.30"), "panel");
        // Clicking Tips toggles the tip list open and closed, and reopening shows each tip once
        // rather than appending it again.
        var tips = app.Do("click editMatchBTN", "click Tips");
        Assert.Contains("Tip: [Tip1]", tips);
        Assert.Contains("Save: (button)", tips);
        Assert.DoesNotContain("Tip: [Tip1]", app.Do("click Tips"));
        Assert.Single(Regex.Matches(app.Do("click Tips"), @"Tip: \[Tip1\]"));

        // Save updates the existing tip's odd and inserts the new row with id 2; the second Save
        // must not insert it again.
        app.Do("type Odd 1.55", "click Add", "type Tip#2 Draw", "type Odd#2 3.10", "click Save");
        Assert.Equal("1.55", (string)app.Store["tips"][0]["odd"]);
        Assert.Equal("2:Draw", $"{app.Store["tips"][1]["_id"]}:{app.Store["tips"][1]["tip"]}");
        app.Do("click Save");
        Assert.Equal(2, app.Store["tips"].AsArray().Count);

        // Delete#3 removes the unsaved third row, leaving two Delete buttons. Deleting a saved tip
        // asks for confirmation: No keeps it, and Yes removes it from the screen and the store.
        Assert.Equal(2, Regex.Matches(app.Do("click Add", "click Delete#3"), "Delete:").Count);
        Assert.Contains("Delete this tip?", app.Do("click Delete"));
        Assert.Contains("Tip: [Tip1]", app.Do("click No"));
        Assert.Equal(2, app.Store["tips"].AsArray().Count);
        Assert.DoesNotContain("Tip: [Tip1]", app.Do("click Delete", "click Yes"));
        Assert.Equal("Draw", (string)Assert.Single(app.Store["tips"].AsArray())["tip"]);
        app.End();

        var failing = new App(App.WriteStore(null, "1.30", "1.50"), "panel");
        failing.Do("click editMatchBTN", "click Tips", "click Add", "type Tip#2 New");
        // With the store damaged, Save reports the error and is left unpressable. Restoring the
        // store lets the same app continue: Close dismisses the error before the second match's
        // tips are opened and updated.
        var held = App.DamageStore(failing.Folder);
        var error = failing.Do("click Save");
        Assert.Contains("ErrorText: UpdateTip Error", error);
        Assert.Contains("Save: (button, can't press)", error);
        App.RestoreStore(failing.Folder, held);
        failing.Do("click Close", "click Tips#2", "click Update#2");
        Assert.Equal(2, failing.Store["tips"].AsArray().Count);
        failing.End();
    }

    [Fact]
    public void ErrorsShowTheirMessageAndBackAndExitWork()
    {
        var app = new App(App.WriteStore(null, "1.30"), "panel");
        // The store is damaged before the match list is fetched, so the fetch fails.
        App.DamageStore(app.Folder);
        Assert.Contains("ErrorText: Fetch Matches failed", app.Do("click editMatchBTN"));
        Assert.DoesNotContain("ErrorText", app.Do("click Close"));
        // Back returns to the menu, which has no Back button; Exit closes the app itself, so End
        // isn't called.
        var menu = app.Do("click Back");
        Assert.Contains("editMatchBTN: (button)", menu);
        Assert.DoesNotContain("Back", menu);
        app.Do("click Exit");
        Assert.True(app.Exited);
    }

    [Fact]
    public void CheckScriptsLogTheRoundTripAndTheSortedDates()
    {
        // The check scripts run at start with no input, and End returns their log, where the dates
        // appear newest first.
        var log = new App(App.NewFolder(), "panel").End();
        foreach (var line in new[] { "\"away\": \"Liverpool\"", "log: added", "log: Liverpool", "log: received" })
            Assert.Contains(line, log);
        Assert.Matches(@"log: 12/07/2016 21:45:00\s+log: 12/06/2016 21:45:00\s+log: 12/05/2016 21:45:00", log);
    }

    [Fact]
    public void AMatchAddedInThePanelIsDrawnByTheClient()
    {
        // Both apps share one folder, so the client reads the match the panel saved; with a single
        // match the slider range is 1..1.
        var folder = App.NewFolder();
        var panel = new App(folder, "panel");
        panel.Do(FillForm);
        panel.Do("click Save");
        panel.End();
        var client = new App(folder, "client");
        Assert.Contains("matchSlider: slider 1 (1..1)", client.Screen);
        Assert.Contains("Teams: Galatasaray - Fenerbahce", client.Do("slide oddSlider 3", "click Generate"));
        client.End();
    }
}
