using System.Linq;
using UnityEngine;
using Xunit;

public class CareerTests : GameTest
{
    // A new career player sent into a mission as the mission menu does; waits until careerBuildingScene and the mission are up.
    static CareerBuilding StartMission(int planet = 0, int mission = 0)
    {
        CareerStorageModel.CreatePlayer("pilot");
        UserSession.Instance.SelectPlayer("pilot");
        UserSession.Instance.Career.CurrentMission = UserSession.Instance.Career.Planets[planet].Missions[mission];
        Load("careerBuildingScene", 0);
        return Loaded();
    }

    // Steps until the careerBuildingScene asked for is up with its mission and its garage rover.
    static CareerBuilding Loaded()
    {
        Engine.Step();
        for (int i = 0; i < 100 && (((CareerBuilding)GameHandler.Instance).Mission == null || Time.timeScale == 0); i++) Engine.Step();
        Engine.Step(15);
        return (CareerBuilding)GameHandler.Instance;
    }

    static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        Engine.Step();
        Input.SetKey(key, false);
        Engine.Step();
    }

    [Fact]
    public void CareerMissions()
    {
        var game = StartMission();
        var mission = game.Mission;
        Assert.IsType<Mission0>(mission);
        var finish = ((Mission0)mission).FinishCollider.gameObject;
        // The mission world is hidden while the tutorial rover waits in the garage.
        Assert.True(game.IsInGarage);
        Assert.False(finish.activeSelf);
        Assert.NotNull(game.CurrentRover);
        Assert.Equal(1, game.CurrentRover.FindConnections().Count(p => p is Tire));
        // The loading bar fills the slider's width as the mission scene loads: half loaded, half full.
        game.LoaderCanvas.SetProgress(0.5f);
        Assert.Equal(game.LoaderCanvas.Slider.sizeDelta.x / 2, game.LoaderCanvas.Mask.sizeDelta.x, 1);

        Assert.True(game.BuildingAreaPlane.gameObject.activeSelf);
        Find<MenuHandler>().Play();
        Engine.Step(2);
        Assert.Equal(GameHandler.GameMode.Driving, game.Mode);
        Assert.False(game.BuildingAreaPlane.gameObject.activeSelf);
        var rover = game.CurrentRover.transform;
        Engine.Step();
        Assert.False(game.TeleportBtn.gameObject.activeSelf);
        rover.position = game.teleport.transform.position;
        Engine.Step();
        Assert.True(game.TeleportBtn.gameObject.activeSelf);
        Press(KeyCode.Return);
        Assert.False(game.IsInGarage);
        Assert.True(finish.activeSelf);
        Assert.False(game.teleport.activeSelf);
        Assert.True(game.CurrentRover.gameObject.activeSelf);

        // The mission introduces itself after two seconds.
        Engine.Step(140);
        Assert.Equal("Travel to the red telepad", mission.InfoText.text);
        Assert.False(mission.Finished);
        // Back to the garage and again to the mission.
        Press(KeyCode.Return);
        Assert.True(game.IsInGarage && game.teleport.activeSelf && !finish.activeSelf && !game.LoaderCanvas.gameObject.activeSelf);
        Press(KeyCode.Return);
        Assert.False(game.IsInGarage);

        // Escape opens the pause menu, Cancel closes it.
        Press(KeyCode.Escape);
        Assert.True(mission.gameMenu.gameObject.activeSelf);
        Assert.Equal("GAME MENU", mission.gameMenu.Title.text);
        Engine.Step(60);
        Assert.Equal(0, Time.timeScale);
        mission.gameMenu.Cancel();
        Engine.Step();
        Assert.False(mission.gameMenu.gameObject.activeSelf);
        Assert.Equal(1, Time.timeScale);

        rover.position = finish.transform.position + Vector3.up;
        Engine.Step(3);
        Assert.True(mission.Finished);
        Assert.True(mission.gameMenu.gameObject.activeSelf);
        Assert.Equal("MISSION COMPLETED!", mission.gameMenu.Title.text);
        Assert.True(mission.gameMenu.NextMission.gameObject.activeSelf);
        var saved = JsonUtility.FromJson<SerializableCareer>(PlayerPrefs.GetString("Player_pilot_career"));
        Assert.True(saved.Planets[0].Missions[0].Passed);
        Assert.False(saved.Planets[0].Missions[1].Passed);
        // The rank bar grows to a quarter (one of four passes) of its 320 units.
        var mask = (RectTransform)mission.gameMenu.RankInfo.GetComponent<RankInfo>().Mask.transform;
        Engine.Step(120);
        Assert.Equal(80, mask.sizeDelta.x, 1);
        Assert.Equal(0, Time.timeScale);

        mission.gameMenu.NextMissionClicked();
        Assert.Equal(1, Time.timeScale);
        game = Loaded();
        Assert.IsType<Mission1>(game.Mission);

        game.Mission.gameMenu.RestartGame();
        game = Loaded();
        Assert.IsType<Mission1>(game.Mission);
        game.Mission.gameMenu.MissionMenuClicked();
        Engine.Step(2);
        Assert.NotNull(Find<MissionMenuHandler>());
        Load("careerBuildingScene", 0);
        game = Loaded();
        Find<MenuBar>().Teleport();
        Engine.Step();
        game.CurrentRover.transform.position = ((Mission1)game.Mission).FinishCollider.transform.position + Vector3.up;
        Engine.Step(3);
        Assert.True(game.Mission.Finished);
        game.Mission.gameMenu.MainMenuClicked();
        Engine.Step(2);
        Find<MainMenu>().Quit();

        // A fresh start reads the PlayerPrefs file that Quit wrote: both wins are kept.
        Engine.Reset();
        UserSession.Instance.SelectPlayer("pilot");
        Assert.True(UserSession.Instance.Career.Planets[0].Missions[0].Passed);
        Assert.True(UserSession.Instance.Career.Planets[0].Missions[1].Passed);
    }

    [Fact]
    public void MissionSuccessAndFailure()
    {
        // Every supply box brought onto the destination pad wins the mission.
        var game = StartMission(0, 4);
        Assert.Null(Find<CollectableItem>());
        Find<MenuBar>().Teleport();
        Engine.Step();
        var boxes = UnityEngine.Object.FindObjectsOfType<CollectableItem>();
        Assert.Equal(3, boxes.Length);
        var pad = GameObject.FindGameObjectWithTag("Respawn").transform.position;
        // A box given its destination before Start keeps it.
        var target = new GameObject("target").AddComponent<BoxCollider>();
        target.transform.position = new Vector3(40, 0, 40);
        var crate = new GameObject("box");
        crate.AddComponent<BoxCollider>();
        crate.AddComponent<Rigidbody>();
        var item = crate.AddComponent<CollectableItem>();
        item.SetDestBounds(target);
        crate.transform.position = target.transform.position;
        foreach (var box in boxes.Take(2)) box.transform.position = pad + Vector3.up * 0.3f;
        Engine.Step(60);
        Assert.Equal(2, game.Mission.AchievementsReady);
        Assert.False(game.Mission.Finished);
        boxes[2].transform.position = pad + Vector3.up * 0.3f;
        Engine.Step(60);
        Assert.True(boxes.All(b => b.Collected && !b.gameObject.activeSelf));
        Assert.True(item.Collected);
        Assert.True(game.Mission.Finished);
        Assert.Equal("MISSION COMPLETED!", game.Mission.gameMenu.Title.text);
        Assert.True(UserSession.Instance.Career.Planets[0].Missions[4].Passed);

        // A box that falls below -30 loses it.
        game.Mission.gameMenu.RestartGame();
        game = Loaded();
        Find<MenuBar>().Teleport();
        Engine.Step();
        Find<CollectableItem>().transform.position = new Vector3(0, -31, 20);
        Engine.Step(2);
        Assert.True(game.Mission.Finished);
        Assert.Equal("MISSION FAILED", game.Mission.gameMenu.Title.text);
        Assert.Equal("You lost a box.", game.Mission.gameMenu.Description.text);
        Assert.True(game.Mission.gameMenu.Restart.gameObject.activeSelf);
        Assert.False(game.Mission.gameMenu.NextMission.gameObject.activeSelf);

        // Losing the rovers of all three slots loses it too.
        game.Mission.gameMenu.RestartGame();
        game = Loaded();
        for (int slot = 0; slot < 3; slot++)
        {
            Assert.Equal(slot, game.CurrentSlot);
            Assert.False(game.Mission.Finished);
            game.CurrentRover.transform.position = new Vector3(0, -31, 0);
            Engine.Step(20);
        }
        Assert.False(game.HasRoversAvailable);
        Assert.True(game.Mission.Finished);
        Assert.Equal("You lost all your rovers.", game.Mission.gameMenu.Description.text);
    }

    [Fact]
    public void SceneryAndLighting()
    {
        // The main menu's camera orbits the showcase rover at its radius, looking at it.
        Load("mainMenuScene", 50);
        var rotator = Find<CameraRotator>();
        Assert.Equal(0.1f, rotator.phase, 3);
        var pos = rotator.transform.position;
        Assert.Equal(rotator.diameter, new Vector2(pos.x, pos.z).magnitude, 3);
        Assert.InRange(Vector3.Distance((rotator.CameraTarget.position - pos).normalized, rotator.transform.forward), 0, 1e-3f);

        try
        {
            // Quality level 0: the fog renderer and the garage lamps go off, volumetric lights are on at a
            // quarter and the mission's spot light is boosted, not the garage's.
            QualitySettings.SetQualityLevel(0);
            StartMission(0, 1);
            var cam = Camera.main;
            Assert.False(cam.GetComponent<FogVolumeRenderer>().enabled || Find<FlickingLight>().myLight.enabled);
            Assert.True(cam.GetComponent<VolumetricLightRenderer>().enabled);
            Assert.Equal(VolumetricLightRenderer.VolumtericResolution.Quarter, cam.GetComponent<VolumetricLightRenderer>().Resolution);
            Assert.False(Find<LightHandler>().Light.HeightFog);
            Find<MenuBar>().Teleport();
            Engine.Step();
            var missionLight = GameObject.Find("MissionLight").GetComponent<VolumetricLight>();
            Assert.True(missionLight.HeightFog && missionLight.Noise);
            // Mars mission 1 lowers its fog; the plants stand on the markers named after them.
            Assert.Equal(-80, Find<FogVolume>().transform.position.y);
            var plants = Find<objectCreator>().transform;
            Assert.Equal("prefabs/tree1(Clone)", plants.Find("tree1").GetChild(0).name);
            Assert.Equal(plants.Find("bush4").position, plants.Find("bush4").GetChild(0).position);

            // Level 1 only lowers the volumetric resolution; level 2 keeps everything.
            foreach (var level in new[] { 1, 2 })
            {
                QualitySettings.SetQualityLevel(level);
                OpenSandbox();
                var lights = Camera.main.GetComponent<VolumetricLightRenderer>();
                Assert.True(Camera.main.GetComponent<FogVolumeRenderer>().enabled && Find<FlickingLight>().myLight.enabled && lights.enabled);
                Assert.Equal(level == 1 ? VolumetricLightRenderer.VolumtericResolution.Quarter : VolumetricLightRenderer.VolumtericResolution.Half, lights.Resolution);
            }
        }
        finally
        {
            QualitySettings.SetQualityLevel(2);
        }

        // The garage lamp pulses between dark and its starting intensity, with its emission.
        var light = Find<FlickingLight>().myLight;
        var seen = Enumerable.Range(0, 60).Select(_ => { Engine.Step(); return light.intensity; }).ToList();
        Assert.InRange(seen.Min(), 0, 0.05f);
        Assert.InRange(seen.Max(), 0.95f, 1);
        Assert.Equal(light.intensity, light.GetComponent<Renderer>().material.GetColor("_EmissionColor").r, 3);

        // The garage's volumetric light eases to its inside values while the camera is in the garage, else to
        // the outside ones: here the camera follows the rover driven out.
        var spot = Find<LightHandler>().Light;
        Engine.Step(300);
        Assert.Equal(0.8f, spot.ScatteringCoef, 2);
        Assert.Equal(0.18f, spot.MieG, 2);
        Find<MenuHandler>().Play();
        Engine.Step(2);
        GameHandler.Instance.CurrentRover.transform.position = new Vector3(40, 0, 0);
        Engine.Step(300);
        Assert.Equal(0.11f, spot.ScatteringCoef, 2);
        Assert.Equal(0.08f, spot.MieG, 2);

        // The gallery capture camera keeps the main camera's pose.
        var capture = new GameObject("Capture").AddComponent<GalleryCapturerCamera>();
        capture.MainCamera = Camera.main.transform;
        Engine.Step();
        Assert.Equal(Camera.main.transform.position, capture.transform.position);
        Assert.Equal(Camera.main.transform.rotation, capture.transform.rotation);

        // The fog package's helpers: linear remap and keyword switching.
        Assert.Equal(50, FogVolumeUtilities.ExtensionMethods.Remap(5, 0, 10, 0, 100));
        var material = new Material();
        FogVolumeUtilities.Rendering.EnsureKeyword(material, "_FOG", true);
        Assert.True(material.IsKeywordEnabled("_FOG"));
        FogVolumeUtilities.Rendering.EnsureKeyword(material, "_FOG", false);
        Assert.False(material.IsKeywordEnabled("_FOG"));
    }

    [Fact]
    public void EasingEndValues()
    {
        foreach (var ease in typeof(Easing).GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
        {
            var type = ease.ReturnType;
            object Value(float x) => type == typeof(float) ? x : type == typeof(Vector2) ? new Vector2(x, -x) : (object)new Vector3(x, -x, 2 * x);
            Assert.Equal(Value(3), ease.Invoke(null, new[] { 0f, Value(3), Value(7), 2f }));
            Assert.Equal(Value(7), ease.Invoke(null, new[] { 2f, Value(3), Value(7), 2f }));
        }
    }
}
