/*
 * Stores network settings as fixed-size byte arrays: six bytes for the MAC address and four each
 * for IP, subnet and gateway. The setters copy into the arrays made by the constructor instead of
 * replacing them, so a reference taken from a getter still shows values set later.
 */
namespace StanPatDevice
{
    public class SimScopeNetworkParameters
    {
        private byte[] _macAddress;
        private byte[] _ipAddress;
        private byte[] _subnetAddr;
        private byte[] _gatewayAddr;
        public SimScopeNetworkParameters()
        {
            _macAddress = new byte[6];
            _ipAddress = new byte[4];
            _subnetAddr = new byte[4];
            _gatewayAddr = new byte[4];
        }
        public byte[] MACAddress
        {
            get { return _macAddress; }
            set
            {
                // Copies value.Length bytes from index 0. A shorter array leaves the trailing
                // bytes unchanged, and a longer one throws IndexOutOfRangeException, for example
                // seven bytes into the six-byte MAC array.
                for (int i = 0; i < value.Length; i++)
                    _macAddress[i] = value[i];
            }
        }
        public byte[] IPAddress
        {
            get { return _ipAddress; }
            set
            {
                for (int i = 0; i < value.Length; i++)
                    _ipAddress[i] = value[i];
            }
        }
        public byte[] SubnetAddr
        {
            get { return _subnetAddr; }
            set
            {
                for (int i = 0; i < value.Length; i++)
                    _subnetAddr[i] = value[i];
            }
        }
        public byte[] GatewayAddr
        {
            get { return _gatewayAddr; }
            set
            {
                for (int i = 0; i < value.Length; i++)
                    _gatewayAddr[i] = value[i];
            }
        }
    }
}
