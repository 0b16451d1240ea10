/*
 * Builds the GetGlobalData request carrying the data version under data_version;
 * GlobalDataManager.DownloadGlobalData sends it with the version the server reported and handles
 * both callbacks.
 */
using System;
namespace backend
{
    public class GetGlobalData : Request
    {
        public struct Params
        {
            public string dataVersion;
        }
        public GetGlobalData(GetGlobalData.Params args, Action<Response> response, Action<Response> responseWorkerThread) : base(response, responseWorkerThread) 
        {
            this.apiParameters["data_version"] = args.dataVersion;
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.GetGlobalData;
            }
        }
    }
}
