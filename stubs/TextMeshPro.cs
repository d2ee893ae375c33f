// Stand-in for TextMesh Pro (TMPro): text components that keep their text; the start prints it.
using UnityEngine;

namespace TMPro
{
    public class TextMeshPro : Component
    {
        public string text = "";
    }

    public class TextMeshProUGUI : Component
    {
        public string text = "";
    }
}
