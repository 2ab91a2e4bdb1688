/*
 * Keeps the building and driving UI in step with the game. Mode picks which building canvas is
 * open, and CheckMenus waits one frame before setting canvases, the builder and the slot toggles
 * from Mode and the game's building or driving mode. Update shows building buttons only for
 * matching selections and, while driving, disables rover slots when the current rover sits in the
 * garage building area. Button handlers forward to the builder, the game handler or the mirror
 * builder, and most then call CheckMenus. Escape returns any building sub-menu to Build and
 * restores the ambient volume after the tutorial.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;

public class MenuHandler : MonoBehaviour
{
    public BuilderHandler builder;
    public MirrorBuilder mirror;
    public GameHandler game;
    public Canvas BuildingMenu, DrivingMenu, RoverGalleryMenu, PartsMenu, TutorialCanvas;
    public AudioSource AmbientSound;
    public Button DeleteButton, FlipTireBtn, OptionsButton, GarageBtn, UndoBtn, CreateRoverBtn, CancelCreatingRoverBtn;
    public InputField NewRoverNameField;
    /// <summary>
    /// Last area state seen, so the slot toggles are rewritten only when it changes.
    /// </summary>
    private bool _isCurrentRoverInArea;
    public SlotSelectorToggle[] slots;
    public MenuMode Mode;

    public enum MenuMode
    {
        Build,
        RoverGallery,
        Parts,
        Tutorial,
        None
    }

    void Start()
    {
        CheckMenus();
    }

    void Update()
    {
        if (BuildingMenu.isActiveAndEnabled)
        {
            DeleteButton.gameObject.SetActive(builder.HasSelections);
            // The options button shows for rotary, hydraulic or steering selections, and the flip
            // button for rotary or bearing selections.
            OptionsButton.gameObject.SetActive(builder.HasRotarySelections || builder.HasHydraulicSelections || builder.HasSteeringSelections);
            FlipTireBtn.gameObject.SetActive(builder.HasRotarySelections || builder.HasBearingSelections);
            UndoBtn.gameObject.SetActive(builder.HasHistory);
        }
        else if (!RoverGalleryMenu.isActiveAndEnabled && DrivingMenu.isActiveAndEnabled && game.CurrentRover != null)
        {
            var buildingAreaFree = game.IsBuildingAreaFree;
            // Outside career play there is only the garage, so the rover always counts as in the
            // garage.
            var isInGarage = !(game is CareerBuilding) || (game as CareerBuilding).IsInGarage;
            var currentRoverInArea = game.IsCurrentRoverInBuildingArea && isInGarage;
            GarageBtn.gameObject.SetActive(currentRoverInArea && buildingAreaFree && isInGarage);
            // Slots are disabled while the rover is in the building area. SetSlotEnabled keeps
            // broken slots disabled either way.
            if (currentRoverInArea != _isCurrentRoverInArea)
            {
                for (var i = 0; i < slots.Length; i++)
                {
                    SetSlotEnabled(i, !currentRoverInArea);
                }
            }
            _isCurrentRoverInArea = currentRoverInArea;
        }

        if (Input.GetKeyDown(KeyCode.Escape) && game.Mode == GameHandler.GameMode.Building && Mode != MenuMode.Build)
        {
            if (Mode == MenuMode.Tutorial)
                StartCoroutine(ChangeAmbientVolume(1.0f));
            Mode = MenuMode.Build;
            CheckMenus();
        }
    }

    public void CheckMenus()
    {
        StartCoroutine(DoCheckMenus());
    }

    /// <summary>
    /// Runs a frame after the call, so it applies Mode and the game mode as they stand then.
    /// </summary>
    private IEnumerator DoCheckMenus()
    {
        yield return null;
        if (game.Mode == GameHandler.GameMode.Building)
        {
            // OnBack is called whenever Mode is not Parts, including when the parts menu was not
            // open.
            if(Mode != MenuMode.Parts)
                GetComponent<PartsMenu>().OnBack();

            BuildingMenu.gameObject.SetActive(Mode == MenuMode.Build);
            builder.gameObject.SetActive(Mode == MenuMode.Build);
            RoverGalleryMenu.gameObject.SetActive(Mode == MenuMode.RoverGallery);
            DrivingMenu.gameObject.SetActive(false);
            PartsMenu.gameObject.SetActive(Mode == MenuMode.Parts);
            TutorialCanvas.gameObject.SetActive(Mode == MenuMode.Tutorial);

            // Slots can be changed only from the main build view. All of them are then re-enabled,
            // lifting the area lock set while driving, except broken ones.
            foreach (var slot in slots)
            {
                slot.GetComponent<Toggle>().interactable = Mode == MenuMode.Build;
            }
            for (var i = 0; i < slots.Length; i++)
            {
                SetSlotEnabled(i, true);
            }
            // Reset so that the next driving frame rewrites the slots if the rover is in the area.
            _isCurrentRoverInArea = false;
        }
        else
        {
            PartsMenu.gameObject.SetActive(false);
            BuildingMenu.gameObject.SetActive(false);
            builder.gameObject.SetActive(false);
            RoverGalleryMenu.gameObject.SetActive(false);
            // In driving mode every slot is clickable, and only Mode None hides the driving menu.
            DrivingMenu.gameObject.SetActive(Mode != MenuMode.None);
            TutorialCanvas.gameObject.SetActive(false);

            foreach (var slot in slots)
            {
                slot.GetComponent<Toggle>().interactable = true;
            }
        }
    }

    private bool isBaseGridBuilder(BuilderHandler.BuilderType type)
    {
        return type == BuilderHandler.BuilderType.Beam || type == BuilderHandler.BuilderType.Link || type == BuilderHandler.BuilderType.Rod;
    }

    #region Button actions

    public void Play()
    {
        game.Drive();
        CheckMenus();
    }

    public void ReturnGarage()
    {
        // The current rover is removed before LeaveRover returns to build mode.
        game.CurrentRover.Remove();
        LeaveRover();
    }

    public void LeaveRover()
    {
        game.Build();
        CheckMenus();
    }

    public void Remove()
    {
        builder.RemoveSelected();
    }

    public void ClearAll()
    {
        builder.Builder.RemoveRoversNearBy(new BasePart[] { game.CurrentRover });
        builder.SaveAndAddRoverToHistory();
    }

    /// <summary>
    /// Each Add method hands the builder's matching create method to a new draggable object as its
    /// callback.
    /// </summary>
    public void AddBearing()
    {
        GenerateDraggableObject("Bearing", builder.CreateBearing, DraggableObject.DraggableTypes.Bearing);
    }

    public void AddTire()
    {
        GenerateDraggableObject("Tire", builder.CreateTire, DraggableObject.DraggableTypes.Tire);
    }

    public void AddMotor()
    {
        GenerateDraggableObject("Motor", builder.CreateMotor, DraggableObject.DraggableTypes.Motor);
    }

    public void AddSteering()
    {
        GenerateDraggableObject("Steering", builder.CreateSteering, DraggableObject.DraggableTypes.Steering);
    }

    public void AddRotor()
    {
        GenerateDraggableObject("Rotor", builder.CreateRotor, DraggableObject.DraggableTypes.Rotor);
    }

    public void FlipTire()
    {
        builder.FlipSelectedParts();
    }

    public void Undo()
    {
        builder.Undo();
    }

    public void BackToBuilding()
    {
        Mode = MenuMode.Build;
        CheckMenus();
    }

    public void OpenPartsMenu()
    {
        Mode = MenuMode.Parts;
        CheckMenus();
        GetComponent<PartsMenu>().CheckUI();
    }

    #endregion Button actions

    public void Save()
    {
        builder.Builder.SaveAsync(GameHandler.Instance.GetRoverId(), 0f, null);
    }

    public void MirrorXChanged(bool value)
    {
        MirrorValueChanged(value, MirrorBuilder.MirrorTypes.X);
    }

    public void MirrorYChanged(bool value)
    {
        MirrorValueChanged(value, MirrorBuilder.MirrorTypes.Y);
    }

    public void MirrorZChanged(bool value)
    {
        MirrorValueChanged(value, MirrorBuilder.MirrorTypes.Z);
    }

    /// <summary>
    /// Turning a toggle on selects its axis. Turning one off clears mirroring only if that axis is
    /// still current. For example, with Y selected, X turning off leaves Y in place.
    /// </summary>
    private void MirrorValueChanged(bool value, MirrorBuilder.MirrorTypes type)
    {
        if (value)
        {
            mirror.MirrorType = type;
        }
        else if (mirror.MirrorType == type)
        {
            mirror.MirrorType = MirrorBuilder.MirrorTypes.None;
        }
    }

    public void OpenMainMenu()
    {
        SceneManager.LoadSceneAsync("mainMenuScene");
    }

    /// <summary>
    /// Maps index 0 to 4 to beam, link, spring, hydraulic and rod for both the builder and the
    /// mirror, and resets their current index to 0 for every type except spring. Any other value
    /// changes nothing.
    /// </summary>
    public void BuildModeChanged(int mode)
    {
        switch(mode)
        {
            case 0:
                builder.CurrentState = BuilderHandler.BuilderType.Beam;
                mirror.BuildType = BuilderHandler.BuilderType.Beam;
                builder.Builder.BeamBuilder.CurrentIndex = 0;
                mirror.BeamBuilder.CurrentIndex = 0;
                break;
            case 1:
                builder.CurrentState = BuilderHandler.BuilderType.Link;
                mirror.BuildType = BuilderHandler.BuilderType.Link;
                builder.Builder.LinkBuilder.CurrentIndex = 0;
                mirror.LinkBuilder.CurrentIndex = 0;
                break;
            case 2:
                builder.CurrentState = BuilderHandler.BuilderType.Spring;
                mirror.BuildType = BuilderHandler.BuilderType.Spring;
                break;
            case 3:
                builder.CurrentState = BuilderHandler.BuilderType.Hydraulic;
                mirror.BuildType = BuilderHandler.BuilderType.Hydraulic;
                builder.Builder.HydraulicBuilder.CurrentIndex = 0;
                mirror.HydraulicBuilder.CurrentIndex = 0;
                break;
            case 4:
                builder.CurrentState = BuilderHandler.BuilderType.Rod;
                mirror.BuildType = BuilderHandler.BuilderType.Rod;
                builder.Builder.RodBuilder.CurrentIndex = 0;
                mirror.RodBuilder.CurrentIndex = 0;
                break;
        }
    }

    /// <summary>
    /// Creates a new object named draggable on each call, adding the model before the callback and
    /// type are set.
    /// </summary>
    public void GenerateDraggableObject(string prefabName, System.Action<Vector3, Vector3, int> buildCallback, DraggableObject.DraggableTypes type = DraggableObject.DraggableTypes.Undefined)
    {
        var draggableGameObject = new GameObject("draggable");
        var draggableScript = draggableGameObject.AddComponent<DraggableObject>();
        draggableScript.AddModel(prefabName);
        draggableScript.BuildCallback = buildCallback;
        draggableScript.DraggableType = type;
    }

    /// <summary>
    /// The value is ignored. The selected slot is read a frame later in CheckSlot.
    /// </summary>
    public void SlotChanged(bool value)
    {
        StartCoroutine(CheckSlot());
    }

    public void ShowTutorial()
    {
        Mode = MenuMode.Tutorial;
        CheckMenus();
        StartCoroutine(ChangeAmbientVolume(0.0f));
    }

    public void CloseTutorial()
    {
        Mode = MenuMode.Build;
        CheckMenus();
        StartCoroutine(ChangeAmbientVolume(1.0f));
    }

    /// <summary>
    /// Uses unscaled time, so the fade still runs while timeScale is 0, and it ends exactly on the
    /// target. For example, fading from 1 to 0, the volume at t = 0.1 s is 0.8.
    /// </summary>
    private IEnumerator ChangeAmbientVolume(float volume)
    {
        var startVol = AmbientSound.volume;
        for (var t = 0.0f; t < 0.5f; t += Time.unscaledDeltaTime)
        {
            AmbientSound.volume = Mathf.Lerp(startVol, volume, t * 2);
            yield return null;
        }
        AmbientSound.volume = volume;
    }

    private IEnumerator CheckSlot()
    {
        yield return null;
        var selection = slots.FirstOrDefault(t => t.IsSelected);
        GameHandler.Instance.SetSlot(selection.Slot, false);
    }

    public void ShowRoverGallery()
    {
        Mode = MenuMode.RoverGallery;
        // Gallery items are rebuilt every time before the menu is shown.
        RoverGalleryMenu.GetComponent<RoverGalleryMenu>().CreateItems();
        CheckMenus();
    }

    public void SetSlotSelection(int slot)
    {
        // Ignores slot numbers past the end of the array. Setting isOn through the property fires
        // the toggle's onValueChanged.
        if (slots != null && slots.Count() > slot && slots[slot].toggle != null)
            slots[slot].toggle.isOn = true;

    }

    /// <summary>
    /// Broken is sticky: once a call marks a slot broken, later calls cannot enable it. Enabled
    /// slots are drawn white and disabled ones at half alpha.
    /// </summary>
    public void SetSlotEnabled(int slot, bool value, bool broken = false)
    {
        if (slots != null && slots.Count() > slot && slots[slot].toggle != null)
        {
            if (broken)
            {
                slots[slot].Broken = true;
            }
            slots[slot].toggle.enabled = !slots[slot].Broken && value;
            slots[slot].SetColor(slots[slot].toggle.enabled ? Color.white : new Color(1, 1, 1, 0.5f));
        }
    }
}
