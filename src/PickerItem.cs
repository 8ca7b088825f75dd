/*
 * One entry in a scrolling picker that keeps a numeric value, its display text and its normalized
 * scroll position.
 */
using Assets.Scripts.UI.Utils;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PickerItem : MonoBehaviour
{
    [SerializeField] private Text label;

    private CustomScrollRect parentScrollRect;

    public int Value { get; set; }
    public string DisplayValue { get; set; }
    public float PositionInScroll { get; set; }

    public void Init(string labelText, int dateValue, float positionInScroll, CustomScrollRect parentScrollRect, TextAnchor alignment)
    {
        name = labelText;
        Value = dateValue;
        label.text = labelText;
        label.alignment = alignment;
        DisplayValue = labelText;
        PositionInScroll = positionInScroll;
        this.parentScrollRect = parentScrollRect;

        // A click scrolls the parent to this item over 0.3 seconds and then calls the parent's
        // drag-end handler, so a tap settles the picker the same way a drag does.
        GetComponent<Button>().onClick.AddListener(() =>
        {
            this.parentScrollRect.DOVerticalNormalizedPos(PositionInScroll, 0.3f)
                            .OnComplete(this.parentScrollRect.OnDragEndHandler.Invoke);
        });
    }
}
