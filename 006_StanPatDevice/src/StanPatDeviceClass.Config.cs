using System;

namespace StanPatDevice
{
    public partial class StanPatDeviceClass
    {
        public static bool ParseStanPatConfiguration(string response, StanPatFWConfiguration config, bool ram)
        {
            throw new NotImplementedException();
        }

        public bool SendNextBytes(StanPatDeviceClass spd)
        {
            throw new NotImplementedException();
        }
    }
}
