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
        foreach (var box in boxes.Take(2)) box.transform.position = pad + Vector3.up * 0.3f;
        Engine.Step(60);
        Assert.Equal(2, game.Mission.AchievementsReady);
        Assert.False(game.Mission.Finished);
        boxes[2].transform.position = pad + Vector3.up * 0.3f;
        Engine.Step(60);
        Assert.True(boxes.All(b => b.Collected && !b.gameObject.activeSelf));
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
        // Quality level 0: the fog goes, volumetric spot lights are boosted (not the garage's), garage lights go off.
        var spot = Spot("Spot");
        var cam = new GameObject("Camera");
        try
        {
            QualitySettings.SetQualityLevel(0);
            var fog = new GameObject("Fog").AddComponent<FogVolume>();
            var fogData = new GameObject("FogData").AddComponent<FogVolumeData>();
            var garageSpot = Spot("GarageSpot");
            garageSpot.tag = "garageDirectionalLight";
            var fogRenderer = cam.AddComponent<FogVolumeRenderer>();
            var lightRenderer = cam.AddComponent<VolumetricLightRenderer>();
            lightRenderer.enabled = false;
            cam.AddComponent<FogVolumeOptimizer>();
            var lamps = new GameObject("Lamps");
            lamps.SetActive(false);
            var lamp = lamps.AddComponent<Light>();
            lamps.AddComponent<GarageLightsOptimizer>().LightsToOptimizeOff.Add(lamp);
            lamps.SetActive(true);
            Engine.Step();
            Assert.False(fogRenderer.enabled || fog.gameObject.activeSelf || fogData.gameObject.activeSelf || lamp.enabled);
            Assert.True(lightRenderer.enabled);
            Assert.Equal(VolumetricLightRenderer.VolumtericResolution.Quarter, lightRenderer.Resolution);
            Assert.True(spot.HeightFog && spot.Noise);
            Assert.Equal(0.5f, spot.ScatteringCoef);
            Assert.False(garageSpot.HeightFog || garageSpot.Noise);

            // Level 1 only lowers the volumetric resolution; level 2 keeps everything.
            foreach (var level in new[] { 1, 2 })
            {
                QualitySettings.SetQualityLevel(level);
                var other = new GameObject("Camera" + level);
                var keptFog = other.AddComponent<FogVolumeRenderer>();
                var keptLights = other.AddComponent<VolumetricLightRenderer>();
                keptLights.enabled = false;
                other.AddComponent<FogVolumeOptimizer>();
                var lit = new GameObject("Lamp" + level).AddComponent<Light>();
                lit.gameObject.AddComponent<GarageLightsOptimizer>().LightsToOptimizeOff.Add(lit);
                Engine.Step();
                Assert.True(keptFog.enabled && lit.enabled && !keptLights.enabled);
                Assert.Equal(level == 1 ? VolumetricLightRenderer.VolumtericResolution.Quarter : VolumetricLightRenderer.VolumtericResolution.Half, keptLights.Resolution);
            }
        }
        finally
        {
            QualitySettings.SetQualityLevel(2);
        }

        // A flickering light pulses between dark and its starting intensity, with its emission.
        var flicker = new GameObject("Flicker");
        flicker.AddComponent<MeshRenderer>();
        var light = flicker.AddComponent<Light>();
        light.intensity = 2;
        flicker.AddComponent<FlickingLight>().myLight = light;
        var seen = Enumerable.Range(0, 60).Select(_ => { Engine.Step(); return light.intensity; }).ToList();
        Assert.InRange(seen.Min(), 0, 0.05f);
        Assert.InRange(seen.Max(), 1.95f, 2);
        Assert.Equal(light.intensity / 2, flicker.GetComponent<Renderer>().material.GetColor("_EmissionColor").r, 3);

        // The garage's volumetric light eases to its inside values while the camera is inside, else to the outside ones.
        var garage = new GameObject("Garage").AddComponent<MeshRenderer>();
        garage.transform.localScale = new Vector3(10, 5, 10);
        var handler = new GameObject("LightHandler").AddComponent<LightHandler>();
        handler.Garage = garage;
        handler.Camera = cam.transform;
        handler.Light = spot;
        Engine.Step(300);
        Assert.Equal(0.8f, spot.ScatteringCoef, 2);
        Assert.Equal(0.18f, spot.MieG, 2);
        cam.transform.position = new Vector3(6, 0, 0);
        Engine.Step(300);
        Assert.Equal(0.11f, spot.ScatteringCoef, 2);
        Assert.Equal(0.08f, spot.MieG, 2);

        // The menu camera orbits its centre at the given radius, looking at its target.
        var target = new GameObject("Target").transform;
        target.position = new Vector3(5, 0, 0);
        var rotator = new GameObject("Rotator").AddComponent<CameraRotator>();
        rotator.transform.position = new Vector3(0, 3, 0);
        rotator.CameraTarget = target;
        rotator.xPos = 5;
        rotator.diameter = 20;
        rotator.speed = 0.5f;
        Engine.Step(50);
        Assert.Equal(0.5f, rotator.phase, 3);
        var pos = rotator.transform.position;
        Assert.InRange(Vector3.Distance(new Vector3(5 + 20 * Mathf.Cos(0.49f), 3, 20 * Mathf.Sin(0.49f)), pos), 0, 1e-3f);
        Assert.InRange(Vector3.Distance((target.position - pos).normalized, rotator.transform.forward), 0, 1e-3f);

        // Plants are put on the markers named after them; other children get none.
        var plants = new GameObject("Plants");
        foreach (var name in new[] { "tree1 (2)", "bush4", "rock" })
        {
            var marker = new GameObject(name).transform;
            marker.SetParent(plants.transform);
            marker.position = new Vector3(name.Length, 0, 3);
        }
        plants.AddComponent<objectCreator>();
        Engine.Step();
        Assert.Equal("prefabs/tree1(Clone)", plants.transform.Find("tree1 (2)").GetChild(0).name);
        Assert.Equal(new Vector3(5, 0, 3), plants.transform.Find("bush4").GetChild(0).position);
        Assert.Equal(0, plants.transform.Find("rock").childCount);

        // The gallery capture camera keeps the main camera's pose.
        var capture = new GameObject("Capture").AddComponent<GalleryCapturerCamera>();
        capture.MainCamera = rotator.transform;
        Engine.Step();
        Assert.Equal(rotator.transform.position, capture.transform.position);
        Assert.Equal(rotator.transform.rotation, capture.transform.rotation);

        // The fog package's helpers: linear remap and keyword switching.
        Assert.Equal(50, FogVolumeUtilities.ExtensionMethods.Remap(5, 0, 10, 0, 100));
        var material = new Material();
        FogVolumeUtilities.Rendering.EnsureKeyword(material, "_FOG", true);
        Assert.True(material.IsKeywordEnabled("_FOG"));
        FogVolumeUtilities.Rendering.EnsureKeyword(material, "_FOG", false);
        Assert.False(material.IsKeywordEnabled("_FOG"));
    }

    static VolumetricLight Spot(string name)
    {
        var light = new GameObject(name).AddComponent<Light>();
        light.type = LightType.Spot;
        return light.gameObject.AddComponent<VolumetricLight>();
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
