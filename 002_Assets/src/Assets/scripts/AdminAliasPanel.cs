/*
 * Builds and edits the alias list of the admin panel's current user. It adds one row per entry in
 * CurrentUser.aliases, then a blank entry row while fewer than five aliases exist, and numbers
 * every row. Saving the entry row, or removing an alias row, posts a ModifyUserAliasRequest to an
 * admin endpoint. A coroutine first drains RequestQueue and sends the request; on a success code
 * it updates CurrentUser.aliases and rebuilds the list from it. The list box is redrawn from that
 * local alias list, so the list must change before PopulateAliasList runs.
 */
using UserInterface.Dialogs;
using UserInterface.Generic;
using UserInterface.Tab;
using UnityEngine;
using UnityEngine.UI;
using Data;
using Data.Json;
using TMPro;
using System.Linq;

public class AdminAliasPanel : MonoBehaviour
{
    [SerializeField]
    ListBox m_ListBoxAliases;
    [SerializeField] GameObject _prefabAliasItem;
    [SerializeField] GameObject _prefabAddAliasItem;
    [SerializeField] AdminPanel _adminPanel;

    /// <summary>
    /// Caps how many aliases still get an entry row: once CurrentUser.aliases reaches 5,
    /// CreateEmptyAliasItem adds none, so no further alias can be typed.
    /// </summary>
    private const int _maxAliases = 5;

    [SerializeField] ToggleGroup _aliasListToggleGroup;
    /// <summary>
    /// Running counter used only by AddAliasListNumbers and reset to 0 at the start of each
    /// numbering pass.
    /// </summary>
    private uint _aliasListIndex = 0;

    /// <summary>
    /// Clears and refills the list box from CurrentUser.aliases, each row wired to OnRemoveAlias
    /// and carrying its UserAlias as userData. The entry row is added last, which
    /// OnAddAliasRequestComplete relies on when it rebinds the final item, and numbering runs only
    /// after every row exists.
    /// </summary>
    public void PopulateAliasList()
    {
        m_ListBoxAliases.Clear();

        foreach (UserAlias alias in _adminPanel.CurrentUser.aliases)
        {
            ListBoxItem item = ListBoxItem.Create(_prefabAliasItem, alias.name);
            item.GetComponent<NewListboxItem_Alias>().Initialize(alias.id, alias.name, null, OnRemoveAlias);
            item.userData = alias;
            m_ListBoxAliases.AddItem(item);
            Debug.Log("ALIAS: " + alias.name + ", " + alias.id);
        }

        CreateEmptyAliasItem();
        AddAliasListNumbers();
    }

    public void OnOpen()
    {
        PopulateAliasList();
        // Passing true asks the toggles to fire their change callbacks as they switch off, so no
        // row stays selected from an earlier opening.
        _aliasListToggleGroup.SetAllTogglesOff(true);
    }

    /// <summary>
    /// Save callback for the entry row. A name already used by an alias with a different id is
    /// rejected by exact string equality, so "Bob" and "bob" both pass; it then shows a dialog,
    /// returns false and sends nothing. Only an item with aliasID 0 starts an add request, which
    /// completes later in a coroutine, so true only means the name was accepted locally.
    /// </summary>
    private bool OnSaveAlias(NewListboxItem_NewAlias item)
    {
        Debug.Log("SAVE PRESSED. Saving Alias name: " + item.AliasNameInput.text);
        
        string newAliasName = item.AliasNameInput.text;
        var existingAlias = _adminPanel.CurrentUser.aliases.Any(a => a.id != item.aliasID && a.name == newAliasName);
        if (existingAlias)
        {
            InfoDialog.Create(AppConstants.infoPrefix + "Alias already exists.", "OK", null);
            return false;
        }

        if (item.aliasID == 0)
        {
            AddAlias(_adminPanel.CurrentUser.id, newAliasName);
        }
        return true;
    }

    /// <summary>
    /// Sends user id 0 with the alias id; on success the matching local alias takes the new name
    /// without a list rebuild.
    /// </summary>
    private void ChangeAlias(uint aliasID, string aliasName)
    {
        ModifyUserAliasRequest request = new ModifyUserAliasRequest(0, aliasID, aliasName);
        TeldelixWebRequest<JsonResponse> webRequest = new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "admin/updateAlias.php", request);
        StartCoroutine(OnRequestComplete(webRequest, () =>
        {
            _adminPanel.CurrentUser.aliases.FirstOrDefault(a => a.id == aliasID).name = aliasName;
        }));
    }

    /// <summary>
    /// Completion coroutine shared by rename and delete. Flushing RequestQueue and waiting until it
    /// is empty makes this request go out after anything queued earlier. A transport error calls
    /// LogOut and ends without the callback; otherwise err_numb 1 runs onSuccessCB and any other
    /// value shows the server's error.
    /// </summary>
    private System.Collections.IEnumerator OnRequestComplete(TeldelixWebRequest<JsonResponse> request, System.Action onSuccessCB)
    {
        RequestQueue.Flush();
        yield return new WaitUntil(() => RequestQueue.IsEmpty());

        yield return request.SendWebRequest();
        // Runs whether the server accepted or refused, before the result is checked.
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

    /// <summary>
    /// Sends the owning user's id with alias id 0; the new alias's id comes back in
    /// ModifyUserAliasResponse.
    /// </summary>
    private void AddAlias(uint targetUserID, string aliasName)
    {
        ModifyUserAliasRequest request = new ModifyUserAliasRequest(targetUserID, 0, aliasName);
        TeldelixWebRequest<ModifyUserAliasResponse> webRequest = new TeldelixWebRequest<ModifyUserAliasResponse>(WebConfig.webHostAPI + "admin/addAlias.php", request);

        StartCoroutine(OnAddAliasRequestComplete(webRequest));
    }

    private System.Collections.IEnumerator OnAddAliasRequestComplete(TeldelixWebRequest<ModifyUserAliasResponse> request)
    {
        // The panel stays non-interactive from here until a response or transport error arrives.
        GetComponentInParent<CanvasGroup>().interactable = false;
        RequestQueue.Flush();
        yield return new WaitUntil(() => RequestQueue.IsEmpty());

        yield return request.SendWebRequest();
        GetComponentInParent<CanvasGroup>().interactable = true;
        if (request.isError)
        {
            request.LogOut();
            yield break;
        }

        ModifyUserAliasResponse response = request.response;
        // The last list item is the entry row that was just saved: it is rebound as a normal alias
        // row with the server's id and name, and a fresh entry row is appended if still under the
        // cap.
        if (response.error.err_numb == 1)
        {
            UserAlias alias = new UserAlias();
            alias.id = response.id;
            alias.name = response.name;

            _adminPanel.CurrentUser.aliases.Add(alias);

            var items = m_ListBoxAliases.GetItems();
            items[items.Length - 1].GetComponent<NewListboxItem_Alias>().Initialize(alias.id, alias.name, null, OnRemoveAlias);
            items[items.Length - 1].userData = alias;

            CreateEmptyAliasItem();            
        }
        else
        {
            request.ShowError();
        }
        // Rebuilds from CurrentUser.aliases whether the add succeeded or was refused, so a refused
        // name disappears from the entry row; a transport error returns earlier and skips this.
        PopulateAliasList();
    }

    /// <summary>
    /// Remove callback for alias rows; deletion completes asynchronously, so true only means the
    /// request was started.
    /// </summary>
    private bool OnRemoveAlias(NewListboxItem_Alias item)
    {
        DeleteAlias(item.aliasID);
        return true;
    }

    private void DeleteAlias(uint aliasID)
    {
        // Deletion needs only the alias id, so user id 0 and an empty name are sent.
        ModifyUserAliasRequest request = new ModifyUserAliasRequest(0, aliasID, "");
        TeldelixWebRequest<JsonResponse> webRequest = new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "admin/deleteAlias.php", request);
        StartCoroutine(OnRequestComplete(webRequest, () =>
        {
            // On success the row holding the deleted id is destroyed, every local alias with that
            // id is removed, and the list is rebuilt and renumbered from what remains.
            var items = m_ListBoxAliases.GetItems();
            for (int i = 0; i < m_ListBoxAliases.count; i++)
            {
                if (items[i].GetComponent<NewListboxItem_Alias>().aliasID == aliasID)
                {
                    GameObject.Destroy(items[i]);
                    break;
                }
            }

            _adminPanel.CurrentUser.aliases.RemoveAll(a => a.id == aliasID);
            foreach (var alias in _adminPanel.CurrentUser.aliases)
            {
                Debug.Log(string.Format("alias in new list: {0}, {1}", alias.name, alias.id));
            }

            PopulateAliasList();

            AddAliasListNumbers();

        }));        
    }

    //strictly used for displaying the visual list count, not the index
    private void AddAliasListNumbers()
    {
        // Numbers are zero-based: with two aliases the rows show 0 and 1 and the entry row shows
        // 2. A row whose AliasIdText is null is treated as the entry row, which shows the next
        // number without advancing the counter.
        _aliasListIndex = 0;
        ListBoxItem[] items = m_ListBoxAliases.GetItems();
        foreach(ListBoxItem item in items)
        {
            TMP_Text AliasListIDNumber = item.GetComponent<NewListboxItem_Alias>().AliasIdText;
            if (AliasListIDNumber != null)
            {
                AliasListIDNumber.text = _aliasListIndex.ToString();
                _aliasListIndex++;
            }
            else
            {
                AliasListIDNumber = item.GetComponent<NewListboxItem_NewAlias>().ItemNumber;
                //no count++ because this is the dummy invisible text box for input for adding new aliases
                AliasListIDNumber.text = _aliasListIndex.ToString();
            }
        }
    }

    void RefreshAliasCount()
    {
    }

    //This is the last item meant to display a blank ability to enter a new alias for the user
    private void CreateEmptyAliasItem()
    {
        // With 4 aliases the entry row appears; with 5 or more it does not.
        if (_adminPanel.CurrentUser.aliases.Count < _maxAliases)
        {
            ListBoxItem newAliasItem = ListBoxItem.Create(_prefabAddAliasItem, "");
            newAliasItem.GetComponent<NewListboxItem_NewAlias>().Initialize(0, "", OnSaveAlias, null);
            m_ListBoxAliases.AddItem(newAliasItem);
            Debug.Log("CREATING empty alias item");
        }
    }
}
