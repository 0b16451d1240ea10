using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;

namespace backend
{
    /// <summary>
    /// Lazily created singleton holding the parsed GlobalData. Data stays null until a parse
    /// succeeds.
    /// </summary>
    public class GlobalDataManager
    {
        private static GlobalDataManager instance;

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
        /// <summary>
        /// Cleared whenever a fetch starts, and set true only after a worker callback has finished
        /// loading the data.
        /// </summary>
        private volatile bool dbgCheck;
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
        /// re-checks NeedDownloadGlobalData against the same server version.
        /// </summary>
        public void Initialize(Action fetched)
        {
            dbgCheck = false;

            BackendService.Instance.SendRequest(new GetDataVersion(
                                                    (Response response) =>
                                                    {
                                                        ResponseRequest httpResponse = response as ResponseRequest;
                                                        if (httpResponse != null)
                                                        {
                                                            string serverVersion = httpResponse.JsonData["version"].ToString();
                                                            if (NeedDownloadGlobalData(serverVersion))
                                                            {
                                                                DownloadGlobalData(serverVersion, fetched);
                                                            }
                                                            else
                                                            {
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
                                                            DeserializeGlobalData();
                                                            dbgCheck = true;
                                                        }
                                                    }));

        }

        /// <summary>
        /// Downloads for a new user, for any version other than the one last recorded, or when the
        /// cache file is missing.
        /// </summary>
        private bool NeedDownloadGlobalData(string serverVersion)
        {
            User user = UserManager.Instance.User;
            return user.IsNewUser || (serverVersion != user.GlobalDataVersion) || !ExistsGlobalData();
        }

        private void DownloadGlobalData(string version, Action fetched)
        {
            dbgCheck = false;

            BackendService.Instance.SendRequest(new GetGlobalData(new GetGlobalData.Params { dataVersion = version },
                                                                 (Response response) =>
                                                                 {
                                                                     if (response is ResponseRequest)
                                                                     {
                                                                         // The version is recorded only when the response is
                                                                         // a ResponseRequest. Otherwise fetched is not called
                                                                         // either.
                                                                         UserManager.Instance.User.GlobalDataVersion = version;
                                                                         fetched();
                                                                     }
                                                                 },
                                                                (Response responseWorkerThread) =>
                                                                {
                                                                    ResponseRequest httpResponse = responseWorkerThread as ResponseRequest;
                                                                    // Only the "result" member of the reply is the
                                                                    // configuration. It is parsed and then cached
                                                                    // verbatim.
                                                                    var result = JObject.Parse(httpResponse.RawData)["result"];
                                                                    string globalDataRaw = result.ToString();
                                                                    ParseGlobalData(globalDataRaw);
                                                                    // The raw, possibly compressed text is cached, so
                                                                    // reading it back goes through the same
                                                                    // decompression step in ParseGlobalData.
                                                                    SerializeGlobalData(globalDataRaw);
                                                                    dbgCheck = true;
                                                                })
                                            );
        }

        private bool ExistsGlobalData()
        {
            return Utils.ExistsFile(GlobalDataPath);
        }

        private void ParseGlobalData(string globalDataRaw)
        {
            try
            {
                string uncompressed = globalDataRaw;
                if (Config.RequestCompression)
                {
                    uncompressed = Utils.DecompressGzip(globalDataRaw);
                }
                // Any decompression or JSON error is swallowed, and data keeps its previous value,
                // which is null on a first run.
                data = JsonConvert.DeserializeObject<GlobalData>(uncompressed);
            }
            catch (Exception)
            {
            }
        }

        private void SerializeGlobalData(string raw)
        {
            Utils.WriteTextFile(GlobalDataPath, raw, Config.LocalDataEncryptionPasswd);
        }

        private void DeserializeGlobalData()
        {
            // Must use the same password that SerializeGlobalData writes with.
            string globalDataString = Utils.ReadTextFile(GlobalDataPath, Config.LocalDataEncryptionPasswd);
            try
            {
                ParseGlobalData(globalDataString);
            }
            catch (Exception)
            {
            }
        }
    }
}
