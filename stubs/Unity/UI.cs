// Stand-in for Unity's UnityEngine.UI, for running Rain Cycler without the game.
namespace UnityEngine.UI
{
    // plain data: nothing draws; what would be drawn is kept for the host to show
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public virtual bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple = 0
        }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
    }

    public class RawImage : MaskableGraphic { }

    [RequireComponent(typeof(RectTransform))]
    public class Mask : MonoBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : MonoBehaviour
    {
        public virtual bool ignoreLayout { get; set; }
    }

    /// <summary>
    /// InputField has no members in this stub, unlike Unity's, which holds text and focus state.
    /// </summary>
    public class InputField : MonoBehaviour { }
}
