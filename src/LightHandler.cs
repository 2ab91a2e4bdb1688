/*
 * Each frame eases a volumetric light's scattering and MieG toward inside or outside values,
 * depending on whether the camera is within the garage's horizontal bounds.
 */
using UnityEngine;

public class LightHandler : MonoBehaviour {

    public Renderer Garage;
    public Transform Camera;
    public VolumetricLight Light;
    public float InsideScatteringCoef = 0.8f;
    public float OutsideScatteringCoef = 0.11f;
    public float mieGInside = 0.18f;
    public float mieGOutside = 0.08f;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {

        bool outside = false;
        var garagePos = Garage.transform.position;
        var extents = Garage.bounds.extents;

        // Only x and z are tested, so the camera's height is ignored. The box is centered on the
        // transform position, not on the bounds center.
        if (Camera.position.x > (garagePos+extents).x || Camera.position.x < (garagePos-extents).x || Camera.position.z > (garagePos+extents).z || Camera.position.z < (garagePos-extents).z)
            outside = true;
	    if(outside)
        {
            // A factor of deltaTime·2 closes a share of the remaining gap each frame, about 3.3%
            // at 60 fps, so values approach the target smoothly.
            Light.ScatteringCoef = Mathf.Lerp(Light.ScatteringCoef, OutsideScatteringCoef, Time.deltaTime * 2);
            Light.MieG = Mathf.Lerp(Light.MieG, mieGOutside, Time.deltaTime * 2);
        }
        else
        {
            Light.ScatteringCoef = Mathf.Lerp(Light.ScatteringCoef, InsideScatteringCoef, Time.deltaTime * 2);
            Light.MieG = Mathf.Lerp(Light.MieG, mieGInside, Time.deltaTime * 2);
        }
    }
}
