/*
 * Waits until PogsDatabase has loaded, then hands the set named by setId to the PogStack on the
 * same GameObject and waits until it has finished loading; an unknown setId leaves the stack
 * untouched.
 */
using UnityEngine;
using System.Collections;
using backend;

[RequireComponent(typeof(PogStack))]
public class LoadPogStack : MonoBehaviour {

	public string setId;

	private PogStack pogStack;

	void Start ()
	{
		pogStack = GetComponent<PogStack>();
		StartCoroutine(TryToLoadData());
	}

	IEnumerator TryToLoadData()
	{
		yield return new WaitUntil(() => PogsDatabase.Instance != null && PogsDatabase.Instance.IsDataLoaded);
		if (!PogsDatabase.Instance.SetDataLookup.ContainsKey(setId))
		{
			yield break;
		}
		pogStack.SetStackData(PogsDatabase.Instance.SetDataLookup[setId], false);
		yield return new WaitWhile(() => pogStack.IsLoading);
	}
}
