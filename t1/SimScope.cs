/*
 * Record of one SimScope device; XmlSerializer saves its public fields.
 */
namespace t1
{
	public class SimScope
	{
		public bool Selected;
		public string Name;
		public string IPAddress;
		public string SerialNumber;
	}
}
