/*
 * Presents a list of supervisor orgs to choose from, built from a prefab by Create. Initialize
 * fills the list box and hooks its selection event. A selection passes the org stored in the item
 * back to the caller and closes the dialog. ExitApplication offers a way out instead of choosing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UserInterface.Generic;
using Data.Json;

namespace UserInterface.Dialogs
{
    public class SupervisorDialog : MonoBehaviour
    {
        public delegate void OnSelectOrgCallback(SupervisorOrg org);

        [SerializeField] private ListBox m_ListBox = null;
        [SerializeField] private GameObject m_ListItem = null;

        private OnSelectOrgCallback m_OnSelectOrgCB = null;

        private void Initialize(SupervisorOrg[] orgs, OnSelectOrgCallback onSelectOrgCB)
        {
            m_OnSelectOrgCB = onSelectOrgCB;
            m_ListBox.onSelectedItemCB += OnSelect_Org;
            // Orgs are added from last to first, so the list shows them in the reverse of the
            // array order.
            for (int i = orgs.Length-1; i >= 0; i--)
            {
                ListBoxItem item = ListBoxItem.Create(m_ListItem, orgs[i].name);
                item.userData = orgs[i];
                m_ListBox.AddItem(item);
            }
        }

        private void OnSelect_Org(ListBoxItem item)
        {
            SupervisorOrg org = (SupervisorOrg)item.userData;
            m_OnSelectOrgCB?.Invoke(org);
            Destroy(gameObject);
        }

        public static SupervisorDialog Create(SupervisorOrg[] orgs, OnSelectOrgCallback onSelectOrgCB = null)
        {
            // orgs must not be null, since its Length is read here.
            Debug.Log("Creating Org Dialog with " + orgs.Length.ToString() + " options");

            SupervisorDialog dialog = Instantiate(Resources.Load<GameObject>("Dialogs/SupervisorDialog")).GetComponent<SupervisorDialog>();

            dialog.Initialize(orgs, onSelectOrgCB);

            return dialog;
        }
        
        public void ExitApplication()
        {
            PlayerPrefs.DeleteKey("UserName");       //  Get rid of the remembered user name
            PlayerPrefs.DeleteKey("Password");       //  Get rid of the remembered password
            // In the editor and on mobile builds this returns to the Login scene instead of
            // quitting, while other platforms quit the application.
            if(Application.isEditor == true || Application.isMobilePlatform == true)
                SceneManager.LoadScene("Login");
            else
                Application.Quit();
        }
    }   //	END Class SupervisorDialog

}   //	END Namespace UserInterface.Dialogs
