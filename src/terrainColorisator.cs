/*
 * On Awake, uses the green material when the static useGreenTerrain is 1 or 3, on the mesh
 * renderer if one is set and otherwise as the terrain's material template.
 */
using UnityEngine;

public class terrainColorisator : MonoBehaviour
{
    
    public Material white;
    public Material green;
    public static int useGreenTerrain;
    public MeshRenderer rendererPl;
    public Terrain rendererTer;

    void Awake()
    {
        if (useGreenTerrain == 1 || useGreenTerrain == 3)
        {
            if (rendererPl)
            {
                rendererPl.material = green;
            }
            else
            {
                rendererTer.materialTemplate = green;
            }
        }
    }

    
}
