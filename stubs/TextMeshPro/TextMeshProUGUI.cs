// Stand-in for TextMeshPro's UI text: the player shows its text.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : Behaviour
    {
        public string text = "";
        public float fontSize = 36;
    }
}
