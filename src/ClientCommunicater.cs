// Link to the client app on smart devices: commands, file hand-over and messages the clients push.
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace mdaTool
{
    public class ClientCommunicater
    {
        public event Action<string, JObject> OnClientMessageReceive;

        public void StartListenClient()
        {
            throw new NotImplementedException("issue 3");
        }

        public void StopListenClient()
        {
            throw new NotImplementedException("issue 3");
        }

        public Task<string> TranslateFileToClient(string ip, string filePath, string command, JObject payload)
        {
            throw new NotImplementedException("issue 3");
        }

        public Task<string> ReceiveFileFromClient(string ip, string savePath, string command, JObject payload)
        {
            throw new NotImplementedException("issue 3");
        }

        public static Task<string> TranslateMsgToClient(string ip, string command, JObject payload)
        {
            throw new NotImplementedException("issue 3");
        }

        public static Task<string> TranslateMsgToClientResponse(string ip, string command, JObject payload)
        {
            throw new NotImplementedException("issue 3");
        }

        public static Task<string> NotifyClientToAgent(string ip, string mode, string companyName, string addedBy, string deviceName)
        {
            throw new NotImplementedException("issue 3");
        }
    }
}
