/*
 * Lists the current user's message subjects in a list box. Selecting one shows its body and the OK
 * button. Closing it tells the server the message was read, without waiting for the reply, then
 * removes it locally and rebuilds the list.
 */
using Data.User;
using Data.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UserInterface.Generic;

public class HomePanelMessageBox : MonoBehaviour
{
    [SerializeField] private ListBox _messageListBox;
    [SerializeField] private GameObject _prefabListBoxTextItem;
    [SerializeField] private TMP_Text _messageTextBox;
    [SerializeField] private Button _okButton;

    private int _currentMessageIndex;

    private void Awake()
    {
        // Subscribed in Awake, so selections are handled before LoadMessages first fills the list.
        _messageListBox.onSelectedItemCB += OnClick_Message;
    }

    public void LoadMessages()
    {
        _messageListBox.Clear();

        if (UserProfile.currentUser.userMessages == null) return;

        foreach (var aMessage in UserProfile.currentUser.userMessages)
        {
            var item = UserInterface.Generic.ListBoxItem.Create(_prefabListBoxTextItem, aMessage.subject);
            _messageListBox.AddItem(item);
        }
    }
    void OnClick_Message(ListBoxItem item)
    {
        // The selected row index is used directly as an index into userMessages, which holds
        // because LoadMessages adds items in list order.
        _currentMessageIndex = _messageListBox.FindSelectedToggle();
        _messageTextBox.text = UserProfile.currentUser.userMessages[_currentMessageIndex].body;

        _okButton.gameObject.SetActive(true);
    }

    public void OnClosed_Message()
    {
        
        ReadUserMessageRequest request = new ReadUserMessageRequest(UserProfile.currentUser.userMessages[_currentMessageIndex].id);

        var webRequest = new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "setMessageRead.php", request)
        {
            showWaitingIndicator = false, canUserRetry = false
        };
        webRequest.SendWebRequestNoWait();

        // Removing the message before reloading keeps list rows and userMessages indices aligned.
        UserProfile.currentUser.userMessages.RemoveAt(_currentMessageIndex);

        LoadMessages();

        _okButton.gameObject.SetActive(false);
    }
}
