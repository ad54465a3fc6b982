/*
 * Component holding a single public flag, defaultPass, which starts true.
 */
using UnityEngine;

public class meshExtender : MonoBehaviour {

    public bool defaultPass=true;
}
