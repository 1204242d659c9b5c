using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Ionic.Zip;
using Ionic.Zlib;
using mdaTool.pop;
using Newtonsoft.Json.Linq;

namespace mdaTool
{
    /// <summary>
    /// Internet and web-server helpers: connectivity, HTTP queries, version and model-JSON updates, password zips.
    /// </summary>
    public static class WebServerService
    {
        /// <summary>
        /// True while any network adapter other than loopback and tunnels is up. It sends nothing,
        /// so the 30-second device poll that asks it costs no traffic.
        /// </summary>
        public static bool HasInternetConnected()
        {
            return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
        }

        public static HttpWebRequest CreateHttpWebRequest(string url, Dictionary<string, string> headers, string contentType, string accept, string method, int timeout, bool keepAlive)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.ContentType = contentType;
            request.Accept = accept;
            request.Timeout = timeout;
            request.KeepAlive = keepAlive;
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> header in headers)
                {
                    request.Headers[header.Key] = header.Value;
                }
            }
            return request;
        }

        /// <summary>
        /// Sends the body (none when empty) and returns the reply text, or "" when the request
        /// fails.
        /// </summary>
        public static async Task<string> Query(HttpWebRequest request, string body)
        {
            try
            {
                if (!string.IsNullOrEmpty(body))
                {
                    byte[] data = System.Text.Encoding.UTF8.GetBytes(body);
                    using (Stream stream = await request.GetRequestStreamAsync())
                    {
                        await stream.WriteAsync(data, 0, data.Length);
                    }
                }
                using (WebResponse response = await request.GetResponseAsync())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    return await reader.ReadToEndAsync();
                }
            }
            catch (Exception ex)
            {
                Util.Log($"[WebServerService] Query {request.RequestUri} failed: {ex.Message}");
                return "";
            }
        }

        /// <summary>
        /// Downloads the model JSON set (a zip laid out as Util.ExtractJSONZip writes it: the
        /// folders json, json+ and json++), writes the files that differ into the same folders
        /// under Util.MdaFolderPath and reloads the tables when any did. Unless silent, a dialog
        /// tells whether the definitions changed. Cancelling a token of the list ends it quietly.
        /// </summary>
        public static async Task JsonFileUpdate(List<CancellationTokenSource> tokenSourceList, bool silent)
        {
            CancellationTokenSource cts = new CancellationTokenSource();
            tokenSourceList.Add(cts);
            string resultKey;
            try
            {
                byte[] archive;
                using (HttpClient client = new HttpClient())
                {
                    archive = await client.GetByteArrayAsync(ConfigSetting.Default.JsonUpdateUrl, cts.Token);
                }
                if (SaveJsonSet(archive))
                {
                    MdaCommand.Instance.LoadJson();
                    resultKey = "Device_definition_data_in_the_system_has_been_updated";
                }
                else
                {
                    resultKey = "Current_definition_is_already_the_most_updated";
                }
            }
            catch (Exception ex)
            {
                Util.Log($"[WebServerService] JsonFileUpdate failed: {ex.Message}");
                resultKey = cts.IsCancellationRequested ? null : "No_Internet_Connection";
            }
            tokenSourceList.Remove(cts);
            if (!silent && resultKey != null)
            {
                ShowJsonUpdateResult(resultKey);
            }
        }

        private static readonly string[] jsonFolders = { "json", "json+", "json++" };

        /// <summary>
        /// Only plain files directly inside one of the json folders are taken. True when any file
        /// was new or different.
        /// </summary>
        private static bool SaveJsonSet(byte[] archive)
        {
            bool changed = false;
            using (System.IO.Compression.ZipArchive zip = new System.IO.Compression.ZipArchive(new MemoryStream(archive)))
            {
                foreach (System.IO.Compression.ZipArchiveEntry entry in zip.Entries)
                {
                    string[] parts = entry.FullName.Split('/');
                    if (parts.Length != 2 || !jsonFolders.Contains(parts[0]) || parts[1] == "" || parts[1] == "." || parts[1] == ".."
                        || parts[1].IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                    {
                        continue;
                    }
                    byte[] content;
                    using (Stream stream = entry.Open())
                    using (MemoryStream memory = new MemoryStream())
                    {
                        stream.CopyTo(memory);
                        content = memory.ToArray();
                    }
                    string folder = Util.MdaFolderPath + parts[0] + @"\";
                    string target = folder + parts[1];
                    if (!File.Exists(target) || !File.ReadAllBytes(target).SequenceEqual(content))
                    {
                        Directory.CreateDirectory(folder);
                        File.WriteAllBytes(target, content);
                        changed = true;
                    }
                }
            }
            return changed;
        }

        private static void ShowJsonUpdateResult(string resultKey)
        {
            if (resultKey == "No_Internet_Connection")
            {
                new Dialog(CultureHelper.Translate(resultKey), CultureHelper.Translate("Please_check_your_network_condition_and_try_again") + ".").Show();
            }
            else
            {
                new Dialog("Update Command Table", CultureHelper.Translate(resultKey)).Show();
            }
        }

        private static CancellationTokenSource checkVersionCts;

        /// <summary>
        /// Asks the version service once in the background; a newer version makes the page offer
        /// the update with its installer link.
        /// </summary>
        public static void StartCheckVersion(AboutPage aboutPage)
        {
            StopCheckVersion();
            CancellationTokenSource cts = checkVersionCts = new CancellationTokenSource();
            Task.Run(async () =>
            {
                JObject newer = await CheckVersion();
                if (newer != null && !cts.IsCancellationRequested)
                {
                    aboutPage.LastedVersion = newer["version"].ToString();
                    aboutPage.UpdatedLink = newer["download_path"].ToString();
                    aboutPage.CanUpdate = true;
                }
            });
        }

        public static void StopCheckVersion()
        {
            checkVersionCts?.Cancel();
            checkVersionCts = null;
        }

        /// <summary>
        /// The reply of the version service, {"version": "x.y.z.w", "download_path": installer
        /// URL}, when its version is above this program's; otherwise null.
        /// </summary>
        internal static async Task<JObject> CheckVersion()
        {
            try
            {
                HttpWebRequest request = CreateHttpWebRequest(ConfigSetting.Default.SoftwareVersionUrl, null, "application/json", "application/json", "GET", 5000, false);
                JObject reply = JObject.Parse(await Query(request, ""));
                return Version.Parse(reply["version"].ToString()) > Version.Parse(ConfigSetting.Version) ? reply : null;
            }
            catch (Exception ex)
            {
                Util.Log($"[WebServerService] CheckVersion failed: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// The country of this PC as the agent's cloud service sees it ({"country_code"}); "" when
        /// the service cannot be asked.
        /// </summary>
        public static async Task<string> GetCountryCode()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    string reply = await client.GetStringAsync(ConfigSetting.Default.DmsAgentServerSetting + "/country-code");
                    return JObject.Parse(reply)[JsonConfig.COUNTRY_CODE].ToString();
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
