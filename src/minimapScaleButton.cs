/*
 * Turns the assigned ZoomExecutor component on while the pointer is over this UI element, and off
 * once it leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class minimapScaleButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	public ZoomExecutor executor;
    public void OnPointerEnter(PointerEventData eventData)
    {
        executor.enabled = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        executor.enabled = false;
    }


}
