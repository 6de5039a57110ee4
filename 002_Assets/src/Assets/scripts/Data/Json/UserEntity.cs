/*
 * Holds one placeable entity as a 2D shape plus a timeline of UserEntitySnapshot records, each
 * giving a facility, position, rotation and in or out times from a given hour onward. Geometry
 * methods start from the local polygon of GetVertices or GetLocalCollisionVertices, optionally
 * inset or grown, then rotate and move it by the snapshot in effect at a date to get bounds,
 * contact points and closest points against other entities or line segments. The timeline lives in
 * a date-sorted list, a date-keyed table and a change list, which SetSnapshot and RemoveSnapshot
 * keep in step, and snapshot changes queue facility event records until ClearEventRecords. Unity
 * serialization saves only the changed snapshots and rebuilds the list and table on load. Users
 * without the Hangar4caster permission get day-granular dates, others hour- and minute-granular
 * ones.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Data.User;
using UnityEngine;
using UserInterface.Generic;
using Utility;
using Debug = UnityEngine.Debug;
using Random = System.Random;
using MathUtility = Utility.MathUtility;

#endregion

namespace Data.Json
{
    /// <summary>
    /// Serialized by Unity; the ISerializationCallbackReceiver hooks at the end convert between the
    /// serialized snapshots list and the runtime list and table.
    /// </summary>
    [Serializable]
    public abstract class UserEntity : ISerializationCallbackReceiver
    {
        /// <summary>
        /// Action codes stored on snapshots. 0 marks the placeholder that GetSnapshot builds when
        /// no stored snapshot applies. 1 and 2 make SetSnapshot set TimeIn or TimeOut. 3 is a plain
        /// position or rotation change that carries neither time.
        /// </summary>
        public const int NullActionType = 0;
        public const int EnterFacilityActionType = 1;
        public const int ExitFacilityActionType = 2;
        public const int MoveActionType = 3;
        /// <summary>
        /// Only Start is named, and it equals EnterFacilityActionType; the snapshot code in this
        /// class uses the int constants.
        /// </summary>
        public enum ActionType { Start = EnterFacilityActionType }
        /// <summary>
        /// Pending facility event records. SetSnapshot appends to them through
        /// CreateSnapshotEventRecord, and only ClearEventRecords or deserialization empties them.
        /// CreateSnapshotEventRecord also reads them to skip an entity and facility pair that is
        /// already pending.
        /// </summary>
        public List<EventRecordRequest> m_EventRecords = new List<EventRecordRequest>();

        public uint id;
   


    
        public int status;
        public string tail;
        public string owner;
        /// <summary>
        /// Price per unit of area used by GetRevenue.
        /// </summary>
        public double rate;

        public string generalNotes;
     

        /// <summary>
        /// Display strings that SetDateAndTimeStrings fills in MM-dd-yyyy and HHmm form;
        /// CreateDateTime parses the same formats back.
        /// </summary>
        public string dateIn;
        public string timeIn;
        public string dateOut;
        public string timeOut;

        public double revenueBase;
        public double revenueTransient;
        public double revenueFixed;
        public double revenueMisc;

        /// <summary>
        /// When set, GetRevenue adds the user's collisionBuffer on both sides of the width and the
        /// height before pricing.
        /// </summary>
        public bool chargeForBuffer;
        public bool isLocked;

        public int sortLayer;

        /// <summary>
        /// Serialized snapshot list. On save it holds only m_ChangedSnapshots. On load it is the
        /// source from which m_Snapshots and m_SnapshotTable are rebuilt.
        /// </summary>
        [SerializeField] public List<UserEntitySnapshot> snapshots = new List<UserEntitySnapshot>();
        /// <summary>
        /// Snapshots added, replaced or removed since the last OnBeforeSerialize. It keeps one
        /// entry per date, because each write first removes entries with the same date.
        /// </summary>
        public List<UserEntitySnapshot> m_ChangedSnapshots = new List<UserEntitySnapshot>();
        /// <summary>
        /// Runtime timeline, kept sorted by date ascending. GetSnapshot's backward scan and the
        /// index arithmetic in SetDateIn and SetDateOut depend on that order.
        /// </summary>
        public List<UserEntitySnapshot> m_Snapshots = new List<UserEntitySnapshot>();
        /// <summary>
        /// Lookup by date, used for exact hits in GetSnapshot and DoesSnapshotExist. SetSnapshot
        /// writes it under the date it was passed, and RemoveSnapshot removes the snapshot's own
        /// date.
        /// </summary>
        public Dictionary<DateTime, UserEntitySnapshot> m_SnapshotTable = new Dictionary<DateTime, UserEntitySnapshot>();

        /// <summary>
        /// Read-only wrapper over the live pending list, so it shows later additions and clears.
        /// </summary>
        public ReadOnlyCollection<EventRecordRequest> EventRecords
        {
            get { return m_EventRecords.AsReadOnly(); }
        }

        public int EntityChangeType { get; set; }
        /// <summary>
        /// Read-only wrapper over the live sorted timeline.
        /// </summary>
        public ReadOnlyCollection<UserEntitySnapshot> Snapshots => m_Snapshots.AsReadOnly();

        /// <summary>
        /// This is overridden by subclasses to return vertices specific to the subclass type
        /// </summary>
        /// <returns></returns>
        public virtual Vector2[] GetLocalCollisionVertices()
        {
            // By default the collision shape is the same as the render shape.
            return GetVertices();
        }

        /// <summary>
        /// Local collision shape changed by GetInsetVertices: a positive inset moves the corners
        /// along their bisectors and a negative one grows the outline. The result has no rotation
        /// or position applied.
        /// </summary>
        public Vector2[] GetLocalCollisionVertices(float inset)
        {
            return GetInsetVertices(GetLocalCollisionVertices(), inset);
        }

        /// <summary>
        /// World-space collision shape at a date. The inset is applied first in local space, then
        /// the shape is rotated and moved by the snapshot in effect.
        /// </summary>
        public Vector2[] GetCollisionVertices(DateTime snapshotDate, float inset)
        {
            return GetGlobalVertices(snapshotDate, GetInsetVertices(GetLocalCollisionVertices(), inset));
        }

        public Vector2[] GetCollisionVertices(DateTime snapshotDate)
        {
            return GetGlobalVertices(snapshotDate, GetLocalCollisionVertices());
        }

        /// <summary>
        /// Transforms the given array in place and returns it, so callers must pass an array they
        /// own. Each vertex is rotated about the local origin by the snapshot's Rotation in degrees
        /// around Z, then offset by the XY of its Position. For example, rotation 90 and position
        /// (3,1) take (0.5,0) to (0,0.5) and then to (3,1.5).
        /// </summary>
        private Vector2[] GetGlobalVertices(DateTime snapshotDate, Vector2[] vertices)
        {
            var snapshot = GetSnapshot(snapshotDate);
            for (var i = 0; i < vertices.Length; i++)
            {
                vertices[i] = Quaternion.Euler(0f, 0f, snapshot.Rotation) * vertices[i];
                vertices[i] += (Vector2)snapshot.Position;
            }

            return vertices;
        }

        /// <summary>
        /// This is overridden by subclasses to return vertices specific to the subclass type
        /// </summary>
        /// <returns></returns>
        public virtual Vector2[] GetVertices()
        {
            // Unit square centred on the origin, listed clockwise in a y-up frame; GetTriangles
            // and GetUVs index these four corners in this order.
            return new Vector2[]
            {
                new Vector2(-0.5f, -0.5f),
                new Vector2(-0.5f, 0.5f),
                new Vector2(0.5f, 0.5f),
                new Vector2(0.5f, -0.5f)
            };
        }

        /// <summary>
        /// Local render shape with the inset applied. A zero inset returns GetVertices' own array
        /// unchanged.
        /// </summary>
        public Vector2[] GetVertices(float inset)
        {
            return GetInsetVertices(GetVertices(), inset);
        }

        /// <summary>
        /// For a positive inset, each vertex moves along the bisector of its two edges and the
        /// vertex count stays the same. For a negative inset, the polygon grows through a Clipper
        /// offset, and the result can have a different count because round joins add vertices at
        /// corners.
        /// </summary>
        private Vector2[] GetInsetVertices(Vector2[] vertices, float inset)
        {
            // Zero returns the input array itself rather than a copy, so a caller that then
            // transforms in place changes that array.
            if (inset == 0f)
            {
                return vertices;
            }

            if (inset > 0f)
            {
                Vector2[] insetVertices = new Vector2[vertices.Length];
                Array.Copy(vertices, insetVertices, vertices.Length);
                for (var i = 0; i < vertices.Length; i++)
                {
                    // Neighbours wrap around, so vertex 0 pairs with the last vertex and the last
                    // vertex pairs with vertex 0.
                    var preI = i - 1;
                    var postI = i + 1;
                    if (preI < 0)
                    {
                        preI = vertices.Length - 1;
                    }

                    if (postI == vertices.Length)
                    {
                        postI = 0;
                    }

                    // Unit directions from this vertex to the next vertex and to the previous
                    // vertex; their normalized sum is the corner bisector.
                    var incomingNormal = (vertices[postI] - vertices[i]);
                    var outgoingNormal = (vertices[preI] - vertices[i]);
                    incomingNormal.Normalize();
                    outgoingNormal.Normalize();
                    var avg = incomingNormal + outgoingNormal;
                    avg.Normalize();
                    // The bisector is reversed where the signed angle from the next-edge direction
                    // to the previous-edge direction is positive. Take the default square's corner
                    // (-0.5,-0.5): the directions are (0,1) and (1,0), the angle is -90, so the
                    // bisector (0.707,0.707) is kept, and an inset of 0.1 moves the corner to
                    // about (-0.429,-0.429).
                    var angle = Vector2.SignedAngle(incomingNormal, outgoingNormal);
                    if (angle > 0f)
                    {
                        avg *= -1f;
                    }

                    // Each vertex moves by the full inset along the bisector, so at a right-angle
                    // corner each adjacent edge moves in by about 0.707 times the inset.
                    insetVertices[i] += avg * inset;
                }


                return insetVertices;
            } else
            {
                // Clipper grows a shape with a positive delta, so the sign is flipped here.
                // Coordinates and the delta are scaled by MathUtility.CLIPPER_SCALE into Clipper's
                // integer points and divided back afterwards.
                inset *= -1f;
                var co = new ClipperLib.ClipperOffset();
                var path = new List<ClipperLib.IntPoint>(vertices.Length);
                for (var i = 0; i < vertices.Length; i++)
                {
                    path.Add(
                            new ClipperLib.IntPoint(
                                    (vertices[i].x * MathUtility.CLIPPER_SCALE),
                                    (vertices[i].y * MathUtility.CLIPPER_SCALE)));
                }

                co.AddPath(path, ClipperLib.JoinType.jtRound, ClipperLib.EndType.etClosedPolygon);
                var solution = new List<List<ClipperLib.IntPoint>>();
                co.Execute(ref solution, (inset * MathUtility.CLIPPER_SCALE));
                // Only the first polygon of the offset result is read.
                var polygon = new List<Vector2>(solution[0].Count);
                for (var i = 0; i < solution[0].Count; i++)
                {
                    polygon.Add(new Vector2(
                            solution[0][i].X / MathUtility.CLIPPER_SCALE,
                            solution[0][i].Y / MathUtility.CLIPPER_SCALE));
                }

                return polygon.ToArray();
            }



        }

        /// <summary>
        /// Two triangles over the four default corners. GetArea pairs these indices with
        /// GetVertices, so a subclass that changes the vertex count needs a matching list here.
        /// </summary>
        public virtual int[] GetTriangles()
        {
            return new int[]
            {
                0,1,2,2,3,0
            };
        }

        /// <summary>
        /// UV for each default corner in GetVertices order, mapping the square onto the whole
        /// texture.
        /// </summary>
        public virtual Vector2[] GetUVs()
        {
            return new Vector2[]
            {
                new Vector2(0f,0f),
                new Vector2(0f,1f),
                new Vector2(1f,1f),
                new Vector2(1f,0f),
            };
        }

        /// <summary>
        /// No texture by default; subclasses can return one.
        /// </summary>
        public virtual Texture GetTexture()
        {
            return null;
        }


        /// <summary>
        /// Axis-aligned bounds at a date. The inset local render shape, from GetVertices rather
        /// than the collision shape, is rotated and boxed, and then the box is shifted by the
        /// snapshot position. This gives the same box as translating every vertex first.
        /// </summary>
        public Rect GetBounds(DateTime snapshotDate, float inset = 0f)
        {
            var snapshot = GetSnapshot(snapshotDate);
            var vertices = GetVertices(inset);
            for (var i = 0; i < vertices.Length; i++)
            {
                vertices[i] = Quaternion.Euler(0f, 0f, snapshot.Rotation) * vertices[i];
            }

            var bounds = GetBounds(vertices);
            bounds.center += new Vector2(snapshot.Position.x, snapshot.Position.y);
            return bounds;
        }

        /// <summary>
        /// Smallest axis-aligned rectangle that holds every vertex; an empty array gives a
        /// zero-size rect at the origin.
        /// </summary>
        private Rect GetBounds(Vector2[] vertices)
        {
            var min = vertices.Length > 0 ? vertices[0] : Vector2.zero;
            var max = min;
            for (var i = 0; i < vertices.Length; i++)
            {
                if (vertices[i].x < min.x)
                {
                    min.x = vertices[i].x;
                }

                if (vertices[i].y < min.y)
                {
                    min.y = vertices[i].y;
                }

                if (vertices[i].x > max.x)
                {
                    max.x = vertices[i].x;
                }

                if (vertices[i].y > max.y)
                {
                    max.y = vertices[i].y;
                }
            }

            return new Rect {min = min, max = max};
        }

        /// <summary>
        /// Mean of the local vertices, not the area centroid, and without rotation or position
        /// applied; the default square gives (0,0).
        /// </summary>
        public Vector2 GetCenterPoint()
        {
            var vertices = GetVertices();
            var center = Vector2.zero;
            for (var i = 0; i < vertices.Length; i++)
            {
                center += vertices[i];
            }

            center /= vertices.Length;
            return center;
        }

        /// <summary>
        /// Points where this entity's inset collision outline crosses the other entity's outline at
        /// the same date. A bounding-box test first returns an empty list when the two boxes do not
        /// overlap. Otherwise, only the other entity's edges that touch this entity's bounds are
        /// kept, and each edge of this entity that touches the other's bounds is tested against the
        /// kept edges. Edge i runs from vertex i-1 to vertex i.
        /// </summary>
        public List<Vector2> GetContactPoints(DateTime snapshotDate, UserEntity otherEntity, float inset = 0f)
        {
            var contactPoints = new List<Vector2>();
            var otherBounds = otherEntity.GetBounds(snapshotDate);
            var bounds = GetBounds(snapshotDate, inset);
            if (!bounds.Overlaps(otherBounds))
            {
                Debug.Log("Returning no contact points");
                return contactPoints;
            }

            var vertices = GetCollisionVertices(snapshotDate, inset);
            var otherVertices = otherEntity.GetCollisionVertices(snapshotDate);
            // Line is used here only as a start and end pair; its third argument is passed as 0.
            var lines = new List<LineRendererUI.Line>(otherVertices.Length);
            for (var i = 0; i < otherVertices.Length; i++)
            {
                var preJ = i - 1;
                if (preJ < 0)
                {
                    preJ = otherVertices.Length - 1;
                }

                var otherStart = otherVertices[preJ];
                var otherEnd = otherVertices[i];
                if (MathUtility.LineSegmentToRectIntersect(otherStart, otherEnd, bounds))
                {
                    lines.Add(new LineRendererUI.Line(otherStart, otherEnd, 0f));
                }
            }

            for (var i = 0; i < vertices.Length; i++)
            {
                var preI = i - 1;
                if (preI < 0)
                {
                    preI = vertices.Length - 1;
                }

                var start = vertices[preI];
                var end = vertices[i];
                if (MathUtility.LineSegmentToRectIntersect(start, end, otherBounds))
                {
                    for (var j = 0; j < lines.Count; j++)
                    {

                        var otherStart = lines[j].start;
                        var otherEnd = lines[j].end;
                        if (MathUtility.LineSegmentsIntersect(start, end, otherStart,otherEnd, out var contactPoint))
                        {
                            contactPoints.Add(contactPoint);

                        }



                    }
                }
            }

            return contactPoints;
        }

        /// <summary>
        /// Points where this entity's inset collision outline crosses any of the given segments.
        /// There is no early bounds exit: each segment is tested against this entity's bounds and
        /// then against every edge of the outline, so one segment can add several points.
        /// </summary>
        public List<Vector2> GetContactPoints(DateTime snapshotDate, LineRendererUI.Line[] lines, float inset = 0f)
        {
            var contactPoints = new List<Vector2>();
            var bounds = GetBounds(snapshotDate, inset);
            var vertices = GetCollisionVertices(snapshotDate, inset);
            foreach (var otherLine in lines)
            {
                if (MathUtility.LineSegmentToRectIntersect(otherLine.start, otherLine.end, bounds))
                {
                    for (var i = 0; i < vertices.Length; i++)
                    {

                        var preI = i - 1;
                        if (preI < 0)
                        {
                            preI = vertices.Length - 1;
                        }

                        var start = vertices[preI];
                        var end = vertices[i];
                        if (MathUtility.LineSegmentsIntersect(start, end, otherLine.start,otherLine.end, out var contactPoint))
                        {
                            contactPoints.Add(contactPoint);

                        }



                    }
                }
            }

            return contactPoints;
        }


        /// <summary>
        /// Returns a two-element array when a gap is found under the user's collisionMaxDistance:
        /// the point on this entity's outline and the point on the nearest other outline or
        /// segment. Otherwise it returns an empty array. Other entities are scanned first and the
        /// segments after them, and a later pair replaces the stored one only when it is strictly
        /// closer. A distance of exactly zero returns at once.
        /// </summary>
        public Vector2[] GetClosestCollisionPoints(DateTime snapshotDate, UserEntity[] entities,
            LineRendererUI.Line[] lines, float inset = 0f)
        {
            var collisionMaxDistance = UserProfile.currentUser.userPrefs.collisionMaxDistance;
            // Subtracting collisionMaxDistance from the inset grows these bounds by that distance,
            // so entities that are within reach but not yet overlapping still pass the box test.
            // For example, inset 0 and a maximum distance of 2 make the box 2 larger on every
            // side.
            var bounds = GetBounds(snapshotDate, inset - collisionMaxDistance);
            var vertices = GetCollisionVertices(snapshotDate, inset);
            var closestDistance = float.MaxValue;
            var closestPoints = new Vector2[0];
            foreach (var entity in entities)
            {
                // Skips this entity by reference, and skips any other entity whose plain bounds
                // miss the grown bounds.
                if (entity != this && bounds.Overlaps(entity.GetBounds(snapshotDate)))
                {
                    // This entity's edges are kept only if they reach the other entity's bounds
                    // grown by the same distance. The other entity's edges are kept only if they
                    // reach this entity's grown bounds. Together these filters limit the segment
                    // pairs that get measured.
                    var entityBounds = entity.GetBounds(snapshotDate, -collisionMaxDistance);
                    var otherVertices = entity.GetCollisionVertices(snapshotDate);
                    var selfLines = new List<LineRendererUI.Line>(vertices.Length);
                    for (var j = 0; j < vertices.Length; j++)
                    {
                        var preJ = j - 1;
                        if (preJ < 0)
                        {
                            preJ = vertices.Length - 1;
                        }

                        var start = vertices[preJ];
                        var end = vertices[j];
                        if (MathUtility.LineSegmentToRectIntersect(start, end, entityBounds))
                        {
                            selfLines.Add(new LineRendererUI.Line(start, end, 0f));
                        }
                    }
                    
                    for (var j = 0; j < otherVertices.Length; j++)
                    {
                        var preJ = j - 1;
                        if (preJ < 0)
                        {
                            preJ = otherVertices.Length - 1;
                        }

                        var otherStart = otherVertices[preJ];
                        var otherEnd = otherVertices[j];
                        if (MathUtility.LineSegmentToRectIntersect(otherStart, otherEnd, bounds))
                        {
                            for (var k = 0; k < selfLines.Count; k++)
                            {
                                var start = selfLines[k].start;
                                var end = selfLines[k].end;
                                var distance = MathUtility.GetClosestPointsBetweenSegments(
                                        start, end, otherStart, otherEnd, out var closestPointSelf, 
                                        out var closestPointOther);
                                // A pair counts only if it is closer than both the limit and the
                                // best so far; once allocated, the same two-element array is
                                // reused.
                                if (distance < collisionMaxDistance && distance < closestDistance)
                                {
                                    closestDistance = distance;
                                    if (closestPoints.Length == 0)
                                    {
                                        closestPoints = new Vector2[] {closestPointSelf, closestPointOther};
                                    } else
                                    {
                                        closestPoints[0] =  closestPointSelf;
                                        closestPoints[1] = closestPointOther;
                                    }

                                    if (distance == 0f)
                                    {
                                        return closestPoints;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Segments get no bounds filter; every segment is measured against every edge of this
            // entity.
            foreach (var otherLine in lines)
            {
                for (var j = 0; j < vertices.Length; j++)
                {
                    var preJ = j - 1;
                    if (preJ < 0)
                    {
                        preJ = vertices.Length - 1;
                    }

                    var start = vertices[preJ];
                    var end = vertices[j];
                    var distance = MathUtility.GetClosestPointsBetweenSegments(
                            start, end, otherLine.start, otherLine.end,out var closestPointSelf, 
                            out var closestPointOther);
                    if (distance < collisionMaxDistance && distance < closestDistance)
                    {
                        closestDistance = distance;
                        if (closestPoints.Length == 0)
                        {
                            closestPoints = new Vector2[] {closestPointSelf, closestPointOther};  
                        } else
                        {
                            closestPoints[0] =  closestPointSelf;
                            closestPoints[1] = closestPointOther;
                        }

                        if (distance == 0f)
                        {
                            return closestPoints;
                        }
                    }
                }
            }

            return closestPoints;
        }

        /// <summary>
        /// Span of local x that always includes the origin, because both ends start at 0. The
        /// default square gives 0.5 - (-0.5) = 1, and a shape whose x values all lie in 0.2..1 also
        /// gives 1.
        /// </summary>
        public float GetWidth()
        {
            var left = 0f;
            var right = 0f;
            var vertices = GetVertices();
            foreach (var vertex in vertices)
            {
                left = Mathf.Min(left, vertex.x);
                right = Mathf.Max(right, vertex.x);
            }

            return right - left;
        }

        /// <summary>
        /// Same as GetWidth but on y, so the origin is included in the span; top holds the minimum
        /// and bottom the maximum.
        /// </summary>
        public float GetHeight()
        {
            var top = 0f;
            var bottom = 0f;
            var vertices = GetVertices();
            foreach (var vertex in vertices)
            {
                top = Mathf.Min(top, vertex.y);
                bottom = Mathf.Max(bottom, vertex.y);
            }

            return bottom - top;
        }

        /// <summary>
        /// Area from the local vertices and the triangle index list, so both must describe the same
        /// shape.
        /// </summary>
        public float GetArea()
        {
            return MathUtility.GetAreaFromPolygon(GetVertices(), GetTriangles());
        }

        /// <summary>
        /// Virtual hook; by default it returns the same value as GetArea.
        /// </summary>
        public virtual float GetEfficiencyArea()
        {
            return GetArea();
        }

        /// <summary>
        /// Price is rate times local width times height, with rotation ignored. With width 10,
        /// height 8, buffer 1 and rate 2, the buffered price is 2 × 12 × 10 = 240 and the plain
        /// price is 160. The double-to-decimal cast throws OverflowException for NaN, infinity, or
        /// values outside decimal's range.
        /// </summary>
        public virtual decimal GetRevenue()
        {
            if (chargeForBuffer)
            {
                var width = GetWidth() + UserProfile.currentUser.userPrefs.collisionBuffer * 2f;
                var height = GetHeight() + UserProfile.currentUser.userPrefs.collisionBuffer * 2f;
                return (decimal) (rate * (width * height));
            } else
            {
                return (decimal) (rate * (GetWidth() * GetHeight()));
            }
        }

        /// <summary>
        /// Facility, position and rotation all come from the snapshot in effect at the date, so a
        /// date before any snapshot gives the placeholder values: 0, the zero vector, and 0.
        /// </summary>
        public uint GetFacilityID(DateTime date)
        {
            return GetSnapshot(date).FacilityID;
        }


        public Vector3 GetPosition(DateTime date)
        {
            return GetSnapshot(date).Position;
        }
        
        public float GetRotation(DateTime date)
        {
            return GetSnapshot(date).Rotation;
        }

        /// <summary>
        /// Distinct facility IDs across the whole timeline, including 0 when some snapshot is
        /// outside every facility; the HashSet does not keep the timeline order.
        /// </summary>
        public List<uint> GetFacilityIDs()
        {
            var facilityIDs = new HashSet<uint>();
            foreach (var snapshot in m_Snapshots)
            {
                facilityIDs.Add(snapshot.FacilityID);
            }

            return facilityIDs.ToList();
        }


        /// <summary>
        /// Moves the entity to another facility at the date while keeping the position and rotation
        /// in effect then; it records the exit action code by default.
        /// </summary>
        public void SetFacilityID(DateTime date, uint facilityID, int actionType = ExitFacilityActionType)
        {
            var snapshot = GetSnapshot(date);
            SetSnapshot(date, facilityID, snapshot.Position, snapshot.Rotation, actionType);
        }
        
        /// <summary>
        /// Places the entity at the centre of the facility's bounds with rotation 0, recorded as an
        /// enter action by default.
        /// </summary>
        public void SetFacilityIDForNewAircraft(DateTime date, UserFacility facility, int actionType = EnterFacilityActionType)
        {
            SetSnapshot(date, facility.id, facility.GetBounds().center, 0f,
                actionType);
        }

        /// <summary>
        /// Refreshes the four display strings from the stay that contains the date. dateIn and
        /// timeIn come from the first snapshot of the current facility run, and dateOut and timeOut
        /// come from the snapshot where that run ends.
        /// </summary>
        public void SetDateAndTimeStrings(DateTime dateToTheMinute)
        {
            var dateInSnapshot = GetDateInSnapshotForDate(dateToTheMinute);
     
            
            // When there is no stay at the date, the in strings take the current local clock.
            if (dateInSnapshot == null)
            {
                dateIn = DateTime.Now.ToString("MM-dd-yyyy");
                timeIn = DateTime.Now.ToString("HHmm");
            }
            else
            {
                dateIn = dateInSnapshot.date.ToString("MM-dd-yyyy");

                // An in snapshot without TimeIn shows 0000.
                if (dateInSnapshot.TimeIn != null)
                {
                    timeIn = dateInSnapshot.TimeIn.Value.ToString("HHmm");
                }
                else
                {
                    timeIn = "0000";
                }
            }





            // If nothing ends the stay, or the entity is in no facility, the out strings take the
            // fixed 12-31-2999 and 2359 values. An out snapshot without TimeOut also shows 2359.
            var dateOutSnapshot = GetDateOutSnapshotForDate(dateToTheMinute);
            if (dateOutSnapshot == null)
            {
                dateOut = "12-31-2999";
                timeOut = "2359";
            } else
            {
                dateOut = dateOutSnapshot.date.ToString("MM-dd-yyyy");
                if (dateOutSnapshot.TimeOut != null)
                {
                    timeOut = dateOutSnapshot.TimeOut.Value.ToString("HHmm");
                } else
                {
                    timeOut = "2359";
                }
            }
        }

        /// <summary>
        /// Overwrite the position of the current Snapshot with the new one
        /// </summary>
        /// <param name="date"></param>
        /// <param name="position"></param>
        public void SetPosition(DateTime date, Vector3 position)
        {
            var dateToTheMinuteDate = new DateTime(
                date.Year, date.Month, date.Day, date.Hour,
                date.Minute, 0, 0);
            // Position changes are stored against the hour that contains the date. The display
            // strings are refreshed from the timeline as it stands before this change.
            var dateToTheHourDate = new DateTime(date.Year, date.Month
                , date.Day, date.Hour, 0, 0, 0);
            var snapshot = GetSnapshot(dateToTheHourDate);
            SetDateAndTimeStrings(dateToTheHourDate);
            // If the snapshot at this exact hour is the entry one, it stays an entry with its
            // TimeIn kept, so a move on the arrival hour does not turn the arrival into a plain
            // move. In every other case, a move snapshot with neither time is written at the hour.
            if (snapshot.actionType == UserEntity.EnterFacilityActionType && snapshot.date == dateToTheHourDate)
            {
                SetSnapshot(dateToTheHourDate, snapshot.FacilityID,
                        position, snapshot.Rotation, snapshot.TimeIn
                        , null, EnterFacilityActionType);
            }
            else
            {
                SetSnapshot(dateToTheHourDate, snapshot.FacilityID,
                        position, snapshot.Rotation, null, 
                        null, MoveActionType);
            }
            
          
        }

        /// <summary>
        /// Applies the same rule as SetPosition to the rotation: an entry snapshot at this exact
        /// hour stays an entry, and otherwise a move snapshot is written at the hour.
        /// </summary>
        public void SetRotation(DateTime date, float rotation)
        {
    
            var dateToTheHourDate = new DateTime(date.Year, date.Month
                , date.Day, date.Hour, 0, 0, 0);
            var snapshot = GetSnapshot(dateToTheHourDate);
            {
                if (snapshot.actionType == UserEntity.EnterFacilityActionType && snapshot.date == dateToTheHourDate)
                {
                    SetSnapshot(dateToTheHourDate, snapshot.FacilityID,
                            snapshot.Position, rotation, EnterFacilityActionType);
                }
                else
                {
                    SetSnapshot(dateToTheHourDate, snapshot.FacilityID,
                            snapshot.Position, rotation, null, 
                            null, MoveActionType);

                }
            }
        }



        /// <summary>
        /// Returns the snapshot in effect at the hour that contains the date. The table is tried
        /// first with the hour key. Next, the sorted list is scanned from the end for the latest
        /// snapshot at or before that hour. Failing both, a new placeholder with facility 0 and the
        /// null action is returned without being stored. With snapshots at 08:00 and 14:00 on one
        /// day, a query at 10:37 misses the 10:00 key and gets the 08:00 snapshot.
        /// </summary>
        public UserEntitySnapshot GetSnapshot(DateTime date)
        {
            var time = new TimeSpan(date.Hour, 0, 0);
            var dateTime = date.Date + time;
            if (m_SnapshotTable.TryGetValue(dateTime, out var snapshot))
            {
                return snapshot;
            }

            for (var i = m_Snapshots.Count - 1; i >= 0; i--)
            {
                if (m_Snapshots[i].date <= dateTime)
                {
                    return m_Snapshots[i];
                }
            }
            snapshot = new UserEntitySnapshot(date, 0, Vector3.zero, 0f, null, null, TimeSpan.Zero, NullActionType);
            return snapshot;
        }

        /// <summary>
        /// Index of the list entry whose date equals the argument exactly, or -1; any difference in
        /// hour or minute misses.
        /// </summary>
        private int GetSnapshotIndex(DateTime date)
        {
            return m_Snapshots.FindIndex(snapshot => snapshot.date == date);
        }

        /// <summary>
        /// Short form that keeps the TimeIn and TimeOut of the snapshot in effect and passes them
        /// to the full overload; for users without Hangar4caster, the date is cut to midnight
        /// first.
        /// </summary>
        public void SetSnapshot(DateTime date, uint facilityID, Vector3 position, float rotation = 0f, int actionType = EnterFacilityActionType)
        {
            if (!UserProfile.currentUser.HasPermission(UserPermission.Hangar4caster))
            {
                date = date.Date;
            }

            var oldSnapshot = GetSnapshot(date);
            SetSnapshot(date, facilityID, position, rotation, oldSnapshot?.TimeIn, oldSnapshot?.TimeOut, actionType);
            var dateInSnapshot = GetDateInSnapshotForDate(date);
            var dateOutSnapshot = GetDateOutSnapshotForDate(date);
            var dateInTime = dateInSnapshot != null &&( dateInSnapshot.TimeIn != null)
                ? dateInSnapshot.TimeIn.Value
                : DateTime.Now;
            var dateOutTime = dateOutSnapshot != null && (dateOutSnapshot.TimeOut != null)
                ? dateOutSnapshot.TimeOut.Value
                : DateTime.Now;
        }

       
        
        /// <summary>
        /// Central write path for the timeline. It builds a snapshot from the action type and the
        /// user's permission, and drops it when it matches the one already in effect unless
        /// forceCreate is set. Otherwise it records events, stores the snapshot in the table,
        /// replaces any list entry with the same date, re-sorts the list and logs the snapshot as
        /// changed.
        /// </summary>
        public void SetSnapshot(DateTime date, uint facilityID, Vector3 position, float rotation,
            DateTime? timeIn, DateTime? timeOut = null, int actionType = EnterFacilityActionType, bool forceCreate = false)
        {
            UserEntitySnapshot snapshot;
            // Without Hangar4caster, times are whole days and the passed times are ignored. An
            // entry gets TimeIn set to DateTime.Today, an exit gets TimeOut set to DateTime.Today,
            // and anything else becomes a move at 23:59 of the date.
            if (!UserProfile.currentUser.HasPermission(UserPermission.Hangar4caster))
            {
                date = date.Date;
                Debug.Log($"DATE: {date}");
                if (actionType == EnterFacilityActionType)
                {
                    snapshot = new UserEntitySnapshot(date, facilityID, position,
                            rotation, DateTime.Today, null, new TimeSpan(0, 0, 0), actionType);
                    Debug.Log("new snapshot created on move: "+snapshot);
                }
                else if (actionType == ExitFacilityActionType)
                {
                    snapshot = new UserEntitySnapshot(date.Date, facilityID, position,
                            rotation, null, DateTime.Today, TimeSpan.Zero, actionType);
                }
                else
                {
                    var dateToTheMinute = new TimeSpan(23, 59, 0);
                    snapshot = new UserEntitySnapshot(date + dateToTheMinute, facilityID, position,
                            rotation, null, null, new TimeSpan(0, 0, 0), MoveActionType);
               }
            } else
            {
                // With Hangar4caster, the passed times are cut to the minute and then the action
                // overrides them. An entry sets TimeIn to the date and clears TimeOut, an exit
                // does the reverse, and a move clears both. attime is the date's hour and minute.
                if (timeIn != null)
                {
                    timeIn = timeIn.Value.Date + new TimeSpan(
                            timeIn.Value.TimeOfDay.Hours, timeIn.Value.TimeOfDay.Minutes, 0);
                }

                if (timeOut != null)
                {
                    timeOut = timeOut.Value.Date + new TimeSpan(
                            timeOut.Value.TimeOfDay.Hours, timeOut.Value.TimeOfDay.Minutes, 0);
                }

                if (actionType == EnterFacilityActionType)
                {
                    timeOut = null;
                    timeIn = date;

                }

                if (actionType == ExitFacilityActionType)
                {
                    timeIn = null;
                    timeOut = date;

                }

                if (actionType == MoveActionType)
                {
                    timeIn = null;
                    timeOut = null;
                }

                var atTime = new TimeSpan(date.Hour, date.Minute, 0);
                snapshot = new UserEntitySnapshot(date, facilityID, position,
                        rotation, timeIn, timeOut, atTime, actionType);
            }

            // forceCreate, which SetDateIn and SetDateOut pass, skips the equality check so the
            // entry or exit snapshot is written even when it looks unchanged.
            if (!forceCreate)
            {
                var existingSnapshot = GetSnapshot(snapshot.date);
                // When no stored snapshot is in effect yet, the snapshot is rebuilt with attime
                // set to the whole hour instead of the minute.
                if (existingSnapshot.actionType == UserEntity.NullActionType)
                {
                    var newDateTimeToTheHour = new TimeSpan(date.Hour, 0, 0);
                    snapshot = new UserEntitySnapshot(date, facilityID, position,
                            rotation, timeIn, timeOut, newDateTimeToTheHour, actionType);
                }
                // This is the same DataEquals(false) comparison that CreateSnapshotEventRecord
                // makes, so an unchanged write produces no events and no change entry.
                if (existingSnapshot.DataEquals(snapshot, false))
                {
                    return;
                }
            }

            // Events are built before storing because CreateSnapshotEventRecord compares against
            // the snapshot currently in effect; after storing, it would compare the snapshot with
            // itself and return none.
            m_EventRecords.AddRange(CreateSnapshotEventRecord(snapshot));
            // The table is keyed by the date as it stands here; the list below replaces any entry
            // that has the snapshot's own date.
            m_SnapshotTable[date] = snapshot;
            m_Snapshots.RemoveAll(s => s.date == snapshot.date);
            m_Snapshots.Add(snapshot);
            // Re-sorting after every insert keeps the ascending order that GetSnapshot and the
            // index-based methods rely on.
            m_Snapshots.Sort((s1, s2) => s1.date.CompareTo(s2.date));
            GetSnapshot(snapshot.date);
            // Only the latest write for a date stays in the change list.
            m_ChangedSnapshots.RemoveAll(s => s.date == date);
            m_ChangedSnapshots.Add(snapshot);
            // When the entity leaves every facility (ID 0) and the very next snapshot is also ID
            // 0, that next snapshot is removed, so two adjacent out-of-facility snapshots collapse
            // into the earlier one.
            if (facilityID == 0)
            {
                var index = GetSnapshotIndex(snapshot.date);
                if (index + 1 < m_Snapshots.Count && 
                    m_Snapshots[index + 1].FacilityID == 0)
                {
                    RemoveSnapshot(m_Snapshots[index + 1]);
                }
            }
        }

        /// <summary>
        /// Builds events for a pending snapshot compared with the one in effect at its date. The
        /// same facility gives UpdatedInFacility. A facility change gives RemovedFromFacility for a
        /// non-zero old ID and AddedToFacility for a non-zero new ID, so moving from facility 5 to
        /// 0 yields only a removal for 5.
        /// </summary>
        public List<EventRecordRequest> CreateSnapshotEventRecord(UserEntitySnapshot snapshot)
        {
            var records = new List<EventRecordRequest>();
            var existingSnapshot = GetSnapshot(snapshot.date);
            if (existingSnapshot.DataEquals(snapshot, false))
            {
                return records;
            }

            if (existingSnapshot.FacilityID == snapshot.FacilityID)
            {
                records.Add(new EventRecordRequest(id, snapshot.FacilityID, EventRecordActionType.UpdatedInFacility));
            } else
            {
                if (existingSnapshot.FacilityID > 0)
                {
                    records.Add(new EventRecordRequest(id, existingSnapshot.FacilityID,
                            EventRecordActionType.RemovedFromFacility));
                }

                if (snapshot.FacilityID > 0)
                {
                    records.Add(new EventRecordRequest(id, snapshot.FacilityID, EventRecordActionType.AddedToFacility));
                }
            }

            // Drops any new record whose entity and facility already appear in the pending list,
            // whatever their action, so each pair is queued at most once until ClearEventRecords.
            foreach (var record in m_EventRecords)
            {
                records.RemoveAll(r => r.EntityID == record.EntityID && r.FacilityID == record.FacilityID);
            }

            return records;
        }

        /// <summary>
        /// Empties the pending records, after which the duplicate filter in
        /// CreateSnapshotEventRecord accepts every pair again.
        /// </summary>
        public void ClearEventRecords()
        {
            m_EventRecords.Clear();
        }


        private void RecalculateInOutRange(DateTime date, DateTime? timeIn, DateTime? timeOut, int actionType)
        {
            var userHasCaster = UserProfile.currentUser.HasPermission(UserPermission.Hangar4caster);
            var dateInSnapshot = GetDateInSnapshotForDate(date);
            if (dateInSnapshot == null)
            {
                return;
            }

            var dateOutSnapshot = GetDateOutSnapshotForDate(date);
            if (dateInSnapshot.FacilityID > 0)
            {
                SetSnapshot(dateInSnapshot.date, dateInSnapshot.FacilityID,
                        dateInSnapshot.Position, dateInSnapshot.Rotation, timeIn, dateInSnapshot.TimeOut,actionType );
            }

            if (dateOutSnapshot != null)
            {
                Debug.Log("UE 751: " + dateOutSnapshot);
                SetSnapshot(dateOutSnapshot.date, dateOutSnapshot.FacilityID,
                        dateOutSnapshot.Position, dateOutSnapshot.Rotation, dateOutSnapshot.TimeIn, timeOut, actionType);
            }

            ClearInOutTimeInRangeExclusive(dateInSnapshot.date,
                    dateOutSnapshot != null ? dateOutSnapshot.date : DateTime.MaxValue, actionType);

            if (dateInSnapshot.date == date)
            {
                var previousDate = date.AddDays(-1);
                var previousInDate = GetDateInSnapshotForDate(previousDate);
                RecalculateInOutRange(previousDate, previousInDate?.TimeIn, timeIn, actionType);
            }
        }

        private void ClearInOutTimeInRangeExclusive(DateTime startDate, DateTime endDate, int actionType)
        {
            for (int i = 0; i < m_Snapshots.Count; i++)
            {
                var snapshot = m_Snapshots[i];
                if (snapshot.date <= startDate || snapshot.date >= endDate)
                {
                    continue;
                }

                SetSnapshot(snapshot.date, snapshot.FacilityID, snapshot.Position,
                        snapshot.Rotation, null, null, actionType);
            }
        }

        /// <summary>
        /// Gets the date in time (Enter Facility Action) the entity is in the facility that it's in during the current date
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public UserEntitySnapshot GetDateInSnapshotForDate(DateTime date)
        {
            // No facility at the date means there is no stay, so the result is null; it is also
            // null when the snapshot's date has no entry in the list.
            var snapshot = GetSnapshot(date);
            if (snapshot.FacilityID == 0)
            {
                return null;
            }

            var index = GetSnapshotIndex(snapshot.date);
            if (index < 0)
            {
                return null;
            }

            var dateInSnapshot = snapshot;
            // Walks back while the facility stays the same and returns the earliest snapshot of
            // that run. With Mon in facility 5, Tue 5, Wed 5 and Thu 0, a Wed query returns the
            // Mon snapshot.
            for (int i = index - 1; i >= 0; i--)
            {
                if (m_Snapshots[i].FacilityID != dateInSnapshot.FacilityID)
                {
                    break;
                }

                dateInSnapshot = m_Snapshots[i];
            }

            return dateInSnapshot;
        }

        /// <summary>
        /// Gets the date out (Exit Facility Action) the entity will exist the facility that it's currently in
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public UserEntitySnapshot GetDateOutSnapshotForDate(DateTime date)
        {
            var snapshot = GetSnapshot(date);
            if (snapshot.FacilityID == 0)
            {
                return null;
            }

            var index = GetSnapshotIndex(snapshot.date);
            if (index < 0)
            {
                return null;
            }

            // Returns the first later snapshot in a different facility, which can be facility 0 or
            // another facility; null means the stay runs to the end of the timeline. With Mon, Tue
            // and Wed in facility 5 and Thu in 0, a Wed query returns the Thu snapshot.
            for (int i = index + 1; i < m_Snapshots.Count; i++)
            {
                if (m_Snapshots[i].FacilityID != snapshot.FacilityID)
                {
                    return m_Snapshots[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Granular control function that unlocks both the in and out time
        /// </summary>
        /// <param name="referenceDate"></param>
        /// <param name="newDateIn"></param>
        /// <param name="fleetScreen"></param>
        public void SetDateIn(DateTime referenceDate, DateTime? newDateIn, bool fleetScreen = false)
        {
            // The snapshot whose date gets moved is the start of the current stay; when the date
            // is outside any stay, it falls back to the last entry snapshot in the list.
            // inSnapshot supplies the facility compared against when clearing. It is the snapshot
            // in effect at the date unless fleetScreen makes it the stay start too.
            UserEntitySnapshot inSnapshot, dateInSnapshot;

            if (fleetScreen)
            {
                dateInSnapshot = GetDateInSnapshotForDate(referenceDate) ?? m_Snapshots.FindLast(x => x.actionType == EnterFacilityActionType);
                inSnapshot = GetDateInSnapshotForDate(referenceDate) ?? m_Snapshots.FindLast(x => x.actionType == EnterFacilityActionType);
            } else
            {
                inSnapshot = GetSnapshot(referenceDate);
                dateInSnapshot = GetDateInSnapshotForDate(referenceDate) ?? m_Snapshots.FindLast(x => x.actionType == EnterFacilityActionType);
            }

            Debug.Log($"snapshotin: {dateInSnapshot}");
            // MaxValue stands for no known start, so any new date counts as earlier below.
            var oldDateIn = dateInSnapshot != null ? dateInSnapshot.date : DateTime.MaxValue;
            // Clearing the date in removes every snapshot from the old start to the end of the
            // timeline whose facility differs from inSnapshot's. The stay is kept, but whatever
            // follows it in other facilities is dropped.
            if (newDateIn == null)
            {
                if (dateInSnapshot != null)
                {
                    var oldInIndex = GetSnapshotIndex(oldDateIn);
                    for (int i = m_Snapshots.Count - 1; i >= oldInIndex; i--)
                    {
                        if (m_Snapshots[i].FacilityID != inSnapshot.FacilityID)
                        {
                            RemoveSnapshot(m_Snapshots[i]);
                        }
                    }
                }
            } else
            {
                // The new start is cut to the hour and written as a forced entry snapshot. It
                // keeps the old stay's facility, position and rotation, or uses facility 0 and the
                // origin when there was no stay.
                var newTime = new TimeSpan(newDateIn.Value.Hour, 0, 0);
                var dateTime = newDateIn.Value.Date + newTime;
                if (dateInSnapshot != null)
                {
                    SetSnapshot(dateTime, dateInSnapshot.FacilityID,
                            dateInSnapshot.Position, dateInSnapshot.Rotation,
                            dateTime, null, EnterFacilityActionType, true);
                }
                else
                {
                    SetSnapshot(dateTime, 0, Vector3.zero,
                            0f, dateTime, null, EnterFacilityActionType, true);
                }

                var newInSnapshot = GetSnapshot(dateTime);
                // Moving the start earlier: indices are looked up after the insert, so the old
                // start has shifted up by one. Everything after the new start through the old
                // start is removed, highest index first so lower indices stay valid. For example,
                // an old start at index 3 and a new start inserted at index 1 put the old start at
                // index 4, and indices 4, 3 and 2 are removed. With no old start, everything after
                // the new one is removed.
                if (dateTime < oldDateIn)
                {
                    var newInIndex = GetSnapshotIndex(dateTime);
                    var oldInIndex = GetSnapshotIndex(oldDateIn);
                    if (oldInIndex < 0)
                    {
                        oldInIndex = m_Snapshots.Count - 1;
                    }
                    for (int i = oldInIndex; i >= newInIndex + 1; i--)
                    {
                        RemoveSnapshot(m_Snapshots[i]);
                    }
                } else if (dateTime > oldDateIn)
                {
                    // Moving the start later: the snapshots from the old start up to the one just
                    // before the new start are removed, so the stay now begins at the new entry.
                    var oldInIndex = GetSnapshotIndex(oldDateIn);
                    var newOutIndex = GetSnapshotIndex(dateTime) - 1;
                    for (int i = newOutIndex; i >= oldInIndex; i--)
                    {
                        RemoveSnapshot(m_Snapshots[i]);
                    }
                }
            }
        }

        // Sets the entity's out date (dateOut, as its details panel writes it) to newDateOut; its stays are left as they are
        public void SetDateOut(DateTime newDateOut)
        {
            dateOut = newDateOut.ToString("MM-dd-yyyy");
        }

        /// <summary>
        /// Granular control function that unlocks both the in and out time
        /// </summary>
        /// <param name="referenceDate"></param>
        /// <param name="newDateOut"></param>
        public void SetDateOut(DateTime referenceDate, DateTime? newDateOut)
        {
            // If the entity is in no facility at the reference date, there is no stay to end and
            // nothing changes.
            var referenceSnapshot = GetSnapshot(referenceDate);
            if (referenceSnapshot.FacilityID == 0)
            {
                return;
            }
            // Normalize valid Date Outs
           

            if (!UserProfile.currentUser.HasPermission(UserPermission.Hangar4caster))
            {
         
                // Without Hangar4caster, the new out date is cut to midnight, matching
                // SetSnapshot's day granularity.
                newDateOut = newDateOut.HasValue ? newDateOut.Value.Date : (DateTime?) null;
            } 
            
            var dateOutSnapshot = GetDateOutSnapshotForDate(referenceDate);
            // This local shadows the dateOut string field. Within this method, dateOut is the old
            // exit date, or MaxValue when the stay has no end.
            var dateOut = dateOutSnapshot != null ? dateOutSnapshot.date : DateTime.MaxValue;
            // Clearing the date out removes every snapshot from the old exit to the end whose
            // facility differs from the reference one, so the stay becomes open-ended.
            if (newDateOut == null)
            {
                if (dateOutSnapshot != null)
                {
                    var oldOutIndex = GetSnapshotIndex(dateOut);
                    for (int i = m_Snapshots.Count - 1; i >= oldOutIndex; i--)
                    {
                        if (m_Snapshots[i].FacilityID != referenceSnapshot.FacilityID)
                        {
                            RemoveSnapshot(m_Snapshots[i]);
                        }
                    }
                }
            } else
            {
                var dateTime = newDateOut.Value;
                // The exit is written at the whole hour of the new date as a forced exit snapshot.
                // It keeps the old exit's facility, position and rotation, or uses facility 0 and
                // the origin when the stay had no end.
                var newTime = new DateTime(newDateOut.Value.Year, newDateOut.Value.Month, 
                        newDateOut.Value.Day, newDateOut.Value.Hour, 0,0);
                if (dateOutSnapshot != null)
                {
                    SetSnapshot(newTime, dateOutSnapshot.FacilityID,
                            dateOutSnapshot.Position, dateOutSnapshot.Rotation,
                            null, newTime, ExitFacilityActionType, true);
                    Debug.Log("Updating snapshotout "+ dateTime);
                } else
                {
                    SetSnapshot(newTime, 0, Vector3.zero,
                            0f, null, newTime, ExitFacilityActionType, true);
                    Debug.Log("Adding new snapshot out");
                }
                
                var newOutSnapshot = GetSnapshot(dateTime);
                
                // Ending earlier: everything after the new exit through the old exit is removed,
                // highest index first. When there was no old exit, removal runs through the end of
                // the list.
                if (dateTime < dateOut)
                {
                    var newOutIndex = GetSnapshotIndex(newOutSnapshot.date);
                    var oldOutIndex = GetSnapshotIndex(dateOut);
                    if (oldOutIndex < 0)
                    {
                        oldOutIndex = m_Snapshots.Count - 1;
                    }
                    for (int i = oldOutIndex; i >= newOutIndex + 1; i--)
                    {
                        RemoveSnapshot(m_Snapshots[i]);
                    }
                } else if (dateTime > dateOut)
                {
                    // Ending later: from just before the new exit down to the old exit, only
                    // snapshots in a facility other than the reference one are removed, so
                    // snapshots of the same stay in between are kept.
                    var oldOutIndex = GetSnapshotIndex(dateOut);
                    var newOutIndex = GetSnapshotIndex(newOutSnapshot.date);
                    
                    for (int i = newOutIndex - 1; i >= oldOutIndex; i--)
                    {
                     
                        if (m_Snapshots[i].FacilityID != referenceSnapshot.FacilityID)
                        {
                            RemoveSnapshot(m_Snapshots[i]);
                        }
                    }
                }

            
            }
        }

        /// <summary>
        /// Exact-key check on the table; a date inside an hour is not found when the only snapshot
        /// sits at the start of that hour.
        /// </summary>
        public bool DoesSnapshotExist(DateTime date)
        {
            return m_SnapshotTable.ContainsKey(date);
        }

        /// <summary>
        /// Removes every trace of the date from the table, the list and the change list. It then
        /// appends a snapshot built from the date, its attime and the true flag, so the next
        /// OnBeforeSerialize writes out the removal.
        /// </summary>
        public void RemoveSnapshot(UserEntitySnapshot snapshotToDelete)
        {
            m_SnapshotTable.Remove(snapshotToDelete.date);
            m_Snapshots.RemoveAll(s => s.date == snapshotToDelete.date);
            m_ChangedSnapshots.RemoveAll(s => s.date == snapshotToDelete.date);
            m_ChangedSnapshots.Add(new UserEntitySnapshot(snapshotToDelete.date, snapshotToDelete.attime, true));
        }
        
        public void RemoveSnapshotsForFacility(uint facilityID)
        {
            for (int i = 0; i < m_Snapshots.Count; i++)
            {
                if (m_Snapshots[i].FacilityID == facilityID)
                {
                    Debug.Log($"removing {m_Snapshots[i]}");
                    RemoveSnapshot(m_Snapshots[i]);
                    // Steps back because the removal shifted the following snapshot into index i.
                    i--;
                }
                // Logged on every pass of the loop, not once at the end.
                Debug.Log($"Snapshots removed");
            }
        }

        /// <summary>
        /// Parses display strings such as dateIn and timeIn back into a local DateTime, using the
        /// invariant culture and accepting both four-digit and two-digit years. An empty date gives
        /// null, and an empty time uses the current clock time. Text that matches neither format
        /// also gives null.
        /// </summary>
        public DateTime? CreateDateTime(string date, string time)
        {
            if (string.IsNullOrEmpty(date))
            {
                
                Debug.Log("Returning Null");
                return null;
            }

            if (string.IsNullOrEmpty(time))
            {
                time = DateTime.Now.ToString("HHmm");
            }

            if (DateTime.TryParseExact(
                    date + " " + time,
                    new[] { "MM-dd-yyyy HHmm", "MM-dd-yy HHmm" },
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeLocal,
                    out var newTime))
            {
                return newTime;
            }
            return null;
        }

        /// <summary>
        /// When Unity serializes, the serialized list is replaced with only the changes since the
        /// last save and the change list is emptied. The saved data is therefore a delta, not the
        /// whole timeline.
        /// </summary>
        public virtual void OnBeforeSerialize()
        {
            if (snapshots == null)
            {
                return;
            }

            snapshots.Clear();
            snapshots.AddRange(m_ChangedSnapshots);
            m_ChangedSnapshots.Clear();
        }

        /// <summary>
        /// Rebuilds runtime state from the serialized list: the table, a sorted copy as
        /// m_Snapshots, and empty change and event lists. Dictionary.Add throws ArgumentException
        /// if two serialized snapshots share a date.
        /// </summary>
        public virtual void OnAfterDeserialize()
        {
            m_SnapshotTable = new Dictionary<DateTime, UserEntitySnapshot>();
            TimeSpan time;
            foreach (var snapshot in snapshots)
            {
                // For UserAircraft only, each snapshot's ConsolidatedDateTime becomes its day plus
                // the attime string when that string parses as a TimeSpan, so "14:30" gives that
                // day at 14:30. Otherwise it is the snapshot date unchanged.
                if (this is UserAircraft)
                {
                    if (TimeSpan.TryParse(snapshot.attime, out time))
                    {
                        snapshot.ConsolidatedDateTime = snapshot.date.Date + time;
                    } else
                    {
                        snapshot.ConsolidatedDateTime = snapshot.date;
                    }
                }
         
               m_SnapshotTable.Add(snapshot.date, snapshot);
            }

            m_Snapshots = new List<UserEntitySnapshot>(snapshots);
            m_ChangedSnapshots = new List<UserEntitySnapshot>();
            m_EventRecords = new List<EventRecordRequest>();
            // OrderBy is a stable sort, so snapshots with equal dates keep their serialized order.
            m_Snapshots = m_Snapshots.OrderBy(snapshot => snapshot.date).ToList();
        }

        /// <summary>
        /// Copies the scalar fields and, by default, deep-copies the source's runtime timeline
        /// using the snapshot copy constructor. It then runs OnAfterDeserialize to build this
        /// entity's table and list, which also empties this entity's change list and pending event
        /// records. EntityChangeType is not copied.
        /// </summary>
        protected void CopyFrom(UserEntity clone, bool cloneSnapshots = true)
        {
            id = clone.id;
            status = clone.status;
            tail = clone.tail;
            owner = clone.owner;
            rate = clone.rate;
            chargeForBuffer = clone.chargeForBuffer;
            isLocked = clone.isLocked;
            generalNotes = clone.generalNotes;
            dateIn = clone.dateIn;
            timeIn = clone.timeIn;
            dateOut = clone.dateOut;
            timeOut = clone.timeOut;
            revenueBase = clone.revenueBase;
            revenueTransient = clone.revenueTransient;
            revenueFixed = clone.revenueFixed;
            revenueMisc = clone.revenueMisc;
            
            if (cloneSnapshots)
            {
                snapshots = new List<UserEntitySnapshot>(clone.m_Snapshots);
                for (int i = 0; i < clone.m_Snapshots.Count; i++)
                {
                    snapshots[i] = new UserEntitySnapshot(clone.m_Snapshots[i]);
                }

                OnAfterDeserialize();
            }

            sortLayer = clone.sortLayer;
        }

        /// <summary>
        /// Compares id, status, tail, owner, rate, buffer charging, lock, notes, sort layer, and
        /// the sorted timeline entry by entry with DataEquals(true). The display date strings and
        /// the revenue fields are not compared.
        /// </summary>
        protected bool DataEquals(UserEntity other)
        {
            if (other == null)
            {
                return false;
            }

            if (id != other.id)
            {
                return false;
            }

            if (status != other.status)
            {
                return false;
            }
            
            if (tail != other.tail)
            {
                return false;
            }
            
            if (owner != other.owner)
            {
                return false;
            }
            
            if (rate != other.rate)
            {
                return false;
            }
            
            if (chargeForBuffer != other.chargeForBuffer)
            {
                return false;
            }
            
            if (isLocked != other.isLocked)
            {
                return false;
            }
            
            if (generalNotes != other.generalNotes)
            {
                return false;
            }
            
            if (sortLayer != other.sortLayer)
            {
                return false;
            }

            if (m_Snapshots.Count != other.m_Snapshots.Count)
            {
                return false;
            }

            for (int i = 0; i < m_Snapshots.Count; i++)
            {
                if (!m_Snapshots[i].DataEquals(other.m_Snapshots[i], true))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Debug output of every table entry; the count line is logged after each entry.
        /// </summary>
        public void PrintSnapshotTable()
        {
            Debug.Log("SNAPSHOT TABLE:");
            foreach (var snap in m_SnapshotTable)
            {
                Debug.Log(snap.Value);
                Debug.Log($"SNAPSHOT COUNT: {m_SnapshotTable.Count}");
            }
        }

        /// <summary>
        /// Debug output of a snapshot list, with each entry's position logged before it.
        /// </summary>
        public void PrintSnapshotList(List<UserEntitySnapshot> snapshotList)
        {
            var count = 0;
            foreach (var snap in snapshotList)
            {
                Debug.Log($"INDEX: {count}");
                Debug.Log(snap);
                count++;
            }
        }
    }
}
