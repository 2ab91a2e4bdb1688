/*
 * Runs career play, in which a garage world for building rovers and a mission scene share one
 * running scene. Start fades out any menu music and runs DoInit. DoInit freezes time, lists every
 * non-rover object as garage, loads the mission scene additively, then lists the new objects as
 * mission and hides them. SwitchWorld flips between the worlds by activating one object list and
 * deactivating the other, and it sorts rover parts into garage or mission groups using the
 * teleport box and each part's IsActive flag. Update shows the teleport button when the current
 * rover is inside the box, fades the mission music, and syncs the building-area plane.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unit;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CareerBuilding : GameHandler
{
    /// <summary>
    /// Box around the teleport pad, made taller in DoInit. Rovers inside it cross between worlds
    /// when teleporting.
    /// </summary>
    private Bounds teleportBounds;
    public GameObject teleport;
    public Button TeleportBtn;
    public BuildingAreaPlane BuildingAreaPlane;
    /// <summary>
    /// Object lists captured before and after the mission scene loads. They decide which objects
    /// each world toggles.
    /// </summary>
    private List<GameObject> missionList, garageList;
    private List<BasePart> garageRoversList, missionRoversList;
    public SceneLoaderCanvas LoaderCanvas;
    public string missionName;
    public BaseMission Mission;
    public bool IsInGarage = true;
    private AudioSource _backgroundMusicSource, _effectsSource;
    private AudioClip _teleportClip;
    /// <summary>
    /// Target for the music fade in Update: true fades toward 0.6, false fades toward silence.
    /// </summary>
    private bool _playBackgroundMusic;

    void Start()
    {
        var musicObj = GameObject.Find("MenuMusic");
        if (musicObj != null)
        {
            var musicSource = musicObj.GetComponent<AudioSource>();
            StartCoroutine(ChangeVolume(musicSource));
        }
        Mode = GameMode.Building;
        Init();

        StartCoroutine(DoInit());
    }

    /// <summary>
    /// Fades the source to silence over half a second, stops it, then restores the old volume so a
    /// later Play starts at its usual level. For example, starting at 0.8, the volume at t = 0.25
    /// is 0.4. Because it steps by Time.deltaTime, the fade stalls while DoInit holds timeScale at
    /// 0.
    /// </summary>
    private IEnumerator ChangeVolume(AudioSource source)
    {
        float vol = source.volume;
        for (var t = 0.0f; t < 0.5f; t += Time.deltaTime)
        {
            source.volume = Mathf.Lerp(vol, 0, t * 2);
            yield return null;
        }
        source.Stop();
        source.volume = vol;
    }

    public IEnumerator DoInit()
    {
        // The menu stays hidden and time stays frozen while the mission scene loads.
        menuHandler.gameObject.SetActive(false);
        Time.timeScale = 0;
        // Must run before the additive load, so only objects of the garage scene are listed.
        CreateGarageList();

        var operation = SceneManager.LoadSceneAsync(UserSession.Instance.Career.CurrentMission.SceneName, LoadSceneMode.Additive);
        while (!operation.isDone)
        {
            LoaderCanvas.SetProgress(operation.progress);
            yield return null;
        }

        Mission = FindObjectOfType<BaseMission>();
        // Runs after the load, so every non-fixed, non-rover object not already in the garage list
        // counts as mission content.
        CreateMissionList();

        teleportBounds = teleport.GetComponent<BoxCollider>().bounds;
        // Keeps the collider's footprint (extents times two is its full width) but gives it a
        // height of 12 units centred on the collider, reaching 6 above and 6 below.
        teleportBounds = new Bounds(teleportBounds.center, new Vector3(teleportBounds.extents.x * 2f, 12, teleportBounds.extents.z * 2f));

        // Starts in the garage with mission objects turned off. missionRoversList is still null
        // here, so only scene objects change, and the mission banner is reset.
        SetMissionEnabled(false);
        _effectsSource = gameObject.AddComponent<AudioSource>();
        _backgroundMusicSource = gameObject.AddComponent<AudioSource>();
        _backgroundMusicSource.volume = 0;
        _backgroundMusicSource.loop = true;
        _backgroundMusicSource.playOnAwake = false;
        // The clip name ends with the planet's enum value as an integer. For example, value 2
        // loads Sounds/mission_background2.
        _backgroundMusicSource.clip = Resources.Load<AudioClip>("Sounds/mission_background" + (int)UserSession.Instance.Career.CurrentMission.Planet);
        _teleportClip = Resources.Load<AudioClip>("Sounds/teleport");

        yield return null;
        Time.timeScale = 1;
        LoaderCanvas.gameObject.SetActive(false);
        // The loader stays hidden when the garage world is shown again.
        garageList.Remove(LoaderCanvas.gameObject);
        menuHandler.gameObject.SetActive(true);
    }

    public override string GetHandlerName()
    {
        return missionName;
    }

    // Do not disable or destroy these objects in mission or garage world
    private bool IsFixedObject(GameObject obj)
    {
        // Only the object carrying the camera or mission component counts as fixed. Its children
        // are checked on their own.
        if (obj.GetComponent<Camera>() != null)
        {
            return true;
        }

        if (obj.tag == "GameController")
        {
            return true;
        }

        if (obj.GetComponent<BaseMission>() != null)
        {
            return true;
        }

        return false;
    }

    // Every gameObject except fixed objects and rovers
    private void CreateGarageList()
    {
        // FindObjectsOfType does not return inactive objects, so anything already disabled is left
        // out of the list.
        garageList = new List<GameObject>();
        var allGameObjects = FindObjectsOfType<GameObject>().ToList();
        foreach (var obj in allGameObjects)
        {
            if (IsFixedObject(obj)) continue;
            
            // GetComponentInParent checks the object and its ancestors, so every child of a rover
            // part is excluded too.
            if (obj.GetComponentInParent<BasePart>() == null)
            {
                garageList.Add(obj);
            }
        }
    }

    // Every gameObject not in the garage list, except fixed objects and rovers
    private void CreateMissionList()
    {
        missionList = new List<GameObject>();
        var allGameObjects = FindObjectsOfType<GameObject>().ToList();
        foreach (var obj in allGameObjects)
        {
            if (IsFixedObject(obj)) continue;
            
            // An object found in both passes counts only as garage, because the garage list was
            // built first.
            if (obj.GetComponentInParent<BasePart>() == null && !garageList.Contains(obj))
            {
                missionList.Add(obj);
            }
        }
    }

    void Update()
    {
        base.Update();

        // Return triggers the teleport from either world. SwitchWorld picks the direction from
        // IsInGarage.
        if (CurrentRover != null && teleportBounds.Contains(CurrentRover.transform.position))
        {

            TeleportBtn.gameObject.SetActive(true);
            if (Input.GetKeyDown(KeyCode.Return))
            {
                SwitchWorld(true);
            }
        }
        else
        {
            TeleportBtn.gameObject.SetActive(false);
        }

        if (_backgroundMusicSource != null)
        {
            // Each frame closes a share of the gap equal to twice the frame time. At 60 fps that
            // is about 3.3 percent per frame toward 0.6 or 0.
            _backgroundMusicSource.volume = Mathf.Lerp(_backgroundMusicSource.volume, _playBackgroundMusic ? 0.6f : 0, Time.deltaTime * 2);
            // When fading in from silence, the first step already passes 0.01 (0.6 × 0.033 ≈ 0.02
            // at 60 fps), so playback restarts that same frame.
            if (_backgroundMusicSource.volume < 0.01f)
            {
                _backgroundMusicSource.Stop();
            }
            else if (!_backgroundMusicSource.isPlaying)
            {
                _backgroundMusicSource.Play();
            }
        }

        // The plane shows only in building mode inside the garage, and its Enabled state follows
        // whether the building area is free.
        BuildingAreaPlane.Enabled = IsBuildingAreaFree;
        BuildingAreaPlane.gameObject.SetActive(Mode == GameMode.Building && IsInGarage);

    }

    /// <summary>
    /// Leaving the mission for build mode first switches back to the garage without teleporting,
    /// and only then does the base class set up building.
    /// </summary>
    public override void Build()
    {
        if (!IsInGarage)
        {
            SwitchWorld(false);
        }
        base.Build();
    }

    /// <summary>
    /// IsActive marks a rover in the world currently shown. The world switches when the chosen
    /// slot's rover lives in the other world, or, from the mission, when the slot is empty.
    /// </summary>
    protected override void OnSettingSlot(int oldSlot, int newSlot)
    {
        if (!IsInGarage)
        {
            // Rover in new slot is missing or in the garage
            if (!Rovers.ContainsKey(newSlot) || Rovers[newSlot] == null || !Rovers[newSlot].IsActive)
            {
                SwitchWorld(false);

            }
        }
        else if (IsInGarage)
        {
            // Rover in new slot is in the mission
            if (Rovers.ContainsKey(newSlot) && Rovers[newSlot] != null && !Rovers[newSlot].IsActive)
            {
                SwitchWorld(false);

            }
        }

    }

    /// <summary>
    /// Parts are sorted before IsInGarage flips, because SetPartWorld reads it as the world being
    /// left. Without teleport, every part keeps its world. With teleport, rovers inside the box
    /// cross over. For example, in the garage, an active part inside the box goes to
    /// missionRoversList and is shown as the mission is enabled.
    /// </summary>
    public void SwitchWorld(bool teleport)  // Teleporting means that rovers teleport between worlds 
    {
        CreateRoverWorldLists(teleport);

        if (IsInGarage)
        {
            IsInGarage = false;
            SetGarageEnabled(false);
            SetMissionEnabled(true);
            _playBackgroundMusic = true;
        }
        else
        {
            IsInGarage = true;
            SetGarageEnabled(true);
            SetMissionEnabled(false);
            _playBackgroundMusic = false;
        }

        if (teleport)
        {
            _effectsSource.PlayOneShot(_teleportClip);
        }
    }

    /// <summary>
    /// Whole rovers are placed by the position of their central unit, so all parts from
    /// FindConnections move together even if some lie outside the box. Leftover parts are placed by
    /// their own position. The true argument also returns inactive parts.
    /// </summary>
    private void CreateRoverWorldLists(bool teleport)
    {
        var addedParts = new HashSet<BasePart>();
        garageRoversList = new List<BasePart>();
        missionRoversList = new List<BasePart>();
        var centrals = RoverBuilder.RoversRoot.GetComponentsInChildren<CentralUnit>(true);
        foreach (var central in centrals)
        {
            var isInBounds = teleportBounds.Contains(central.transform.position) && teleport;

            // rover parts
            var parts = central.FindConnections();
            foreach (var part in parts)
            {
                SetPartWorld(part, garageRoversList, missionRoversList, isInBounds);
                addedParts.Add(part);
            }
        }

        // Parts not connected to any central unit
        var allParts = RoverBuilder.RoversRoot.GetComponentsInChildren<BasePart>(true);
        foreach (var part in allParts)
        {
            if (!addedParts.Contains(part))
            {
                var isInBounds = teleportBounds.Contains(part.transform.position) && teleport;
                SetPartWorld(part, garageRoversList, missionRoversList, isInBounds);
            }
        }
    }

    /// <summary>
    /// Put simply, a part goes to the garage list when IsActive equals (IsInGarage != teleporting).
    /// </summary>
    private void SetPartWorld(BasePart part, List<BasePart> garageParts, List<BasePart> missionParts, bool teleporting)  // teleporting = teleport + inside teleport bounds
    {
        if ((IsInGarage && !teleporting && part.IsActive) || // Stay in garage from garage
            (!IsInGarage && teleporting && part.IsActive) || //  Teleport because player is moving rover in mission
            (!IsInGarage && !teleporting && !part.IsActive) || // Teleport back because player is outside rover
            (IsInGarage && teleporting && !part.IsActive)) // Stay in mission because of something else but player
        {
            garageParts.Add(part);
        }
        else
        {
            missionParts.Add(part);
        }
    }

    /// <summary>
    /// Deletes every active rover part on one side of the teleport box (inside when the flag is
    /// true), then has the builder recheck joints. FindObjectsOfType skips inactive parts.
    /// </summary>
    private void RemoveRovers(bool removeInsideTeleport)
    {
        var parts = FindObjectsOfType<BasePart>();
        foreach (var part in parts)
        {
            if (teleportBounds.Contains(part.transform.position) == removeInsideTeleport)
            {
                part.OnDeletedByUser();
                Destroy(part.gameObject);
            }
        }
        roverBuilder.CheckJoints();
    }

    /// <summary>
    /// The null checks allow calls before DoInit has built the lists and after listed objects were
    /// destroyed. The introduction coroutine runs on the mission object, which IsFixedObject keeps
    /// active.
    /// </summary>
    public void SetMissionEnabled(bool value)
    {
        if (missionList != null)
        {
            foreach (var obj in missionList)
            {
                if (obj != null)
                    obj.SetActive(value);
            }
        }

        if (missionRoversList != null)
        {
            foreach (var p in missionRoversList)
            {
                if (p != null)
                    p.SetActive(value);
            }
        }

        if (Mission != null && value)
        {
            Mission.StartCoroutine(Mission.IntroduceMission());
        }
        else if (Mission != null && !value)
        {
            Mission.ResetText();
        }
    }

    public void SetGarageEnabled(bool value)
    {
        if (garageList != null)
        {
            foreach (var obj in garageList)
            {
                if (obj != null)
                    obj.SetActive(value);
            }
        }

        if (garageRoversList != null)
        {
            foreach (var p in garageRoversList)
            {
                if (p != null)
                    p.SetActive(value);
            }
        }
        // CheckMenus applies the menus one frame later, after the switch.
        menuHandler.CheckMenus();
    }

}
