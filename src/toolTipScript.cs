/*
 * Shows a shared tooltip while the pointer rests on a UI element. On entry it waits one second of
 * game time before showing the text, or shows it at once when the game is paused. The tooltip
 * object is placed at this element's position plus an offset that scales with screen width.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class toolTipScript : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IEventSystemHandler
{
	public void OnPointerEnter(PointerEventData eventData)
	{
		if (GUI_Tycoon.instance.activeMenu || toolTipScript.hideToolTips)
		{
			return;
		}
		if (this.init)
		{
			// The offset is stored as a fraction of screen width and converted to pixels on the
			// first entry only; both axes use the width.
			this.moveVector = new Vector3(this.moveVector.x * (float)Screen.width, this.moveVector.y * (float)Screen.width, 0f);
			this.init = false;
		}
		this.active = true;
		if (Time.timeScale > 0f)
		{
			// Invoke counts scaled time, so with timeScale at zero it would not fire; the paused
			// case therefore shows the tooltip immediately.
			base.Invoke("invokedActivation", 1f);
			return;
		}
		this.invokedActivation();
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		this.manualExit();
	}

	public void manualExit()
	{
		if (GUI_Tycoon.instance.tooltipGO != null)
		{
			GUI_Tycoon.instance.tooltipGO.SetActive(false);
		}
		this.active = false;
	}

	private void invokedActivation()
	{
		// The pointer may have left, or the element may have been disabled, during the delay.
		if (this.active && base.isActiveAndEnabled)
		{
			GUI_Tycoon.instance.referenceTrForToolTip = this;
			GUI_Tycoon.instance.tooltipGO.SetActive(true);
			GUI_Tycoon.instance.toolTips.text = this.showText;
			GUI_Tycoon.instance.tooltipGO.transform.position = base.transform.position + this.moveVector;
		}
	}

	public static bool hideToolTips = false;

	public string showText;

	public Vector3 moveVector = new Vector3(-0.025f, 0.0285f, 0f);

	private bool init = true;

	private bool active;
}
