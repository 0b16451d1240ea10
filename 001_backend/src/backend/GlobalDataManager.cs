/*
 * Loads the game configuration, reusing a local copy written with the local-data password when its
 * version is current and downloading it otherwise. Initialize asks the server for the data
 * version; the second callback may parse the cached file, and the first either calls fetched or
 * starts DownloadGlobalData. DownloadGlobalData's second callback parses and caches the reply, and
 * its first records the version and calls fetched. Locals captured by both callbacks carry parse
 * success from the second callback to the first. The parsed result is shared through the static
 * Data property of a lazily created singleton.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;

namespace backend
{
    public class GlobalDataManager
    {
        /// <summary>
        /// Created on first access to Instance; the constructor is private, so Instance is the only
        /// way to obtain one.
        /// </summary>
        private static GlobalDataManager instance;

        /// <summary>
        /// Null until a parse assigns it; read through the static Data property.
        /// </summary>
        private GlobalData data;
        public static GlobalDataManager Instance
        {
            get
            {
                return instance ?? (instance = new GlobalDataManager());
            }
        }

        private GlobalDataManager()
        {
        }
        private volatile bool dbgCheck;
        /// <summary>
        /// Shorthand for Instance.data, so reading it also creates the singleton; it returns null
        /// before any parse has assigned data.
        /// </summary>
        public static GlobalData Data
        {
            get
            {
                return Instance.data;
            }
        }

        private string GlobalDataPath
        {
            get
            {
                return Config.LocalDataDirPath + @"/GlobalData.json";
            }
        }

        /// <summary>
        /// The version check runs two callbacks. The worker one loads the cached file when no
        /// download is needed, and the other either starts a download or calls fetched. Each
        /// re-checks NeedDownloadGlobalData against the same server version; a cached file that
        /// does not parse is downloaded again.
        /// </summary>
        public void Initialize(Action fetched)
        {
            dbgCheck = false;
            // Captured by both callbacks: the second sets it from DeserializeGlobalData and the
            // first reads it, so if it is still false there the data is downloaded even when the
            // version matches.
            bool cacheLoaded = false;

            BackendService.Instance.SendRequest(new GetDataVersion(
                                                    (Response response) =>
                                                    {
                                                        ResponseRequest httpResponse = response as ResponseRequest;
                                                        if (httpResponse != null)
                                                        {
                                                            string serverVersion = httpResponse.JsonData["version"].ToString();
                                                            // Example: the server and stored versions match, the
                                                            // file exists and the user is not new, but the
                                                            // cached file fails to parse; cacheLoaded stays
                                                            // false and the data is downloaded.
                                                            if (NeedDownloadGlobalData(serverVersion) || !cacheLoaded)
                                                            {
                                                                DownloadGlobalData(serverVersion, fetched);
                                                            }
                                                            else
                                                            {
                                                                // fetched is called only here and in
                                                                // DownloadGlobalData's first callback; a response
                                                                // that is not a ResponseRequest calls neither.
                                                                fetched();
                                                            }
                                                        }
                                                    },
                                                    (Response responseWorkerThread) =>
                                                    {
                                                        ResponseRequest httpResponse = responseWorkerThread as ResponseRequest;
                                                        string serverVersion = httpResponse.JsonData["version"].ToString();
                                                        if (!NeedDownloadGlobalData(serverVersion))
                                                        {
                                                            // On success, data now holds the cached
                                                            // configuration, so the first callback can call
                                                            // fetched without a download.
                                                            cacheLoaded = DeserializeGlobalData();
                                                            dbgCheck = true;
                                                        }
                                                    }));

        }

        /// <summary>
        /// True when the user is new, when the stored version differs from the server's, or when no
        /// cache file exists; any one of these forces a download.
        /// </summary>
        private bool NeedDownloadGlobalData(string serverVersion)
        {
            User user = UserManager.Instance.User;
            return user.IsNewUser || (serverVersion != user.GlobalDataVersion) || !ExistsGlobalData();
        }

        private void DownloadGlobalData(string version, Action fetched)
        {
            dbgCheck = false;
            // Same pattern as cacheLoaded: the second callback sets it and the first callback
            // reads it.
            bool parsed = false;

            BackendService.Instance.SendRequest(new GetGlobalData(new GetGlobalData.Params { dataVersion = version },
                                                                 (Response response) =>
                                                                 {
                                                                     if (response is ResponseRequest && parsed)
                                                                     {
                                                                         // The version is recorded only when the response is
                                                                         // a ResponseRequest whose data parsed. Otherwise
                                                                         // fetched is not called either.
                                                                         UserManager.Instance.User.GlobalDataVersion = version;
                                                                         fetched();
                                                                     }
                                                                 },
                                                                (Response responseWorkerThread) =>
                                                                {
                                                                    ResponseRequest httpResponse = responseWorkerThread as ResponseRequest;
                                                                    // Only the "result" member of the reply is the
                                                                    // configuration. It is parsed and, when it parses,
                                                                    // cached verbatim.
                                                                    var result = JObject.Parse(httpResponse.RawData)["result"];
                                                                    // If result is a JSON string, ToString yields its
                                                                    // text; that same text is both parsed and saved, so
                                                                    // with Config.RequestCompression on the cache holds
                                                                    // the compressed form and DeserializeGlobalData
                                                                    // decompresses it again.
                                                                    string globalDataRaw = result.ToString();
                                                                    parsed = ParseGlobalData(globalDataRaw);
                                                                    if (parsed)
                                                                    {
                                                                        // Only a reply that parses overwrites the cache, so
                                                                        // a bad download leaves the old file in place.
                                                                        SerializeGlobalData(globalDataRaw);
                                                                    }
                                                                    dbgCheck = true;
                                                                })
                                            );
        }

        private bool ExistsGlobalData()
        {
            return Utils.ExistsFile(GlobalDataPath);
        }

        /// <summary>
        /// False on a decompression or JSON error, after which data keeps its previous value, which
        /// is null on a first run.
        /// </summary>
        private bool ParseGlobalData(string globalDataRaw)
        {
            try
            {
                string uncompressed = globalDataRaw;
                if (Config.RequestCompression)
                {
                    uncompressed = Utils.DecompressGzip(globalDataRaw);
                }
                // A JSON literal null deserializes to null, which replaces data and makes this
                // return false.
                data = JsonConvert.DeserializeObject<GlobalData>(uncompressed);
                return data != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void SerializeGlobalData(string raw)
        {
            // Written with Config.LocalDataEncryptionPasswd; DeserializeGlobalData must read the
            // file with the same password.
            Utils.WriteTextFile(GlobalDataPath, raw, Config.LocalDataEncryptionPasswd);
        }

        private bool DeserializeGlobalData()
        {
            // The read sits outside the try, so an exception from ReadTextFile reaches the caller;
            // only parse failures become false here.
            string globalDataString = Utils.ReadTextFile(GlobalDataPath, Config.LocalDataEncryptionPasswd);
            try
            {
                return ParseGlobalData(globalDataString);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
