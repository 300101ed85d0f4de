using System.Collections.ObjectModel;
using StanPatDevice;

namespace t1
{
    public partial class SoundForm
    {
        public SoundForm(Collection<SiteSound> sitesNameSound, Collection<Group> groups, SiteSound site, bool edit, string sourceFilesPath, Set selset, Collection<SiteSound> library)
        {
            throw new System.NotImplementedException();
        }
    }
}
