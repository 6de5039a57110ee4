/*
 * Request body with the session fields and a number that selects which data to fetch.
 */
using UnityEngine;

namespace Data.Json
{
    public class GetUserDataRequest : JsonRequest
    {
        [SerializeField] private uint dataToFetch;

        public GetUserDataRequest(uint dataToFetch)
        {
            this.dataToFetch = dataToFetch;
        }
    }
}
