/*
 * Keeps a fixed pool of particle objects and recycles them round-robin. HeatUp must run before
 * Update: it creates (int)emission inactive copies with random spin, lifetime and the antiGravity
 * rise speed, then sets the spawn interval. Update adds up frame time and, once it passes that
 * interval, resets the next pooled particle to unit scale at the emitter, activates it and wraps
 * index back to zero. cleanup destroys every pooled object.
 */
using UnityEngine;

public class MyEmitter : MonoBehaviour
{
    public float emission = 10;
    public GameObject particle;
    public float Maxlife = 6;
    public float Minlife = 3;
    public float LifeSpan = 0.5f;
    public float antiGravity = 0.15f;
    public float upSpeed;
    float spawnSpeed;
    public int index;
    float time;
    public float dividedEmission;

    public MyParticle[] gos;
    public void HeatUp()
    {
        gos = new MyParticle[(int)emission];
        upSpeed = antiGravity;
        for (int i = 0; i < gos.Length; i++)
        {
            gos[i] = Instantiate(particle.gameObject, Vector3.zero, Random.rotation).GetComponent<MyParticle>();
            gos[i].eulerRotation = new Vector3((Random.value - 0.5f)* 100, (Random.value - 0.5f) * 100, (Random.value - 0.5f) * 100);
            gos[i].gameObject.SetActive(false);
            gos[i].lifeTime = Random.Range(Minlife, Maxlife);
            gos[i].upSpeed = upSpeed;
        }
        // With LifeSpan 0.5 and emission 10, one particle activates roughly every 0.05 seconds.
        dividedEmission = LifeSpan/ emission;

    }
    // Update is called once per frame
    void Update()
    {
        if (time > dividedEmission)
        {
            time = 0;
            gos[index].transform.localScale = Vector3.one;
            gos[index].transform.position = transform.position;
            gos[index].gameObject.SetActive(true);
            index++;
            if (index == gos.Length)
            {
                index = 0;
            }
        }
        else
        {
            time += Time.deltaTime;
        }
    }

    public void cleanup()
    {
        for (int i = 0; i < gos.Length; i++)
        {
            Destroy(gos[i].gameObject);
        }
    }
}
