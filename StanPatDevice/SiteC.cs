using System;

namespace StanPatDevice
{
    /// <summary>
    /// A site of the simulator: its name and ID. Serialized with SiteSound.
    /// </summary>
    [Serializable]
    public class SiteC
    {
        public string Name;
        public int SiteID;

        public SiteC()
        {
        }

        public SiteC(string name, int siteID)
        {
            Name = name;
            SiteID = siteID;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
