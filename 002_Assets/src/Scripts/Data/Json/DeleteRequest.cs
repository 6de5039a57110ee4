/*
 * Request body carrying the ids to delete, along with the session fields.
 */
using UnityEngine;

namespace Data.Json
{
    public class DeleteRequest : JsonRequest
    {
        [SerializeField] private uint[] ids;

        public DeleteRequest(uint[] ids)
        {
            this.ids = ids;
        }
    }
}
