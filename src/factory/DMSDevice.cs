/*
 * Defines the base device type, whose virtual hooks do nothing by default. Each concrete device
 * overrides only the hooks it needs. A command store calls the primary query and then the
 * secondary query on one instance.
 */
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json;
using mdaTool.Services;
using Newtonsoft.Json.Linq;
using System.Threading;

namespace mdaTool.factory
{
    /// <summary>
    /// Device. Implement Template-Method Pattern.
    /// 
    /// </summary>
    class DMSDevice
    {
        /// <summary>
        /// The node each override reads its address from and writes results into; it is passed in
        /// from the store that built this device.
        /// </summary>
        protected MDATreeNode _node;
        protected readonly LANCommunicater _lanCommunicater = new LANCommunicater();

        public DMSDevice(MDATreeNode node)
        {
            _node = node;
        }

        public virtual void SetUnnecessaryValueByType() { }

        public virtual void ClearTreeNode() { }

        public virtual async Task ExexutePrimaryCommand(CancellationTokenSource tokenSource = null) { }

        public virtual async Task ExexuteSecondaryCommand(bool isSelectedDevice, bool isForce, CancellationTokenSource tokenSource = null) { }

        /// <summary>
        /// Returns an empty string unless a subclass overrides it.
        /// </summary>
        public virtual async Task<string> ItemControl(string command, string value, JObject jObj)
        {
            return "";
        }

        public virtual async Task SetSchedule(JObject item, MDATreeNode targetNode) {}

    }
}
