/*
 * Supplies one shared asset holding a revision string, loaded from Resources on first access.
 */
using UnityEngine;

public class BuildInfo : ScriptableObject
{
	const string settingsAssetName = "BuildInfo";
	const string settingsPath = "Resources";
	const string settingsAssetExtension = ".asset";

	public string Revision;

	private static BuildInfo instance;
	public static BuildInfo Instance
	{
		get
		{
			if (instance == null)
			{
				instance = Resources.Load(settingsAssetName) as BuildInfo;
				if (instance == null)
				{
					// If not found, autocreate the asset object.
					instance = CreateInstance<BuildInfo>();
					// The created fallback stays in the static field, so later reads reuse it and
					// Revision reads as a dash.
					instance.Revision = "-";
				}
			}
			return instance;
		}
	}
}
