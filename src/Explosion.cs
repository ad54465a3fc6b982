/*
 * Grows an explosion from Start until it passes targetSize, scaling light range and particle
 * emission with it, then hides the mesh and stops updating. destroy removes the object after a
 * two-second delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Explosion : MonoBehaviour
{
    public float Speed = 4;
    public Light lightmy;
    public Renderer renderMy;
    public MyEmitter emitter;
    public float targetSize = 1;
    void Start()
    {
        emitter.HeatUp();
    }

    // Update is called once per frame
    void Update()
    {
        // Scale grows by Speed per second; with Speed 4, starting from scale 0, it passes 1 after
        // about 0.25 s.
        transform.localScale += Vector3.one * Speed * Time.deltaTime;
        lightmy.range = transform.localScale.x*10;
        emitter.emission = transform.localScale.x;
        if (transform.localScale.x > targetSize)
        {
            enabled = false;
            renderMy.enabled = false;
            emitter.emission = 1;
        }
    }

    public void destroy() {
        emitter.enabled = false;
        lightmy.enabled = false;
        StartCoroutine(invokedDestroy());
    }

    System.Collections.IEnumerator invokedDestroy() {
        yield return new WaitForSeconds(2);
        emitter.cleanup();
        Destroy(gameObject);
    }
}
