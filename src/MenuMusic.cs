/*
 * Provides one lazily created menu music player. The first Instance access finds or creates a
 * MenuMusic object and adds this component plus an audio source holding the menu clip, and only a
 * newly created object is kept across scene loads. CareerBuilding finds the same object by name to
 * fade it out.
 */
using UnityEngine;

public class MenuMusic : MonoBehaviour
{
    private static MenuMusic _instance;
    private static GameObject _music;
    private AudioSource Source;

    public static MenuMusic Instance
    {
        get
        {
            // Unity makes a destroyed component compare equal to null, so a destroyed player is
            // rebuilt on the next access.
            if (_instance == null)
            {
                Init();
            }
            return _instance;
        }
    }

    /// <summary>
    /// If a "MenuMusic" object already exists it is reused and gets the player.
    /// </summary>
    static void Init()
    {
        _music = GameObject.Find("MenuMusic");
        if (_music == null)
        {
            _music = new GameObject("MenuMusic");
            DontDestroyOnLoad(_music);
        }
        _instance = _music.AddComponent<MenuMusic>();
        _instance.Source = _music.AddComponent<AudioSource>();
        _instance.Source.clip = Resources.Load<AudioClip>("Sounds/menu_music");
        _instance.Source.playOnAwake = false;
    }

    public void Play()
    {
        // Play does nothing while the clip is already playing, so repeat calls do not restart it.
        if (!Source.isPlaying)
            Source.Play();
    }

    public void Stop()
    {
        Source.Stop();
    }
}
