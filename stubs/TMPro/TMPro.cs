// Plain stand-in for TextMesh Pro (namespace TMPro), written from what the game's scripts call.
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI : Graphic
    {
        public string text = "";
        public void SetText(string sourceText) { text = sourceText; }
    }
}
