/*
 * Displays one alias row, showing the alias ID and name and reporting a delete click to its owner
 * through a callback. Create instantiates the prefab, and the caller then supplies the values and
 * the remove callback with Initialize. The row's toggle switches whether its delete button can be
 * pressed.
 */
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.UI;
using TMPro;

namespace UserInterface.Tab
{
    public class NewListboxItem_Alias : MonoBehaviour
    {
        public uint aliasID { get; private set; }
        public string aliasName { get; private set; }

        [SerializeField] private TMP_Text _aliasNameText = null;

        [SerializeField] private Button _buttonDelete = null;

        [SerializeField] public TMP_Text AliasIdText = null;

        [SerializeField] private Toggle _toggle = null;

        [SerializeField] private Button _deleteAliasButton = null;

        public object userData;

        public delegate bool OnAliasCallback(NewListboxItem_Alias aliasItem);

        private OnAliasCallback m_OnSaveCB = null;
        private OnAliasCallback m_OnRemoveCB = null;

        /// <summary>
        /// Only instantiates the prefab and returns its component; Initialize must be called before
        /// the row shows anything.
        /// </summary>
        public static NewListboxItem_Alias Create(GameObject prefab, string label)
        {
            NewListboxItem_Alias instance = Instantiate(prefab).GetComponent<NewListboxItem_Alias>();
            return instance;
        }

        public void Initialize(uint aliasID, string aliasName, OnAliasCallback onSaveCB, OnAliasCallback onRemoveCB)
        {
            this.AliasIdText.text = aliasID.ToString();
            this._aliasNameText.text = aliasName;
            this.aliasID = aliasID;
            this.aliasName = aliasName;
            m_OnRemoveCB = onRemoveCB;
        }

        public void OnClick_Delete()
        {
            // Does nothing when no remove callback was supplied.
            m_OnRemoveCB?.Invoke(this);
        }

        /// <summary>
        /// Keeps the delete button interactable exactly when the toggle is on.
        /// </summary>
        public void OnToggleClick()
        {
            if (_toggle.isOn)
            {
                _deleteAliasButton.interactable = true;
            }
            else
            {
                _deleteAliasButton.interactable = false;
            }
        }
    }
}
