/*
 * Wraps a Java permission helper class for Android. The static constructor creates a persistent
 * GameObject named "AndroidPermissionCheck" that holds the single instance. Awake passes that name
 * and "PermissionCheckCallback" to the helper, so the helper's answers come back through
 * PermissionCheckCallback and are raised as OnPermissionCheck.
 */
using UnityEngine;
using System;

public class PermissionCheck : MonoBehaviour
{
	public event Action<string, bool> OnPermissionCheck;

	public const string WRITE_EXTERNAL_STORAGE = "android.permission.WRITE_EXTERNAL_STORAGE";
	public const string READ_PHONE_STATE = "android.permission.READ_PHONE_STATE";
	public const string GET_ACCOUNTS = "android.permission.GET_ACCOUNTS";

	static PermissionCheck inst;
	AndroidJavaClass nativePermissionCheck;

	/// <summary>
	/// The static constructor runs before the type is first used, so GetInstance returns the object
	/// made here.
	/// </summary>
	static PermissionCheck()
	{
		var go = new GameObject("AndroidPermissionCheck");
		DontDestroyOnLoad(go);
		inst = go.AddComponent<PermissionCheck>();
	}

	public static PermissionCheck GetInstance()
	{
		return inst;
	}

	void Awake()
	{
		nativePermissionCheck = new AndroidJavaClass("ppl.android.checkpermission.CheckAppPermission");
		nativePermissionCheck.CallStatic("Init", "AndroidPermissionCheck", "PermissionCheckCallback");
	}

	public bool HasPermission(string permission)
	{
		return nativePermissionCheck.CallStatic<bool>("CheckIfHasPermission", permission);
	}

	public void AskPermission(string permission)
	{
		nativePermissionCheck.CallStatic("AskPermission", permission);
	}

	public void PermissionCheckCallback(string message)
	{
		// When nothing is subscribed, the message is dropped without being parsed.
		if (OnPermissionCheck != null)
		{
			// The message must be "name|bool"; for example, "android.permission.GET_ACCOUNTS|True"
			// raises the event with that name and true.
			var splitted = message.Split("|".ToCharArray());

			OnPermissionCheck(splitted[0], bool.Parse(splitted[1]));
		}
	}
}
