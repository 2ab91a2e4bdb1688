/*
 * Pulses a light and its material's emission together each frame with a cosine wave from 0 to 1.
 * The wave scales the intensity and color the object started with.
 */
using UnityEngine;

public class FlickingLight : MonoBehaviour {
    public Light myLight;
    Material material;
    Color color;
    float intensity;
    float phase;

	void Start () {
        material = GetComponent<Renderer>().material;
        color = material.color;
        intensity = myLight.intensity;
        // The integer overload gives a whole-number phase from 0 to 5, so objects pulse out of
        // step.
        phase = Random.Range(0, 6);
    }
	
	void Update () {
        float pulse = (Mathf.Cos(Time.time * 6 + phase) + 1) * 0.5f;
        myLight.intensity = pulse * intensity;
        material.SetColor("_EmissionColor", color * pulse);
    }
}
