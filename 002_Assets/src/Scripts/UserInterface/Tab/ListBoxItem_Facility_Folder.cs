/*
 * A Unity UI folder row in a facilities list holds facility list items, shows or hides them when
 * clicked, and accepts dragged items dropped onto it. Initialize builds one item per facility from
 * the prefab and starts with the Toggle off. OnClick_Item flips the open state, rotates the arrow
 * and sets each held item's visibility. Items are siblings of the folder under its parent, not its
 * children, so SortToTop and OnDrop place them by sibling index after the folder. A static
 * dragging flag shared with DraggableListBoxItem hides the delete button during drags, and
 * deleteFolderPopup hands this folder to the scene's FacilitiesTabController.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UserInterface.Tab
{
    public class ListBoxItem_Facility_Folder : MonoBehaviour, UnityEngine.EventSystems.IDropHandler
    {
        [SerializeField]
        GameObject m_PrefabListBoxFacility;
        [SerializeField]
        RectTransform m_Arrow;

        /// <summary>
        /// Items are tracked here but parented beside the folder, so RemoveModel both drops the
        /// entry and destroys its GameObject.
        /// </summary>
        public List<UserInterface.Generic.ListBoxItem> m_FacilityItems = new List<UserInterface.Generic.ListBoxItem>();
        #region public properties & fields
        public int FacilityCount
        {
            get { return m_FacilityItems.Count; }
        }
        #endregion

        [SerializeField]
        GameObject listContents;
        /// <summary>
        /// Starts false, matching the unrotated arrow; only OnClick_Item changes it.
        /// </summary>
        bool isOpen;
        public Text labelText;
        public GameObject deleteButton;

        public int folderID;
        public string folderName;

        public UserInterface.Generic.ListBoxItem[] Initialize(Data.Json.UserFacility[] facilities,
            ListBoxItem_AircraftModel.AircraftModelCallback onChangedFavoriteCB)
        {
            foreach (Data.Json.UserFacility facility in facilities)
            {
                var item = UserInterface.Generic.ListBoxItem.Create(m_PrefabListBoxFacility, facility.nameA);
                // Keeps the source facility record on the item for later lookup.
                item.userData = facility;
                item.GetComponent<ListBoxItem_Facility_Folder>();
                m_FacilityItems.Add(item);
            }
            GetComponent<Toggle>().isOn = false;
            return m_FacilityItems.ToArray();
        }

        public void Collapse()
        {
            
        }

        public void OnClick_Item()
        {
            isOpen = !isOpen;
            if (isOpen)
            {
                // A -90 degree turn about Z marks the open state.
                m_Arrow.localEulerAngles = new Vector3(0, 0, -90);
            }
            else
            {
                m_Arrow.localEulerAngles = Vector3.zero;
                
            }
            for (int i = 0; i < m_FacilityItems.Count; i++)
            {
                m_FacilityItems[i].gameObject.SetActive(isOpen);
            }

        }

        public void RemoveModel(int modelID)
        {
            // Matches on the ListBoxItem_AircraftModel component's Model id; FindIndex gives -1
            // when nothing matches, so nothing is removed.
            int index = m_FacilityItems.FindIndex(lbi =>
                lbi.GetComponent<ListBoxItem_AircraftModel>().Model.id == modelID);
            if (index >= 0)
            {
                var item = m_FacilityItems[index];
                m_FacilityItems.RemoveAt(index);
                Destroy(item.gameObject);
            }
        }

        public void SortToTop()
        {
            // Walking backwards and moving each item to first sibling keeps list order at the top;
            // the folder then moves above them, so items A,B end as folder,A,B.
            for (int i = m_FacilityItems.Count - 1; i >= 0; --i)
            {
                m_FacilityItems[i].transform.SetAsFirstSibling();
            }
            transform.SetAsFirstSibling();
        }

        public void deleteFolderPopup()
        {
            FacilitiesTabController fc = FindObjectOfType<FacilitiesTabController>();
            fc.folderToDelete = this;
            fc.deleteFolderDialog.SetActive(true);
            fc.deleteFolderText.text = "Delete Folder '" + folderName + "'?\nAll Facilities in folder will still be preserved.";
        }

        public void OnDrop(UnityEngine.EventSystems.PointerEventData eventData)
        {
            // Clearing the shared flag first lets Update show delete buttons again.
            DraggableListBoxItem.isDragging = false;
            var go = eventData.pointerDrag;
            var dragItem = go.GetComponent<DraggableListBoxItem>();

            // A drop from another list adds the item, refreshes the count label and places it
            // right after the folder; a drop from this folder keeps its earlier tempIndex.
            if (dragItem.parentList != transform)
            {
                dragItem.isDropped = true;
                m_FacilityItems.Add(go.GetComponent<UserInterface.Generic.ListBoxItem>());
                dragItem.parentList = transform;
                dragItem.tempIndex = transform.GetSiblingIndex() + 1;

                if (m_FacilityItems.Count > 0)
                {
                    labelText.text = folderName + " (" + m_FacilityItems.Count.ToString() + ")";
                }
                else
                {
                    labelText.text = folderName;
                }

            }
            else
            {
                dragItem.isDropped = true;
                dragItem.parentList = transform;
            }

            // The parent is the folder's parent, so the item sits as a sibling below the folder.
            dragItem.transform.SetParent(dragItem.parentList.parent);
            dragItem.transform.SetSiblingIndex(dragItem.tempIndex);

            // Re-enables raycasts so the item can be clicked or dragged again.
            go.GetComponent<Image>().raycastTarget = true;

            // An item dropped into a collapsed folder is hidden like the folder's other items.
            if (!isOpen)
            {
                go.SetActive(false);
            }
        }

        public void Update()
        {
            // Runs every frame, hiding the delete button while any item is dragged.
            deleteButton.SetActive(!DraggableListBoxItem.isDragging);
        }
    }
}
