// Stand-in for the Unity engine (not Unity): the UI event system, its pointer data and handler interfaces (no pointer is over the UI here).
namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler
	{
	}

	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public interface IPointerEnterHandler : IEventSystemHandler
	{
		void OnPointerEnter(PointerEventData eventData);
	}

	public interface IPointerExitHandler : IEventSystemHandler
	{
		void OnPointerExit(PointerEventData eventData);
	}

	public interface IScrollHandler : IEventSystemHandler
	{
		void OnScroll(PointerEventData eventData);
	}

	public interface IDragHandler : IEventSystemHandler
	{
		void OnDrag(PointerEventData eventData);
	}

	public class UIBehaviour : MonoBehaviour
	{
	}

	public class PointerEventData
	{
		public enum InputButton
		{
			Left = 0,
			Right = 1,
			Middle = 2
		}

		public InputButton button;
		public Vector2 position;
		public Vector2 scrollDelta;
		// The UI is a screen overlay, drawn by no camera.
		public Camera enterEventCamera;
		public Camera pressEventCamera;
	}

	public class EventSystem : UIBehaviour
	{
		// The last event system enabled, as in Unity.
		public static EventSystem current;

		protected GameObject _selected;

		public GameObject currentSelectedGameObject
		{
			get { return _selected; }
		}

		void OnEnable()
		{
			current = this;
		}

		void OnDisable()
		{
			if (current == this)
			{
				current = null;
			}
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			_selected = selected;
		}

		// No pointer is over the UI here.
		public bool IsPointerOverGameObject()
		{
			return false;
		}
	}
}
