/*
 * Holds configuration values: a signature, a serial number, two four-element key arrays, needle
 * step limits, pressure calibration values, checksums and two flags. The private fields are
 * exposed through properties, and the key setters copy into the existing arrays instead of
 * replacing them.
 */
namespace StanPatDevice
{
    public class StanPatFWConfiguration
    {
        ushort _signature;
        string _serialNumber;
        int[] _privateKey;
        int[] _publicKey;
        ushort _internalReference;
        short _stepsToNeedleMin;
        short _stepsToNeedleMax;
        uint _adcZeroPressure;
        uint _adcRangePressure;
        uint _ZeroPressure;
        uint _RangePressure;
        byte _checksum;
        byte _privateKeyChecksum;
        bool _keepPrivateKey;
        bool _wiFiEnabled;
        public string SerializedStanPat;
        public StanPatFWConfiguration()
        {
            _serialNumber = "";
            _privateKey = new int[4];
            _publicKey = new int[4];
            // KeepPrivateKey starts true, while WiFiEnabled and the numeric fields start at false
            // or zero.
            _keepPrivateKey = true;
        }
        public bool KeepPrivateKey
        {
            get { return _keepPrivateKey; }
            set { _keepPrivateKey = value; }
        }
        public bool WiFiEnabled
        {
            get { return _wiFiEnabled; }
            set { _wiFiEnabled = value; }
        }
        public ushort Signature
        {
            get { return _signature; }
            set { _signature = value; }
        }
        public short StepsToNeedleMin
        {
            get { return _stepsToNeedleMin; }
            set { _stepsToNeedleMin = value; }
        }
        public short StepsToNeedleMax
        {
            get { return _stepsToNeedleMax; }
            set { _stepsToNeedleMax = value; }
        }
        public uint ADCZeroPressure
        {
            get { return _adcZeroPressure; }
            set { _adcZeroPressure = value; }
        }
        public uint ADCRangePressure
        {
            get { return _adcRangePressure; }
            set { _adcRangePressure = value; }
        }
        /// <summary>
        /// The value is stored as a uint but exposed as an int. In the default unchecked context
        /// the casts keep the bits, so setting -1 stores 4294967295 and reads back as -1, and any
        /// stored value above int.MaxValue reads back negative.
        /// </summary>
        public int ZeroPressure
        {
            get { return (int)_ZeroPressure; }
            set { _ZeroPressure = (uint)value; }
        }
        public uint RangePressure
        {
            get { return _RangePressure; }
            set { _RangePressure = value; }
        }
        public string SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; }
        }
        public int[] PrivateKey
        {
            get { return _privateKey; }
            set
            {
                // Copies value.Length ints into the four-element array; a shorter input leaves the
                // remaining entries unchanged, and a longer one throws IndexOutOfRangeException.
                for (int i = 0; i < value.Length; i++)
                    _privateKey[i] = value[i];
            }
        }
        public int[] PublicKey
        {
            get { return _publicKey; }
            set
            {
                // Follows the same copy rule as PrivateKey.
                for (int i = 0; i < value.Length; i++)
                    _publicKey[i] = value[i];
            }
        }

        public ushort InternalReference
        {
            get { return _internalReference; }
            set { _internalReference = value; }
        }

        public byte Checksum
        {
            get { return _checksum; }
            set { _checksum = value; }
        }

        public byte PrivateKeyChecksum
        {
            get { return _privateKeyChecksum; }
            set { _privateKeyChecksum = value; }
        }
    }
}
