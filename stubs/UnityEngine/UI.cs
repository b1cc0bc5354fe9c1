// Stand-in for Unity: the UI image, pointer events and TextMeshPro text that the scripts use.
using UnityEngine;

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite;
        public Color color = Color.white;

        internal override void CopyFrom(Component original)
        {
            sprite = ((Image)original).sprite;
            color = ((Image)original).color;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
}

namespace TMPro
{
    /// <summary>
    /// Concrete here, unlike TextMeshPro, where TMP_Text is abstract.
    /// </summary>
    public class TMP_Text : Component
    {
        public string text;
    }
}
