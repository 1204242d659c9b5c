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

        /// <summary>
        /// The country of this PC as the agent's cloud service sees it ({"country_code"}); "" when
        /// the service cannot be asked.
        /// </summary>
        public static async Task<string> GetCountryCode()
        {
            try
            {
                using (var client = new System.Net.Http.HttpClient())
                {
                    string reply = await client.GetStringAsync(ConfigSetting.Default.DmsAgentServerSetting + "/country-code");
                    return Newtonsoft.Json.Linq.JObject.Parse(reply)[JsonConfig.COUNTRY_CODE].ToString();
                }
            }
            catch (Exception e)
            {
                Util.Log("GetCountryCode failed : " + e.Message);
                return "";
            }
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
