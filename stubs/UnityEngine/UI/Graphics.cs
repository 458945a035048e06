// Stand-in for UnityEngine.UI's graphics and layout components (Graphic, Text, Image, RawImage, Shadow, LayoutElement, ScrollRect): values kept in serialised fields, nothing drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		public Color color = Color.white;
		public bool raycastTarget = true;
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		[SerializeField] string m_Text = "";
		public Font font;
		public int fontSize = 14;
		public string text { get => m_Text; set => m_Text = value ?? ""; }
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite;
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture;
	}

	public class Shadow : UIBehaviour { }

	public class LayoutElement : UIBehaviour
	{
		public float preferredWidth = -1;
	}

	public class ScrollRect : UIBehaviour
	{
		public RectTransform content;
	}
}
