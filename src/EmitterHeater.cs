using UnityEngine;

public class EmitterHeater : MonoBehaviour
{
    public MyEmitter emitter;
    // Start is called before the first frame update
    void Start()
    {
        // Heats the emitter once, on the first frame this object is active.
        emitter.HeatUp();
    }
}
