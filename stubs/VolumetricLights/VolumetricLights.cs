// Plain stand-in for the Volumetric Lights package, written from what the game's scripts call; it draws nothing.
using UnityEngine;

public class VolumetricLight : MonoBehaviour
{
    public float ScatteringCoef = 0.5f;
    public float ExtinctionCoef = 0.01f;
    public float SkyboxExtinctionCoef = 0.9f;
    public float MieG = 0.1f;
    public bool HeightFog;
    public float HeightScale = 0.1f;
    public float GroundLevel;
    public bool Noise;
    public float NoiseScale = 0.015f;
    public float NoiseIntensity = 1;
    public float NoiseIntensityOffset = 0.3f;
}

public class VolumetricLightRenderer : MonoBehaviour
{
    public enum VolumtericResolution { Full, Half, Quarter }

    public VolumtericResolution Resolution = VolumtericResolution.Half;
}
