/*
 * Lists a user's messages and opens each one in a separate info dialog. Initialize fills the list,
 * and selecting a message shows its body and button text. Closing that info dialog marks the
 * message read on the server and removes it from the list. The dialog's own button closes it and
 * then runs the caller's callback.
 */
using UnityEngine;
using UserInterface.Generic;
using Systems.Networking;
using Data.Json;

namespace UserInterface.Dialogs
{
    public class UserInboxDialog : MonoBehaviour
    {
        [SerializeField] private ListBox m_MessagesListBox	= null;
        [SerializeField] private GameObject m_MessageListItem = null;

        private System.Action m_OnButtonClickedCB = null;

        private void Initialize(UserMessage[] messages, System.Action onButtonClickedCB)
        {
            m_OnButtonClickedCB = onButtonClickedCB;
            m_MessagesListBox.onSelectedItemCB += OnSelect_Message;
            for (int i = 0; i < messages.Length; i++)
            {
                string label = messages[i].subject;
                // Messages without a subject are labelled by their body text instead.
                if(string.IsNullOrEmpty(label) == true)
                {
                    label = messages[i].body;
                }

                ListBoxItem item = ListBoxItem.Create(m_MessageListItem, label);
                item.userData = messages[i];
                m_MessagesListBox.AddItem(item);
            }
        }

        private void OnSelect_Message(ListBoxItem item)
        {
            UserMessage message = (UserMessage)item.userData;
            InfoDialog.Create("Dialogs/UserInboxMessageDialog", message.body, message.buttonText, ()=> OnClosed_Message(message));
        }

        private void OnClosed_Message(UserMessage message)
        {
            // The selected item is removed only if it still holds this message, which is checked
            // by reference below.
            ListBoxItem listItem = m_MessagesListBox.selectedItem;
            ReadUserMessageRequest request = new ReadUserMessageRequest(message.id);
            TeldelixWebRequest<JsonResponse> webRequest = new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "setMessageRead.php", request);
            // The read request runs in the background with no waiting indicator and no retry
            // prompt, and its response is not awaited.
            webRequest.showWaitingIndicator = false;
            webRequest.canUserRetry = false;
            webRequest.SendWebRequestNoWait();

            //	Since we don't require a server response to delete it we can just delete it as soon as we close the Info
            if (listItem != null && listItem.userData == (object)message)
            {
                m_MessagesListBox.RemoveItem(listItem);
                Destroy(listItem.gameObject);
            }
        }

        public void OnClick_Button()
        {
            // Unity destroys the object at the end of the frame, so the callback below still runs
            // on a live component.
            Destroy(gameObject);
            m_OnButtonClickedCB?.Invoke();
        }

        public static UserInboxDialog Create(UserMessage[] messages, System.Action onButtonClickedCB = null)
        {
            UserInboxDialog dialog = Instantiate(Resources.Load<GameObject>("Dialogs/UserInboxDialog")).GetComponent<UserInboxDialog>();

            dialog.Initialize(messages, onButtonClickedCB);

            return dialog;
        }
    }   //  END Class UserInboxDialog
}   //  END Namespace UserInterface.Dialogs
