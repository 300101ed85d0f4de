/*
 * Plain holder pairing a name with a user settings section and a collection of device groups.
 */
using System.Collections.ObjectModel;

namespace t1
{
	public class CBObject
	{
		private string _name;

		public StanPatUserConfigSection userSettings;

		public Collection<StanPatDevice.Group> groups;

		public string name
		{
			get
			{
				return this._name;
			}
			set
			{
				this._name = value;
			}
		}

		public CBObject()
		{
		}
	}
}
