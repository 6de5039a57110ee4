/*
 * Presents user aliases in a list box and returns the chosen one through a callback, built from a
 * prefab by Create. Initialize adds one item per alias in array order, keeps the alias as the
 * item's user data, and hooks selection to OnSelect_Alias.
 */
using UnityEngine;
using UserInterface.Generic;
using Data.Json;

namespace UserInterface.Dialogs
{
    public class UserAliasDialog : MonoBehaviour
    {
        public delegate void OnSelectAliasCallback(UserAlias alias);

        [SerializeField] private ListBox m_ListBox = null;
        [SerializeField] private GameObject m_ListItem = null;

        private OnSelectAliasCallback m_OnSelectAliasCB = null;

        private void Initialize(UserAlias[] aliases, OnSelectAliasCallback onSelectAliasCB)
        {
            m_OnSelectAliasCB = onSelectAliasCB;
            m_ListBox.onSelectedItemCB += OnSelect_Alias;
            for (int i = 0; i < aliases.Length; i++)
            {
                // aliases must be non-null, and each item is labelled with the alias name.
                ListBoxItem item = ListBoxItem.Create(m_ListItem, aliases[i].name);
                item.userData = aliases[i];
                m_ListBox.AddItem(item);
            }
        }

        private void OnSelect_Alias(ListBoxItem item)
        {
            UserAlias aliasResult = (UserAlias)item.userData;
            // The callback runs before the dialog is destroyed, and with no callback a selection
            // just closes the dialog.
            m_OnSelectAliasCB?.Invoke(aliasResult);
            Destroy(gameObject);
        }

        public static UserAliasDialog Create(UserAlias[] aliases, OnSelectAliasCallback onSelectAliasCB = null)
        {
            UserAliasDialog dialog = Instantiate(Resources.Load<GameObject>("Dialogs/UserAliasDialog")).GetComponent<UserAliasDialog>();

            dialog.Initialize(aliases, onSelectAliasCB);

            return dialog;
        }
    }   //  END Class UserAliasDialog
}   //  END Namespace UserInterface.Dialogs
