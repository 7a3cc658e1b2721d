// Shortcuts for building scene objects, as Unity's editor would lay them out.
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

static class Ui
{
    /// <summary>
    /// The object starts as a root and SetParent moves it under parent, or it stays a root for
    /// null; SetActive runs either way, and only true passes the object to UnityPlayer.Awaken.
    /// </summary>
    public static GameObject Obj(string name, GameObject parent = null, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// The component is returned, not its new object; reach the object through gameObject.
    /// </summary>
    public static T Add<T>(string name, GameObject parent) where T : Component => Obj(name, parent).AddComponent<T>();

    public static TextMeshProUGUI Label(string name, GameObject parent, string text = "")
    {
        var label = Add<TextMeshProUGUI>(name, parent);
        label.text = text;
        return label;
    }

    public static Button Btn(string name, GameObject parent, UnityAction onClick = null)
    {
        var button = Add<Button>(name, parent);
        if (onClick != null) button.onClick.AddListener(onClick);
        return button;
    }

    public static Slider Slider(string name, GameObject parent, float min, float max, UnityAction onChanged)
    {
        var slider = Add<Slider>(name, parent);
        slider.wholeNumbers = true;
        slider.maxValue = max;
        slider.minValue = min;
        // The new float value is dropped, so onChanged takes no argument.
        slider.onValueChanged.AddListener(value => onChanged());
        return slider;
    }

    // A scrolling list: a ScrollRect with a vertical Scrollbar, a Viewport and the Content below it.
    public static GameObject Scroll(string name, GameObject parent)
    {
        var scroll = Add<ScrollRect>(name, parent);
        scroll.verticalScrollbar = Add<Scrollbar>("Scrollbar", scroll.gameObject);
        // Only Content is returned, two levels below the ScrollRect, and of the ScrollRect's parts
        // only verticalScrollbar is assigned.
        return Obj("Content", Obj("Viewport", scroll.gameObject));
    }
}
