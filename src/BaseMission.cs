/*
 * Runs one mission level. Init takes the current mission from the user's career, gathers every
 * CollectableItem in the scene, and instantiates the info banner and game menu from Resources.
 * Each frame, Update starts a CheckSuccess coroutine unless one is already running or the mission
 * is finished, then calls the OnUpdate hook and fails the mission when no rovers remain or any
 * collectable is broken. Subclasses shape the success test through OnCheckSuccess, which may span
 * several frames, and react to the outcome through OnGameOver. Init must run before Update,
 * because Update iterates Collectables and the coroutines use the audio source and animators that
 * Init sets up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unit;
using UnityEngine;

public abstract class BaseMission : MonoBehaviour
{
    public Animator InfoBorderAnimator, InfoTextAnimator;
    public TextMeshProUGUI InfoText;

    protected List<CollectableItem> Collectables;
    /// <summary>
    /// Set only by GameOver, and it stops both new success checks and further failure checks.
    /// </summary>
    public bool Finished;
    public MissionData Data;
    /// <summary>
    /// Prevents a second CheckSuccess coroutine from starting while one is still spanning frames.
    /// </summary>
    private bool _checkingSuccess;
    /// <summary>
    /// Lets the description show once, even though IntroduceMission is started every time the
    /// mission world is enabled.
    /// </summary>
    private bool _missionIntroduced;
    private AudioSource _audioSource;
    public GameMenuScript gameMenu;
    private DateTime startTime;
    /// <summary>
    /// Holds the achievement count from the last finished check, and a higher count in the next
    /// check plays the achievement sound.
    /// </summary>
    public int AchievementsReady;
    private AudioClip _infoClip, _completedClip, _achievementClip;

    public void Init()
    {
        var qualityLevel = QualitySettings.GetQualityLevel();

        if (qualityLevel == 0)
        {
            FogVolumeOptimizer.CheckLight(false, true);
        }

        Data = UserSession.Instance.Career.CurrentMission;
        Collectables = FindObjectsOfType<CollectableItem>().ToList();
        Finished = false;
        // Elapsed mission time shown by the menus is measured from here.
        startTime = DateTime.Now;

        var missionInfo = Instantiate(Resources.Load<GameObject>("prefabs/MissionInfo"));
        var instGameMenu = Instantiate(Resources.Load<GameObject>("prefabs/GameMenu"));
        gameMenu = instGameMenu.GetComponent<GameMenuScript>();
        // The menu object starts inactive. GameOver and ShowMenu later call into its script.
        instGameMenu.SetActive(false);

        // Border and Text must be direct children of the MissionInfo prefab. Otherwise Find
        // returns null and these lines throw.
        InfoBorderAnimator = missionInfo.transform.Find("Border").GetComponent<Animator>();
        InfoTextAnimator = missionInfo.transform.Find("Text").GetComponent<Animator>();
        InfoText = missionInfo.transform.Find("Text").GetComponent<TextMeshProUGUI>();

        _audioSource = gameObject.AddComponent<AudioSource>();
        _infoClip = Resources.Load<AudioClip>("Sounds/info");
        _completedClip = Resources.Load<AudioClip>("Sounds/mission_complete");
        _achievementClip = Resources.Load<AudioClip>("Sounds/achievement");
    }

    public void FogLevel(float y)
    {
        var fogVolume = FindObjectOfType<FogVolume>();
        if (fogVolume != null)
        {
            var position = fogVolume.transform.position;
            fogVolume.transform.position = new Vector3(position.x, y, position.z);
        }
    }

    /// <summary>
    /// Waits two seconds (scaled time), and ShowText adds half a second, so the text appears about
    /// 2.5 s after the call. Repeat calls still wait but show nothing.
    /// </summary>
    public IEnumerator IntroduceMission()
    {
        yield return new WaitForSeconds(2);

        if (!_missionIntroduced)
        {
            ShowText(Data.Description, 0.5f);
            _missionIntroduced = true;
            _audioSource.PlayOneShot(_infoClip);
        }
    }

    protected virtual void OnUpdate(){ }

    protected void Update()
    {
        if (!_checkingSuccess && !Finished)
        {
            StartCoroutine(CheckSuccess());
        }

        OnUpdate();

        var brokenCollectable = false;
        foreach (var col in Collectables)
        {
            brokenCollectable |= col.Broken;
        }

        if (!Finished)
        {
            // This failure test runs before any success result of the same frame, because
            // CheckSuccess only decides after at least one yield.
            if (!GameHandler.Instance.HasRoversAvailable || brokenCollectable)
            {
                GameOver(false);
            }
        }
    }

    /// <summary>
    /// The default test succeeds only if every collectable is collected, counts the collected ones
    /// as achievements, and finishes in one pass. For example, three collectables with two
    /// collected give success false and achievements 2. With no collectables, success stays true
    /// and the mission is won at the first check. Overrides can leave checkReady false to continue
    /// on later frames, carrying success and achievements between passes.
    /// </summary>
    protected virtual void OnCheckSuccess(int iteration, ref bool success, out bool checkReady, ref int achievements)
    {
        foreach (var col in Collectables)
        {
            success &= col.Collected;
            achievements += col.Collected ? 1 : 0;
        }
        checkReady = true;
    }

    private IEnumerator CheckSuccess()
    {
        _checkingSuccess = true;
        var success = true;
        var achievements = 0;
        var checkReady = false;
        // Each pass makes one OnCheckSuccess call and then waits a frame.
        for (var iteration = 0; !checkReady; iteration++)
        {
            OnCheckSuccess(iteration, ref success, out checkReady, ref achievements);
            yield return null;
        }

        // This sound marks progress short of full success. On success, GameOver plays the
        // completion clip instead.
        if (achievements > AchievementsReady && !success)
        {
            _audioSource.PlayOneShot(_achievementClip);
        }

        AchievementsReady = achievements;

        // Finished is checked again because Update may have failed the mission while this
        // coroutine was waiting.
        if (success && !Finished)
        {
            GameOver(true);
        }

        _checkingSuccess = false;
    }

    protected virtual void OnGameOver(bool success){}

    protected void ShowText(string text, float delay = 0)
    {
        StartCoroutine(AnimateText(text, delay));
    }

    /// <summary>
    /// Sets the text, waits a frame, then raises both animators' animate flag for half a second. A
    /// zero delay skips the first wait.
    /// </summary>
    private IEnumerator AnimateText(string text, float delay)
    {
        if (delay != 0) yield return new WaitForSeconds(delay);
        InfoText.SetText(text);
        yield return null;
        InfoBorderAnimator.SetBool("animate", true);
        InfoTextAnimator.SetBool("animate", true);
        yield return new WaitForSeconds(0.5f);
        InfoBorderAnimator.SetBool("animate", false);
        InfoTextAnimator.SetBool("animate", false);
    }

    /// <summary>
    /// Clears the flags and jumps both animators to their Init state, so a banner hidden
    /// mid-animation starts fresh the next time.
    /// </summary>
    public void ResetText()
    {
        InfoBorderAnimator.SetBool("animate", false);
        InfoTextAnimator.SetBool("animate", false);
        InfoBorderAnimator.Play("Init");
        InfoTextAnimator.Play("Init");
    }

    private void GameOver(bool success)
    {
        // Set first, so Update and CheckSuccess stop acting before the subclass hook and the menus
        // run.
        Finished = true;
        OnGameOver(success);

        if (success)
        {
            gameMenu.ShowSuccess(DateTime.Now.Subtract(startTime));
            _audioSource.PlayOneShot(_completedClip);
            // Success is written to the career and saved under the user's name at once.
            UserSession.Instance.Career.CurrentMission.Passed = true;
            CareerStorageModel.SaveUserCareer(UserSession.Instance.Career, UserSession.Instance.Name);
        }
        else
        {
            // If rovers remain, the failure must have come from a broken collectable.
            gameMenu.ShowGameFail(GameHandler.Instance.HasRoversAvailable ? "You lost a box." : "You lost all your rovers.");
        }

    }

    public void ShowMenu()
    {
        gameMenu.ShowGameMenu(DateTime.Now.Subtract(startTime));
    }

}
