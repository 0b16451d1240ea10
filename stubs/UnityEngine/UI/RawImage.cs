// Stand-in for Unity UI (UnityEngine.UI): UI state only, no rendering.
namespace UnityEngine.UI
{
    public class RawImage : Graphic
    {
        private Texture m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }
    }
}
