using System.Collections.Generic;
using Data.User;
using UnityEngine;
using UserInterface.Generic;

namespace Data.Json
{
    [System.Serializable]
    public class UserFacility : UserEntity
    {
        //	Types
        [System.Serializable]
        public class Segment
        {
            [System.Serializable]
            public class Door
            {
                public uint id;
                public float dimension;     // Width of the door
                public float offset;        // Distance from relative to the segment's Origin point
                public float height;        // Height of the door

                public bool isMainDoor;

                public Door() { }

                public Door(Door clone)
                {
                    id = clone.id;
                    dimension = clone.dimension;
                    offset = clone.offset;
                    height = clone.height;
                    isMainDoor = clone.isMainDoor;
                }
            }

            public uint id;
            public float dimension;
            public float safetyZoneWidth = 0;
            public List<Door> doors = new List<Door>();

            public Segment() { }

            public Segment(Segment clone)
            {
                id = clone.id;
                dimension = clone.dimension;
                safetyZoneWidth = clone.safetyZoneWidth;
                for (int i = 0; i < clone.doors.Count; i++)
                {
                    doors.Add(new Door(clone.doors[i]));
                }
            }
        }

        public class Comparer : IComparer<UserFacility>
        {
            public int Compare(UserFacility x, UserFacility y)
            {
                int val = x.type.CompareTo(y.type);
                if (val == 0)
                {
                    return x.nameA.CompareTo(y.nameA);
                }
                return val;
            }
        }

        public string nameA;
        public string nameB;
        public FacilityShape.ShapeID shape;
        private FacilityShape m_FacilityShape;
        public Segment[] segments = new Segment[0];
        public enum FacilityType
        {
            Hangar, Ramp, Airport = Hangar      // Airport: where the safety zone shows, i.e. not a ramp
        }
        public static class Type { public const FacilityType Hangar = FacilityType.Hangar; }
        public FacilityType type;

        [UnityEngine.SerializeField] private uint facilityID = 0;
        [UnityEngine.SerializeField] private uint folderID = 0;
        [UnityEngine.SerializeField] private Vector3 position = Vector3.zero;
        [UnityEngine.SerializeField] private float rotation = 0f;
        public FacilityShape facilityShape
        {
            get
            {
                if (m_FacilityShape == null || m_FacilityShape.id != shape)
                {
                    m_FacilityShape = AppData.GetFacilityShapeByID(shape);
                }
                return m_FacilityShape;
            }
        }

        public bool hasBackground { get { return UserProfile.currentUser.facilityBackgrounds.ContainsKey(id); } }
        public UserFacilityBackground backgroundMeta
        {
            get
            {
                UserFacilityBackground item = null;
                UserProfile.currentUser.facilityBackgrounds.TryGetValue(id, out item);
                return item;
            }
        }

        public string ToJson()
        {
            return JsonUtility.ToJson(this);
        }

        public UserFacility() { }

        public UserFacility(FacilityShape.ShapeID shape)
        {
            SetShape(shape);
        }

        public UserFacility(UserFacility clone)
        {
            CopyFrom(clone);
        }

        public void CopyFrom(UserFacility clone)
        {
            base.CopyFrom(clone);
            m_FacilityShape = null;
            id = clone.id;
            nameA = clone.nameA;
            nameB = clone.nameB;
            shape = clone.shape;
            type = clone.type;
            segments = new Segment[clone.segments.Length];
            for (int i = 0; i < segments.Length; i++)
            {
                segments[i] = new Segment(clone.segments[i]);
            }

            generalNotes = clone.generalNotes;
            rate = clone.rate;
        }

        public void SetShape(FacilityShape.ShapeID shape)
        {
            this.shape = shape;
            float[] dimensions = facilityShape.GetDefaultDimensions();
            segments = new Segment[dimensions.Length];
            for (int i = 0; i < dimensions.Length; i++)
            {
                segments[i] = new Segment();
                segments[i].dimension = dimensions[i];
            }
        }

        public float[] GetDimensions()
        {
            float[] dimensions = new float[segments.Length];
            for (int i = 0; i < dimensions.Length; i++)
            {
                dimensions[i] = segments[i].dimension;
            }
            return dimensions;
        }

        public void RefreshDimensions()
        {
            int autoConnectStartIndex = this.facilityShape.userDimensionStartIndex;
            int connectionIndex = autoConnectStartIndex - 1;
            if (connectionIndex < 0)
            {
                connectionIndex += segments.Length;
            }

            if (facilityShape.isSymmetrical)
            {
                int startIndex = connectionIndex - this.segments.Length / 2;
                int endIndex = connectionIndex;
                if (startIndex < 0)
                {
                    startIndex += segments.Length;
                    endIndex += segments.Length;
                }
                for (int i = startIndex + 1; i < endIndex; i++)
                {
                    int j = i;
                    if (j >= segments.Length)
                    {
                        j -= segments.Length;
                    }
                    int k = startIndex - (i - startIndex);
                    if (k < 0)
                    {
                        k += segments.Length;
                    }
                    segments[j].dimension = segments[k].dimension;
                }
            }

            Vector2[] shapeVertices = facilityShape.vectors;
            Vector2 start = Vector2.zero;
            Vector2 end = start;
            for (int i = 1; i < shapeVertices.Length; i++)
            {
                int j = autoConnectStartIndex + i;
                int k = j - 1;
                if (j >= shapeVertices.Length)
                {
                    j -= shapeVertices.Length;
                }
                if (k >= shapeVertices.Length)
                {
                    k -= shapeVertices.Length;
                }
                Vector2 vertex = facilityShape.vectors[k];
                float dimension = segments[k].dimension;
                if (dimension < 0.0001f)
                {
                    dimension = 1f;
                }
                vertex *= dimension;
                end += vertex;
            }
            Vector2 delta = end - start;
            segments[connectionIndex].dimension = delta.magnitude;
#if UNITY_EDITOR
            Log.Debug("[" + string.Join(", ", GetDimensions()) + "]");
#endif
        }

        public override void OnBeforeSerialize()
        {
            base.OnBeforeSerialize();
            UserEntitySnapshot snapshot = GetSnapshot(System.DateTime.Now);
            facilityID = snapshot.FacilityID;
            position = snapshot.Position;
            rotation = snapshot.Rotation;
        }

        public override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();
            if (Snapshots.Count == 0)
            {
                SetSnapshot(System.DateTime.Today, facilityID, position, rotation, NullActionType);
            }
        }

        public override Vector2[] GetVertices()
        {
            return facilityShape.GetVertices(GetDimensions());
        }

        public override int[] GetTriangles()
        {
            return facilityShape.triangles;
        }

        public override Vector2[] GetUVs()
        {
            return facilityShape.uvs;
        }

        public LineRendererUI.Line[] GetDoorLines(float thickness, float inset = 0)
        {
            List<LineRendererUI.Line> lines = new List<LineRendererUI.Line>();
            if (type == FacilityType.Ramp) { return lines.ToArray(); }
            Vector2[] vertices = GetVertices(inset);
            for (int i = 0; i < segments.Length; i++)
            {
                int index = i + 1;
                if (index == segments.Length)
                {
                    index = 0;
                }
                Vector2 start = vertices[i];
                Vector2 end = vertices[index];
                Vector2 delta = (end - start).normalized;
                for (int j = 0; j < segments[i].doors.Count; j++)
                {
                    Segment.Door door = segments[i].doors[j];
                    if (door.dimension < 0.0001f) { continue; }
                    Vector2 doorStart = start + (delta * door.offset);
                    Vector2 doorEnd = doorStart + (delta * door.dimension);
                    lines.Add(new LineRendererUI.Line(doorStart, doorEnd, thickness));
                }
            }
            return lines.ToArray();
        }

        public LineRendererUI.Line[] GetWalls(float thickness, float inset = 0)
        {
            List<LineRendererUI.Line> lines = new List<LineRendererUI.Line>();
            if (type == FacilityType.Ramp) { return lines.ToArray(); }
            Vector2[] vertices = GetVertices(inset);
            for (int i = 0; i < segments.Length; i++)
            {
                int index = i + 1;
                if (index == segments.Length)
                {
                    index = 0;
                }
                Vector2 start = vertices[i];
                Vector2 end = vertices[index];
                Vector2 delta = (end - start).normalized;
                Vector2 wallStart = start;
                Vector2 wallEnd = vertices[index];
                for (int j = 0; j < segments[i].doors.Count; j++)
                {
                    Segment.Door door = segments[i].doors[j];
                    if (door.dimension < 0.0001f) { continue; }
                    Vector2 doorStart = start + (delta * door.offset);
                    Vector2 doorEnd = doorStart + (delta * door.dimension);
                    lines.Add(new LineRendererUI.Line(wallStart, doorStart, thickness));
                    wallStart = doorEnd;
                }
                lines.Add(new LineRendererUI.Line(wallStart, wallEnd, thickness));
            }
            return lines.ToArray();
        }

        public LineRendererUI.Line[] GetSafetyLines(float inset = 0)
        {
            List<LineRendererUI.Line> lines = new List<LineRendererUI.Line>();
            if (type == FacilityType.Ramp) { return lines.ToArray(); }
            Vector2[] vertices = GetVertices(inset);
            for (int i = 0; i < segments.Length; i++)
            {
                int index = i + 1;
                if (index == segments.Length)
                {
                    index = 0;
                }
                Vector2 start = vertices[i];
                Vector2 end = vertices[index];
                lines.Add(new LineRendererUI.Line(start, end, segments[i].safetyZoneWidth));
            }
            return lines.ToArray();
        }

        public Segment.Door[] GetDoors()
        {
            List<Segment.Door> doors = new List<Segment.Door>();
            foreach (Segment segment in segments)
            {
                doors.AddRange(segment.doors);
            }
            doors.RemoveAll((Segment.Door d) => d.dimension == 0);
            return doors.ToArray();
        }

        private Rect GetBounds(Vector2[] vertices)
        {
            Vector2 min = vertices.Length > 0 ? vertices[0] : Vector2.zero, max = min;
            for (int i = 0; i < vertices.Length; i++)
            {
                if (vertices[i].x < min.x) { min.x = vertices[i].x; }
                if (vertices[i].y < min.y) { min.y = vertices[i].y; }
                if (vertices[i].x > max.x) { max.x = vertices[i].x; }
                if (vertices[i].y > max.y) { max.y = vertices[i].y; }
            }
            return new Rect() { min = min, max = max };
        }

        public Rect GetBounds()
        {
            return GetBounds(GetVertices());
        }

        public bool CanFitThroughDoor(Vector3 dimensions)
        {
            if (type == FacilityType.Ramp) { return true; }
            Segment.Door[] doors = GetDoors();
            foreach (Segment.Door door in doors)
            {
                if ((dimensions.x < door.dimension || dimensions.y < door.dimension) && dimensions.z < door.height)
                {
                    return true;
                }
            }
            return false;
        }

        public float GetAircraftArea(System.DateTime snapshotDate)
        {
            float area = 0f;
            var list = UserProfile.currentUser.GetAircraftInFacility(snapshotDate, id);
            foreach (UserAircraft aircraft in list)
            {
                area += aircraft.GetEfficiencyArea();
            }
            return area;
        }

        public float GetObstacleArea(System.DateTime snapshotDate)
        {
            float area = 0f;
            var list = UserProfile.currentUser.GetObstaclesInFacility(snapshotDate, id);
            foreach (UserObstacle obstacle in list)
            {
                area += obstacle.GetEfficiencyArea();
            }
            return area;
        }

        public float GetUsedArea(System.DateTime snapshotDate)
        {
            return GetAircraftArea(snapshotDate) + GetObstacleArea(snapshotDate);
        }

        public float GetAreaEfficiency(System.DateTime snapshotDate)
        {
            return GetUsedArea(snapshotDate) / GetArea() * 100f;
        }

        public decimal GetProjectedRevenue()
        {
            return (decimal)(rate * GetArea());
        }

        public decimal GetAircraftRevenue(System.DateTime snapshotDate)
        {
            decimal value = 0;
            var list = UserProfile.currentUser.GetAircraftInFacility(snapshotDate, id);
            foreach (UserAircraft aircraft in list)
            {
                value += aircraft.GetRevenue();
            }
            return value;
        }

        public decimal GetObstacleRevenue(System.DateTime snapshotDate)
        {
            decimal value = 0;
            var list = UserProfile.currentUser.GetObstaclesInFacility(snapshotDate, id);
            foreach (UserObstacle obstacle in list)
            {
                value += obstacle.GetRevenue();
            }
            return value;
        }

        public decimal GetTotalRevenue(System.DateTime snapshotDate)
        {
            return GetAircraftRevenue(snapshotDate) + GetObstacleRevenue(snapshotDate);
        }

        public decimal GetRevenueEfficiency(System.DateTime snapshotDate)
        {
            decimal projectedRevenue = GetProjectedRevenue();
            decimal totalRevenue = GetTotalRevenue(snapshotDate);
            return projectedRevenue == 0 ? 0 : totalRevenue / projectedRevenue * 100;
        }

        public bool IsValidHierarchy(System.DateTime snapshotDate)
        {
            return IsValidHierarchy(id, this, snapshotDate);
        }

        private bool IsValidHierarchy(uint rootFacilityID, UserFacility userFacility, System.DateTime snapshotDate)
        {
            var list = UserProfile.currentUser.GetFacilitiesInFacility(snapshotDate, userFacility.id);
            foreach (UserFacility facility in list)
            {
                if (facility.id == rootFacilityID)
                {
                    return false;
                }
                if (!IsValidHierarchy(rootFacilityID, facility, snapshotDate))
                {
                    return false;
                }
            }
            return true;
        }

        public bool IsDescendentOf(UserFacility userFacility, System.DateTime snapshotDate)
        {
            UserEntitySnapshot snapshot = GetSnapshot(snapshotDate);
            if (snapshot.FacilityID == userFacility.id)
            {
                return true;
            }
            if (snapshot.FacilityID == 0)
            {
                return false;
            }
            UserFacility parent = UserProfile.currentUser.GetUserFacilityByID(snapshot.FacilityID);
            return parent != null && parent.IsDescendentOf(userFacility, snapshotDate);
        }

    }
}
