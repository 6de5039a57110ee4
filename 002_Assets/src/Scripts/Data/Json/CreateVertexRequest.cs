using UnityEngine;

namespace Data.Json
{
    public class CreateVertexRequest : JsonRequest
    {
        [SerializeField] private int id;
        [SerializeField] private Vector2[] vertices;

        // vertices in the unit range, origin bottom left
        public CreateVertexRequest(int id, Vector2[] vertices)
        {
            this.id = id;
            this.vertices = vertices;
        }
    }
}
