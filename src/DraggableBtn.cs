/*
 * Raises the inspector-assigned onPress event as soon as a pointer goes down on this UI element,
 * without waiting for release.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class DraggableBtn : MonoBehaviour, IPointerDownHandler
{
    public delegate void onPressHandler();
    public UnityEvent onPress;

    public void OnPointerDown(PointerEventData eventData)
    {
        onPress?.Invoke();
    }
}
