/*
 * Holds the id and name of an aircraft category, as read from JSON.
 */
using System;

namespace Data.Json
{
    [Serializable]
    public sealed class AircraftCategory
    {
        public int id;
        public string name;
    }
}
