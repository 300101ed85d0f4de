using System.Collections.ObjectModel;
using System.IO;
using StanPatDevice;

namespace t1
{
    public partial class SoundForm
    {
        /// <summary>
        /// Opens the dialog on site (edit) or on a new sound. The site names offered are those of
        /// sitesNameSound; library holds every sound, with site among them when editing, so the
        /// checks in btnOK_Click skip the entry being edited (_index). NewSite gets its own SiteC,
        /// so the edited sound keeps its name until the caller replaces it.
        /// </summary>
        public SoundForm(Collection<SiteSound> sitesNameSound, Collection<Group> groups, SiteSound site, bool edit, string sourceFilesPath, Set selset, Collection<SiteSound> library)
        {
            try
            {
                InitializeComponent();

                _site = site;
                _sites = sitesNameSound;
                _groups = groups;
                _edit = edit;
                _selset = selset;
                _library = library;
                _index = _library.IndexOf(site);

                NewSite = new SiteSound();

                openFileDialog.InitialDirectory = sourceFilesPath;

                if (edit == true)
                {
                    Text = "Edit Sound";
                }
                else
                {
                    Text = "New Sound";
                }

                label2.Text = "Short File Name. Maximum 8 characters.";

                // Selecting the site's name raises cbName_SelectedIndexChanged, which sets the
                // labels for that site.
                foreach (SiteSound siteName in _sites)
                {
                    cbName.Items.Add(siteName.Site);
                    if (siteName.Site.Name == site.Site.Name)
                    {
                        cbName.SelectedIndex = cbName.Items.Count - 1;
                    }
                }

                tbSoundID.Text = site.SoundID;
                tbLongFileName.Text = Path.Combine(sourceFilesPath, site.LongFileName);
                // The box holds only the part before the first dot; btnOK_Click adds ".wev".
                int index = site.FileName.IndexOf(".");
                if (index > 0)
                {
                    tbShortFileName.Text = site.FileName.Substring(0, index);
                }
                else
                {
                    tbShortFileName.Text = site.FileName;
                }
                tbDefaultVolume.Text = site.DefaultVolume.ToString();
            }
            catch
            {
                Dispose();
                throw;
            }
        }
    }
}
