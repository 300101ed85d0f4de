using System.Windows.Forms;

namespace t1
{
	public class SimScopeIPForm : Form
	{
		public SimScopeIPForm(string ip, string serialNumber)
		{
			throw new System.NotImplementedException();
		}
	}
}
