/*
 * Makes the light on this object flicker by easing its intensity each frame toward a random value
 * around the intensity read at Start.
 */
using JetBrains.Annotations;
using UnityEngine;

public class Flicker : MonoBehaviour {
    public float amplitude = 0.5f;
    public float adaptrate = 0.25f;
    public float originalintensity = 0;
    [NotNull] private Light thislight;
    
	// Use this for initialization
	void Start () {
        thislight = gameObject.GetComponent<Light>().NN("Light");
        originalintensity = thislight.intensity;
	}
	
	// Update is called once per frame
	void Update () {
        // The target is originalintensity times a factor from 1-amplitude/2 to 1+amplitude/2 (0.75
        // to 1.25 at 0.5), and adaptrate 0.25 moves a quarter of the way each frame.
        thislight.intensity = Mathf.Lerp(thislight.intensity, originalintensity * (1+Random.value * amplitude - amplitude/2), adaptrate);
    }
}
