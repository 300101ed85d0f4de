using System.Windows.Forms;

namespace t1
{
	public class Notes : Form
	{
		public Notes()
		{
			throw new System.NotImplementedException();
		}

		public string GetNotes()
		{
			throw new System.NotImplementedException();
		}
	}
}
