using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.Json;
using Data.User;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UserInterface.Dialogs;
using UserInterface.Generic;

namespace Scenes
{
	// Scene "Login", where the app starts: makes the persistent services once, logs the user in (or resumes
	// the saved session on mobile), then the messages, the alias, a supervisor's org, the app data and the
	// profile before scene "Main".
	public class LoginController : MonoBehaviour
	{
		[SerializeField] private GameObject m_AppServices = null;		// AppConstants and WebConfig, kept across scenes
		[SerializeField] private InputField m_InputUserName = null;
		[SerializeField] private InputField m_InputPassword = null;
		[SerializeField] private Toggle m_ToggleRememberMe = null;
		[SerializeField] private Toggle m_ToggleDevelopmentServer = null;
		[SerializeField] private Button m_ButtonLogIn = null;

		private void Awake()
		{
			// Services are created only when no AppConstants exists yet, so returning to Login
			// does not duplicate them. The crash reporter is started once, together with them.
			if (FindObjectOfType<AppConstants>() == null)
			{
				Instantiate(m_AppServices);
				CrashReporter.Initialize();
			}

			m_InputUserName.text = PlayerPrefs.GetString("UserName", "");
			m_InputPassword.text = PlayerPrefs.GetString("Password", "");
			// Remember me shows as on whenever a user name was saved.
			m_ToggleRememberMe.isOn = PlayerPrefs.HasKey("UserName");
			m_ButtonLogIn.onClick.AddListener(OnClick_LogIn);
		}

		private void Start()
		{
			uint userID;
			string sessionToken;
			bool isDevMode;
			// A saved session is resumed without the form. The server choice is restored first,
			// because the request URL is built from WebConfig.
			if (AppConstants.rememberLoginCredentials && UserProfile.GetSavedLoginCredentials(out userID, out sessionToken, out isDevMode))
			{
				WebConfig.SetDevelopmentMode(isDevMode);
				StartCoroutine(LogIn(new LoginRequest(userID, sessionToken), "Session expired."));
			}
		}

		public void OnClick_LogIn()
		{
			if (m_InputUserName.text == "" || m_InputPassword.text == "")
			{
				InfoDialog.Create(AppConstants.errorPrefix + "Please enter your user name and password.", "OK", null);
				return;
			}

			WebConfig.SetDevelopmentMode(m_ToggleDevelopmentServer.isOn);
			StartCoroutine(LogIn(new LoginRequest(m_InputUserName.text, m_InputPassword.text), "Incorrect user name or password."));
		}

		private IEnumerator LogIn(LoginRequest loginRequest, string failureMessage)
		{
			var request = new TeldelixWebRequest<LoginResponse>(WebConfig.webHostAPI + "login.php", loginRequest);
			yield return request.SendWebRequest();
			// An err_numb of 1 means success. 2 means rejected: the saved credentials are deleted
			// and the failure message is shown. Any other failure ends the login with no dialog.
			if (request.isError || request.response.error.err_numb != 1)
			{
				if (!request.isError && request.response.error.err_numb == 2)
				{
					UserProfile.DeleteSavedLoginCredentials();
					InfoDialog.Create(AppConstants.errorPrefix + failureMessage, "OK", null);
				}
				yield break;
			}

			// Only the user name is ever saved. The password key is deleted in both branches.
			if (m_ToggleRememberMe.isOn)
			{
				PlayerPrefs.SetString("UserName", m_InputUserName.text);
				PlayerPrefs.DeleteKey("Password");
			}
			else
			{
				PlayerPrefs.DeleteKey("UserName");
				PlayerPrefs.DeleteKey("Password");
			}

			LoginResponse response = request.response;
			UserProfile user = UserProfile.currentUser;
			user.Initialize(response.id, response.orgID, response.sessionToken, response.owner, response.stufe, response.tabAccess, response.writeAccess);
			// This is a copy, so the list the inbox leaves behind can replace it without touching
			// response.messages. The denyLogin check below therefore sees every received message,
			// read or not.
			user.userMessages = new List<UserMessage>(response.messages);

			if (response.messages.Length > 0)
			{
				bool closed = false;
				UserInboxDialog inbox = null;
				// The messages read in the inbox have left its list: keep only the unread ones
				inbox = UserInboxDialog.Create(response.messages, () => { user.userMessages = inbox.GetComponentInChildren<ListBox>().Items.Select(item => (UserMessage)item.userData).ToList(); closed = true; });
				yield return new WaitUntil(() => closed);

				// A message that denies the login ends the session here
				if (response.messages.Any(message => message.denyLogin))
				{
					user.RequestLogOut();
					yield break;
				}
			}

			if (AppConstants.rememberLoginCredentials)
			{
				user.SaveLoginCredentials();
			}

			// With no aliases, none is set. With exactly one it is set without asking, and with
			// more the user must pick one.
			if (response.aliases.Length == 1)
			{
				user.SetAlias(response.aliases[0]);
			}
			else if (response.aliases.Length > 1)
			{
				bool picked = false;
				UserAliasDialog.Create(response.aliases, alias => { user.SetAlias(alias); picked = true; });
				yield return new WaitUntil(() => picked);
			}

			var orgsRequest = new TeldelixWebRequest<SupervisorResponse>(WebConfig.webHostAPI + "getSupervisorOrgs.php", new JsonRequest());
			yield return orgsRequest.SendWebRequest();
			if (orgsRequest.isError || orgsRequest.response.error.err_numb != 1)
			{
				yield break;
			}

			// Any returned org marks the user as a supervisor and waits for a choice.
			if (orgsRequest.response.orgs.Length > 0)
			{
				bool picked = false;
				user.isSupervisor = true;
				SupervisorDialog.Create(orgsRequest.response.orgs, org => { user.SetOrgID(org.id); picked = true; });
				yield return new WaitUntil(() => picked);
			}

			// Main is loaded only after the app data and the full profile have both arrived.
			AppData.Initialize(this, () => user.GetProfile(this, () => SceneManager.LoadScene("Main"), UserProfile.DataType.All));
		}
	}
}
