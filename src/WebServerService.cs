// Internet and web-server helpers: connectivity, HTTP queries, version and model-JSON updates, password zips.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Ionic.Zip;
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

        /// <summary>
        /// Zips a file, or a folder with everything in it, into a new archive at zipPath; the entries
        /// sit at the archive root. An empty password makes a plain zip. Returns false when the
        /// source does not exist; a failure while zipping is thrown to the caller.
        /// </summary>
        public static bool Compression(string source, string zipPath, string password, CompressionLevel level)
        {
            if (!File.Exists(source) && !Directory.Exists(source))
            {
                return false;
            }
            // ZipFile.Save adds to nothing old: the archive is written fresh.
            if (File.Exists(zipPath))
            {
                File.Delete(zipPath);
            }
            using (ZipFile zip = new ZipFile())
            {
                zip.CompressionLevel = level;
                if (!string.IsNullOrEmpty(password))
                {
                    zip.Password = password;
                }
                if (Directory.Exists(source))
                {
                    zip.AddDirectory(source, "");
                }
                else
                {
                    zip.AddFile(source, "");
                }
                zip.Save(zipPath);
            }
            return true;
        }

        /// <summary>
        /// Extracts the archive into destFolder, overwriting files there; a non-empty entryName
        /// extracts only that entry. Returns false when nothing was extracted. A wrong password, a
        /// damaged archive or an entry that would land outside destFolder is thrown to the caller.
        /// </summary>
        public static bool Decompression(string zipPath, string destFolder, string password, string entryName)
        {
            bool extracted = false;
            using (ZipFile zip = ZipFile.Read(zipPath))
            {
                if (!string.IsNullOrEmpty(password))
                {
                    zip.Password = password;
                }
                // Every entry's path is checked before it is extracted. The first entry that falls
                // outside the folder aborts, but entries before it are already written.
                foreach (ZipEntry entry in zip)
                {
                    if (!string.IsNullOrEmpty(entryName) && entry.FileName != entryName)
                    {
                        continue;
                    }
                    if (!IsInsideFolder(destFolder, entry.FileName))
                    {
                        throw new InvalidDataException("Invalid entry in archive: " + entry.FileName);
                    }
                    entry.Extract(destFolder, ExtractExistingFileAction.OverwriteSilently);
                    extracted = true;
                }
            }
            return extracted;
        }

        /// <summary>
        /// Returns true only when the entry resolves under baseFolder. With root "C:\mda\", the
        /// entry "..\x" resolves to "C:\x" and is rejected. The trailing separator stops
        /// "C:\mda2\..." from matching "C:\mda" by prefix. An empty baseFolder means the current
        /// directory.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string entryName)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            string target = Path.GetFullPath(Path.Combine(root, entryName));
            return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}
