/*
 * Shows a row of page dots with optional next and previous buttons. SetNumberOfPages sizes the dot
 * list by cloning or destroying dots and wires up click listeners. Clicks go through OnDotClicked,
 * which only raises OnPageChanged for a different index while Interactable is set; it does not
 * move the highlight. The highlight and button states change only when SetCurrentPage is called.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;

public class PageIndicator : MonoBehaviour
{
    public bool Interactable = true;
    public List<Transform> Dots;
    private int currentPageIndex;
    public Button NextButton;
    public Button PrevButton;

    public bool AutoInitialize;

    public PageChangedEvent OnPageChanged; //called when the index of page changed by user only (use delegates if need changes by program)
    public UnityEvent OnStart;

    [System.Serializable]
    public class PageChangedEvent : UnityEvent<int>
    {
    }
    
    bool IsLastPage
    {
        get
        {
            return currentPageIndex == Dots.Count - 1;
        }
    }

    bool IsFirstPage
    {
        get
        {
            return currentPageIndex == 0;
        }
    }

    void Start()
    {
        if (AutoInitialize)
        {
            // With AutoInitialize, the existing dot count is kept, so this call only wires
            // listeners. SetCurrentPage(0) and dot renaming are skipped.
            SetNumberOfPages(Dots.Count);
        }
        OnStart.Invoke();
    }
    

    public void SetNumberOfPages(int maxPages)
    {
        // New dots are clones of the first dot under the same parent, so growing the list requires
        // at least one dot.
        while (Dots.Count < maxPages)
        {
            Transform newDot = Instantiate(Dots[0]);
            newDot.SetParent(Dots[0].parent);
            newDot.localPosition = Vector3.zero;
            newDot.localScale = Dots[0].localScale;
            newDot.localRotation = Dots[0].localRotation;
            Dots.Add(newDot);
        }

        // Shrinking destroys dots from the front of the list.
        while (Dots.Count > maxPages)
        {
            Transform oldDot = Dots[0];
            Destroy(oldDot.gameObject);
            Dots.RemoveAt(0);
        }
        
        if (!AutoInitialize)
        {
            SetCurrentPage(0);
        }

        RenameAndAddListenerToDots();

        if (NextButton != null)
            NextButton.onClick.AddListener(Next);
        if (PrevButton != null)
            PrevButton.onClick.AddListener(Previous);
    }

    void RenameAndAddListenerToDots()
    {
        for (int pageIndex = 0; pageIndex < Dots.Count; pageIndex++)
        {
            Transform dot = Dots[pageIndex];

            if (!AutoInitialize)
            {
                dot.gameObject.name = "Dot " + pageIndex;
            }
            dot.GetComponent<Button>().onClick.AddListener(() => OnDotClicked(dot));
        }
    }

    public void Next()
    {
        if (IsLastPage)
            return;
        OnDotClicked(currentPageIndex + 1);
    }

    public void Previous()
    {
        if (IsFirstPage)
            return;
        OnDotClicked(currentPageIndex - 1);
    }

    public void SetCurrentPage(int pageIndex)
    {
        for (int currentDotInBackLoopIndex = 0; currentDotInBackLoopIndex < Dots.Count; currentDotInBackLoopIndex++)
        {
            Transform currentDot = Dots[currentDotInBackLoopIndex];
            // Dots with fewer than two children toggle an Animator Active flag. Other dots show
            // child 0 when selected and child 1 otherwise.
            if (currentDot.childCount < 2)
            {
                currentDot.GetComponent<Animator>().SetBool("Active", pageIndex == currentDotInBackLoopIndex);
            }
            else
            {
                currentDot.GetChild(0).gameObject.SetActive(pageIndex == currentDotInBackLoopIndex);
                currentDot.GetChild(1).gameObject.SetActive(!(pageIndex == currentDotInBackLoopIndex));
            }
        }

        currentPageIndex = pageIndex;

        // Button states are derived after currentPageIndex is updated, so they reflect the new
        // page.
        if (NextButton != null)
            NextButton.interactable = !IsLastPage;
        if (PrevButton != null)
            PrevButton.interactable = !IsFirstPage;
    }

    public void OnDotClicked(Transform clickedDot)
    {
        // A transform that is not in Dots yields -1, which is passed on as the index.
        int pageIndex = GetPageIndexOf(clickedDot);
        OnDotClicked(pageIndex);
    }

    public void OnDotClicked(int clickedIndex)
    {
        if(!Interactable)
        {
            return;
        }
        // Example: on page 2 of 5, Next passes 3 and the event fires with 3, while clicking dot 2
        // fires nothing.
        if (clickedIndex != currentPageIndex)
            if (OnPageChanged != null)
                OnPageChanged.Invoke(clickedIndex);
    }

    int GetPageIndexOf(Transform dot)
    {
        return Dots.IndexOf(dot);
    }
}
