/*
 * Static storage settings; Init sets the directory fields from Application.persistentDataPath, and
 * BackendService.Awake calls it, so they keep their initial values until then.
 */
using UnityEngine;

namespace backend
{
internal static class Config
{
    public static string LocalDataDirPath = "";
    public static string LocalDataEncryptionPasswd = "LOCAL_DATA_PASSWORD_PLACEHOLDER";
    public static string LocalDataDirAnalytics = "";
	public static string LocalDataForceLogoutFile = "";
    public static bool RequestCompression = true;

    public static void Init()
    {
        LocalDataDirPath = Application.persistentDataPath;
        LocalDataDirAnalytics = LocalDataDirPath + "/atm";
		LocalDataForceLogoutFile = LocalDataDirPath + "/logout.json";
    }
}
}
