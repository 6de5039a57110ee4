/*
 * Validates a new password for the user currently selected in AdminPanel and sends it to the
 * server's password endpoint, reporting the outcome in an info dialog. OnClickSubmit checks length
 * and confirmation, SetPassword builds the request, and OnRequestComplete locks the UI, drains
 * RequestQueue, sends, then runs the success callback.
 */
using Data;
using Data.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UserInterface.Dialogs;

public class AdminPasswordPanel : MonoBehaviour
{
    [SerializeField] TMP_InputField _currentPassword;
    [SerializeField] TMP_InputField _newPassword;
    [SerializeField] TMP_InputField _confirmPassword;
    [SerializeField] Button _submitButton;
    [SerializeField] AdminPanel _adminPanel;

    public void OnClickSubmit()
    {
        // Example: 'abcdefg' (7 characters) is rejected here, 'abcdefgh' (8) passes on to the
        // match check.
        if (_newPassword.text.Length < 8)
        {
            InfoDialog.Create(AppConstants.infoPrefix + "Passwords must contain at least 8 characters.", "OK", null);
            return;
        }
        if(_newPassword.text != _confirmPassword.text)
        {
            InfoDialog.Create(AppConstants.infoPrefix + "Passwords do not match.", "OK", null);
            return;
        }

        // Uses CurrentUser.id, so a user must have been selected in AdminPanel first.
        SetPassword(_adminPanel.CurrentUser.id, _newPassword.text);
    }

    private void SetPassword(uint targetUserID, string newPassword)
    {
        ModifyUserPasswordRequest request = new ModifyUserPasswordRequest(targetUserID, newPassword);
        TeldelixWebRequest<JsonResponse> webRequest = new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "admin/setPassword.php", request);
        StartCoroutine(OnRequestComplete(webRequest, () =>
        {
            ClearPasswordFields();
            // The name is read when the request succeeds, not when it was sent.
            InfoDialog.Create(AppConstants.infoPrefix + "Password for '" + _adminPanel.CurrentUser.userName + "' changed!", "OK", null);
        }));
    }

    private System.Collections.IEnumerator OnRequestComplete(TeldelixWebRequest<JsonResponse> request, System.Action onSuccessCB)
    {
        GetComponentInParent<CanvasGroup>().interactable = false;
        // Queued requests are flushed and awaited first, so this one is sent only after they
        // finish.
        RequestQueue.Flush();
        yield return new WaitUntil(() => RequestQueue.IsEmpty());

        yield return request.SendWebRequest();
        // Interaction is restored before the result is checked, so it comes back on every outcome,
        // not only success.
        GetComponentInParent<CanvasGroup>().interactable = true;
        if (request.isError)
        {
            request.LogOut();
            yield break;
        }

        JsonResponse response = request.response;
        if (response.error.err_numb == 1)
        {
            onSuccessCB?.Invoke();
        }
        else
        {
            request.ShowError();
        }
    }

    private void ClearPasswordFields()
    {
        _newPassword.text = "";
        _confirmPassword.text = "";
    }
}
