// Stands in for TextMeshPro's TMP_Text, TextMeshProUGUI, TextMeshPro and TextAlignmentOptions (text held; nothing is drawn).
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public enum TextAlignmentOptions { TopLeft = 257, Top = 258 }
}
