using System;
using System.Collections.Generic;
using SimpleWifi;
using StanPatDevice;

namespace t1
{
	public partial class Form1
	{
		public static void PopulateTreeView(StanPatDeviceClass spd, bool selection)
		{
			throw new NotImplementedException();
		}

		public static void AddTocbSimSuit(List<AccessPoint> accessPoints, bool select)
		{
			throw new NotImplementedException();
		}
	}
}
