using System;

namespace t1
{
	public partial class Form1
	{
		public static void WaitSDCardMountOpenWiFiThreadProc()
		{
			throw new NotImplementedException();
		}
	}
}
