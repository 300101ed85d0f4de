using System;

namespace StanPatDevice
{
    public partial class StanPatDeviceClass
    {
        /// <summary>
        /// Reads the hex text of a configuration, in the layout SerializeStanPatConfiguration writes:
        /// signature (2 bytes), serial number (7 characters, then 0D 00 00), private key and public key
        /// (4 x 4 bytes each), internal reference (2 bytes), for the Blood Pressure Simulator signature
        /// (42325) the steps to needle minimum and maximum (2 bytes each), ADC zero and range pressure
        /// (4 bytes each), zero and range pressure (2 bytes each), then the checksum byte. Numbers are
        /// little endian. The RAM copy (`Rc`, ram true) shows the private key as zeros and adds one more
        /// byte, the sum of the private key bytes; for the flash copy (`rc`) that sum is worked out from
        /// the key. Returns false when the text does not parse or its bytes do not sum to zero with the
        /// checksum.
        /// </summary>
        public static bool ParseStanPatConfiguration(string response, StanPatFWConfiguration config, bool ram)
        {
            try
            {
                if (response == null || response.Length < 4)
                    return false;
                byte[] data = new byte[response.Length / 2];
                for (int index = 0; index < data.Length; index++)
                    data[index] = Convert.ToByte(response.Substring(index * 2, 2), 16);
                ushort signature = BitConverter.ToUInt16(data, 0);
                int length = (signature == 42325 ? 62 : 46) + 1 + (ram ? 1 : 0);
                if (response.Length != length * 2)
                    return false;
                config.Signature = signature;
                char[] serialNumber = new char[7];
                for (int index = 0; index < 7; index++)
                    serialNumber[index] = (char)data[2 + index];
                config.SerialNumber = new string(serialNumber);
                for (int index = 0; index < 4; index++)
                {
                    config.PrivateKey[index] = BitConverter.ToInt32(data, 12 + index * 4);
                    config.PublicKey[index] = BitConverter.ToInt32(data, 28 + index * 4);
                }
                config.InternalReference = BitConverter.ToUInt16(data, 44);
                int position = 46;
                if (signature == 42325)
                {
                    config.StepsToNeedleMin = BitConverter.ToInt16(data, 46);
                    config.StepsToNeedleMax = BitConverter.ToInt16(data, 48);
                    config.ADCZeroPressure = BitConverter.ToUInt32(data, 50);
                    config.ADCRangePressure = BitConverter.ToUInt32(data, 54);
                    config.ZeroPressure = BitConverter.ToInt16(data, 58);
                    config.RangePressure = BitConverter.ToUInt16(data, 60);
                    position = 62;
                }
                config.Checksum = data[position];
                if (ram)
                {
                    config.PrivateKeyChecksum = data[position + 1];
                }
                else
                {
                    byte privateKeyChecksum = 0;
                    for (int index = 12; index < 28; index++)
                        privateKeyChecksum = (byte)(privateKeyChecksum + data[index]);
                    config.PrivateKeyChecksum = privateKeyChecksum;
                }
                byte sum = 0;
                foreach (byte value in data)
                    sum = (byte)(sum + value);
                return sum == 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends the next part of RAMConfig.SerializedStanPat during UpdateConfig as
        /// `Wc&lt;byte address, 2 hex digits&gt;&lt;up to 16 bytes as hex&gt;`, the device writing them into
        /// its RAM copy of the configuration. Address moves on by the bytes sent and DataCounter (hex
        /// characters left) goes down to 0. False when the command could not be sent.
        /// </summary>
        public bool SendNextBytes(StanPatDeviceClass spd)
        {
            string serialized = spd.RAMConfig.SerializedStanPat;
            int count = Math.Min((int)spd.DataCounter, 32);
            string command = string.Format("Wc{0:X2}{1}", spd.Address, serialized.Substring(spd.Address * 2, count));
            spd.Address += (short)(count / 2);
            spd.DataCounter -= (short)count;
            return spd.SendCommand(command);
        }
    }
}
