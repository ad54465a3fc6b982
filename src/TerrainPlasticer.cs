/*
 * Builds terrain heights from the blue channel of a texture read as 1024 pixels wide. Call writes
 * one height for each of the 1025 by 1025 terrain samples and paints low samples as water on the
 * minimap.
 */
using UnityEngine;
using UnityEngine.Experimental.Rendering;

public class TerrainPlasticer : MonoBehaviour
{
    public Texture2D text;
    public Color[] cols;
    public Terrain terrain;

    public void Call()
    {
        if (terrain)
        {
            cols = text.GetPixels();
            float aboba;
            float[,] heights = terrain.terrainData.GetHeights(0, 0, 1025, 1025);
            for (int i = 0; i < 1025; i++)
            {
                for (int j = 0; j < 1025; j++)
                {
                    aboba = getWater(i, j);
                    heights[i, j] = aboba;
                    // Heights below 0.85 come from blue above 0.3; the row is flipped as 1024
                    // minus j, and samples at index 1024 are not painted.
                    if (aboba < 0.85f && i < 1024 && j < 1024)
                    {
                        GameManager.instance.minimap.paintWater(i, 1024 - j);
                    }
                } 
            }
            terrain.terrainData.SetHeights(0, 0, heights);
        }

            
    }


    bool getWater(Vector2 pos)
    {
        int x = (int)(pos.x * 1023);
        int y = (int)(pos.y * 1023);
        return cols[x + y * 1024].b > 0.85f;
    }
    float getWater(int x, int y)
    {
        x = Mathf.Min(x, 1023);
        y= Mathf.Min(y, 1023);
        // Height is 1 minus the blue above 0.15, floored at 0: blue 0.5 gives 0.65, and blue 0.15
        // or less gives 1. Clamping to 1023 makes the 1025th row and column repeat the last pixel.
        return 1 - Mathf.Max(cols[x + y * 1024].b - 0.15f, 0);
    }
}
