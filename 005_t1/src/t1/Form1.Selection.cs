using System;
using StanPatDevice;

namespace t1
{
	public partial class Form1
	{
		private void btnAdd_Click(object sender, EventArgs e)
		{
			throw new NotImplementedException();
		}

		private void btnRemove_Click(object sender, EventArgs e)
		{
			throw new NotImplementedException();
		}

		private void btnSaveSelection_Click(object sender, EventArgs e)
		{
			throw new NotImplementedException();
		}

		public static void UpdateCustomScenario(string scenario)
		{
			throw new NotImplementedException();
		}

		public static bool CreateWiFiPlaylist(StanPatDeviceClass spd)
		{
			throw new NotImplementedException();
		}
	}
}
