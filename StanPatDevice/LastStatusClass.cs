/*
 * Pairs a status string with the local time the object was created.
 */
using System;

namespace StanPatDevice
{
    public class LastStatusClass
    {
        public string data;
        public DateTime lastTimeStamp;
        public LastStatusClass()
        {
            lastTimeStamp = DateTime.Now;
        }
    }
}
