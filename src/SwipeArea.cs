using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A horizontal swipe zone (hero select): a drag wider than the threshold reports one step, +1 for a
/// drag to the left (the next card comes in from the right), −1 for a drag to the right.
/// </summary>
public class SwipeArea : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [Tooltip("Horizontal travel in pixels a drag needs to count as a swipe.")]
    [SerializeField] private float threshold = 80f;

    /// <summary>Called once per swipe with the step (+1 next, −1 previous).</summary>
    public Action<int> OnSwipe;

    private float startX;

    public void OnBeginDrag(PointerEventData eventData) => startX = eventData.position.x;

    public void OnDrag(PointerEventData eventData) { }   // the step is decided on release

    public void OnEndDrag(PointerEventData eventData)
    {
        float dx = eventData.position.x - startX;
        // Short or mostly vertical drags are not swipes.
        if (Mathf.Abs(dx) < threshold) return;
        OnSwipe?.Invoke(dx < 0f ? +1 : -1);
    }
}
