/*
 * One aircraft-model row with a favorite toggle. Initialize stores the model and callback, hides
 * the toggle for users without the favorites permission, and syncs the toggle. A click sends an
 * add or delete request and disables the toggle until the response coroutine ends. On result code
 * 1 the coroutine updates the user's favorite set and invokes the callback, and then Refresh
 * resyncs the toggle from that set.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UserInterface.Tab
{
	using Data.Json;
	using Data.User;
	using Dialogs;

	public class ListBoxItem_AircraftModel : MonoBehaviour
	{
		[SerializeField] Toggle m_ToggleFavorite;
		public delegate void AircraftModelCallback(AircraftModel model);

		AircraftModelCallback m_OnChangedFavoriteCB;

		public AircraftModel Model { get; private set; }

		public void Initialize(AircraftModel model, AircraftModelCallback onChangedFavoriteCB)
		{
			Model = model;
			m_OnChangedFavoriteCB = onChangedFavoriteCB;

			if (!UserProfile.currentUser.HasPermission(UserPermission.AircraftTypeFavorites))
            {
				m_ToggleFavorite.gameObject.SetActive(false);
				// With the toggle hidden, the row's left padding is set to 20.
				GetComponent<VerticalLayoutGroup>().padding.left = 20;
            }

			Refresh();
		}

		public void Refresh()
        {
			// Using SetIsOnWithoutNotify keeps OnClick_Favorite from firing, so syncing never
			// sends a request.
			m_ToggleFavorite.SetIsOnWithoutNotify(UserProfile.currentUser.aircraftTypeFavorites.Contains(Model.id));
		}

		public void OnClick_Favorite(bool isOn)
        {
			if (!UserProfile.currentUser.HasPermission(UserPermission.AircraftTypeFavorites))
			{
				InfoDialog.Create(AppConstants.infoPrefix + "You do not have permission to change favorites.", "OK", null);
				// Reverts the click without re-entering this handler.
				m_ToggleFavorite.SetIsOnWithoutNotify(false);
				return;
            }
			// Re-enabled in both response coroutines once the request returns, so a second click
			// can't start another request meanwhile.
			m_ToggleFavorite.interactable = false;

			if (isOn)
            {
				CreateRequest request = new CreateRequest(new uint[] { (uint)Model.id });
				TeldelixWebRequest<JsonResponse> webRequest = new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "addAircraftTypeFavorite.php", request);
				StartCoroutine(OnAddFavoriteResponse(webRequest));
            }
			else
            {
				DeleteRequest request = new DeleteRequest(new uint[] { (uint)Model.id });
				TeldelixWebRequest<JsonResponse> webRequest = new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "deleteAircraftTypeFavorite.php", request);
				StartCoroutine(OnDeleteFavoriteResponse(webRequest));
			}
        }

		IEnumerator OnAddFavoriteResponse(TeldelixWebRequest<JsonResponse> request)
		{
			yield return request.SendWebRequest();
			m_ToggleFavorite.interactable = true;

			// On a request error the coroutine logs out and stops before Refresh, so the toggle is
			// not resynced here.
			if (request.isError)
            {
				request.LogOut();
				yield break;
			}

			// Code 1 adds the id and code 2 reports the limit. For code 2 the set is unchanged, so
			// Refresh turns the toggle back off.
			switch (request.response.error.err_numb)
            {
				case 1:
					UserProfile.currentUser.aircraftTypeFavorites.Add(Model.id);
					m_OnChangedFavoriteCB?.Invoke(Model);
					break;
				case 2:
					InfoDialog.Create(AppConstants.infoPrefix + "Favorite count exceeded.", "OK", null);
					break;
				default:
					request.ShowError();
					break;
			}
			Refresh();
		}

		IEnumerator OnDeleteFavoriteResponse(TeldelixWebRequest<JsonResponse> request)
		{
			yield return request.SendWebRequest();
			m_ToggleFavorite.interactable = true;

			if (request.isError)
			{
				request.LogOut();
				yield break;
			}

			// Any code other than 1 leaves the id in the set, so Refresh turns the toggle back on.
			if (request.response.error.err_numb == 1)
			{
				UserProfile.currentUser.aircraftTypeFavorites.Remove(Model.id);
				m_OnChangedFavoriteCB?.Invoke(Model);
			}
			else
				request.ShowError();
			Refresh();
		}
	}
}
