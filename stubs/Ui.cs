// Stand-ins for the game engine's UI image (UnityEngine.UI) and the TextMeshPro text component (TMPro):
// nothing is drawn, they keep their colour and text.
namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Color color = Color.white;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Component
    {
        public string text = "";
    }
}
