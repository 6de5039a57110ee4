/*
 * Request body carrying a list of ids along with the session fields.
 */
using UnityEngine;

namespace Data.Json
{
    public class CreateRequest : JsonRequest
    {
        [SerializeField] private uint[] ids;

        public CreateRequest(uint[] ids)
        {
            this.ids = ids;
        }
    }
}
