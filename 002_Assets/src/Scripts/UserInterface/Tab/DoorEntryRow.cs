/*
 * A Unity UI row for editing one door: which wall it sits on, whether it is the main door, and its
 * offset, width and height. Lengths are stored in feet and shown in the current user's preferred
 * unit. Awake subscribes to the wall list and the main-door toggle, and Initialize must fill the
 * wall list before a wall can be picked. SetDoor loads a door into the fields, GetDoor reads a new
 * door back from them, and Clear resets the row. OnChangedRowCB fires when the user picks a
 * different wall or turns the main-door toggle on.
 */
using UnityEngine;
using UnityEngine.UI;
using UserInterface.Generic;

namespace UserInterface.Tab
{
    public sealed class DoorEntryRow : MonoBehaviour
    {
        [SerializeField] private Text m_txtWall;
        [SerializeField] private Toggle m_ToggleWall;
        [SerializeField] private Toggle m_ToggleMainDoor;
        [SerializeField] private InputField m_InputOffset;
        [SerializeField] private InputField m_InputDimension;
        [SerializeField] private InputField m_InputHeight;
        [SerializeField] private ListBox m_ListBox_Walls;
        [SerializeField] private GameObject m_ListBoxItemPrefab;

        public delegate void OnChangedRowCallback();

        public event OnChangedRowCallback OnChangedRowCB;

        public int SegmentIndex { get; private set; }

        public bool IsMainDoor => m_ToggleMainDoor.isOn;

        /// <summary>
        /// The getter reads only the offset field, while the setter changes all five controls; the
        /// wall list box is left as it is.
        /// </summary>
        public bool CanEdit
        {
            get => m_InputOffset.interactable;
            set
            {
                m_ToggleWall.interactable = value;
                m_ToggleMainDoor.interactable = value;
                m_InputOffset.interactable = value;
                m_InputDimension.interactable = value;
                m_InputHeight.interactable = value;
            }
        }

        void Awake()
        {
            m_ListBox_Walls.onSelectedItemCB += ListBox_Walls_OnSelectedItem;
            m_ToggleMainDoor.onValueChanged.AddListener(OnToggle_MainDoor);
        }

        /// <summary>
        /// The loop starts at -1, so the first entry is "-" for no wall. For example, segmentCount
        /// 3 gives "-", A, B and C, with userData -1, 0, 1 and 2.
        /// </summary>
        public void Initialize(int segmentCount)
        {
            m_ListBox_Walls.Clear();
            for (var i = -1; i < segmentCount; i++)
            {
                var wallItem = ListBoxItem.Create(m_ListBoxItemPrefab, GetWallLetter(i).ToString());
                wallItem.userData = i;
                m_ListBox_Walls.AddItem(wallItem);
            }
        }

        /// <summary>
        /// Both toggles are reset to off without notifying. Picking the wall that is already set
        /// returns before any event fires.
        /// </summary>
        private void ListBox_Walls_OnSelectedItem(ListBoxItem item)
        {
            m_ToggleWall.SetIsOnWithoutNotify(false);
            item.isOn = false;
            var previousSegmentIndex = SegmentIndex;
            if (previousSegmentIndex == (int)item.userData) return;
            SegmentIndex = (int)item.userData;
            m_txtWall.text = GetWallLetter(SegmentIndex).ToString();
            
            OnChangedRowCB?.Invoke();
        }

        /// <summary>
        /// Turning the toggle off raises no event; only switching it on notifies listeners.
        /// </summary>
        private void OnToggle_MainDoor(bool isMainDoor)
        {
            if (!isMainDoor) return;
            
            OnChangedRowCB?.Invoke();
        }

        /// <summary>
        /// SetIsOnWithoutNotify keeps loading a door from raising OnChangedRowCB. "N0" rounds each
        /// value to a whole number, so 3.4 is shown as "3".
        /// </summary>
        public void SetDoor(int segmentIndex, Data.Json.UserFacility.Segment.Door door)
        {
            SegmentIndex = segmentIndex;
            m_txtWall.text = GetWallLetter(segmentIndex).ToString();
            m_ToggleMainDoor.SetIsOnWithoutNotify(door.isMainDoor);
            m_InputOffset.text = Data.User.UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(door.offset).ToString("N0");
            m_InputDimension.text = Data.User.UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(door.dimension).ToString("N0");
            m_InputHeight.text = Data.User.UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(door.height).ToString("N0");
        }

        /// <summary>
        /// Indices outside 0 to 8, including -1, map to '-'.
        /// </summary>
        private char GetWallLetter(int segmentIndex)
        {
            switch (segmentIndex)
            {
                case 0: return 'A';
                case 1: return 'B';
                case 2: return 'C';
                case 3: return 'D';
                case 4: return 'E';
                case 5: return 'F';
                case 6: return 'G';
                case 7: return 'H';
                case 8: return 'I';
                default: return '-';
            }
        }

        /// <summary>
        /// A field that fails to parse keeps the default value of the new Door.
        /// </summary>
        public Data.Json.UserFacility.Segment.Door GetDoor()
        {
            var door = new Data.Json.UserFacility.Segment.Door();
            
            if (float.TryParse(m_InputOffset.text, out var offset))
            {
                door.offset = Data.User.UserProfile.currentUser.userPrefs.ConvertPreferredUnitToFeet(offset);
            }
            if (float.TryParse(m_InputDimension.text, out var dimension))
            {
                door.dimension = Data.User.UserProfile.currentUser.userPrefs.ConvertPreferredUnitToFeet(dimension);
            }
            if (float.TryParse(m_InputHeight.text, out var height))
            {
                door.height = Data.User.UserProfile.currentUser.userPrefs.ConvertPreferredUnitToFeet(height);
            }
            else if(door.height==0)
            {
                door.height = 100;
            }
            door.isMainDoor = IsMainDoor;
            return door;
        }

        public void Clear()
        {
            // -1 matches the "-" entry that Initialize adds first.
            SegmentIndex = -1;
            m_ToggleMainDoor.SetIsOnWithoutNotify(false);
            m_txtWall.text = "-";
            m_InputOffset.text = "";
            m_InputDimension.text = "";
            m_InputHeight.text = "";
        }
    }
}
