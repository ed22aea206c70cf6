// Stand-in for Unity's UnityEngine.UI.Text: the string and its settings are kept, nothing is drawn.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        string m_Text = "";

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    }
}
