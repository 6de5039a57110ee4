using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UserInterface.Tab
{
	// Lets a ListBoxItem of the facilities list be dragged onto a folder (ListBoxItem_Facility_Folder.OnDrop
	// takes it in and sets isDropped); dropped anywhere else it goes back to its place.
	public class DraggableListBoxItem : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public static bool isDragging = false;

		// The list the item belongs to: the list box's container or a folder
		public Transform parentList { get; set; }
		public bool isDropped { get; set; }
		// Where the item goes among its siblings when it is dropped
		public int tempIndex { get; set; }

		private Vector3 m_StartPosition;

		private void Start()
		{
			if (parentList == null)
			{
				parentList = transform.parent;
			}
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			isDragging = true;
			isDropped = false;
			tempIndex = transform.GetSiblingIndex();
			m_StartPosition = transform.position;
			// Lets the folder under the pointer receive the drop
			GetComponent<Image>().raycastTarget = false;
		}

		public void OnDrag(PointerEventData eventData)
		{
			transform.position = eventData.position;
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			isDragging = false;
			if (!isDropped)
			{
				transform.position = m_StartPosition;
				transform.SetSiblingIndex(tempIndex);
				GetComponent<Image>().raycastTarget = true;
			}
		}
	}
}
