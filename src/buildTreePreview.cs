/*
 * Plants a tree at the preview's position on each frame the left button is held over the screen
 * with no menu open. The spot must hold exactly one collider, or exactly one collider that is not
 * on layer 9.
 */
using UnityEngine;

public class buildTreePreview : MonoBehaviour
{

	// Update is called once per frame
	void Update () {
        if (!GUI_Tycoon.instance.activeMenu && GUI_Tycoon.instance.verifyPointOnScreen() && Input.GetMouseButton(0))
        {
            Collider[] colliders = Physics.OverlapSphere(transform.position, 0.45f);
            if (colliders.Length == 1)
            {
                Forrest.plantTree(transform.position);
                return;
            }
            int hidden = 0;
            for (int i = 0; i < colliders.Length; i++)
            {
                if (colliders[i].gameObject.layer == 9)
                {
                    hidden += 1;
                }
            }
            // For example, 3 colliders with 2 on layer 9 gives 3 - 2 = 1 and allows planting.
            // Length is at least 2 here, so a layer 9 root is always found, and its TesterScript
            // is locked.
            if (colliders.Length - hidden == 1)
            {
                Forrest.plantTree(transform.position);
                Transform root = null;
                for (int i = 0; i < colliders.Length; i++)
                {
                    if (colliders[i].gameObject.layer == 9)
                    {
                        root = colliders[i].gameObject.transform.root;
                        break;
                    }
                }
                Forrest.evaluated.hiddenQuarter = root.gameObject.GetComponent<TesterScript>();
                Forrest.evaluated.hiddenQuarter.lockZoneFromSave();
            }
        }
	}
}
