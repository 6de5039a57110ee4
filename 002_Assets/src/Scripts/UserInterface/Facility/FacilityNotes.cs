/*
 * Serializable request pairing a facility ID with its note text; SaveNotes serializes it through
 * the inherited ToJson, logs the JSON as a warning and returns it.
 */
using System;
using Data.Json;
using UnityEngine;

namespace UserInterface.Facility {
    [Serializable]
    public class FacilityNotes : JsonRequest {
        public uint facilityID;
        public string noteContents;

        public FacilityNotes( uint id, string generalNotesString) {
            this.facilityID = id;
            this.noteContents = generalNotesString;
        }

        private void LoadNotes() {
            string _result = string.Empty;
        }


        public string SaveNotes() {
            string json = this.ToJson();
            
            Debug.LogWarning(json.ToString());
            return json;
        }
    }
}
