/*
 * Plays looping motor and hydraulic sounds that fade out unless callers keep boosting them, and
 * plays one-off clips through a third source. Start registers the static Instance and creates all
 * three AudioSources on this object, so the Play methods work only after Start has run. Each
 * frame, Update scales both volumes by 0.95. PlayMotor and PlayHydraulics each raise their volume
 * toward 1.
 */
using UnityEngine;

public class RoverSoundEffects : MonoBehaviour
{

    AudioSource AudioSource;
    AudioSource MotorSource;
    AudioSource HydraulicSource;
    public AudioClip MotorClip;
    public AudioClip HydraulicClip;
    public static RoverSoundEffects Instance { get; private set; }


    float motorVolume;
    float hydraulicVolume;
    void Start()
    {
        Instance = this;
        AudioSource = gameObject.AddComponent<AudioSource>();
        MotorSource = gameObject.AddComponent<AudioSource>();
        HydraulicSource = gameObject.AddComponent<AudioSource>();
        MotorSource.clip = MotorClip;
        HydraulicSource.clip = HydraulicClip;
        MotorSource.loop = true;
        MotorSource.playOnAwake = false;
        HydraulicSource.loop = true;
        HydraulicSource.playOnAwake = false;
    }
    void Update()
    {
        ProcessEffect(ref motorVolume, ref MotorSource);
        ProcessEffect(ref hydraulicVolume, ref HydraulicSource);
    }
    void ProcessEffect(ref float volume, ref AudioSource source) {
        volume *= 0.95f;
        source.volume = volume;
        // Below the threshold the volume is zeroed and the source stopped, so isPlaying is false
        // and the next Play call restarts the loop from silence.
        if (volume < 0.001f) {
            volume = 0;
            source.Stop();
        }
    }
    public void PlayMotor() {
        // While the game is paused no volume is added, so the decay in Update fades the sound out.
        if (Time.timeScale > 0) {
            if (!MotorSource.isPlaying) {
                MotorSource.Play();
            }
            // Adds a thirtieth of the remaining gap to 1. From 0 that is about 0.033. If called
            // once per frame alongside the 0.95 decay, the level settles near 0.39.
            motorVolume += (1 - motorVolume) / 30;
        }
    }
    public void PlayHydraulics() {
        if (Time.timeScale > 0) {
            if (!HydraulicSource.isPlaying) {
                HydraulicSource.Play();
            }
            hydraulicVolume += (1 - hydraulicVolume) / 30;
        }
    }
    public void PlayOneShot(AudioClip clip, float volume = 1) {
        AudioSource.PlayOneShot(clip, volume);
    }
}
