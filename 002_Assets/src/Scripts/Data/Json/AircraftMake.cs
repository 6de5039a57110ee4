/*
 * Holds a make name and its models. Initialize must run after parsing so that each model gets its
 * make and its gear positions.
 */
using System;

namespace Data.Json
{
    [Serializable]
    public class AircraftMake
    {
        public string makeName;

        public AircraftModel[] models;

        public void Initialize()
        {
            for (int i = 0; i < models.Length; i++)
            {
                models[i].Initialize(this);
            }
        }
    }
}
