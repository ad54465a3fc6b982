/*
 * Keeps a minimap UI element in step with a world object. Each LateUpdate, after the frame's
 * Update calls, it maps the target's position and rotation through minimapScript and can scale the
 * element with the zoom level.
 */
using UnityEngine;
using UnityEngine.UI;

public class minimapParticle : MonoBehaviour
{
    public RectTransform rect;
    public Transform TargetReference;

    public bool alwaysVisible = false;

    public bool blockRotation = false;

    public bool BlockScale = true;
    public float innerScale = 1;

    public bool DoNotClear = false;
     

    private void LateUpdate()
    {
        if (TargetReference)
        {
            if (!BlockScale)
            {
                // Scale is zoom times innerScale, so zoom 2 with innerScale 0.5 gives 1.
                rect.localScale = new Vector3(minimapScript.instance.ZoomLevel * innerScale,
                minimapScript.instance.ZoomLevel * innerScale, 1);

            }
            if (!blockRotation)
            {
                rect.localEulerAngles = minimapScript.instance.TransformRotation(TargetReference.eulerAngles);

            }

            Vector2 pos = minimapScript.instance.TransformPosition(TargetReference.position);

            if (alwaysVisible)
            {
                // alwaysVisible passes the position through moveThroneInsideMinimap before it is
                // applied.
                pos = minimapScript.instance.moveThroneInsideMinimap(pos);

            }

            rect.localPosition = pos;

        }

    }

}
