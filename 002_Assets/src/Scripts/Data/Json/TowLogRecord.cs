/*
 * One tow log entry. The start and finish strings are parsed into DateTime values and a duration
 * each time a property is read.
 */
using System;

namespace Data.Json
{
    [Serializable]
    public class TowLogRecord
    {
        public int id;
        public int orgID;
        public string start;
        public string finish;
        public string equipment;
        public string make;
        public string model;
        public string origin;
        public string destination;
        public string tail;
        public bool check1;
        public bool check2;
        public bool check3;
        public bool damage;
        public bool pictures;
        public bool statement;
        public string lead;
        public string walker1;
        public string walker2;
        public string walker3;
        public string walker4;

        public DateTime startTime
        {
            get { return GetDateTime(start); }
        }

        public DateTime endTime
        {
            get { return GetDateTime(finish); }
        }

        public TimeSpan duration
        {
            get { return endTime - startTime; }
        }

        /// <summary>
        /// A null, empty or unparseable string falls back to DateTime.Now, and TryParse uses the
        /// current culture. If both strings are empty, each property reads the clock separately,
        /// giving a duration close to zero. If only finish is missing, the duration runs from start
        /// to the moment of reading.
        /// </summary>
        private DateTime GetDateTime(string dateTime)
        {
            if (string.IsNullOrEmpty(dateTime))
                return DateTime.Now;

            DateTime d;
            if (!DateTime.TryParse(dateTime, out d))
                return DateTime.Now;

            return d;
        }
    }
}
