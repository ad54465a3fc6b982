/*
 * Each frame renders the camera into a texture twice the screen's width and height and then blits
 * it down to the destination.
 */
using UnityEngine;

public class SuperSampling : MonoBehaviour
{
    [ExecuteInEditMode]
    
    RenderTexture supersamplingRT;
    public Camera cam;
    const int factor = 2;

    void Start()
    {
        supersamplingRT = new RenderTexture(Screen.width * factor, Screen.height * factor, 24, RenderTextureFormat.Default);
    }
    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        cam.targetTexture = supersamplingRT;
        cam.Render();
        cam.targetTexture = null;
        Graphics.Blit(supersamplingRT, destination);
    }
}
