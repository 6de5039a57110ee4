/*
 * Collects four text fields in a modal panel, posts them as a form to the configured URL and
 * reports the outcome in a status label. Awake hides the panel and wires the open, send and close
 * buttons. Sending first checks that every trimmed value is non-empty, then starts a coroutine
 * that posts the form. While the coroutine runs, isSending and a disabled send button block a
 * second submission. The status colour is derived from the message text.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class EmailFormController : MonoBehaviour
{
    [Header("Server")]
    [SerializeField] private string formUrl = "https://forms.example/unity/send_form_email.php";

    [Header("UI")]
    [SerializeField] private GameObject modalPanel;
    [SerializeField] private TMP_InputField field1;
    [SerializeField] private TMP_InputField field2;
    [SerializeField] private TMP_InputField field3;
    [SerializeField] private TMP_InputField field4;
    [SerializeField] private Button openFormButton;
    [SerializeField] private Button sendButton;
    [SerializeField] private Button closeButton;
    [SerializeField] private TMP_Text statusText;

    /// <summary>
    /// Set for the whole send coroutine so that a second click is ignored while a post is in
    /// flight.
    /// </summary>
    private bool isSending = false;

    private void Awake()
    {
        if (modalPanel != null)
            modalPanel.SetActive(false);

        if (openFormButton != null)
            openFormButton.onClick.AddListener(OpenModal);

        if (sendButton != null)
            sendButton.onClick.AddListener(OnSendClicked);

        if (closeButton != null)
            closeButton.onClick.AddListener(CloseModal);

        SetStatus("");
    }

    public void OpenModal()
    {
        if (modalPanel != null)
            modalPanel.SetActive(true);

        SetStatus("");
    }

    public void CloseModal()
    {
        if (modalPanel != null)
            modalPanel.SetActive(false);
    }

    private void OnSendClicked()
    {
        if (isSending)
            return;

        // A field left unassigned reads as empty, which fails the check below.
        string v1 = field1 != null ? field1.text.Trim() : "";
        string v2 = field2 != null ? field2.text.Trim() : "";
        string v3 = field3 != null ? field3.text.Trim() : "";
        string v4 = field4 != null ? field4.text.Trim() : "";

        if (string.IsNullOrWhiteSpace(v1) ||
            string.IsNullOrWhiteSpace(v2) ||
            string.IsNullOrWhiteSpace(v3) ||
            string.IsNullOrWhiteSpace(v4))
        {
            SetStatus("Please fill in all fields.");
            return;
        }

        StartCoroutine(SendForm(v1, v2, v3, v4));
    }

    private IEnumerator SendForm(string v1, string v2, string v3, string v4)
    {
        isSending = true;
        sendButton.interactable = false;
        SetStatus("Sending...");

        WWWForm form = new WWWForm();
        form.AddField("field1", v1);
        form.AddField("field2", v2);
        form.AddField("field3", v3);
        form.AddField("field4", v4);

        // The using block disposes the request after its result is read, on failure as well as on
        // success.
        using (UnityWebRequest request = UnityWebRequest.Post(formUrl, form))
        {
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                SetStatus("Send failed: " + request.error);
            }
            else
            {
                string response = request.downloadHandler.text.Trim();

                // Only a body of exactly OK, after trimming surrounding whitespace, counts as
                // success; any other text, even an empty one, is shown as a server error.
                if (response == "OK")
                {
                    SetStatus("Sent successfully.");
                    // Fields are cleared only on success, so a failed send keeps the typed values
                    // for another try.
                    field1.text = "";
                    field2.text = "";
                    field3.text = "";
                    field4.text = "";
                }
                else
                {
                    SetStatus("Server error: " + response);
                }
            }
        }

        // Runs after both outcomes so the next send is allowed.
        sendButton.interactable = true;
        isSending = false;
    }

    private void SetStatus(string message)
    {
        if (statusText == null)
        {
            return;
        }

        statusText.text = message;

        // Case-sensitive text match: "Send failed: …", "Server error: …" and "Please fill in all
        // fields." turn red, while "Sending...", "Sent successfully." and the empty status are
        // green.
        if (message.Contains("failed") || message.Contains("error") || message.StartsWith("Please"))
        {
            statusText.color = Color.red;
        }
        else
        {
            statusText.color = Color.green;
        }
    }
}
