/*
 * A list-box row that shows one alias in an input field and lets the user edit, cancel, save or
 * remove it. Whether a save or removal goes through is decided by callbacks from the owner.
 * Initialize must run before any click handler. Edit mode has no separate flag: it is read from,
 * and set through, whether the input field's background Image is enabled, which SetEditMode
 * switches together with the buttons.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using Data.Json;
using Data.User;


namespace UserInterface.Tab
{
    public class ListBoxItem_Alias : MonoBehaviour
    {
        /// <summary>
        /// Returns true when the owner accepts the change; for a save, false makes the item roll
        /// back to its previous name.
        /// </summary>
        public delegate bool OnAliasCallback(ListBoxItem_Alias aliasItem);


        [SerializeField] private InputField     m_InputAlias    = null;
        [SerializeField] private Button         m_BtnEdit       = null;
        [SerializeField] private Button         m_BtnCancel     = null;
        [SerializeField] private Button         m_BtnSave       = null;
        [SerializeField] private Button         m_BtnRemove     = null;

        private OnAliasCallback m_OnSaveCB;
        private OnAliasCallback m_OnRemoveCB;

        public UInt32 aliasID { get; private set; }
        public string aliasName { get; private set; }


        /// <summary>
        /// An aliasID of 0 marks a new alias: its input background shows at once so it can be typed
        /// into, while Edit and Remove stay disabled until it has an ID. onSaveCB is required;
        /// onRemoveCB may be null.
        /// </summary>
        public void Initialize(UInt32 aliasID, string aliasName, OnAliasCallback onSaveCB, OnAliasCallback onRemoveCB)
        {
            if(onSaveCB == null)
                throw new System.ArgumentNullException("onSaveCB");

            this.aliasID    = aliasID;
            this.aliasName  = aliasName;
            m_OnSaveCB      = onSaveCB;
            m_OnRemoveCB    = onRemoveCB;

            m_InputAlias.text   = aliasName;
            var isNew           = (aliasID == 0);
            // This Image is also the edit-mode flag that OnClick_Edit reads.
            m_InputAlias.GetComponent<Image>().enabled  = isNew;

            m_BtnEdit.gameObject.SetActive(true);
            m_BtnEdit.interactable = (!isNew);
            m_BtnCancel.gameObject.SetActive(false);
            m_BtnSave.interactable = false;

            m_BtnRemove.interactable = (!isNew);
        }


        public void OnClick_Save()
        {
            if(m_InputAlias.text.Length == 0)
            {
                Dialogs.InfoDialog.Create("Alias must contain at least 1 character.");
                return;
            }
            string origAliasName = aliasName;

            // aliasName is set before the callback so the owner can read the new name from the
            // item; it is restored if the callback refuses.
            aliasName = m_InputAlias.text;

            if(m_OnSaveCB(this) == true)
            {
                SetEditMode(false);
            }
            else
            {
                aliasName = origAliasName;
                m_InputAlias.text = origAliasName;
            }
        }


        public void OnClick_Edit()
        {
            // A disabled Image means the item is not editing, so the click enters edit mode;
            // otherwise it leaves edit mode without restoring the text, unlike Cancel.
            var isEditing = (m_InputAlias.GetComponent<Image>().enabled == false);
            SetEditMode(isEditing);
        }


        public void OnClick_Cancel()
        {
            m_InputAlias.text = aliasName;
            SetEditMode(false);
        }


        private void SetEditMode(bool isEditing)
        {
            m_InputAlias.GetComponent<Image>().enabled = isEditing;

            // Edit is re-enabled here, so a new item whose Edit started disabled becomes editable
            // after its first save or cancel.
            m_BtnEdit.interactable = true;
            m_BtnEdit.gameObject.SetActive(!isEditing);
            m_BtnCancel.gameObject.SetActive(isEditing);
            m_BtnSave.interactable = isEditing;
        }


        public void OnClick_Remove()
        {
            if(m_OnRemoveCB != null)
            {
                m_OnRemoveCB(this);
            }
        }


        public void OnValueChanged_Alias()
        {
            // This only switches the button; OnClick_Save still checks for empty text.
            m_BtnSave.interactable = (m_InputAlias.text.Length > 0);   
        }
    }
}
