using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Pages through lists of stacks shown on three page slots, the children in Pages: the current
/// slot sits on this object, the next one PageOffset away and the previous one the opposite way.
/// A page change slides the slots one page over; the slot left behind then becomes the new
/// neighbour on the far side, and its data is asked for through OnSetNextPageData or
/// OnSetPreviousPageData. Items keep the spot they had relative to this object, on their page.
/// </summary>
public class PageController : MonoBehaviour
{
	public Transform[] Pages;
	public Vector3 PageOffset = new Vector3(10.0f, 0.0f, 0.0f);
	public float ChangePageTime = 0.5f;

	public UnityEvent OnStartChangePage = new UnityEvent();
	public UnityEvent OnFinishChangePage = new UnityEvent();
	public UnityEvent OnSetNextPageData = new UnityEvent();
	public UnityEvent OnSetPreviousPageData = new UnityEvent();

	private struct Spot
	{
		public Vector3 Position;
		public Quaternion Rotation;
	}

	private List<PogStack>[] items;
	private List<Spot>[] spots;
	private Dictionary<string, GameObject>[] extraItems;

	/// <summary>
	/// Page changes that are not forced are refused while false.
	/// </summary>
	public bool Interactable { get; set; }

	public bool IsMoving { get; private set; }

	/// <summary>
	/// True while the slots slide, until the new neighbour's data is asked for.
	/// </summary>
	public bool ChangingPage { get; private set; }

	/// <summary>
	/// How far the slots have slid, in pages: from 0 towards 1 on the way to the next page, towards
	/// -1 on the way to the previous one; 0 at rest.
	/// </summary>
	public float NormalizedContainerPosition { get; private set; }

	public int CurrentPageIndex { get; private set; }

	public int NextPageIndex { get { return GetPageIndex(1); } }

	public int PreviousPageIndex { get { return GetPageIndex(-1); } }

	public void Initialize()
	{
		items = new List<PogStack>[Pages.Length];
		spots = new List<Spot>[Pages.Length];
		extraItems = new Dictionary<string, GameObject>[Pages.Length];
		for (int i = 0; i < Pages.Length; i++)
		{
			items[i] = new List<PogStack>();
			spots[i] = new List<Spot>();
			extraItems[i] = new Dictionary<string, GameObject>();
		}

		CurrentPageIndex = 0;
		NormalizedContainerPosition = 0.0f;
		Interactable = true;
		LayoutPages();
	}

	/// <summary>
	/// The slot that many pages from the current one: 1 is the next slot, -1 the previous one.
	/// </summary>
	public int GetPageIndex(int direction)
	{
		return ((CurrentPageIndex + direction) % Pages.Length + Pages.Length) % Pages.Length;
	}

	public void Next(bool force)
	{
		ChangePage(1, force);
	}

	public void Previous(bool force)
	{
		ChangePage(-1, force);
	}

	/// <summary>
	/// Moves that many pages, one after the other, forwards when positive. Ignored while moving,
	/// and when not interactable unless forced.
	/// </summary>
	public void ChangePage(int direction, bool forceChange = false)
	{
		if (direction == 0 || IsMoving || (!forceChange && !Interactable))
			return;

		StartCoroutine(ChangePageRoutine(direction));
	}

	private IEnumerator ChangePageRoutine(int direction)
	{
		IsMoving = true;
		int step = direction > 0 ? 1 : -1;
		for (int page = 0; page != direction; page += step)
		{
			ChangingPage = true;
			OnStartChangePage.Invoke();

			for (float time = 0.0f; time < ChangePageTime; time += Time.deltaTime)
			{
				NormalizedContainerPosition = step * time / ChangePageTime;
				LayoutPages();
				yield return null;
			}

			CurrentPageIndex = GetPageIndex(step);
			NormalizedContainerPosition = 0.0f;
			LayoutPages();
			ChangingPage = false;

			if (step > 0)
				OnSetNextPageData.Invoke();
			else
				OnSetPreviousPageData.Invoke();
			OnFinishChangePage.Invoke();
		}

		IsMoving = false;
	}

	private void LayoutPages()
	{
		for (int direction = -1; direction <= 1; direction++)
		{
			Pages[GetPageIndex(direction)].localPosition = PageOffset * (direction - NormalizedContainerPosition);
		}
	}

	public List<PogStack> GetPageItems(int pageControllerIndex)
	{
		return items[pageControllerIndex];
	}

	public List<PogStack> GetCurrentPageItems()
	{
		return items[CurrentPageIndex];
	}

	public List<PogStack> GetNextPageItems()
	{
		return items[NextPageIndex];
	}

	public List<PogStack> GetPreviousPageItems()
	{
		return items[PreviousPageIndex];
	}

	/// <summary>
	/// The items go on the page at the spots they have now relative to this object.
	/// </summary>
	public void SetPageItems(int pageControllerIndex, List<PogStack> pageItems)
	{
		items[pageControllerIndex] = pageItems;
		spots[pageControllerIndex].Clear();
		foreach (PogStack item in pageItems)
		{
			AddSpot(pageControllerIndex, item.transform);
		}
		ResetItemsPositions(pageControllerIndex);
	}

	/// <summary>
	/// The item becomes the page's only item, at the given position's spot on that page.
	/// </summary>
	public void SetPageItem(int pageControllerIndex, PogStack item, Transform position)
	{
		item.transform.position = position.position;
		item.transform.rotation = position.rotation;

		items[pageControllerIndex] = new List<PogStack> { item };
		spots[pageControllerIndex].Clear();
		AddSpot(pageControllerIndex, item.transform);
		ResetItemsPositions(pageControllerIndex);
	}

	private void AddSpot(int pageControllerIndex, Transform item)
	{
		item.SetParent(transform, true);
		spots[pageControllerIndex].Add(new Spot { Position = item.localPosition, Rotation = item.localRotation });
	}

	public void ResetItemPosition(int pageControllerIndex, int itemIndex)
	{
		Transform item = items[pageControllerIndex][itemIndex].transform;
		Spot spot = spots[pageControllerIndex][itemIndex];
		item.SetParent(Pages[pageControllerIndex], false);
		item.localPosition = spot.Position;
		item.localRotation = spot.Rotation;
	}

	public void ResetItemsPositions(int pageControllerIndex)
	{
		for (int i = 0; i < items[pageControllerIndex].Count; i++)
		{
			ResetItemPosition(pageControllerIndex, i);
		}
	}

	/// <summary>
	/// The object keeps its local pose, now on that page.
	/// </summary>
	public void SetParentToPage(Transform t, int pageControllerIndex)
	{
		t.SetParent(Pages[pageControllerIndex], false);
	}

	public void ShowActivePage(int pageControllerIndex, bool show)
	{
		Pages[pageControllerIndex].gameObject.SetActive(show);
	}

	/// <summary>
	/// An object shown with a page's items under a name, e.g. the page's tier logo; it keeps its
	/// local pose, now on that page.
	/// </summary>
	public void SetExtraItem(int pageControllerIndex, string key, GameObject item)
	{
		extraItems[pageControllerIndex][key] = item;
		SetParentToPage(item.transform, pageControllerIndex);
	}

	public GameObject GetExtraItem(int pageControllerIndex, string key)
	{
		return extraItems[pageControllerIndex][key];
	}
}
