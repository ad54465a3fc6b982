/*
 * Each frame grows, spins and raises its object, using lifeTime as the scale growth per second,
 * and deactivates it once its x scale passes 6.
 */
using UnityEngine;

public class MyParticle : MonoBehaviour
{
    public Vector3 eulerRotation;
    public float lifeTime,upSpeed;
    // Update is called once per frame
    void Update()
    {
        transform.localScale += Vector3.one * (Time.deltaTime*lifeTime);
        transform.eulerAngles += eulerRotation * Time.deltaTime;
        transform.position += new Vector3(0,upSpeed*Time.deltaTime,0);
        if (transform.localScale.x > 6)
        {
            this.gameObject.SetActive(false);
        }
    }
}
