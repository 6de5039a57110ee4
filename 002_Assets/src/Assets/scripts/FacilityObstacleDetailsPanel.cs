/*
 * Loads an obstacle's description, owner and notes into three text fields. On close, it writes the
 * edited text back onto the same obstacle object and queues an update request to the server.
 * InitializePanel must run before ClosePanel, because ClosePanel writes into the obstacle stored
 * here.
 */
using UnityEngine;
using TMPro;

public class FacilityObstacleDetailsPanel : MonoBehaviour
{
    [SerializeField]
    private TMP_InputField _description;
    [SerializeField]
    private TMP_InputField _owner;
    [SerializeField]
    private TMP_InputField _generalNotes; 

    private Data.Json.UserObstacle _currentObstacle;


    public void InitializePanel( UserInterface.Facility.EntityView currentObstacle )
    {
        // The view's entity must be a UserObstacle; for any other type the cast yields null and
        // the lines below would throw.
        Data.Json.UserObstacle obstacle = currentObstacle.userEntity as Data.Json.UserObstacle;
        _currentObstacle = obstacle;
        _description.text = obstacle.description;
        _owner.text = obstacle.owner;
        _generalNotes.text = obstacle.generalNotes;
        Debug.Log( "Current obstacle: " + obstacle.description );
    }

    public void ClosePanel()
    {
        // Edits reach the local object before UpdateObstacle checks permission, so they stay in
        // memory even when no request is sent.
        _currentObstacle.description = _description.text;
        _currentObstacle.owner = _owner.text;
        _currentObstacle.generalNotes = _generalNotes.text;
        UpdateObstacle( _currentObstacle );
    }

    public void UpdateObstacle( Data.Json.UserObstacle userObstacle )
    {
        if( !Data.User.UserProfile.currentUser.HasWriteAccess( Data.User.WritePermission.Obstacles) )
        {
            return;
        }
        Data.Json.ModifyUserObstacleRequest request = new Data.Json.ModifyUserObstacleRequest( new Data.Json.UserObstacle[]{ userObstacle } );
        RequestQueue.AddRequest(
            new TeldelixWebRequest<Data.Json.JsonResponse>(
                WebConfig.webHostAPI + "updateObstacle.php",
                request ) );
    }
}
