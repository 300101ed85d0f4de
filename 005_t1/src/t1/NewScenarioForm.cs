using System.Windows.Forms;

namespace t1
{
	public class NewScenarioForm : Form
	{
		public string NewScenarioName;

		public NewScenarioForm()
		{
			throw new System.NotImplementedException();
		}
	}
}
