/*
 * Serializable message record with a subject, body, button label and a login-denial flag.
 */
using System;
using UnityEngine;

namespace Data.Json
{
    [System.Serializable]
    public class UserMessage
    {
        public int id;
        public string subject;
        public string body;
        public string buttonText;
        public bool denyLogin;
    }
}
