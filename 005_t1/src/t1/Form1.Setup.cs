using System;
using Encryption;
using StanPatDevice;

namespace t1
{
	public partial class Form1
	{
		public static bool PrepareFiles(XTEAEncryption xtea, string serialNumber, StanPatDeviceClass spd, string hwID)
		{
			throw new NotImplementedException();
		}
	}
}
