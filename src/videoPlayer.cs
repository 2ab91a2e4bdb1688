/*
 * Connects a UI slider and a play/pause button to a VideoPlayer. Each frame, the slider shows
 * playback progress unless the user is dragging it, and releasing the slider seeks to the matching
 * frame. isPlaying records whether playback should resume after a seek.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;


public class videoPlayer : MonoBehaviour
{

    public Slider VideoSlider;
    public VideoPlayer Player;

    public Button PlayButton;
    public Sprite PlaySprite;
    public Sprite PauseSprite;

    private bool editingSlider = false;
    private bool isPlaying = false;

    void Start()
    {
        // Set without calling Play, so the first button click pauses the video.
        isPlaying = true;
    }

    // Update is called once per frame
    void Update () {
        if (!editingSlider) {
            VideoSlider.value = (float)Player.frame / Player.frameCount;
        }
	}


    public void PlayButtonClicked() {
        if (isPlaying) {
            Pause();
        }
        else {
            Play();
        }
    }


    public void Play() {
        isPlaying = true;
        Player.Play();
        PlayButton.image.sprite = PauseSprite;
    }

    public void Pause() {
        isPlaying = false;
        Player.Pause();
        PlayButton.image.sprite = PlaySprite;
    }



    public void SliderEditBegin() {
        Player.Pause();
        editingSlider = true;
    }

    public void SliderEditEnd() {
        StartCoroutine(EndEdit());
    }

    /// <summary>
    /// With 1000 frames and a slider value of 0.25, this seeks to frame 250. editingSlider stays
    /// true for a further 0.5 seconds of unscaled time, so Update does not move the slider during
    /// that wait.
    /// </summary>
    IEnumerator EndEdit() {
        Player.frame = (int)(Player.frameCount * VideoSlider.value);
        yield return new WaitForSecondsRealtime(0.5f);

        if (isPlaying) {
            Player.Play();
        }
        editingSlider = false;
    }
}
