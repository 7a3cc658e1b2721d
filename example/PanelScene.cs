// The admin panel's scene: its objects, the fields Unity's inspector would set, and the
// inspector's listeners.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Ui;

/// <summary>
/// PanelManager sits on a Panel child of Canvas, while the objects its fields point at are its
/// siblings under Canvas.
/// </summary>
static class PanelScene
{
    public static void Build()
    {
        // The Manager object is built exactly as in ClientScene, tag included.
        var manager = Obj("Manager");
        manager.tag = "Manager";
        manager.AddComponent<GameSparksManager>();
        manager.AddComponent<GameSparksUnity>();
        var checks = Obj("Checks");
        checks.AddComponent<SerializeTest>();
        checks.AddComponent<ListTesting>();

        var canvas = Obj("Canvas");
        var panel = Obj("Panel", canvas).AddComponent<PanelManager>();
        Label("UserID", canvas).gameObject.AddComponent<UserIDShow>();
        panel.addMatchBTN = Btn("addMatchBTN", canvas);
        panel.editMatchBTN = Btn("editMatchBTN", canvas);
        // The list starts empty; the six Input fields made below are not added to it here.
        panel.AddMatchInputFields = new List<InputField>();
        Btn("Exit", canvas, panel.ExitApp);

        var add = Obj("addMatchSection", canvas);
        panel.addMatchSection = add.transform;
        var fields = Obj("Fields", add);
        // Each row pairs a Label showing the field's name with an InputField, and the InputFieldID
        // sits on that InputField's own object.
        foreach (var name in new[] { "Flag", "League", "Date", "Time", "Home", "Away" })
        {
            var row = Obj(name, fields);
            Label("Label", row, name);
            Field("Input", row).gameObject.AddComponent<InputFieldID>();
        }
        // The cast holds because every GameObject's transform is a RectTransform.
        panel.TipsParent = (RectTransform)Obj("TipsParent", add).transform;
        Btn("AddTip", add, panel.AddTipPrefab);
        Btn("Save", add, panel.SaveMatch);
        // Back here and in editMatchesSection both call ResetScene.
        Btn("Back", add, panel.ResetScene);

        var edit = Obj("editMatchesSection", canvas);
        panel.editMatchesSection = edit.transform;
        panel.matchPrefabsParent = Scroll("Matches", edit).transform;
        Btn("Back", edit, panel.ResetScene);

        var error = Obj("errorMessage", canvas);
        panel.errorMessage = error.transform;
        Add<Text>("ErrorText", error);
        Btn("Close", error, panel.CloseError);

        // Passing false makes Obj call SetActive(false), so these three start hidden, and their
        // children, though active themselves, are not active in the hierarchy; Yes and No below
        // get no listeners.
        panel.deleteTipApproval = Obj("deleteTipApproval", canvas, false);
        var dialog = Obj("Dialog", panel.deleteTipApproval);
        Label("Question", dialog, "Delete this tip?");
        Btn("Yes", dialog);
        Btn("No", dialog);

        panel.processingPopUp = Obj("processingPopUp", canvas, false);
        Label("Message", panel.processingPopUp, "Processing...");
        panel.loading = Obj("loading", canvas, false);
        Label("Message", panel.loading, "Loading...");

        panel.TipPrefab = Obj("TipPrefab");
        Field("Tip", panel.TipPrefab);
        Field("Odd", panel.TipPrefab);

        var match = panel.matchPrefab = Obj("matchPrefab");
        Label("Label", match, "Match");
        foreach (var name in new[] { "Flag", "League", "Home", "Away" }) Field(name, match);
        // Drawable and Actual are the only buttons here given an Image; Update and Tips get no
        // listeners.
        foreach (var name in new[] { "Drawable", "Actual" }) Btn(name, match).gameObject.AddComponent<Image>();
        Field("Date", match);
        Field("Time", match);
        Btn("Update", match);
        Btn("Tips", match);

        panel.tipPrefabEdit = Obj("tipPrefabEdit");
        panel.tipPrefabEdit.AddComponent<TipBehavior>();
        Field("Tip", panel.tipPrefabEdit);
        Field("Odd", panel.tipPrefabEdit);
        Btn("Delete", panel.tipPrefabEdit);

        panel.tipEditParent = Obj("tipEditParent");
        var buttons = Obj("Buttons", panel.tipEditParent);
        Btn("Add", buttons);
        Btn("Save", buttons);
        // match here is panel.matchPrefab; all four prefabs go to UnityPlayer.Prefab only after
        // their children exist.
        foreach (var prefab in new[] { panel.TipPrefab, match, panel.tipPrefabEdit, panel.tipEditParent }) UnityPlayer.Prefab(prefab);
    }

    static InputField Field(string name, GameObject parent) => Add<InputField>(name, parent);
}
