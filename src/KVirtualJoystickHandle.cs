/*
 * Forwards EventSystem drag, pointer-down and pointer-up callbacks on this object to C# events
 * that other components subscribe to.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

public class KVirtualJoystickHandle : MonoBehaviour, IDragHandler, IPointerUpHandler, IPointerDownHandler
{
    /// <summary>
    /// The empty default handler lets the methods below raise each event without a null check.
    /// </summary>
    public event Action<PointerEventData> OnDragEvent = (a) => { };
    public event Action<PointerEventData> OnPointerDownEvent = (a) => { };
    public event Action<PointerEventData> OnPointerUpEvent = (a) => { };

    public void OnDrag(PointerEventData eventData)
    {
        OnDragEvent(eventData);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        OnPointerUpEvent(eventData);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        OnPointerDownEvent(eventData);
    }
}
