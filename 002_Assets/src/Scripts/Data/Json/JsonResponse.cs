/*
 * Base class for the reply types. It holds an error block and a generic parser that each subclass
 * reuses through its own hiding FromJson.
 */
using System;
using UnityEngine;

namespace Data.Json
{
    public class JsonResponse
    {
        public ErrorInfo error = new ErrorInfo();

        public static JsonResponse FromJson(string json)
        {
            return FromJson<JsonResponse>(json);
        }
        /// <summary>
        /// Any exception thrown by JsonUtility is logged together with the raw text. The caller
        /// then receives a new default T instead of the exception.
        /// </summary>
        public static T FromJson<T>(string json) where T : JsonResponse, new()
        {
            try
            {
                return JsonUtility.FromJson<T>(json);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Debug.Log(json);
                return new T();
            }
        }

        public string ToJson()
        {
            return JsonUtility.ToJson(this);
        }

        [Serializable]
        public class ErrorInfo
        {
            public int err_numb;
            public string err_desc;
        }
    }
}
