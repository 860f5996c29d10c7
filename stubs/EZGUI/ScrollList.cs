// Stand-in for EZ GUI's UIScrollList and UIListItemContainer: written for this project from how the game calls them, not EZ GUI's
// code. The list keeps its items in order under its own transform, one itemSpacing apart; the scroll position is a number from
// 0 (first item) to 1 (last item), moved at once (no scrolling animation), and its slider follows it (and moves it when dragged).
using System.Collections.Generic;
using UnityEngine;

public class UIScrollList : MonoBehaviour
{
    public enum ORIENTATION { HORIZONTAL, VERTICAL }

    public ORIENTATION orientation = ORIENTATION.VERTICAL;
    public float itemSpacing = 1f;
    public UISlider slider;

    readonly List<UIListItemContainer> items = new List<UIListItemContainer>();
    float scrollPos;

    void Start()
    {
        if (slider != null) slider.AddValueChangedDelegate(SliderMoved);
    }

    void SliderMoved(IUIObject obj)
    {
        scrollPos = slider.Value;
    }

    public int Count { get { return items.Count; } }

    public float ScrollPosition
    {
        get { return scrollPos; }
    }

    public void ScrollListTo(float pos)
    {
        scrollPos = Mathf.Clamp01(pos);
        if (slider != null && slider.Value != scrollPos) slider.Value = scrollPos;
    }

    public void ScrollToItem(int index, float scrollTime)
    {
        if (items.Count == 0) return;
        index = Mathf.Clamp(index, 0, items.Count - 1);
        ScrollListTo(items.Count > 1 ? (float)index / (items.Count - 1) : 0f);
    }

    public void ScrollToItem(IUIListObject item, float scrollTime, EZAnimation.EASING_TYPE easing)
    {
        int index = items.IndexOf(item as UIListItemContainer);
        if (index >= 0) ScrollToItem(index, scrollTime);
    }

    public IUIListObject GetItem(int index)
    {
        return index >= 0 && index < items.Count ? items[index] : null;
    }

    public void AddItem(UIListItemContainer item)
    {
        if (item == null) return;
        items.Add(item);
        item.transform.parent = transform;
        PositionItems();
    }

    /// <summary>Empties the list; with destroy true the items' objects are destroyed too.</summary>
    public void ClearList(bool destroy)
    {
        if (destroy)
            foreach (UIListItemContainer item in items)
                if (item != null) Destroy(item.gameObject);
        items.Clear();
        ScrollListTo(0);
    }

    /// <summary>Lays the items out in order, one itemSpacing apart: left to right, or top to bottom.</summary>
    public void PositionItems()
    {
        items.RemoveAll(i => i == null);
        for (int i = 0; i < items.Count; i++)
        {
            float offset = i * itemSpacing;
            items[i].transform.localPosition = orientation == ORIENTATION.HORIZONTAL ? new Vector3(offset, 0, 0) : new Vector3(0, -offset, 0);
        }
    }

    public void RepositionItems()
    {
        PositionItems();
    }
}

/// <summary>An item of a UIScrollList that holds other objects as its children.</summary>
public class UIListItemContainer : MonoBehaviour, IUIListObject
{
    /// <summary>Puts go under this item (an object that already holds this item is left where it is).</summary>
    public void MakeChild(GameObject go)
    {
        if (go == null || transform.IsChildOf(go.transform)) return;
        go.transform.parent = transform;
    }
}
