/*
 * During Awake, gives each listed renderer the GameManager property block at index, then removes
 * this component.
 */
using UnityEngine;

public class MaterialPropertyBlockAssigner : MonoBehaviour
{
    public MeshRenderer[] renderer;
    public int index;

    private void Awake()
    {
        for (int i = 0; i < renderer.Length; i++)
        {
            renderer[i].SetPropertyBlock(GameManager.instance.allInstantiatedPropertyBlocks[index]);
        }
        Destroy(this);
    }
}
