// Socket transport to devices: one request, one reply (TCP, UDP for WPS, PJLink, Wake-on-LAN).
using System;
using System.Threading.Tasks;

namespace mdaTool
{
    public static class Communication
    {
        public static Task<string> SendCommand(string ip, byte[] command, int port = 4660)
        {
            throw new NotImplementedException("issue 3");
        }

        public static Task<string> SendCommand(string ip, string command, int port = 8000)
        {
            throw new NotImplementedException("issue 3");
        }

        public static Task<byte[]> Send(string ip, byte[] command, int port = 4660)
        {
            throw new NotImplementedException("issue 3");
        }

        public static Task<string> PJLinkSendCommand(string ip, byte[] command)
        {
            throw new NotImplementedException("issue 3");
        }

        public static Task<string> DirectSendCommand(string ip, string command, int port)
        {
            throw new NotImplementedException("issue 3");
        }

        public static Task WakeOnLAN(string mac, string ip)
        {
            throw new NotImplementedException("issue 3");
        }
    }
}
