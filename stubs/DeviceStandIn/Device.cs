// Stands in for the device (SimScope, Bionic Hybrid Simulator, Blood Pressure Simulator) on its Wi-Fi link:
// a TCP server on 127.0.0.1 that answers the program's commands from its own state. Its SD card is a folder,
// it keeps a flash and a RAM copy of its configuration, and it keeps the playlist it was last sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace DeviceStandIn
{
    public class Device
    {
        public const int PlayListLength = 397;
        private const ushort SignatureSimScope = 23125;
        private const ushort SignatureBloodPressure = 42325;
        private const string Firmware = "V4.23.180810";

        private readonly string _sdCard;
        private readonly string _hardwareID;
        private readonly object _sync = new object();
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        // The configuration in the layout the program's SerializeStanPatConfiguration writes, the
        // checksum byte right after the data (byte 46, or 62 for the Blood Pressure Simulator).
        private readonly byte[] _flash = new byte[64];
        private readonly byte[] _ram = new byte[64];
        private byte[] _playList = new byte[PlayListLength];
        private TcpListener _listener;
        private int _port;

        public TextWriter Log;

        public Device(string sdCard, int port, string hardwareID = "SIMSCP", string serialNumber = "1234567")
        {
            _sdCard = sdCard;
            _port = port;
            _hardwareID = hardwareID;
            ushort signature = hardwareID == "FFFFFF" ? SignatureBloodPressure : SignatureSimScope;
            BitConverter.GetBytes(signature).CopyTo(_flash, 0);
            byte[] serial = Encoding.ASCII.GetBytes(serialNumber.PadLeft(7, '0').Substring(0, 7));
            serial.CopyTo(_flash, 2);
            _flash[9] = 13;
            int[] privateKey = { 0x1F2E3D4C, 0x5B6A7988, 0x0A192837, 0x46556473 };
            int[] publicKey = { 0x01020304, 0x05060708, 0x090A0B0C, 0x0D0E0F10 };
            for (int i = 0; i < 4; i++)
            {
                BitConverter.GetBytes(privateKey[i]).CopyTo(_flash, 12 + i * 4);
                BitConverter.GetBytes(publicKey[i]).CopyTo(_flash, 28 + i * 4);
            }
            BitConverter.GetBytes((ushort)1).CopyTo(_flash, 44);
            if (signature == SignatureBloodPressure)
            {
                BitConverter.GetBytes((short)0).CopyTo(_flash, 46);      // steps to needle min
                BitConverter.GetBytes((short)900).CopyTo(_flash, 48);    // steps to needle max
                BitConverter.GetBytes(1000u).CopyTo(_flash, 50);         // ADC at low pressure
                BitConverter.GetBytes(3000u).CopyTo(_flash, 54);         // ADC at high pressure
                BitConverter.GetBytes((short)20).CopyTo(_flash, 58);     // low pressure
                BitConverter.GetBytes((ushort)300).CopyTo(_flash, 60);   // high pressure
            }
            int length = ConfigLength(_flash);
            _flash[length] = (byte)-Sum(_flash, 0, length);
            Array.Copy(_flash, _ram, _flash.Length);
        }

        public int Port
        {
            get { return _port; }
        }

        public string SerialNumber
        {
            get { lock (_sync) return Encoding.ASCII.GetString(_flash, 2, 7); }
        }

        public byte[] PlayList
        {
            get { lock (_sync) return (byte[])_playList.Clone(); }
        }

        public string LastPrompt { get; private set; }

        public void Start()
        {
            _listener = new TcpListener(IPAddress.Loopback, _port);
            _listener.Start();
            _port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            Thread thread = new Thread(AcceptLoop);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            _listener.Stop();
            lock (_clients)
            {
                foreach (TcpClient client in _clients)
                    client.Close();
                _clients.Clear();
            }
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    lock (_clients)
                        _clients.Add(client);
                    Thread thread = new Thread(() => Serve(client));
                    thread.IsBackground = true;
                    thread.Start();
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                client.NoDelay = true;
                NetworkStream stream = client.GetStream();
                Stream input = new BufferedStream(stream);
                byte[] command;
                while ((command = ReadCommand(input)) != null)
                {
                    byte[] reply = Answer(command);
                    if (Log != null)
                        Log.WriteLine("{0} -> {1} bytes", Printable(command), reply.Length);
                    // The whole reply in one write: the program takes a reply from a single read.
                    stream.Write(reply, 0, reply.Length);
                }
            }
            catch (Exception e)
            {
                // The program closed the connection, or Stop did.
                if (Log != null && !(e is IOException) && !(e is ObjectDisposedException))
                    Log.WriteLine(e);
            }
            finally
            {
                client.Close();
                lock (_clients)
                    _clients.Remove(client);
            }
        }

        // A command ends with '\r'. The playlist commands carry binary bytes, so their length comes
        // from their layout: `Wl` 397 bytes, `WL` an entry count, one more byte and 6 bytes an entry;
        // two hex digits of checksum follow.
        private static byte[] ReadCommand(Stream input)
        {
            List<byte> bytes = new List<byte>();
            while (true)
            {
                int b = input.ReadByte();
                if (b < 0)
                    return null;
                if (b == '\r')
                    return bytes.ToArray();
                bytes.Add((byte)b);
                if (bytes.Count == 2 && bytes[0] == 'W' && (bytes[1] == 'L' || bytes[1] == 'l'))
                {
                    int length = PlayListLength;
                    if (bytes[1] == 'L')
                    {
                        int count = input.ReadByte();
                        if (count < 0)
                            return null;
                        bytes.Add((byte)count);
                        length = count * 6 + 1;
                    }
                    for (int i = 0; i < length; i++)
                    {
                        b = input.ReadByte();
                        if (b < 0)
                            return null;
                        bytes.Add((byte)b);
                    }
                }
            }
        }

        private byte[] Answer(byte[] command)
        {
            string text = Text(command, 0, command.Length);
            lock (_sync)
            {
                if (text == "l" || text == "a" || text == "t" || text == "s")
                    return Line("OK");
                if (text == "f")
                    return Line(Firmware + " " + _hardwareID);
                if (text == "rc")
                    return Line(Hex(_flash, ConfigLength(_flash) + 1));
                if (text == "Rc")
                    return Line(RamConfiguration());
                if (text == "cc")
                {
                    Array.Copy(_flash, _ram, _flash.Length);
                    return Line("OK");
                }
                if (text == "Rn")
                    return Line(NetworkParameters());
                if (text == "Rl")
                {
                    byte[] reply = new byte[PlayListLength + 1];
                    _playList.CopyTo(reply, 0);
                    reply[PlayListLength] = 13;
                    return reply;
                }
                if (text == "Ri")
                    return Line(Status());
                if (text.StartsWith("rh", StringComparison.Ordinal))
                    return Hashes(text.Substring(2));
                if (text.StartsWith("rd ", StringComparison.Ordinal))
                {
                    string file = CardFile(text.Substring(3));
                    return Line(File.Exists(file) ? new FileInfo(file).Length.ToString() : "0");
                }
                if (text.StartsWith("rf ", StringComparison.Ordinal))
                {
                    string file = CardFile(text.Substring(3));
                    return File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
                }
                if (text.StartsWith("Wc", StringComparison.Ordinal))
                    return Line(WriteRam(text.Substring(2)) ? "OK" : "ER");
                if (text.StartsWith("wp", StringComparison.Ordinal) || text.StartsWith("wn", StringComparison.Ordinal))
                    return Line(WriteFlash(text[1] == 'p', text.Substring(2)) ? "OK" : "ER");
                if (text.StartsWith("WL", StringComparison.Ordinal) || text.StartsWith("Wl", StringComparison.Ordinal))
                    return Line(StorePlayList(command) ? "OK" : "ER");
                if (text.StartsWith(">001,", StringComparison.Ordinal))
                {
                    LastPrompt = text.Substring(5);
                    return Line("OK");
                }
                return Line("UK");
            }
        }

        // The RAM copy shows the private key as zeros and adds the sum of its bytes, so the program
        // can keep the key without reading it.
        private string RamConfiguration()
        {
            int length = ConfigLength(_ram) + 1;
            byte[] reply = new byte[length + 1];
            Array.Copy(_ram, reply, length);
            Array.Clear(reply, 12, 16);
            reply[length] = Sum(_ram, 12, 16);
            return Hex(reply, reply.Length);
        }

        // `Wc<address><hex bytes>`: bytes into the RAM copy.
        private bool WriteRam(string argument)
        {
            try
            {
                int address = Convert.ToByte(argument.Substring(0, 2), 16);
                int count = (argument.Length - 2) / 2;
                if (argument.Length % 2 != 0 || address + count > _ram.Length)
                    return false;
                for (int i = 0; i < count; i++)
                    _ram[address + i] = Convert.ToByte(argument.Substring(2 + i * 2, 2), 16);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // `wp<XX>` keeps the private key in flash, `wn<XX>` takes the one written into RAM; the RAM
        // copy goes to flash when its bytes and XX sum to zero.
        private bool WriteFlash(bool keepPrivateKey, string argument)
        {
            byte checksum;
            try
            {
                checksum = Convert.ToByte(argument, 16);
            }
            catch (Exception)
            {
                return false;
            }
            if (keepPrivateKey)
                Array.Copy(_flash, 12, _ram, 12, 16);
            int length = ConfigLength(_ram);
            if ((byte)(Sum(_ram, 0, length) + checksum) != 0)
                return false;
            _ram[length] = checksum;
            Array.Copy(_ram, _flash, _ram.Length);
            return true;
        }

        // `WL<count><byte><entries><XX>` (`Wl<397 bytes><XX>` on a Bionic Hybrid Simulator): kept when it
        // fits the 397-byte playlist and XX makes its bytes (from byte 1 for `WL`) sum to zero.
        private bool StorePlayList(byte[] command)
        {
            int length = command.Length - 4;
            if (length < 0 || length > PlayListLength)
                return false;
            byte checksum;
            try
            {
                checksum = Convert.ToByte(Text(command, command.Length - 2, 2), 16);
            }
            catch (Exception)
            {
                return false;
            }
            int first = command[1] == 'L' ? 1 : 0;
            if ((byte)(Sum(command, 2 + first, length - first) + checksum) != 0)
                return false;
            _playList = new byte[PlayListLength];
            Array.Copy(command, 2, _playList, 0, length);
            return true;
        }

        // `rh<name>\0<name>\0...`: per file its name, a zero byte and the SHA-256 of the file (zeros
        // when the card does not hold it).
        private byte[] Hashes(string names)
        {
            MemoryStream reply = new MemoryStream();
            foreach (string name in names.Split('\0'))
            {
                if (name.Length == 0)
                    continue;
                byte[] nameBytes = Encoding.ASCII.GetBytes(name);
                reply.Write(nameBytes, 0, nameBytes.Length);
                reply.WriteByte(0);
                string file = CardFile(name);
                byte[] hash = new byte[32];
                if (File.Exists(file))
                {
                    using (SHA256 sha256 = SHA256.Create())
                        hash = sha256.ComputeHash(File.ReadAllBytes(file));
                }
                reply.Write(hash, 0, hash.Length);
            }
            return reply.ToArray();
        }

        // MAC, IP address, subnet mask and gateway, as hex: the device is reached at 127.0.0.1.
        private static string NetworkParameters()
        {
            byte[] mac = { 0x00, 0x04, 0xA3, 0x00, 0x00, 0x01 };
            return Hex(mac, 6) + "7F000001" + "FF000000" + "7F000001";
        }

        // The status line of the device's kind, at the positions the program's ParseStatus reads:
        // nothing playing, Wi-Fi lock 0, USB 0, the battery in mV (little endian hex), TCP server
        // available.
        private string Status()
        {
            if (_hardwareID == "EEEEEE")
                return "#20" + new string('0', 17) + "A00F" + ".           .           " + "0";
            if (_hardwareID == "FFFFFF")
                return "#31" + "0" + "0000" + "7800" + "5000" + "0" + "B80B" + "E80300" + "000" + "000" + "0" + new string('0', 13) + "0";
            return "#10" + "000000" + "  " + "0" + "DC05" + "0" + "1F" + "            " + "0" + "0";
        }

        private string CardFile(string name)
        {
            return Path.Combine(_sdCard, Path.GetFileName(name));
        }

        private static int ConfigLength(byte[] config)
        {
            return BitConverter.ToUInt16(config, 0) == SignatureBloodPressure ? 62 : 46;
        }

        private static byte Sum(byte[] bytes, int start, int count)
        {
            byte sum = 0;
            for (int i = start; i < start + count; i++)
                sum = (byte)(sum + bytes[i]);
            return sum;
        }

        private static string Hex(byte[] bytes, int count)
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < count; i++)
                text.AppendFormat("{0:X2}", bytes[i]);
            return text.ToString();
        }

        private static byte[] Line(string text)
        {
            return Encoding.ASCII.GetBytes(text + "\r");
        }

        // One character a byte, so binary commands keep their bytes.
        private static string Text(byte[] bytes, int start, int count)
        {
            char[] chars = new char[count];
            for (int i = 0; i < count; i++)
                chars[i] = (char)bytes[start + i];
            return new string(chars);
        }

        private static string Printable(byte[] command)
        {
            string text = Text(command, 0, Math.Min(command.Length, 40)).Replace('\0', '|');
            StringBuilder printable = new StringBuilder();
            foreach (char c in text)
                printable.Append(c >= ' ' && c < 127 ? c : '.');
            return printable.ToString();
        }
    }
}
