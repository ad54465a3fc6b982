/*
 * Attached to a moving camera or object, it saves a series of screenshots. Start launches a
 * coroutine that, every quarter second, reads the finished frame into a texture and writes it as a
 * PNG named with a count running from frames down to 1. Meanwhile Update slides the object along
 * −x at 0.3 units per second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class MyRender : MonoBehaviour
{
    public int frames = 36;
    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(Save());
    }
    IEnumerator Save()
    {
        for (int i = 0; i < frames; i++)
        {
            yield return new WaitForSeconds(0.25f);
            // Waiting for the end of the frame lets ReadPixels capture a fully rendered frame.
            yield return new WaitForEndOfFrame();
            Texture2D text = new Texture2D(Screen.width, Screen.height);
            text.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            text.Apply();
            byte[] bytes = text.EncodeToPNG();
            // The texture is destroyed once encoded, so it does not stay in memory for each
            // capture.
            Destroy(text);
            File.WriteAllBytes("D:/Output/pic" + (frames-i) + ".png", bytes);

            
        }
        
    }
    // Update is called once per frame
    void Update()
    {
        transform.position += new Vector3(-0.3f, 0 , 0 ) * Time.deltaTime;
    }
}
