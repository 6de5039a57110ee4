/*
 * Represents a user's aircraft: a UserEntity plus a type id and service, stay and contact fields.
 * Geometry, file path and texture all come through the AircraftModel found by typeID, which is
 * looked up on first use and cached. CopyFrom copies the base fields and its own fields, then
 * drops the cache so the model is looked up again. DataEquals compares only the base data, typeID,
 * inFleet and purpose.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Data.Json
{
    [Serializable]
    public class UserAircraft : UserEntity
    {
        public int typeID;
        public int customerType;
        public string purpose;
        public bool cvFUEL;
        public bool cvGRND;
        public bool cvCABN;
        public bool cvFOOD;
        public bool cvGPU;
        public bool cvMTC;
        public bool cvCLNG;
        public bool cvTBD;
        public string valueNotes;
        public string lastStay;
        public int lastDuration;
        public string nextStay;
        public int nextDuration;
        public int storagePref;
        public string CSR;
        public string homeBase;
        public string pilotCrew;
        public string primaryPOC;
        public string emailPOC;
        public string phonePOC;
        public bool inFleet = true;

        /// <summary>
        /// Private and without SerializeField, so JsonUtility leaves this cache out.
        /// </summary>
        private AircraftModel m_AircraftModel;

        public UserAircraft(int typeID)
        {
            this.typeID = typeID;
        }

        public UserAircraft(UserAircraft clone)
        {
            CopyFrom(clone);
        }

        public AircraftModel aircraftModel
        {
            get
            {
                // If the lookup returns null, the cache stays null and the next read tries again.
                // The members below that dereference the model then throw.
                if (m_AircraftModel == null)
                    m_AircraftModel = AppData.GetAircraftTypeByID(typeID);

                return m_AircraftModel;
            }
        }

        public string GetFilePath()
        {
            return aircraftModel.GetFilePath();
        }

        public string GetFileName()
        {
            return aircraftModel.GetFileName();
        }

        /// <summary>
        /// Returns the model's centered outline, scaled by its length and wingspan.
        /// </summary>
        public override Vector2[] GetLocalCollisionVertices()
        {
            return aircraftModel.GetCollisionVertices();
        }

        /// <summary>
        /// Scales in place the array returned by base.GetVertices. For example, (0.5, 0.5) with
        /// length 30 and wingspan 20 becomes (15, 10).
        /// </summary>
        public override Vector2[] GetVertices()
        {
            Vector2[] vertices = base.GetVertices();

            Vector2 scale = new Vector2(aircraftModel.bodyLength, aircraftModel.wingspan);
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] *= scale;
            }

            return vertices;
        }
        public override Texture GetTexture()
        {
            return AppData.GetAircraftTexture(this);
        }

        public void CopyFrom(UserAircraft clone)
        {
            // Base fields are copied first through the two-argument overload, then this class's
            // own fields.
            CopyFrom(clone, true);
            typeID = clone.typeID;
            // Clearing the cache makes the next aircraftModel read resolve the newly copied
            // typeID.
            m_AircraftModel = null;
            inFleet = clone.inFleet;
            purpose = clone.purpose;
            customerType = clone.customerType;
            cvFUEL = clone.cvFUEL;
            cvGRND = clone.cvGRND;
            cvCABN = clone.cvCABN;
            cvFOOD = clone.cvFOOD;
            cvGPU = clone.cvGPU;
            cvMTC = clone.cvMTC;
            cvCLNG = clone.cvCLNG;
            cvTBD = clone.cvTBD;
            valueNotes = clone.valueNotes;
            lastStay = clone.lastStay;
            lastDuration = clone.lastDuration;
            nextStay = clone.nextStay;
            nextDuration = clone.nextDuration;
            storagePref = clone.storagePref;
            CSR = clone.CSR;
            homeBase = clone.homeBase;
            pilotCrew = clone.pilotCrew;
            primaryPOC = clone.primaryPOC;
            emailPOC = clone.emailPOC;
            phonePOC = clone.phonePOC;
        }

        /// <summary>
        /// The cv flags, notes, stays, contacts and other fields are not compared. Two aircraft
        /// that differ only there count as equal.
        /// </summary>
        public bool DataEquals(UserAircraft other)
        {
            if (!base.DataEquals(other))
            {
                return false;
            }
            if (typeID != other.typeID)
            {
                return false;
            }
            if (inFleet != other.inFleet)
            {
                return false;
            }
            if (purpose != other.purpose)
            {
                return false;
            }
            return true;
        }
        public class Comparer : IComparer<UserAircraft>
        {
            /// <summary>
            /// Orders by tail with culture-sensitive string comparison. A null tail on a throws,
            /// while a null tail on b sorts before a.
            /// </summary>
            public int Compare(UserAircraft a, UserAircraft b)
            {
                return a.tail.CompareTo(b.tail);
            }
        }
    }
}
