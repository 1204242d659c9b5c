/*
 * Chooses a concrete device class from the store's device type and subtype. The node is handed
 * straight to the new device, so whatever the device writes lands on the same tree node.
 */
using System.Windows;
using Newtonsoft.Json;
using mdaTool.Services;
using Newtonsoft.Json.Linq;

namespace mdaTool.factory
{
    class DMSDeviceStore : FactoryCommandStore
    {
        DMSDevice device;
        public DMSDeviceStore(MDATreeNode node) : base(node) { }
        public DMSDeviceStore(string type, string sub) : base(type, sub) { }

        /// <summary>
        /// Monitors and projectors split on whether the subtype is smart; WPS and LCD map to one
        /// class each. If no branch matches, the field keeps its earlier value, which is null on a
        /// store's first call.
        /// </summary>
        public override DMSDevice CreateDevice()
        {
            if (Util.IsMonitor(_deviceType))
            {
                if (Util.IsSmartDevice(_subType))
                {
                    device = new SmartMonitorDevice(_node);
                }
                else
                {
                    device = new NonSmartMonitorDevice(_node);
                }
            }
            else if (Util.IsProjector(_deviceType))
            {
                if (Util.IsSmartDevice(_subType))
                {
                    device = new SmartProjectorDevice(_node);
                }
                else
                {
                    device = new NonSmartProjectorDevice(_node);
                }
            }
            else if (Util.IsWPS(_deviceType))
            {
                device = new WPSDevice(_node);
            }
            else if (Util.IsLCD(_deviceType))
            {
                device = new LCDDevice(_node);
            }

            return device;
        }
    }
}
