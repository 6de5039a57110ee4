/*
 * Deletes the aircraft selected in FleetController after a permission check and a confirmation, by
 * posting its id to deleteAircraft.php from a coroutine. Pending RequestQueue work is flushed and
 * awaited before the delete is sent. On err_numb 1 the aircraft is removed from the local
 * userAircraft list and the fleet list is rebuilt. A transport error logs the request out, and any
 * other response error is shown to the user.
 */
using System.Collections;
using UnityEngine;
using Data.Json;
using Data.User;
using UserInterface.Dialogs;

namespace Order66
{
	public class FleetDeleteButton : MonoBehaviour
	{
		[SerializeField] private FleetController _fleetController;

		private string confirmMessage = "Permanently Delete Aircraft?";

		/// <summary>
		/// Does nothing without a selection, and shows the confirm dialog only when the user has
		/// aircraft write access.
		/// </summary>
		public void OnCLickDelete()
		{
			if (_fleetController.CurrentAircraft == null) return;

			if (!UserProfile.currentUser.HasWriteAccess(WritePermission.Aircraft))
			{
				InfoDialog.Create(AppConstants.infoPrefix + "You do not have permission to edit aircraft.");
				return;
			}
			
			ConfirmDialog.Create(confirmMessage, "Delete", delegate(bool didConfirm)
			{
				if (didConfirm)
				{
						RemoveAircraft();
				}
			});
		}

		private void RemoveAircraft()
		{
				DeleteRequest request = new DeleteRequest(new[] {_fleetController.CurrentAircraft.id});
				TeldelixWebRequest<UserDataResponse> webRequest =
					new TeldelixWebRequest<UserDataResponse>(WebConfig.webHostAPI + "deleteAircraft.php",
						request);
				StartCoroutine(OnDeleteAircraftResponse(webRequest));
		}

		private IEnumerator OnDeleteAircraftResponse(TeldelixWebRequest<UserDataResponse> request)
		{
			// Waiting for the queue to drain keeps earlier queued requests from being sent after
			// the delete.
			RequestQueue.Flush();
			yield return new WaitUntil(() => RequestQueue.IsEmpty());

			yield return request.SendWebRequest();
			
			// The canvas group becomes interactable again whether or not the request failed.
			GetComponentInParent<CanvasGroup>().interactable = true;
			
			if (request.isError)
			{
				request.LogOut();
				yield break;
			}

			// The local list entry is matched by the same id that was sent to the server.
			if (request.response.error.err_numb == 1)
			{
				for (int i = 0; i < UserProfile.currentUser.userAircraft.Count; i++)
				{
					
					if (UserProfile.currentUser.userAircraft[i].id == _fleetController.CurrentAircraft.id)
					{
						UserProfile.currentUser.userAircraft.RemoveAt(i);
					}
				}
				ClearSelectedAircraft();
				_fleetController.PopulateAircraftList();

			}
			
			else
			{
				request.ShowError();
			}
		}
		private void ClearSelectedAircraft()
		{
		}
	}
}
