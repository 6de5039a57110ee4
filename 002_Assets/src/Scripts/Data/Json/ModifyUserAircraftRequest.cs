/*
 * Request body that sends changed aircraft to the server.
 */
using UnityEngine;

namespace Data.Json
{
    public class ModifyUserAircraftRequest : JsonRequest
    {
        [SerializeField] private UserAircraft[] aircraft;

        public ModifyUserAircraftRequest(params UserAircraft[] aircraft)
        {
            this.aircraft = aircraft;
            foreach (UserAircraft a in aircraft)
            {
                // Building the body clears the event records of every given aircraft, even if the
                // request is never sent.
                a.ClearEventRecords();
            }
        }
    }
}
