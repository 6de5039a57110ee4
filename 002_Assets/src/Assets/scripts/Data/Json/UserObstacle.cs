/*
 * Models a placed obstacle whose shape comes from an ObstacleType looked up by typeID and cached,
 * sized by a dimensions array, with flags that decide whether it counts toward revenue and area
 * efficiency. Geometry, textures and sprites are delegated to that type, passing the current
 * dimensions. Reading Dimensions runs Validate, which trims surplus entries for non-symmetric
 * types. RefreshDimensions mirrors symmetric dimensions and then computes the closing dimension in
 * place. The serialization hooks pad type ID 2 to four dimensions before saving and validate after
 * loading.
 */
using System;
using UnityEngine;
using Systems.Networking;
using System.Collections.Generic;

namespace Data.Json
{
    [System.Serializable]
    public class UserObstacle : UserEntity
    {
        #region Fields / Properties
        /* Fields */
        public class Comparer : IComparer<UserObstacle>
        {
            public int Compare(UserObstacle x, UserObstacle y)
            {
                // Orders by description with string.CompareTo, so a null description on x throws.
                return x.description.CompareTo(y.description);
            }
        }
        
        public int typeID;
        public string description;
        [SerializeField] private float[] dimensions;
        public bool includeInRevenue;
        public bool includeInEfficiency;
        /// <summary>
        /// Cache for obstacleType. Unity does not serialize it because it is private and has no
        /// SerializeField.
        /// </summary>
        private ObstacleType m_ObstacleType;
        /* Properties */

        public float[] Dimensions
        {
            get
            {
                // Validate can replace the field with a shorter array, so an array read earlier
                // may no longer be current. The live array is returned, so writing to it changes
                // the obstacle, which RefreshDimensions relies on.
                Validate();
                return dimensions;
            }
            set { dimensions = value; }
        }

        public ObstacleType obstacleType
        {
            get
            {
                // The type is fetched again whenever the cache no longer matches typeID, so a
                // changed typeID takes effect on the next access.
                if (m_ObstacleType == null || m_ObstacleType.id != typeID)
                {
                    m_ObstacleType = AppData.GetObstacleTypeByID(typeID);
                }
                return m_ObstacleType;
            }
        }

        #endregion

        #region Constructors/Destructors
        public UserObstacle() { }

        public UserObstacle(UserObstacle clone, bool cloneSnapshots = true)
        {
            CopyFrom(clone, cloneSnapshots);
        }

        public void CopyFrom(UserObstacle clone, bool cloneSnapshots = true)
        {
            // typeID is copied first because the Dimensions accessors below call Validate, which
            // reads obstacleType through this typeID.
            this.typeID = clone.typeID;
            this.description = clone.description;
            this.Dimensions = new float[clone.Dimensions.Length];
            Array.Copy(clone.Dimensions, this.Dimensions, this.Dimensions.Length);
            this.includeInRevenue = clone.includeInRevenue;
            this.includeInEfficiency = clone.includeInEfficiency;
            // Base state, including snapshots when cloneSnapshots is true, is copied last.
            base.CopyFrom(clone, cloneSnapshots);
        }
        #endregion

        #region Methods

        public override Vector2[] GetLocalCollisionVertices()
        {
            return obstacleType.GetCollisionVertices(Dimensions);
        }

        public override Vector2[] GetVertices()
        {
            return obstacleType.GetVertices(Dimensions);
        }

        public override int[] GetTriangles()
        {
            return obstacleType.triangles;
        }

        public override Vector2[] GetUVs()
        {
            return obstacleType.uvs;
        }

        public override Texture GetTexture()
        {
            return obstacleType.GetTexture();
        }

        public Texture GetDimensionsTexture()
        {
            return obstacleType.GetDimensionsTexture();
        }

        public Sprite GetDimensionsSprite()
        {
            return obstacleType.GetDimensionsSprite();
        }

        /// <summary>
        /// Example: with four dims and userDimensionStartIndex 0, connectionIndex is 3, startIndex
        /// 1 and endIndex 3. The loop then runs once with i equal to 2 and copies dims[0] into
        /// dims[2], mirroring around index 1.
        /// </summary>
        public void RefreshDimensions()
        {
            float[] dims = Dimensions;
            int connectionIndex = obstacleType.userDimensionStartIndex - 1;
            if (connectionIndex < 0)
            {
                connectionIndex += dims.Length;
            }

            if (obstacleType.isSymmetrical)
            {
                int startIndex = connectionIndex - dims.Length / 2;
                int endIndex = connectionIndex;
                if (startIndex < 0)
                {
                    startIndex += dims.Length;
                    endIndex += dims.Length;
                }
                for (int i = startIndex + 1; i < endIndex; i++)
                {
                    int j = i;
                    if (j >= dims.Length)
                    {
                        j -= dims.Length;
                    }
                    int k = startIndex - (i - startIndex);
                    if (k < 0)
                    {
                        k += dims.Length;
                    }
                    dims[j] = dims[k];
                }
            }

            // The closing dimension is the length of the sum of every other edge vector scaled by
            // its dimension, starting at the edge after autoConnectStartIndex. For a unit square
            // with both start indexes 0 and 3 and dims [2, 3, 2, x], edges 0 to 2 sum to
            // (2,0)+(0,3)+(-2,0)=(0,3), so dims[3] becomes 3. A dimension below 0.0001 counts as
            // 1.
            Vector2[] shapeVertices = obstacleType.vectors;
            Vector2 start = Vector2.zero;
            Vector2 end = start;
            int autoConnectStartIndex = obstacleType.autoConnectStartIndex + 1;
            if (autoConnectStartIndex >= shapeVertices.Length)
            {
                autoConnectStartIndex = 0;
            }
            for (int i = 1; i < shapeVertices.Length; i++)
            {
                int j = autoConnectStartIndex + i - 1;
                if (j >= shapeVertices.Length)
                {
                    j -= shapeVertices.Length;
                }
                int dimIndex = j - obstacleType.userDimensionStartIndex;
                if (dimIndex < 0)
                {
                    dimIndex += dims.Length;
                }
                Vector2 vertex = obstacleType.vectors[j];
                float dimension = dims[dimIndex];
                if (dimension < 0.0001f)
                {
                    dimension = 1f;
                }
                vertex *= dimension;
                end += vertex;
            }
            Vector2 delta = end - start;
            dims[obstacleType.autoConnectStartIndex] = delta.magnitude;
        }

        public override float GetEfficiencyArea()
        {
            // An excluded obstacle adds zero area, so UserFacility.GetObstacleArea sums only the
            // included ones.
            return includeInEfficiency ? base.GetEfficiencyArea() : 0;
        }

        public override decimal GetRevenue()
        {
            // An excluded obstacle adds zero to UserFacility.GetObstacleRevenue.
            return includeInRevenue ? base.GetRevenue() : 0;
        }

        /// <summary>
        /// Dimensions are compared element by element with exact float equality, after Validate has
        /// run on both through the getter.
        /// </summary>
        public bool DataEquals(UserObstacle other)
        {
            if (!base.DataEquals(other))
            {
                return false;
            }
            if (typeID != other.typeID)
            {
                return false;
            }
            if (description != other.description)
            {
                return false;
            }
            if (Dimensions.Length != other.Dimensions.Length)
            {
                return false;
            }
            for (int i = 0; i < Dimensions.Length; i++)
            {
                if (Dimensions[i] != other.Dimensions[i])
                {
                    return false;
                }
            }
            if (includeInRevenue != other.includeInRevenue)
            {
                return false;
            }
            if (includeInEfficiency != other.includeInEfficiency)
            {
                return false;
            }
            return true;
        }

        public override void OnBeforeSerialize()
        {
            base.OnBeforeSerialize();

            // For type ID 2, a shorter array is padded to four entries by repeating the first two:
            // [5, 3] becomes [5, 3, 5, 3], and [5] becomes [5, 0, 5, 0].
            if (typeID == 2 && dimensions.Length < 4)
            {
                float[] newDimensions = new float[4];
                Array.Copy(dimensions, newDimensions, dimensions.Length);
                newDimensions[2] = newDimensions[0];
                newDimensions[3] = newDimensions[1];
                dimensions = newDimensions;
            }
        }

        public override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();
            Validate();
        }
        /// <summary>
        /// Trims extra entries only for non-symmetric types: with three default dimensions, a
        /// loaded array of four keeps its first three. Symmetric types and shorter arrays are left
        /// unchanged.
        /// </summary>
        private void Validate()
        {
            if (!obstacleType.isSymmetrical && dimensions.Length > obstacleType.defaultDimensions.Length)
            {
                float[] newDimensions = new float[obstacleType.defaultDimensions.Length];
                Array.Copy(dimensions, newDimensions, newDimensions.Length);
                dimensions = newDimensions;
            }
        }
        #endregion

    }
}
