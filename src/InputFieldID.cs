/*
 * When OnSelect is called, it writes this field's fieldID into PanelManager's static
 * AddMatchInputFieldIndex.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class InputFieldID : MonoBehaviour {

    public int fieldID;
    public void OnSelect(BaseEventData eventData)
    {
        PanelManager.AddMatchInputFieldIndex = fieldID;
    }
}
