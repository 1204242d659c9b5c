// Internet and web-server helpers: connectivity, HTTP queries, version and model-JSON updates, password zips.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Ionic.Zlib;
using mdaTool.pop;

namespace mdaTool
{
    public static class WebServerService
    {
        public static bool HasInternetConnected()
        {
            throw new NotImplementedException("issue 6");
        }

        public static HttpWebRequest CreateHttpWebRequest(string url, Dictionary<string, string> headers, string contentType, string accept, string method, int timeout, bool keepAlive)
        {
            throw new NotImplementedException("issue 6");
        }

        public static Task<string> Query(HttpWebRequest request, string body)
        {
            throw new NotImplementedException("issue 6");
        }

        public static Task JsonFileUpdate(List<CancellationTokenSource> tokenSourceList, bool silent)
        {
            throw new NotImplementedException("issue 6");
        }

        public static void StartCheckVersion(AboutPage aboutPage)
        {
            throw new NotImplementedException("issue 6");
        }

        public static void StopCheckVersion()
        {
            throw new NotImplementedException("issue 6");
        }

        public static Task<string> GetCountryCode()
        {
            throw new NotImplementedException("issue 7");
        }

        public static bool Compression(string source, string zipPath, string password, CompressionLevel level)
        {
            throw new NotImplementedException("issue 7");
        }

        public static bool Decompression(string zipPath, string destFolder, string password, string entryName)
        {
            throw new NotImplementedException("issue 8");
        }
    }
}
