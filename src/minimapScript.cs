/*
 * Edits a minimap texture, mapWorkspace, pixel by pixel as rails, roads, trees, water, mountains
 * and objects are painted or removed. After each edit, an active component starts at most one
 * pending flush coroutine, guarded by recalcSet, which uploads the texture with Apply and shows it
 * in the RawImage. An inactive component sets delayFlush instead, and OnEnable does the upload.
 * World X and Z map to texture pixels at two pixels per unit, offset by 256, with X flipped around
 * 1023. Update handles keyboard zoom and rebuilds the axis vectors from the static newTransform,
 * which TransformPosition and TransformRotation use to place markers.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;


public class minimapScript : MonoBehaviour
{

    /// <summary>
    /// These are the screen directions of world X and Z. Update recomputes them every frame from
    /// newTransform's yaw, so these starting values only hold until the first Update.
    /// </summary>
    private Vector2 XRotation = Vector2.right;
    private Vector2 YRotation = Vector2.up;

    /// <summary>
    /// Each array covers one painted block, in the row order SetPixels uses. The paint methods for
    /// rails and diagonals read only the alpha of their mask arrays, while paintRoad also uses the
    /// mask colors.
    /// </summary>
    public Color[] colorsOfTrees = new Color[4];
    public Color[] colorsOfTreesRem = new Color[4];
    public Color[] colorsOfDiagonalRail = new Color[4];
    public Color[] colorsOfDiagonalRail2 = new Color[4];
    public Color[] colorsOfStraightRail = new Color[2];
    public Color[] colorsOfStationtRail = new Color[6];

    public Color[] defaultColorStraight = new Color[2];
    public Color[] defaultColorStraightW = new Color[2];
    public Color[] defaultcolorsOfStationtRail = new Color[6];


    public RawImage mapBackground;
    /// <summary>
    /// Every minimap offset and rotation is measured from this static transform, so it must be
    /// assigned before Update, TransformPosition or TransformRotation run.
    /// </summary>
    public static Transform newTransform;
    /// <summary>
    /// This is true while a flush coroutine is pending, so a burst of edits within one frame starts
    /// only one coroutine and triggers one Apply.
    /// </summary>
    private bool recalcSet;
    public Texture2D mapWorkspace;
    public Texture2D mapWorkspaceCache;

    public GameObject hiPriority;
    public GameObject midPriority;
    public GameObject lowPriority;
    public GameObject backgroundPriority;
    public int lastLoadedMap;

    public Color defaultColor;
    public Color waterColor;

    public float ZoomLevel = 1;
    public float MinZoom = 0.5f;
    public float MaxZoom = 3f;
    /// <summary>
    /// This is the number of texture pixels per map unit, set in OnEnable by integer division of
    /// the texture width by 1024. A width of 2048 gives 2.
    /// </summary>
    public int minimapScaleMultiplier = 1;
    [HideInInspector]
    public Rect mapRect;

    public static minimapScript instance;




    /// <summary>
    /// This is set when pixels change while the component is inactive, because a coroutine cannot
    /// run then. OnEnable then uploads the pending changes.
    /// </summary>
    public bool delayFlush;

    private void OnEnable()
    {
        instance = this;
        minimapScaleMultiplier = (mapWorkspace.width / 1024);
        if (delayFlush)
        {
            delayFlush = false;
            mapWorkspace.Apply();
            mapBackground.texture = mapWorkspace;
        }
    }

    public void LoadMapClear()
    {

        // This restores the cached pixels and uploads them at once, without going through the
        // flush coroutine.
        mapWorkspace.SetPixels(mapWorkspaceCache.GetPixels());
        mapWorkspace.Apply();

    }


    /// <summary>
    /// Rotation 0 paints a horizontal run, 2 a vertical run, and 1 and 3 the two diagonals. For
    /// position (10, 0, 20): zCor = 1023 - (10 + 256) * 2 = 491 and xCor = (20 + 256) * 2 = 552.
    /// </summary>
    public void paintRail(int rotation, Vector3 position, bool station)
    {
        int zCor = 1023 - (Mathf.RoundToInt(position.x) + 256) * 2;
        int xCor = (Mathf.RoundToInt(position.z) + 256) * 2;
        
        switch (rotation)
        {
            case 0:
                Color[] colors;
                if (station)
                {
                    colors = new Color[6];
                    for (int i = 0; i < colors.Length; i++)
                    {
                        float alpha = colorsOfStationtRail[i].a;
                        // Mask alpha 0 leaves defaultColor and alpha 1 gives black, so the mask
                        // shapes the station band.
                        colors[i] = defaultColor * (1 - alpha) + Color.black * alpha;

                    }
                    mapWorkspace.SetPixels(xCor, zCor, 6, 1, colors);
                }
                else
                {

                    colors = new Color[2];
                    for (int i = 0; i < colors.Length; i++)
                    {
                        float alpha = colorsOfStraightRail[i].a;

                        // The dash pattern follows the pixel coordinate sum modulo 8. Sums with
                        // remainder 0 to 3 are blended toward black and the rest toward white. For
                        // 552 + 491 = 1043, the remainder is 3, so that segment is black.
                        if ((xCor + zCor) % 8 <= 3)
                        {
                            colors[i] = defaultColor * (1 - alpha) + Color.black * alpha;
                        }
                        else
                        {
                            colors[i] = defaultColor * (1 - alpha) + Color.white * alpha;
                        }
                    }
                    mapWorkspace.SetPixels(xCor, zCor, 2, 1, colors);

                }
                    
                break;
            case 2:
                // A vertical run is shifted one pixel to the right and written one pixel wide
                // instead of one pixel tall.
                xCor += 1;

                if (station)
                {
                    colors = new Color[6];
                    for (int i = 0; i < colors.Length; i++)
                    {
                        float alpha = colorsOfStationtRail[i].a;
                        colors[i] = defaultColor * (1 - alpha) + Color.black * alpha;

                    }
                    mapWorkspace.SetPixels(xCor, zCor, 1, 6, colors);
                }
                else
                {
                    colors = new Color[2];
                    for (int i = 0; i < colors.Length; i++)
                    {
                        float alpha = colorsOfStraightRail[i].a;

                        if ((xCor + zCor) % 8 <= 3)
                        {
                            colors[i] = defaultColor * (1 - alpha) + Color.black * alpha;
                        }
                        else
                        {
                            colors[i] = defaultColor * (1 - alpha) + Color.white * alpha;
                        }
                    }
                    mapWorkspace.SetPixels(xCor, zCor, 1, 2, colors);

                }

                break;
            case 1:
                // The existing 2x2 block is read back so that pixels whose mask alpha is 0 keep
                // their current color. Diagonal dashes depend on xCor alone.
                colors = mapWorkspace.GetPixels(xCor, zCor,2,2);
                for (int i = 0; i < colors.Length; i++)
                {
                    float alpha = colorsOfDiagonalRail2[i].a;
                    if (alpha > 0)
                    {
                        if (xCor % 8 <= 3)
                        {
                            colors[i] = defaultColor * (1 - alpha) + Color.black * alpha;
                        }
                        else
                        {
                            colors[i] = defaultColor * (1 - alpha) + Color.white * alpha;
                        }
                    }
                }
                mapWorkspace.SetPixels(xCor, zCor, 2, 2, colors);
                break;
            case 3:
                // This diagonal block sits one pixel up and two pixels right of the cell origin,
                // which is mirrored from the rotation 1 block.
                zCor +=1;
                xCor += +2;
                colors = mapWorkspace.GetPixels(xCor, zCor, 2, 2);
                for (int i = 0; i < colors.Length; i++)
                {
                    float alpha = colorsOfDiagonalRail[i].a;
                    if (alpha > 0)
                    {
                        if (xCor % 8 <= 3)
                        {
                            colors[i] = defaultColor * (1 - alpha) + Color.black * alpha;
                        }
                        else
                        {
                            colors[i] = defaultColor * (1 - alpha) + Color.white * alpha;
                        }
                    }
                }
                mapWorkspace.SetPixels(xCor, zCor, 2, 2, colors);

                break;


        }
        // If the component is inactive, no coroutine is started. The change is flagged for
        // OnEnable instead.
        if (isActiveAndEnabled)
        {
            if (!recalcSet)
            {
                recalcSet = true;
                StartCoroutine(flush());
            }
        }
        else
        {
            delayFlush = true;
        }
    }
    /// <summary>
    /// This uses the same cell mapping as paintRail. Straight segments blend defaultColor toward
    /// the mask's own color instead of black or white. Diagonals blend the mask over the existing
    /// pixels, so an alpha 0 pixel is left unchanged.
    /// </summary>
    public void paintRoad(int rotation, Vector3 position)
    {
        int zCor = 1023 - (Mathf.RoundToInt(position.x) + 256) * 2;
        int xCor = (Mathf.RoundToInt(position.z) + 256) * 2;

        switch (rotation)
        {
            case 0:
                Color[] colors = new Color[2];
                for (int i = 0; i < colors.Length; i++)
                {
                    float alpha = colorsOfStraightRail[i].a;
                    colors[i] = defaultColor * (1 - alpha) + colorsOfStraightRail[i] * alpha;

                }
                mapWorkspace.SetPixels(xCor, zCor, 2, 1, colors);
                break;
            case 2:
                xCor += 1;
                colors = new Color[2];
                for (int i = 0; i < colors.Length; i++)
                {
                    float alpha = colorsOfStraightRail[i].a;
                    colors[i] = defaultColor * (1 - alpha) + colorsOfStraightRail[i] * alpha;

                }
                mapWorkspace.SetPixels(xCor, zCor, 1, 2, colors);
                break;
            case 1:
                colors = mapWorkspace.GetPixels(xCor, zCor, 2, 2);
                for (int i = 0; i < colors.Length; i++)
                {
                    float alpha = colorsOfDiagonalRail2[i].a;
                    colors[i] = colors[i] * (1 - alpha) + colorsOfDiagonalRail2[i] * alpha;
                }
                mapWorkspace.SetPixels(xCor, zCor, 2, 2, colors);
                break;
            case 3:
                zCor += 1;
                xCor += +2;
                colors = mapWorkspace.GetPixels(xCor, zCor, 2, 2);
                for (int i = 0; i < colors.Length; i++)
                {
                    float alpha = colorsOfDiagonalRail[i].a;
                    colors[i] = colors[i] * (1 - alpha) + colorsOfDiagonalRail[i] * alpha;
                }
                mapWorkspace.SetPixels(xCor, zCor, 2, 2, colors);
                break;


        }
        if (isActiveAndEnabled)
        {
            if (!recalcSet)
            {
                recalcSet = true;
                StartCoroutine(flush());
            }
        }
        else
        {
            delayFlush = true;
        }
    }

    /// <summary>
    /// These fields hold the pixel origin of the most recent unpaintRail call.
    /// </summary>
    int z;
    int x;

    /// <summary>
    /// Straight pieces and stations are overwritten with preset color blocks. Diagonals reset only
    /// the pixels their mask covers to defaultColor.
    /// </summary>
    public void unpaintRail(int rotation, Vector3 position, bool station)
    {
        z = 1023 - (Mathf.RoundToInt(position.x) + 256) * 2;
        x = (Mathf.RoundToInt(position.z) + 256) * 2;

        switch (rotation)
        {
            case 0:

                if (station)
                {
                    mapWorkspace.SetPixels(x, z, 6, 1, defaultcolorsOfStationtRail);
                }
                else
                {
                    // The plain straight colors are used when there is no custom map or when
                    // verifyWater returns true for this position. Otherwise the W variant is
                    // written.
                    if (GameManager.instance.customMap == null || GameManager.instance.customMap.verifyWater(position))
                        mapWorkspace.SetPixels(x, z, 2, 1, defaultColorStraight);
                    else
                        mapWorkspace.SetPixels(x, z, 2, 1, defaultColorStraightW);
                }
                
                break;
            case 2:
                x+=1;
                if (station)
                {
                    mapWorkspace.SetPixels(x, z, 1, 6, defaultcolorsOfStationtRail);

                }
                else
                {
                    if (GameManager.instance.customMap == null || GameManager.instance.customMap.verifyWater(position))
                        mapWorkspace.SetPixels(x, z, 1, 2, defaultColorStraight);
                    else
                        mapWorkspace.SetPixels(x, z, 1, 2, defaultColorStraightW);
                }
                
                break;
            case 1:
                Color[] colors = mapWorkspace.GetPixels(x, z, 2, 2);
                for (int i = 0; i < colors.Length; i++)
                {
                    if (colorsOfDiagonalRail2[i].a > 0)
                        colors[i] = defaultColor;
                }
                mapWorkspace.SetPixels(x, z, 2, 2, colors);
                break;
            case 3:
                z+=1;
                x += 2;
                colors = mapWorkspace.GetPixels(x, z, 2, 2);
                for (int i = 0; i < colors.Length; i++)
                {
                    if (colorsOfDiagonalRail[i].a > 0)
                        colors[i] = defaultColor;
                }
                mapWorkspace.SetPixels(x, z, 2, 2, colors);
                break;

        }

        if (isActiveAndEnabled)
        {
            if (!recalcSet)
            {
                recalcSet = true;
                StartCoroutine(flush());
            }
        }
        else
        {
            delayFlush = true;
        }
    }



    /// <summary>
    /// The zoom steps by unscaled frame time, so it changes at a constant rate per second even when
    /// timeScale is 0. It is clamped to the range from MinZoom to MaxZoom.
    /// </summary>
    public void changeZoom(bool plus)
    {
        if (plus)
        {
            ZoomLevel = Mathf.Min(ZoomLevel + Time.unscaledDeltaTime, MaxZoom);
        }
        else
        {
            ZoomLevel = Mathf.Max(ZoomLevel - Time.unscaledDeltaTime, MinZoom);
        }
    }

    void Start()
    {
        // OnEnable runs before Start, so minimapScaleMultiplier is already set here. With a
        // multiplier of 2, ZoomLevel is 0.5, MaxZoom is 0.75 and MinZoom is 0.2.
        mapRect = GetComponent<RectTransform>().rect;
        ZoomLevel = 1f/minimapScaleMultiplier;
        MaxZoom = ZoomLevel * 1.5f;
        MinZoom = ZoomLevel * 0.4f;
    }

    public void assignMap(RenderTexture text)
    {
        // ReadPixels copies from the active RenderTexture, so the source is made active for the
        // copy and cleared afterwards. The new texture is not applied here, and
        // minimapScaleMultiplier is only recomputed on the next OnEnable.
        RenderTexture.active = text;
        mapWorkspace = new Texture2D(text.width, text.height);
        mapWorkspace.ReadPixels(new Rect(0, 0, text.width, text.height), 0, 0);

        RenderTexture.active = null;
    }

    public Vector2 TransformPosition(Vector3 position)
    {

        // The world offset from newTransform is scaled to texture pixels, projected onto the
        // current screen axes and then zoomed. World Y is ignored.
        Vector3 difference = (position - newTransform.position) * minimapScaleMultiplier;

        Vector2 location = difference.x * XRotation;
        location += difference.z * YRotation;

        location *= ZoomLevel;

        return location;
    }

    public Vector2 moveThroneInsideMinimap(Vector2 point)
    {

        // The point is clamped to the minimap rect captured in Start, one axis at a time.
        point = Vector2.Max(point, mapRect.min);
        point = Vector2.Min(point, mapRect.max);
        return point;
    }

    public Vector3 TransformRotation(Vector3 rot)
    {

        // For a newTransform yaw of 30 and an object yaw of 10, the marker's Z rotation is 30 - 10
        // + 90 = 110 degrees.
        return new Vector3(0, 0, newTransform.eulerAngles.y - rot.y + 90);

    }

    public void changePixels(Vector2 position, Color changeToColor)
    {
        // This fills a square of multiplier by multiplier pixels with one color. position.y
        // becomes the texture x and position.x the texture y, which matches the swapped axes used
        // by the paint methods.
        Color[] colos = new Color[minimapScaleMultiplier* minimapScaleMultiplier];
        for (int i = 0; i < colos.Length; i++)
        {
            colos[i] = changeToColor;
        }
        mapWorkspace.SetPixels((int)(position.y * minimapScaleMultiplier), (int)(position.x * minimapScaleMultiplier), minimapScaleMultiplier, minimapScaleMultiplier, colos);
        if (isActiveAndEnabled)
        {
            if (!recalcSet)
            {
                recalcSet = true;
                StartCoroutine(flush());
            }
        }
        else
        {
            delayFlush = true;
        }
    }

    IEnumerator flush()
    {
        // The upload waits one frame and then for the end of frame, so every edit made in the
        // meantime goes out with a single Apply.
        yield return null;
        yield return new WaitForEndOfFrame();
        mapWorkspace.Apply();
        mapBackground.texture = mapWorkspace;
        recalcSet = false;
        Application.runInBackground = true;
    }

    public void flushAtStart()
    {
        // This starts a flush even if one is already pending, because recalcSet is not checked
        // first.
        recalcSet = true;

        StartCoroutine(flush());
    }

    private void Update()
    {
        // Zoom in takes priority over zoom out, which takes priority over Home. Home sets
        // ZoomLevel to minimapScaleMultiplier without clamping it.
        if (Input.GetKey(KeyCode.KeypadPlus) || Input.GetKey(KeyCode.PageUp))
        {
            ZoomLevel = Mathf.Min(ZoomLevel + Time.unscaledDeltaTime, MaxZoom);
        }
        else if (Input.GetKey(KeyCode.KeypadMinus) || Input.GetKey(KeyCode.PageDown))
        {
            ZoomLevel = Mathf.Max(ZoomLevel - Time.unscaledDeltaTime, MinZoom);
        }
        else if (Input.GetKey(KeyCode.Home))
        {
            ZoomLevel = minimapScaleMultiplier;
        }
        

        // The pitch is zeroed for a moment so that right and forward lie flat before the axes are
        // derived, and it is restored afterwards. Roll is left as it is.
        float tmpX = newTransform.eulerAngles.x;
        newTransform.eulerAngles = new Vector3(0.0f, newTransform.eulerAngles.y, newTransform.eulerAngles.z);
        XRotation = new Vector2(newTransform.right.x, -newTransform.right.z);
        YRotation = new Vector2(-newTransform.forward.x, newTransform.forward.z);
        newTransform.eulerAngles = new Vector3(tmpX, newTransform.eulerAngles.y, newTransform.eulerAngles.z);
    }


    public void paintTree(Vector3 position)
    {
        // Trees floor the position instead of rounding it. The bound of width - 1 keeps the 2x2
        // block inside the texture, and both coordinates are checked against the width.
        int x2 = 1023 - (Mathf.FloorToInt(position.x) + 256) * 2;
        int z2 = (Mathf.FloorToInt(position.z) + 256) * 2;

        if (z2 >= 0 && z2 < mapWorkspace.width - 1 && x2 >= 0 && x2 < mapWorkspace.width - 1)
        {
            mapWorkspace.SetPixels(z2,x2,2,2, colorsOfTrees);
            if (isActiveAndEnabled)
            {
                if (!recalcSet)
                {
                    recalcSet = true;
                    StartCoroutine(flush());
                }
            }
            else
            {
                delayFlush = true;
            }
        }

    }

    public void paintWater(int x, int z)
    {
        // The coordinates are used as raw texture pixels, with no world conversion and no bounds
        // check.
        mapWorkspace.SetPixel(x, z, waterColor);
        if (isActiveAndEnabled)
        {
            if (!recalcSet)
            {
                recalcSet = true;
                StartCoroutine(flush());
            }
        }
        else
        {
            delayFlush = true;
        }

    }

    public void unpaintTree(Vector3 position)
    {
        int x2 = 1023 - (Mathf.FloorToInt(position.x) + 256) * 2;
        int z2 = (Mathf.FloorToInt(position.z) + 256) * 2;

        if (z2 >= 0 && z2 < mapWorkspace.width - 1 && x2 >= 0 && x2 < mapWorkspace.width - 1)
        {
            // This is the same block and bounds check as paintTree, but it writes the removal
            // colors.
            mapWorkspace.SetPixels(z2, x2, 2, 2, colorsOfTreesRem);
            if (isActiveAndEnabled)
            {
                if (!recalcSet)
                {
                    recalcSet = true;
                    StartCoroutine(flush());
                }
            }
            else
            {
                delayFlush = true;
            }
        }
    }

    public void paintMountain(Vector3 position)
    {
        // The 32x32 sprite is centered on the cell through the -16 offsets, and one of the loaded
        // mountain sprites is picked at random.
        int x = 1023 - (Mathf.FloorToInt(position.x) + 256) * 2 - 16;
        int z = (Mathf.FloorToInt(position.z) + 256) * 2 - 16;
        int y = UnityEngine.Random.Range(0, GameManager.instance.mountainSpritesColors.Count);
        for (int i = 0; i < 32; i++)
        {
            int k = i * 32;
            for (int j = 0; j < 32; j++)
            {
                int zc = z + i;
                int xc = x + j;

                // Each pixel is bounds-checked on its own, so sprites that overlap the map edge
                // are clipped instead of being skipped.
                if (zc >= 0 && zc < mapWorkspace.width && xc >= 0 && xc < mapWorkspace.width)
                {
                    // The sprite is read in rows: i selects the texture row through k = i * 32,
                    // and j selects the column.
                    Color color = GameManager.instance.mountainSpritesColors[y][j + k];
                    float alpha = color.a;

                    color = color * alpha + mapWorkspace.GetPixel(zc, xc) * (1 - alpha);

                    mapWorkspace.SetPixel(zc, xc, color);
                }
            }
        }
        // This call uses the same active check as the other paint methods.
        if (isActiveAndEnabled)
        {
            if (!recalcSet)
            {
                recalcSet = true;
                StartCoroutine(flush());
            }
        }
        else
        {
            delayFlush = true;
        }
    }

    /// <summary>
    /// The bounds test is strict, so an object that ends exactly at the last row or column is
    /// skipped. The caller's colors array is overwritten with the blended result. No delayFlush is
    /// set when the component is inactive.
    /// </summary>
    public void paintObject(Color[] colors,int width, int height,int xPosition, int zPosition)
    {
        if(xPosition >= 0 && zPosition >= 0 && xPosition + width < mapWorkspace.width && zPosition + height < mapWorkspace.height)
        {
            Color[] orig = mapWorkspace.GetPixels(xPosition, zPosition, width, height);

            for(int i = 0; i < colors.Length; i++)
            {
                colors[i] = colors[i] * colors[i].a + orig[i] * (1 - colors[i].a);
            }

            mapWorkspace.SetPixels(xPosition, zPosition, width, height, colors);

            if ( !recalcSet && isActiveAndEnabled)
            {
                recalcSet = true;
                StartCoroutine(flush());
            }
        }


    }
    
    /// <summary>
    /// This overload blends against the caller's colorsOrig instead of reading the pixels back from
    /// the texture. It also changes the colors array in place.
    /// </summary>
    public void paintObject(Color[] colors, Color[] colorsOrig, int width, int height, int xPosition, int zPosition)
    {
        if (xPosition >= 0 && zPosition >= 0 && xPosition + width < mapWorkspace.width && zPosition + height < mapWorkspace.height)
        {
            
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = colors[i] * colors[i].a + colorsOrig[i] * (1 - colors[i].a);
            }

            mapWorkspace.SetPixels(xPosition, zPosition, width, height, colors);

            if (!recalcSet && isActiveAndEnabled)
            {
                StartCoroutine(flush());
                recalcSet = true;
            }
        }


    }
}
