/*
 * Lowers volumetric cost once at startup according to the active quality level. At level 0 it
 * disables the fog renderer and the fog objects, then reconfigures volumetric spot lights through
 * CheckLight. At levels 0 and 1 it also drops the volumetric light renderer to quarter resolution.
 */
using UnityEngine;
using System.Linq;

public class FogVolumeOptimizer : MonoBehaviour {

    public bool DisableShadows = false;

	// Use this for initialization
	void Start ()
    {
        int qualityLevel = QualitySettings.GetQualityLevel();
        if (qualityLevel == 0)
        {
            FogVolumeRenderer renderer = GetComponent<FogVolumeRenderer>();
            if (renderer != null)
                renderer.enabled = false;
            FogVolume fog = FindObjectOfType<FogVolume>();
            if (fog != null)
                fog.gameObject.SetActive(false);
            FogVolumeData fogVolumeData = FindObjectOfType<FogVolumeData>();
            if (fogVolumeData != null)
                fogVolumeData.gameObject.SetActive(false);


            // At level 0 the volumetric spot lights are always reconfigured, but shadows are
            // removed only when DisableShadows is set.
            CheckLight(DisableShadows, true);
        }
        if (qualityLevel <= 1)
        {
            VolumetricLightRenderer volumetricRenderer = GetComponent<VolumetricLightRenderer>();
            if (volumetricRenderer != null)
            {
                // Level 0 switches the volumetric renderer on even if it was disabled; level 1
                // only lowers its resolution.
                if (qualityLevel == 0)
                    volumetricRenderer.enabled = true;
                volumetricRenderer.Resolution = VolumetricLightRenderer.VolumtericResolution.Quarter;
            }
        }

    }


    public static void CheckLight(bool disableShadows = false, bool highlightVolumetricLights=false)
    {
        // Only spot lights that have a VolumetricLight and lack that tag are changed. The matches
        // are copied into an array before the loop.
        var lights = FindObjectsOfType<Light>().Where(l => l.type == LightType.Spot && l.GetComponent<VolumetricLight>() != null && l.tag != "garageDirectionalLight").ToArray();
        foreach (var l in lights)
        {
            if (disableShadows)
                l.shadows = LightShadows.None;
            if (highlightVolumetricLights)
            {
                var vLight = l.GetComponent<VolumetricLight>();
                vLight.enabled = true;
                // Max and Min keep existing values that already lie past these bounds: scattering
                // stays at least 0.25 and noise scale at most 0.01. The other settings are
                // overwritten.
                vLight.ScatteringCoef = Mathf.Max(0.25f, vLight.ScatteringCoef);
                vLight.SkyboxExtinctionCoef = 0.5f;
                vLight.ExtinctionCoef = 0.026f;
                vLight.MieG = 0.03f;
                vLight.HeightFog = true;
                vLight.Noise = true;
                vLight.HeightScale = 0.13f;
                vLight.NoiseIntensity = 4;
                vLight.GroundLevel = 3;
                vLight.NoiseScale = Mathf.Min(0.01f, vLight.NoiseScale);
                vLight.NoiseIntensityOffset = 0.35f;
            }
        }

    }

    // Update is called once per frame
    void Update () {
		
	}
}
