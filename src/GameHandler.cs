/*
 * Abstract base for the scene's game controller. It tracks numbered rover slots and the current
 * rover, and switches between building and driving. Init must run first: it finds the builder,
 * menu and rover builder, publishes the static Instance and selects slot 0. SetSlot is the central
 * switch: it clears nearby rovers while building, can save the old rover, resolves the new slot's
 * rover, then drives it or opens the builder. Update handles clicks on rovers while driving, moves
 * away from a broken rover and refreshes the building-area flags every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

public abstract class GameHandler : MonoBehaviour
{

    public static GameHandler Instance
    {
        get { return instance; }
    }
    public int CurrentSlot { get; private set; }
    public GameMode Mode { get; protected set; }
    protected GameObject buildingPlane;
    public BuilderHandler builderHandler;
    public MenuHandler menuHandler;
    protected RoverBuilder roverBuilder;
    /// <summary>
    /// Cache of each slot's rover; an entry can be null when no rover was found the last time that
    /// slot was resolved.
    /// </summary>
    protected Dictionary<int, CentralUnit> Rovers = new Dictionary<int, CentralUnit>();
    private static GameHandler instance;
    public bool HasRoversAvailable = true;
    public bool IsBuildingAreaFree { get; private set; }
    public bool IsCurrentRoverInBuildingArea { get; private set; }

    public const string RoverIdStringFormat = "planet{0}_mission{1}_slot{2}";

    private CentralUnit _currentRover;
    public CentralUnit CurrentRover
    {
        get { return _currentRover; }
        private set
        {
            _currentRover = value;
        }
    }

    public abstract string GetHandlerName();


    protected void Init()
    {
        // Because -1 matches no slot, the SetSlot(0) call below passes its change check.
        CurrentSlot = -1;
        this.buildingPlane = GameObject.FindGameObjectWithTag("buildingPlane");
        builderHandler = FindObjectOfType<BuilderHandler>();
        menuHandler = FindObjectOfType<MenuHandler>();
        roverBuilder = FindObjectOfType<RoverBuilder>();
        // Mode starts as Building only when a BuilderHandler exists in the scene.
        Mode = builderHandler != null ? GameMode.Building : GameMode.Driving;
        instance = this;
        SetSlot(0);
    }

    public CentralUnit GetRoverByConnectionId(string id)
    {
        // Skips destroyed and broken rovers, so a part linked to a broken rover counts as unowned.
        return Rovers.Values.FirstOrDefault(r => r != null && !r.Broken && r.ConnectionUid == id);
    }

    public void SetSlot(int slot, bool savePrevious = false)
    {
        if (slot != CurrentSlot)
        {
            if (Mode == GameMode.Building)
            {
                // Remove parts
                this.roverBuilder.RemoveRoversNearBy();
            }
            // GetRoverId still reads the old CurrentSlot here, so the rover is saved under the
            // previous slot's id.
            if (savePrevious)
            {
                // save current rover
                StorageModel.SaveRover(UserSession.Instance.Name, GetRoverId(), GameHandler.Instance.CurrentRover);
            }

            // Subclasses get both slots before CurrentSlot is updated.
            OnSettingSlot(CurrentSlot, slot);
            CurrentSlot = slot;
            SetCurrentRover();
            // A found rover is driven when the mode is Building, and an empty slot calls Build. A
            // rover found while already driving leaves the mode as it is.
            if (CurrentRover != null && Mode == GameMode.Building)
            {
                Drive();
            }
            else if (CurrentRover == null)
            {
                Build();
            }
            this.menuHandler.SetSlotSelection(slot);
        }
    }

    /// <summary>
    /// Sets both flags. The area is not free when it holds parts of another
    /// rover that is not broken, and the flags are false and true when there is no current rover.
    /// </summary>
    private void UpdateBuildingAreaFlags()
    {
        var inBuildingArea = false;
        var isBuildingAreaFree = true;
        if (CurrentRover != null)
        {
            var roverParts = CurrentRover.FindConnections();
            var colliders = Physics.OverlapBox(this.roverBuilder.BuildingBounds.center, this.roverBuilder.BuildingBounds.extents, Quaternion.identity);
            foreach (var hit in colliders)
            {
                var part = hit.GetComponentInParent<BasePart>();
                if (part != null && part.IsActive)
                {
                    // Parts of rovers that are broken or not found change neither flag.
                    if (roverParts.Contains(part))
                        inBuildingArea = true;
                    else if (GetRoverByConnectionId(part.ConnectedCU) != null)
                        isBuildingAreaFree = false;
                }
            }
        }
        IsCurrentRoverInBuildingArea = inBuildingArea;
        IsBuildingAreaFree = isBuildingAreaFree;
    }

    protected virtual void OnSettingSlot(int oldSlot, int newSlot)
    {

    }

    public void SetCurrentRover()
    {
        var rovers = FindObjectsOfType<CentralUnit>();
        // A rover in the scene with the matching slot takes precedence; otherwise the cached one
        // is used. The result, even null, is written back to the cache.
        CurrentRover = rovers.FirstOrDefault(u => u.Slot == CurrentSlot);
        if (CurrentRover == null && Rovers.ContainsKey(CurrentSlot))
            CurrentRover = Rovers[CurrentSlot];
        Rovers[CurrentSlot] = CurrentRover;
    }

    public virtual string GetRoverId()
    {
        // Fills the format with the current mission's planet, its mission number and the slot;
        // mission 5 in slot 1, for example, ends in _mission5_slot1.
        return string.Format(RoverIdStringFormat, UserSession.Instance.Career.CurrentMission.Planet, UserSession.Instance.Career.CurrentMission.MissionNumber, CurrentSlot);
    }

    protected IEnumerator LoadRoverAsync(Action callback = null)
    {
        roverBuilder.RemoveRoversNearBy();
        // Yields one frame between removing nearby rovers and loading the stored one.
        yield return null;
        this.roverBuilder.LoadRoverFromStorage(this, GetRoverId(), callback);
    }

    protected void Update()
    {
        if (Input.GetMouseButtonUp(0) && Mode == GameMode.Driving)
        {
            Vector3 hitPoint = Vector3.zero;
            var car = ObjectFinder.GetObject<CentralUnit>(Input.mousePosition, ref hitPoint);
            if (car != null)
            {
                car.ConnectParts();
                SetSlot(car.Slot);
            }
        }

        if (CurrentRover != null && CurrentRover.Broken)
        {
            var oldSlot = CurrentSlot;
            var thereIsHealthy = false;
            // Checks slots 0 to 2 in order and moves to the first one that is uncached, empty or
            // not broken. The broken slot is then disabled in the menu.
            for (int i = 0; i < 3; i++)
            {
                if (!Rovers.ContainsKey(i) || Rovers[i] == null || !Rovers[i].Broken)
                {
                    SetSlot(i);
                    thereIsHealthy = true;
                    break;
                }
            }
            this.menuHandler.SetSlotEnabled(oldSlot, false, true);
            // Is false when all three slots hold broken rovers; the current slot then stays on the
            // broken rover.
            this.HasRoversAvailable = thereIsHealthy;
        }

        UpdateBuildingAreaFlags();
    }

    public virtual void Drive()
    {
        Mode = GameMode.Driving;
        if (builderHandler != null)
        {
            builderHandler.UnSelectAll();
            builderHandler.CheckColoring();
            builderHandler.gameObject.SetActive(false);
        }
        var bodies = FindObjectsOfType<Rigidbody>();
        foreach (var body in bodies)
        {
            var part = body.gameObject.GetComponent<BasePart>();
            // Only active parts become non-kinematic; other bodies keep their state.
            if (part != null && part.IsActive)
                body.isKinematic = false;
        }
        // Requires a current rover; SetSlot calls Drive only when one was found.
        CurrentRover.ConnectParts(parts =>
        {
            foreach (var part in parts)
            {
                part.BuildingMode = false;
            }
        });
        // SlowDown sets drag to 5 on every rigidbody, waits two seconds, then sets it back to 0,
        // skipping bodies destroyed in the meantime.
        StartCoroutine(SlowDown());
        menuHandler.CheckMenus();
    }

    public void CopyFromGallery(string roverName, Action callback=null)
    {
        if (Mode == GameMode.Building)
        {
            roverBuilder.LoadRoverFromGallery(this, roverName, () =>
            {
                SetCurrentRover();
                if(callback!=null)
                    callback();
            });
        }
    }

    IEnumerator SlowDown()
    {
        var bodies = FindObjectsOfType<Rigidbody>();
        foreach (var r in bodies)
        {
            r.drag = 5;
        }

        yield return new WaitForSeconds(2);
        foreach (var r in bodies)
        {
            if (r != null)
            {
                r.drag = 0;
            }
        }
    }

    public virtual void Build()
    {
        // Without a BuilderHandler, Build does nothing and the mode does not change.
        if (builderHandler != null)
        {
            builderHandler.ClearHistory();
            builderHandler.gameObject.SetActive(true);
            Mode = GameMode.Building;
            buildingPlane.SetActive(true);
            menuHandler.CheckMenus();
            // After the stored rover loads, the slot is resolved again and its JSON becomes the
            // first history entry after ClearHistory above.
            StartCoroutine(LoadRoverAsync(() =>
            {
                SetCurrentRover();
                var roverJson = StorageModel.GetRoverJson(CurrentRover);
                builderHandler.AddRoverToHistory(roverJson);
            }));
        }
    }

    public List<BasePart> GetSelectedParts<T>() where T : BasePart
    {
        // Filters by T but returns the list as base parts; requires a current rover.
        return CurrentRover.FindConnections().Where(p => p.IsSelected && p is T).ToList();
    }

    public enum GameMode
    {
        Driving, Building
    }
}
