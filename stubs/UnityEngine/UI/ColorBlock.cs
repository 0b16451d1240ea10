// Stand-in for Unity UI (UnityEngine.UI): UI state only, no rendering.
namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        private Color m_NormalColor;

        public Color normalColor
        {
            get { return m_NormalColor; }
            set { m_NormalColor = value; }
        }
    }
}
