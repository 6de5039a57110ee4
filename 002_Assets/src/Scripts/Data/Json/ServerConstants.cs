/*
 * Server-supplied default gear points, as fractions of length and wingspan, and a default turn
 * limit. AircraftModel.Initialize uses these when a model has no gear data.
 */
using System;
using UnityEngine;

namespace Data.Json
{
    [Serializable]
    public class ServerConstants
    {
        public Vector2 defaultNoseGear;
        public Vector2 defaultLeftMainGear;
        public Vector2 defaultRightMainGear;
        public float defaultTurnLimit;
    }
}
