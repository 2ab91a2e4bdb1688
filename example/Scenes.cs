// The host's part: Unity would load a scene file for each scene name the scripts load; this project has
// none, so Scenes builds each scene's objects and inspector references when SceneManager.sceneLoaded is raised.
using System;
using System.Collections.Generic;
using TMPro;
using Unit;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// Register hooks Load onto SceneManager.sceneLoaded once, and Load picks a builder by the scene's
/// name. Each builder makes fresh GameObjects through the small helpers at the end (Obj, Make,
/// Canvas, Button and the rest) and wires their fields. Scenes keeps no state between loads besides
/// the registered flag, so every load of a known name builds a new set of objects.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Set by the first Register call so that a second call cannot subscribe Load again, which
    /// would build each scene's objects twice per load.
    /// </summary>
    static bool registered;

    /// <summary>
    /// Mission types that Load matches by name: a scene named "titanmission3" finds TitanMission3,
    /// because each type name is lowercased before the comparison.
    /// </summary>
    static readonly Type[] Missions =
    {
        typeof(Mission0), typeof(Mission1), typeof(Mission2), typeof(Mission3),
        typeof(Mission4), typeof(Mission5), typeof(Mission6), typeof(Mission7),
        typeof(TitanMission0), typeof(TitanMission1), typeof(TitanMission2), typeof(TitanMission3),
        typeof(TitanMission4), typeof(TitanMission5), typeof(TitanMission6), typeof(TitanMission7),
    };

    /// <summary>
    /// Must run before the first scene that needs building is loaded, since a handler added to
    /// sceneLoaded is not called for loads that already happened. Later calls return at once.
    /// </summary>
    public static void Register()
    {
        if (registered) return;
        registered = true;
        SceneManager.sceneLoaded += Load;
    }

    /// <summary>
    /// The load mode is not read, so an additive load of a known name builds that scene's objects
    /// too. A name that matches no case and no mission type builds nothing.
    /// </summary>
    static void Load(Scene scene, LoadSceneMode mode)
    {
        switch (scene.name)
        {
            case "mainMenuScene": MainMenuScene(); break;
            case "missionMenuScene": MissionMenuScene(); break;
            // The sandbox is only the shared garage with Sandbox as its game handler; the returned
            // MenuHandler is not needed here.
            case "sandbox": Garage<Sandbox>(); break;
            case "careerBuildingScene": CareerBuildingScene(); break;
            default:
                // Only the type name is lowercased, so the scene name must already be all lower
                // case: "mission5" finds Mission5, while "Mission5" finds nothing and mission
                // stays null.
                var mission = Array.Find(Missions, t => t.Name.ToLowerInvariant() == scene.name);
                if (mission != null) MissionScene(mission);
                break;
        }
    }

    // mainMenuScene: the player list and the sandbox, career and quit buttons' MainMenu, the Steam name and
    // the camera orbiting a showcase rover.
    static void MainMenuScene()
    {
        Make<SteamTest>("SteamTest");
        // Tagged so that Camera.main, which returns an enabled camera with this tag, finds it.
        var menuCamera = Obj("Main Camera");
        menuCamera.tag = "MainCamera";
        menuCamera.AddComponent<Camera>();
        menuCamera.transform.position = new Vector3(0, 3, 0);
        var rotator = menuCamera.AddComponent<CameraRotator>();
        // ShowcaseRover is an empty object at the origin, made here only to be the rotator's
        // target.
        rotator.CameraTarget = Obj("ShowcaseRover").transform;
        rotator.diameter = 8;
        rotator.speed = 0.1f;

        var menu = Obj("MainMenu");
        menu.AddComponent<Animator>();
        // The menu object is active, so AddComponent awakes MainMenu at once, before the
        // references below are set: its Awake cannot see them, and they are in place only once
        // this method returns.
        var mainMenu = menu.AddComponent<MainMenu>();
        mainMenu.usersContainer = Make<VerticalLayoutGroup>("Users", menu.transform);
        mainMenu.usersContainer.gameObject.AddComponent<ToggleGroup>();
        // Loads "prefabs/UserTemplate" from Resources; a missing asset leaves the field null
        // instead of failing here.
        mainMenu.userTemplate = Prefab("UserTemplate");
        // Created inactive under the menu, so it stays hidden and its components do not awake
        // until something activates it.
        mainMenu.RemovePlayerQuery = Obj("RemovePlayerQuery", menu.transform, false);
    }

    // missionMenuScene: the planets with their mission toggles, the selected mission's details and ground model.
    static void MissionMenuScene()
    {
        // As with MainMenu, the handler is awoken inside Make, before any of the fields below are
        // assigned.
        var handler = Make<MissionMenuHandler>("MissionMenu");
        handler.PlanetsLayout = Make<VerticalLayoutGroup>("Planets", handler.transform);
        handler.PlanetsLayout.gameObject.AddComponent<ToggleGroup>();
        handler.PlanetTemplate = Prefab("PlanetTemplate");
        handler.PlayerInfo = Obj("PlayerInfo", handler.transform);
        // These two texts are not stored in any field; they exist only as named children of
        // PlayerInfo.
        Make<TextMeshProUGUI>("PlayerName", handler.PlayerInfo.transform);
        Make<TextMeshProUGUI>("MissionsCompleted", handler.PlayerInfo.transform);
        handler.MissionName = Make<TextMeshProUGUI>("MissionName", handler.transform);
        handler.MissionObjective = Make<TextMeshProUGUI>("MissionObjective", handler.transform);
        handler.MissionRankImage = Make<Image>("MissionRankImage", handler.transform);
        handler.PassedText = Obj("PassedText", handler.transform);
        handler.AudioSource = handler.gameObject.AddComponent<AudioSource>();
        // The clip comes from Resources "Sounds/button" and is null if that asset is missing; it
        // plays through the AudioSource on the handler's own object.
        handler.ButtonSound = Resources.Load<AudioClip>("Sounds/button");
        // PlanetModel is a separate root object, not a child of the menu, with nothing on it but
        // its Transform.
        handler.PlanetTransform = Obj("PlanetModel").transform;
    }

    // sandbox (and the garage of careerBuildingScene): the game handler with the builders, the menus, the building plane and the camera.
    static MenuHandler Garage<T>() where T : GameHandler
    {
        // Shared by sandbox and careerBuildingScene: T is the game handler added to GameController
        // and stored in menu.game, and the returned MenuHandler is how CareerBuildingScene reaches
        // it.
        var controller = Obj("GameController");
        controller.tag = "GameController";
        // Added first, so the game handler is awoken before any builder on the same object.
        var game = controller.AddComponent<T>();
        // Bounds takes a centre and a full size, so this box is centred on the origin and reaches
        // 5 units each way: x, y and z all run from -5 to 5.
        controller.AddComponent<RoverBuilder>().BuildingBounds = new Bounds(Vector3.zero, new Vector3(10, 10, 10));
        // Each builder that takes a list gets a one-element list holding its prefab, null if the
        // asset is missing.
        controller.AddComponent<BeamBuilder>().Prefabs = new List<GameObject> { Prefab("Beam") };
        controller.AddComponent<RodBuilder>().Prefabs = new List<GameObject> { Prefab("Rod") };
        controller.AddComponent<LinkBuilder>().Prefabs = new List<GameObject> { Prefab("Link") };
        controller.AddComponent<SpringBuilder>().SpringPrefab = Prefab("Spring");
        controller.AddComponent<HydraulicBuilder>().HydraulicPrefab = Prefab("Hydraulic");
        controller.AddComponent<BearingBuilder>();
        controller.AddComponent<TireBuilder>();
        controller.AddComponent<MotorBuilder>();
        controller.AddComponent<SteeringBuilder>();
        controller.AddComponent<RotorBuilder>();
        // Kept so that the MenuHandler below gets this same MirrorBuilder.
        var mirror = controller.AddComponent<MirrorBuilder>();
        var sounds = controller.AddComponent<RoverSoundEffects>();
        sounds.MotorClip = Resources.Load<AudioClip>("Sounds/motor");
        sounds.HydraulicClip = Resources.Load<AudioClip>("Sounds/hydraulic");

        var mainCamera = Obj("Main Camera");
        mainCamera.tag = "MainCamera";
        mainCamera.AddComponent<Camera>();
        // camera, in lower case, is a separate type from the UnityEngine.Camera added just above,
        // so the object carries both.
        mainCamera.AddComponent<camera>();
        mainCamera.AddComponent<FogVolumeRenderer>();
        mainCamera.AddComponent<VolumetricLightRenderer>();
        mainCamera.AddComponent<FogVolumeOptimizer>();

        // The garage: a blank placeholder whose bounds LightHandler reads, its volumetric light and a flickering lamp.
        var garage = Make<MeshRenderer>("Garage");
        // Scaled to 30 by 10 by 30 about the origin: three times the RoverBuilder bounds across,
        // the same height.
        garage.transform.localScale = new Vector3(30, 10, 30);
        var lightHandler = Make<LightHandler>("LightHandler");
        lightHandler.Garage = garage;
        lightHandler.Camera = mainCamera.transform;
        lightHandler.Light = Spot("GarageLight", new Vector3(0, 8, 0));
        // Spot returns the VolumetricLight; a tag set through it lands on the light's GameObject.
        lightHandler.Light.tag = "garageDirectionalLight";
        var lamp = Make<Light>("Lamp");
        lamp.gameObject.AddComponent<MeshRenderer>();
        // The flicker script and the light share one object, so myLight is that object's own
        // Light.
        lamp.gameObject.AddComponent<FlickingLight>().myLight = lamp;
        // Made inactive so that the list is set before Awake reads it, as in a scene file.
        var lamps = Obj("GarageLights", null, false);
        lamps.AddComponent<GarageLightsOptimizer>().LightsToOptimizeOff.Add(lamp);
        // Activating the object now awakes GarageLightsOptimizer with the lamp already in its
        // list.
        lamps.SetActive(true);

        var plane = Obj("BuildingPlane");
        plane.tag = "buildingPlane";
        plane.layer = LayerMask.NameToLayer("buildingPlane");
        // The collider is 20 by 0.01 by 20 at the origin, so it spans -10 to 10 on x and z, twice
        // the RoverBuilder bounds, and only 0.005 either side of y = 0.
        plane.AddComponent<BoxCollider>().size = new Vector3(20, 0.01f, 20);
        plane.AddComponent<MeshRenderer>();
        plane.AddComponent<buildingPlane>();

        Make<EventSystem>("EventSystem");
        var builder = Make<BuilderHandler>("BuilderHandler");

        // PartsMenu shares the MenuHandler's object; both are awoken as they are added, before any
        // field below is set.
        var menu = Make<MenuHandler>("Menus");
        var parts = menu.gameObject.AddComponent<PartsMenu>();
        // game is the T component from GameController; CareerBuildingScene casts it back to
        // CareerBuilding.
        menu.game = game;
        menu.builder = builder;
        menu.mirror = mirror;
        menu.AmbientSound = Make<AudioSource>("AmbientSound");

        // Only BuildingMenu starts active; the driving, gallery, parts and tutorial canvases are
        // made inactive, so their components do not awake until those canvases are shown.
        menu.BuildingMenu = Canvas("BuildingMenu", menu.transform, true);
        menu.DeleteButton = Button("DeleteButton", menu.BuildingMenu.transform);
        menu.FlipTireBtn = Button("FlipTireBtn", menu.BuildingMenu.transform);
        menu.OptionsButton = Button("OptionsButton", menu.BuildingMenu.transform);
        menu.UndoBtn = Button("UndoBtn", menu.BuildingMenu.transform);

        menu.DrivingMenu = Canvas("DrivingMenu", menu.transform, false);
        menu.GarageBtn = Button("GarageBtn", menu.DrivingMenu.transform);

        menu.RoverGalleryMenu = Canvas("RoverGalleryMenu", menu.transform, false);
        // Added to an inactive canvas, so RoverGalleryMenu is not awoken until that canvas is
        // activated, by which time the fields below are set.
        var galleryMenu = menu.RoverGalleryMenu.gameObject.AddComponent<RoverGalleryMenu>();
        galleryMenu.GridLayout = Make<GridLayoutGroup>("Grid", galleryMenu.transform);
        Obj("SaveNew", galleryMenu.GridLayout.transform);
        galleryMenu.TemplatePrefab = Prefab("GalleryItem");
        // An inactive root object, so FindObjectsOfType and Camera.main skip this camera.
        var capturer = Obj("GalleryCapturer", null, false);
        galleryMenu.GalleryCapturer = capturer.AddComponent<Camera>();
        // A 64 by 64 target with a 24-bit depth buffer; with a target texture the camera's
        // pixelWidth and pixelHeight are 64, not the screen's.
        galleryMenu.GalleryCapturer.targetTexture = new RenderTexture(64, 64, 24);
        capturer.AddComponent<GalleryCapturerCamera>().MainCamera = mainCamera.transform;

        // One canvas with two references: MenuHandler.PartsMenu and PartsMenu.PartsCanvas name the
        // same object.
        menu.PartsMenu = parts.PartsCanvas = Canvas("PartsMenu", menu.transform, false);
        var partsCanvas = menu.PartsMenu.transform;
        partsCanvas.gameObject.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1920, 1080);
        // Every panel is 600 wide; the tire and hydraulic panels are 300 high and the steering
        // panel is 200.
        parts.TiresPanel = Panel("TiresPanel", partsCanvas, 300);
        parts.TireUpBtn = Button("TireUpBtn", parts.TiresPanel.transform);
        parts.TireDownBtn = Button("TireDownBtn", parts.TiresPanel.transform);
        parts.RotatyVelocitySliderTitle = Make<Text>("RotatyVelocitySliderTitle", parts.TiresPanel.transform);
        parts.RotatyVelocitySlider = Make<Slider>("RotatyVelocitySlider", parts.TiresPanel.transform);
        // minValue stays 0, so the tire slider clamps to 0..1000, while the hydraulic slider keeps
        // the default 0..1.
        parts.RotatyVelocitySlider.maxValue = 1000;
        // Changing maxValue does not go through the value setter, so wiring the listener here
        // fires nothing; it fires only when a set value, after clamping, differs from the stored
        // one.
        parts.RotatyVelocitySlider.onValueChanged.AddListener(parts.RotaryVelocityChanged);
        parts.HydraulicsPanel = Panel("HydraulicsPanel", partsCanvas, 300);
        parts.HydraulicUpBtn = Button("HydraulicUpBtn", parts.HydraulicsPanel.transform);
        parts.HydraulicDownBtn = Button("HydraulicDownBtn", parts.HydraulicsPanel.transform);
        parts.HydraulicSliderTitle = Make<Text>("HydraulicSliderTitle", parts.HydraulicsPanel.transform);
        parts.HydraulicSlider = Make<Slider>("HydraulicSlider", parts.HydraulicsPanel.transform);
        parts.HydraulicSlider.onValueChanged.AddListener(parts.HydraulicInitializeLengthChanged);
        parts.SteeringPanel = Panel("SteeringPanel", partsCanvas, 200);
        parts.SteerLeftBtn = Button("SteerLeftBtn", parts.SteeringPanel.transform);
        parts.SteerRightBtn = Button("SteerRightBtn", parts.SteeringPanel.transform);

        menu.TutorialCanvas = Canvas("TutorialCanvas", menu.transform, false);
        var tutorial = menu.TutorialCanvas.gameObject;
        // videoPlayer, in lower case, is a game type; its Player is the
        // UnityEngine.Video.VideoPlayer added to the same canvas object.
        var video = tutorial.AddComponent<videoPlayer>();
        video.Player = tutorial.AddComponent<VideoPlayer>();
        video.VideoSlider = Make<Slider>("VideoSlider", tutorial.transform);
        video.PlayButton = Button("PlayButton", tutorial.transform);
        video.PlaySprite = Resources.Load<Sprite>("images/play");
        video.PauseSprite = Resources.Load<Sprite>("images/pause");

        var slots = Make<ToggleGroup>("Slots", menu.transform);
        // One SlotSelectorToggle per slot, stored at the index that matches its Slot number, 0 to
        // 2.
        menu.slots = new SlotSelectorToggle[3];
        for (int i = 0; i < 3; i++)
        {
            var toggle = Make<Toggle>("Slot" + i, slots.transform);
            Make<Image>("Background", toggle.transform);
            // Setting the group after creation notifies nothing, because a new toggle starts off
            // and the group setter acts only for a toggle that is on.
            toggle.group = slots;
            // All three toggles share SlotChanged, which receives only the new on/off value and
            // not which slot changed.
            toggle.onValueChanged.AddListener(menu.SlotChanged);
            menu.slots[i] = toggle.gameObject.AddComponent<SlotSelectorToggle>();
            menu.slots[i].Slot = i;
            menu.slots[i].toggle = toggle;
        }
        return menu;
    }

    // careerBuildingScene: the garage, with the teleport pad and button, the building area, the loading canvas and the menu bar.
    static void CareerBuildingScene()
    {
        var menu = Garage<CareerBuilding>();
        // The cast holds because Garage<CareerBuilding> stored the CareerBuilding it added in
        // menu.game.
        var career = (CareerBuilding)menu.game;
        // A pad is 4 by 0.2 by 4; centred at y = -0.1 it spans -0.2 to 0, so its top is level with
        // y = 0. At x = 10 it spans 8 to 12, outside the RoverBuilder bounds of -5 to 5.
        career.teleport = Pad("Teleport", new Vector3(10, -0.1f, 0)).gameObject;
        var menuBar = Make<MenuBar>("MenuBar", menu.transform);
        career.TeleportBtn = Button("TeleportBtn", menuBar.transform);
        var area = Obj("BuildingAreaPlane");
        area.AddComponent<MeshRenderer>();
        career.BuildingAreaPlane = area.AddComponent<BuildingAreaPlane>();
        career.LoaderCanvas = Canvas("LoaderCanvas", null, true).gameObject.AddComponent<SceneLoaderCanvas>();
        // The mask starts 0 wide and 20 high and the slider is 300 by 20; both are RectTransforms
        // that replace the plain Transform their objects were made with.
        career.LoaderCanvas.Mask = Rect("Mask", career.LoaderCanvas.transform, new Vector2(0, 20));
        career.LoaderCanvas.Slider = Rect("Slider", career.LoaderCanvas.transform, new Vector2(300, 20));
    }

    // mission0-7, titanmission0-7: the mission, with its finish pad or its supply boxes and their destination,
    // the fog, a volumetric spot light and the plants on their markers.
    static void MissionScene(Type type)
    {
        Make<FogVolume>("FogVolume");
        Spot("MissionLight", new Vector3(0, 10, 30));
        var plants = Make<objectCreator>("Plants");
        // Obj parents each marker before the position is computed, so childCount already counts
        // it: tree1 gets x = 1 * 6 - 15 = -9, then -3, 3 and 9, all at z = 50.
        foreach (var marker in new[] { "tree1", "tree3", "bush2", "bush4" })
            Obj(marker, plants.transform).transform.position = new Vector3(plants.transform.childCount * 6 - 15, 0, 50);
        // The mission object is named after its type, and the component is added through the
        // non-generic AddComponent, so it is awoken before FinishCollider or any box exists.
        var mission = (BaseMission)Obj(type.Name).AddComponent(type);
        // GetField(string) finds only a public field with this name. A mission that has it gets a
        // finish pad and returns early; the rest get the box destination and three boxes. SetValue
        // throws if the field cannot hold a BoxCollider.
        var finish = type.GetField("FinishCollider");
        if (finish != null)
        {
            finish.SetValue(mission, Pad("FinishPad", new Vector3(0, -0.1f, 40)));
            return;
        }
        // The destination is tagged Respawn and sits at z = 30, ten units beyond the boxes.
        Pad("BoxDestination", new Vector3(0, -0.1f, 30)).tag = "Respawn";
        for (int i = 0; i < 3; i++)
        {
            var box = Obj("SupplyBox" + i);
            // The boxes sit at x = -3, 0 and 3, half a unit up, at z = 20.
            box.transform.position = new Vector3(-3 + 3 * i, 0.5f, 20);
            box.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            box.AddComponent<Rigidbody>();
            box.AddComponent<BoxCollider>();
            box.AddComponent<CollectableItem>();
        }
    }

    /// <summary>
    /// Deactivation comes before parenting and before any component is added, so components added
    /// to an inactive object are not awoken until it is activated. SetParent with
    /// worldPositionStays false keeps the local position at zero, so a child starts at its parent's
    /// position.
    /// </summary>
    static GameObject Obj(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        if (!active) go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>
    /// Always makes an active object, so T is awoken inside AddComponent whenever its parent chain
    /// is active.
    /// </summary>
    static T Make<T>(string name, Transform parent = null) where T : Component
    {
        return Obj(name, parent).AddComponent<T>();
    }

    /// <summary>
    /// Looks in a "prefabs" folder under Resources; a missing name gives null.
    /// </summary>
    static GameObject Prefab(string name)
    {
        return Resources.Load<GameObject>("prefabs/" + name);
    }

    static Canvas Canvas(string name, Transform parent, bool active)
    {
        return Obj(name, parent, active).AddComponent<Canvas>();
    }

    /// <summary>
    /// The Image goes on before the Button so that the Button's image property, which looks up the
    /// Image on the same object, finds it. Each button also gets a "Text" child.
    /// </summary>
    static Button Button(string name, Transform parent)
    {
        var button = Obj(name, parent);
        button.AddComponent<Image>();
        Make<Text>("Text", button.transform);
        return button.AddComponent<Button>();
    }

    /// <summary>
    /// On a plain object AddComponent&lt;RectTransform&gt; replaces the Transform; sizeDelta then
    /// sets width and height, for example 300 by 20 for the loader slider.
    /// </summary>
    static RectTransform Rect(string name, Transform parent, Vector2 size)
    {
        var rect = Obj(name, parent).AddComponent<RectTransform>();
        rect.sizeDelta = size;
        return rect;
    }

    static Image Panel(string name, Transform parent, float height)
    {
        return Rect(name, parent, new Vector2(600, height)).gameObject.AddComponent<Image>();
    }

    /// <summary>
    /// The Light and its VolumetricLight share one root object; the caller gets the VolumetricLight
    /// and reaches the Light through its object.
    /// </summary>
    static VolumetricLight Spot(string name, Vector3 position)
    {
        var light = Make<Light>(name);
        light.type = LightType.Spot;
        light.transform.position = position;
        return light.gameObject.AddComponent<VolumetricLight>();
    }

    /// <summary>
    /// A pad is only a collider, with no renderer or Rigidbody.
    /// </summary>
    static BoxCollider Pad(string name, Vector3 position)
    {
        var pad = Make<BoxCollider>(name);
        pad.transform.position = position;
        pad.size = new Vector3(4, 0.2f, 4);
        return pad;
    }
}
