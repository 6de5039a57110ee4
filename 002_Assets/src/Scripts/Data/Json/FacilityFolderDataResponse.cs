/*
 * Parses a reply that carries a folder ID. FromJson logs the raw text before passing it to the
 * shared parser, and a failed parse gives folderID 0.
 */
using System;
using UnityEngine;

namespace Data.Json {
    [Serializable]
    public class FacilityFolderDataResponse : JsonResponse {

        public int folderID;

        public static new FacilityFolderDataResponse FromJson(string json)
        {
            Debug.Log(json);
            return FromJson<FacilityFolderDataResponse>(json);
        }
    }
}
