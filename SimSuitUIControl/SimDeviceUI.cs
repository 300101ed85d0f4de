/*
 * Serves as a base Windows Forms control for a simulated device, holding a device object and
 * virtual status and type hooks that derived controls override; the base hooks do nothing.
 */
using StanPatDevice;
using System.Windows.Forms;

namespace SimSuitUIControl
{
    public class SimDeviceUI : UserControl
    {

        public StanPatDeviceClass spd;

        /// <summary>
        /// Display the status
        /// </summary>
        /// <returns>The condition currently displayed.</returns>
        public virtual ConditionSite DisplayCurrentStatus()
        {
            // Returns a freshly constructed default ConditionSite, so callers of the base version
            // always get a non-null result.
            return (new ConditionSite());
        }

        public virtual void UpdateDeviceType(string type)
        {

        }

        public virtual void ForceStatusUpdate()
        {

        }

        private void InitializeComponent()
        {
            // 
            // SimDeviceUI
            // 
            this.SuspendLayout();
            this.Name = "SimDeviceUI";
            this.ResumeLayout(false);
        }
    }
}
