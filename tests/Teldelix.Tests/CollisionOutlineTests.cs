using System.Linq;
using Data.Json;
using UnityEngine;
using Utility;
using Xunit;

namespace Teldelix.Tests
{
    // A negative inset grows an entity's collision outline through Clipper, with rounded corners: every point of
    // the grown outline lies that far from the entity's own outline.
    public class CollisionOutlineTests
    {
        [Theory]
        [InlineData(FacilityShape.ShapeID.A, 2f)]
        [InlineData(FacilityShape.ShapeID.C, 2f)]
        [InlineData(FacilityShape.ShapeID.B, 7.5f)]
        public void GrownOutlineKeepsItsDistance(FacilityShape.ShapeID shape, float margin)
        {
            var facility = new UserFacility(shape);
            Vector2[] outline = facility.GetLocalCollisionVertices();
            Vector2[] grown = facility.GetLocalCollisionVertices(-margin);

            // Rounding a corner adds arc points, so the grown outline has more points than the
            // entity's own.
            Assert.True(grown.Length > outline.Length);
            foreach (Vector2 point in grown)
            {
                float distance = Enumerable.Range(0, outline.Length)
                    .Min(i => MathUtility.GetClosestDistanceToSegment(point, outline[i], outline[(i + 1) % outline.Length]));
                // Allows 0.01 for float error and for the arcs being split into points.
                Assert.InRange(distance, margin - 0.01f, margin + 0.01f);
            }
        }
    }
}
