/*
 * Request body asking for one facility by id, with the session fields.
 */
using UnityEngine;

namespace Data.Json
{
    public class GetFacilityRequest : JsonRequest
    {
        [SerializeField] private uint facilityID;

        public GetFacilityRequest(uint facilityID)
        {
            this.facilityID = facilityID;
        }
    }
}
