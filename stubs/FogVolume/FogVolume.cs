// Plain stand-in for the Fog Volume package, written from what the game's scripts call; it draws nothing.
using UnityEngine;

public class FogVolume : MonoBehaviour { }

public class FogVolumeRenderer : MonoBehaviour { }

public class FogVolumeData : MonoBehaviour { }
