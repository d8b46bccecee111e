// Stand-in for TextMesh Pro (headless): texts as data holders.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
    }

    public class TextMeshPro : TMP_Text { }

    public class TextMeshProUGUI : TMP_Text { }
}
