using System.Windows.Forms;

namespace t1
{
	public class WiFiConfigForm : Form
	{
		public WiFiConfigForm(Form1 form1)
		{
			throw new System.NotImplementedException();
		}
	}
}
