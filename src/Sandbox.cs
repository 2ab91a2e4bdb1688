/*
 * Runs the sandbox variant of the game handler. Start calls the shared Init and, if a MenuMusic
 * object exists, fades its audio out. It names the handler "sandbox" and builds rover ids from the
 * current slot.
 */
using System.Collections.Generic;
using UnityEngine;

public class Sandbox : GameHandler
{
    public const string _playerName = "rover_builder_player_sandbox";
    public const string _roverIdFormat = "sandboxRover_{0}";

	// Use this for initialization
	void Start () {
        Init();
        var menuMusic = GameObject.Find("MenuMusic");
        if(menuMusic != null)
        {
            var source = menuMusic.GetComponent<AudioSource>();
            StartCoroutine(ChangeVolume(source));
        }
	}

    /// <summary>
    /// Lerps volume to zero over 0.5 s, with half volume at 0.25 s. It then stops the source and
    /// restores the old volume, so the next Play starts at full level.
    /// </summary>
    System.Collections.IEnumerator ChangeVolume(AudioSource source)
    {
        var vol = source.volume;
        for(float t = 0.0f; t < 0.5f; t += Time.deltaTime)
        {
            source.volume = Mathf.Lerp(vol, 0.0f, t * 2f);
            yield return null;
        }

        source.Stop();
        source.volume = vol;
    }

    public override string GetHandlerName() {
        return "sandbox";
    }

    /// <summary>
    /// Slot 3 gives "sandboxRover_3".
    /// </summary>
    public override string GetRoverId() {
        return string.Format(_roverIdFormat, CurrentSlot);
    }
}
