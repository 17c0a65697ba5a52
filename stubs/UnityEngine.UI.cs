// A plain stand-in for Unity's UI module, not the module: the Text and Image that the scripts use.
namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text;
        public Color color = Color.white;
    }

    public class Image : Behaviour
    {
    }
}
