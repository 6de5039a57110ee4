/*
 * Describes one aircraft model as read from JSON. Initialize links the model to its make and turns
 * the gear points, given as fractions of length and wingspan, into scaled positions. Where a model
 * has no gear data, server defaults are used instead. Collision outlines are built from the
 * aircraft texture on first request, cached unscaled and centered, and scaled on each call.
 * GetPivot finds the turning point where the steered nose-gear line meets the line through the
 * main gears.
 */
using System;
using System.IO;
using Systems.Collision;
using UnityEngine;
using Utility;

namespace Data.Json
{
    [Serializable]
    public class AircraftModel
    {
        public int id;
        /// <summary>
        /// Marked NonSerialized, so JSON never fills it. Only Initialize sets it.
        /// </summary>
        [NonSerialized] private AircraftMake m_Make;

        public AircraftMake make {
            get { return m_Make; }
            private set { m_Make = value; }
        }

        public string modelName;
        public int categoryId;
        public string ICAO;
        public float wingspan;
        public float bodyLength;
        public float tailHeight;
        public Vector2 noseGear;
        public Vector2 leftMainGear;
        public Vector2 rightMainGear;
        public float noseGearTurnLimit;
        public int edgeDetectionType;
        public int version;
        public string filePath;

        /// <summary>
        /// Either comes from JSON or is built lazily by GetCollisionVertices. It is stored in unit
        /// space centered on the origin, before scaling.
        /// </summary>
        [SerializeField] private Vector2[] collisionVertices;

        public bool hasLandingGear { get; private set; }
        public Vector2 noseGearPosition { get; private set; }
        public Vector2 leftGearPosition { get; private set; }
        public Vector2 rightGearPosition { get; private set; }

        /// <summary>
        /// Gear counts as present only when noseGear is non-zero and the turn limit is positive.
        /// The position fields scale x by bodyLength and y by wingspan. For example, noseGear (0.4,
        /// 0) with length 30 and wingspan 20 gives (12, 0).
        /// </summary>
        public void Initialize(AircraftMake make)
        {
            this.make = make;
            hasLandingGear = !noseGear.Equals(Vector2.zero) && noseGearTurnLimit > 0;
            if (!hasLandingGear)
            {
                // hasLandingGear stays false even after these defaults are filled in.
                noseGear = new Vector2(AppData.constants.defaultNoseGear.x, AppData.constants.defaultNoseGear.y);
                leftMainGear = new Vector2(AppData.constants.defaultLeftMainGear.x, AppData.constants.defaultLeftMainGear.y);
                rightMainGear = new Vector2(AppData.constants.defaultRightMainGear.x, AppData.constants.defaultRightMainGear.y);
                noseGearTurnLimit = AppData.constants.defaultTurnLimit;
            }

            noseGearPosition = new Vector2(noseGear.x * bodyLength, noseGear.y * wingspan);
            leftGearPosition = new Vector2(leftMainGear.x * bodyLength, leftMainGear.y * wingspan);
            rightGearPosition = new Vector2(rightMainGear.x * bodyLength, rightMainGear.y * wingspan);
        }

        public string GetFilePath()
        {
            // Replaces each colon with a hyphen, so "a:b" becomes "a-b". A null filePath throws
            // here.
            return filePath.Replace(':', '-');
        }

        public string GetFileName()
        {
            return Path.GetFileName(GetFilePath());
        }

        /// <summary>
        /// Returns the area of the bounding rectangle, length times wingspan.
        /// </summary>
        public float GetArea()
        {
            return bodyLength * wingspan;
        }

        public Vector2[] GetCollisionVertices()
        {
            // The outline is generated once, at a scale of one, from the texture using the stored
            // integer cast to EdgeDetection.
            if (collisionVertices == null || collisionVertices.Length == 0)
            {
                Texture2D tex = AppData.GetAircraftTexture(this);
                collisionVertices = CollisionGenerator.GetEdges(tex, Vector2.one, (EdgeDetection)edgeDetectionType);

                // Shifting every point by 0.5 moves the unit square's corners (0,0) and (1,1) to
                // (-0.5,-0.5) and (0.5,0.5).
                for (int i = 0; i < collisionVertices.Length; i++)
                {
                    // move origin to center (was bottom left)
                    collisionVertices[i] -= new Vector2(0.5f, 0.5f);
                }
            }

            // Scales a copy, so callers may change the returned array without touching the
            // unscaled cache. For example, (0.5, -0.5) with length 30 and wingspan 20 becomes (15,
            // -10).
            Vector2[] verts = new Vector2[collisionVertices.Length];
            Array.Copy(collisionVertices, verts, verts.Length);

            Vector2 scale = new Vector2(bodyLength, wingspan);
            for (int i = 0; i < verts.Length; i++)
            {
                // apply scale to vertices
                verts[i] *= scale;
            }

            return verts;
        }

        /// <summary>
        /// The turn angle is clamped to plus or minus noseGearTurnLimit. The lines use the unscaled
        /// gear fractions, not the scaled positions. Vector2.zero means no intersection, which
        /// cannot be told apart from a real pivot at the origin.
        /// </summary>
        public Vector2 GetPivot(float turnAngle)
        {
            turnAngle = Mathf.Clamp(turnAngle, -noseGearTurnLimit, noseGearTurnLimit);

            Vector2 noseGear = this.noseGear; // line 1
            Vector2 leftGear = leftMainGear;
            Vector2 rightGear = rightMainGear;

            // noseLine 1 being noseGear
            // noseLine 2 being noseGear point rotated by turnAngle
            Vector2 turnDirection = Quaternion.Euler(0, 0, turnAngle) * new Vector2(1.01f, 0); // multiplying by 1.01f because we need this line to extend beyond the mesh
            // Mapping (x, y) to (y, -x) turns the direction 90 degrees clockwise. At turnAngle 0
            // the offset is (0, -1.01), so the line runs straight along y from the nose gear.
            Vector2 noseLine2 = new Vector2(turnDirection.y, -turnDirection.x); // rotate noseLine 90 degrees
            noseLine2 += noseGear;

            // check if the two lines intersect
            Vector2 pointOfIntersection;
            if (!MathUtility.LinesIntersect(noseGear, noseLine2, leftGear, rightGear, out pointOfIntersection))
            {
                return Vector2.zero;
            }
            else
            {
                return pointOfIntersection;
            }
        }
    }
}
