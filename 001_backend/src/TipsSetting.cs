/*
 * Returns tip strings set in the inspector: a random loading tip, or the level-up tip whose index
 * equals the level.
 */
using UnityEngine;

public class TipsSetting : MonoBehaviour 
{
	public static TipsSetting Instance { get; private set; }

	[SerializeField] string[] loadingTips;
	[SerializeField] string[] levelUpTips;

	public int LoadingTipsCount
	{
		get{ return loadingTips.Length; }
	}

	void Awake()
	{
		Instance = this;
	}

	void Update()
	{
	}

	void Test()
	{
		if (Input.GetKeyDown (KeyCode.Alpha1))
		{
			backend.UserManager.Instance.User.Level += 1;
		}
	}

	public string GetRandomLoadingTip()
	{
		if(loadingTips.Length == 0) return string.Empty;
		// Random.Range with ints excludes the upper bound, so 3 tips give index 0, 1 or 2.
		return loadingTips[Random.Range(0, loadingTips.Length)];
	}

	public string GetLevelUpTip(int level)
	{
		// A level at or beyond the array length gives an empty string.
		if(level < levelUpTips.Length)
			return levelUpTips[level];
		return string.Empty;
	}
}
