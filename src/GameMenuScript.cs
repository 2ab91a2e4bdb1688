/*
 * Runs the in-mission panel used for failure, success and pause. Each Show method switches the
 * menu handler to no menu, sets time scale to zero, fills the title and description, picks which
 * buttons show, activates the panel and starts AnimateTimeScale. Every button handler clears
 * _slowedTimeScale and sets time scale back to 1 before loading a scene, or, for Cancel, before
 * returning to build mode. finished is set only by the failure and success screens, and it stops
 * Escape from closing them.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections;
using UnityEngine.SceneManagement;

public class GameMenuScript : MonoBehaviour {
    public Button Restart;
    public Button NextMission;
    public Button CancelBtn;

    public TextMeshProUGUI Title;
    public TextMeshProUGUI Description;

    public GameObject RankInfo;
    bool _slowedTimeScale;

    private bool finished;

    void Update () {
		// Escape returns to building only while the mission has not ended. Once ShowGameFail or
		// ShowSuccess has run, the panel can only be left through its buttons.
		if(Input.GetKeyDown(KeyCode.Escape) && !finished)
        {
            Cancel();
        }
	}

    /// <summary>
    /// Uses unscaled time because scaled time is what is being slowed. Time scale is t * 0.5, so it
    /// starts at 0.5 and drops to 0.2 when t is 0.4, reaching 0 after about one real second. When a
    /// handler clears _slowedTimeScale, the loop stops and the final zeroing is skipped, so the 1
    /// the handler set stays. The callback runs either way.
    /// </summary>
    IEnumerator AnimateTimeScale(Action callback = null)
    {
        _slowedTimeScale = true;
        for(float t = 1.0f; t > 0.0f; t -= Time.unscaledDeltaTime)
        {
            if(_slowedTimeScale) {
                Time.timeScale = Mathf.Clamp01(t * 0.5f);
                yield return null;
            }
            else {
                break;
            }
        }
        
        if(_slowedTimeScale) {
            Time.timeScale = 0.0f;
        }

        callback?.Invoke();
    }
	
    public void ShowGameFail(string description)
    {
        finished = true;
        GameHandler.Instance.menuHandler.Mode = MenuHandler.MenuMode.None;
        GameHandler.Instance.menuHandler.CheckMenus();

        Time.timeScale          = 0;
        Title.text              = "MISSION FAILED";
        Description.text        = description;

        CancelBtn.gameObject.SetActive(false);
        NextMission.gameObject.SetActive(false);
        Restart.gameObject.SetActive(true);

        RankInfo.SetActive(false);

        
        gameObject.SetActive(true);

        StartCoroutine(AnimateTimeScale());
    }

    public void ShowSuccess(TimeSpan elapsed)
    {
        finished = true;
        GameHandler.Instance.menuHandler.Mode = MenuHandler.MenuMode.None;
        GameHandler.Instance.menuHandler.CheckMenus();

        Time.timeScale      = 0;
        Title.text          = "MISSION COMPLETED!";
        CancelBtn.gameObject.SetActive(false);
        // Minutes and Seconds are components of the span, so hours are dropped: 1h 2m 3s shows
        // "2min 3s".
        Description.text    = $"Time taken: {elapsed.Minutes}min {elapsed.Seconds}s.";

        NextMission.gameObject.SetActive(true);
        Restart.gameObject.SetActive(false);

        RankInfo.SetActive(true);
        
        gameObject.SetActive(true);

        StartCoroutine(AnimateTimeScale());
    }

    /// <summary>
    /// Pause menu. It leaves finished unset, so Escape still reaches Cancel.
    /// </summary>
    public void ShowGameMenu(TimeSpan elapsed)
    {
        GameHandler.Instance.menuHandler.Mode = MenuHandler.MenuMode.None;
        GameHandler.Instance.menuHandler.CheckMenus();

        Time.timeScale      = 0;
        Title.text          = "GAME MENU";
        CancelBtn.gameObject.SetActive(true);
        Description.text    = $"Time elapsed: {elapsed.Minutes}min {elapsed.Seconds}s.";

        NextMission.gameObject.SetActive(false);
        Restart.gameObject.SetActive(true);

        RankInfo.SetActive(false);

        
        gameObject.SetActive(true);

        StartCoroutine(AnimateTimeScale());
    }

    public void RestartGame()
    {
        _slowedTimeScale    = false;
        Time.timeScale      = 1f;
        SceneManager.LoadSceneAsync("careerBuildingScene");
    }

    public void MissionMenuClicked()
    {
        _slowedTimeScale    = false;
        Time.timeScale      = 1f;
        SceneManager.LoadSceneAsync("missionMenuScene");
    }

    public void NextMissionClicked()
    {
        _slowedTimeScale    = false;
        Time.timeScale      = 1f;
        
        // NextMission changes CurrentMission in place, so the building scene picks up the new
        // mission. A false result means there is no next mission or the next planet is still
        // locked, so the player goes to the mission menu.
        var hasNextMission  = UserSession.Instance.Career.NextMission();

        if(hasNextMission) {
            SceneManager.LoadSceneAsync("careerBuildingScene");
        }
        else {
            SceneManager.LoadSceneAsync("missionMenuScene");
        }
    }

    public void MainMenuClicked()
    {
        _slowedTimeScale    = false;
        Time.timeScale      = 1f;
        SceneManager.LoadSceneAsync("mainMenuScene");
    }

    /// <summary>
    /// Restores build mode and normal time. Clearing _slowedTimeScale stops a running ramp from
    /// setting time scale back below 1.
    /// </summary>
    public void Cancel()
    {
        GameHandler.Instance.menuHandler.Mode = MenuHandler.MenuMode.Build;
        GameHandler.Instance.menuHandler.CheckMenus();

        _slowedTimeScale    = false;
        Time.timeScale      = 1f;
        
        gameObject.SetActive(false);
    }
}
