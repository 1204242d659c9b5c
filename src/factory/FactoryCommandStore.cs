/*
 * Defines an abstract factory that records a node's device type and subtype. Each public operation
 * builds a fresh device through CreateDevice and then forwards the call to it, so no device state
 * carries over between calls.
 */
using System;
using System.Windows;
using System.Threading.Tasks;
using Newtonsoft.Json;
using mdaTool.Services;
using Newtonsoft.Json.Linq;
using System.Threading;

namespace mdaTool.factory
{
    abstract class FactoryCommandStore
    {
        protected MDATreeNode _node;
        protected string _deviceType;
        protected string _subType;

        public FactoryCommandStore(MDATreeNode node)
        {
            _node = node;
            _deviceType = node.deviceType;
            _subType = node.SubType;
        }

        /// <summary>
        /// With this constructor the node stays null, so any device it builds gets a null node.
        /// </summary>
        public FactoryCommandStore(string type, string sub)
        {
            _node = null;
            _deviceType = type;
            _subType = sub;
        }

        public abstract DMSDevice CreateDevice();

        /// <summary>
        /// The primary step is awaited in full before the secondary step starts, so the secondary
        /// step can rely on values the primary step set, such as power status.
        /// </summary>
        public async Task ExecuteCommand(CancellationTokenSource tokenSource, bool isSelectedDevice, bool isForce)
        {
            DMSDevice device = CreateDevice();

            await device.ExexutePrimaryCommand(tokenSource);
            await device.ExexuteSecondaryCommand(isSelectedDevice, isForce, tokenSource);
        }

        public async Task<string> ItemControl(string command, string value, JObject jObj)
        {
            return await CreateDevice().ItemControl(command, value, jObj);
        }

        public async Task SetSchedule(JObject item, MDATreeNode targetNode)
        {
            await CreateDevice().SetSchedule(item, targetNode);
        }
    }
}
