/*
 * Exercises the menus and the storage behind them through the running game: the main menu's career
 * list and player removal, the sandbox entry, the mission menu's planet toggles and mission
 * preview, the menu music's fade, and the career and storage models called directly. Each test
 * loads a scene or opens the sandbox and calls Engine.Step where the checked UI only shows the
 * change on a later step. It then checks both the objects in the scene and what the storage models
 * report. Tutorial is the id of the first Mars rover, and the tests use it to check that creating
 * a player stores that rover and deleting the player removes it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    /// <summary>
    /// Formatted from GameHandler.RoverIdStringFormat with Mars and two zeros; every tutorial-rover
    /// check compares against this id, so it must follow that format string.
    /// </summary>
    static readonly string Tutorial = string.Format(GameHandler.RoverIdStringFormat, Planet.PlanetTypes.Mars, 0, 0);

    /// <summary>
    /// Enumerating a Transform yields only its direct children, in sibling order, so the result is
    /// the row or item order the UI lays out.
    /// </summary>
    static Transform[] Children(Transform t)
    {
        return t.Cast<Transform>().ToArray();
    }

    [Fact]
    public void Players()
    {
        Load("mainMenuScene");
        var menu = Find<MainMenu>();
        var name = new GameObject("Input").AddComponent<TextMeshProUGUI>();
        // The repeated name checks that a career created for an existing player adds no second
        // entry: the list stays at two names, in creation order.
        foreach (var n in new[] { "Ann", "Bob", "Ann" })
        {
            name.text = n;
            menu.CreateNewCareer(name);
        }
        Assert.Equal(new[] { "Ann", "Bob" }, CareerStorageModel.GetPlayers());
        Assert.True(StorageModel.HasRover("Ann", Tutorial));
        Assert.True(StorageModel.HasRover("Bob", Tutorial));
        // After a step the mission menu is present, so creating a career also moves on to it.
        Engine.Step();
        Assert.NotNull(Find<MissionMenuHandler>());

        Load("mainMenuScene");
        menu = Find<MainMenu>();
        // The list is built from storage, so the two players made above come back as rows, in
        // creation order, once a step has passed.
        menu.CreateCareerList();
        Engine.Step();
        var rows = Children(menu.usersContainer.transform);
        Assert.Equal(new[] { "Ann", "Bob" }, rows.Select(r => r.Find("Name").GetComponent<TextMeshProUGUI>().text));

        // Remove Bob: cancelled first, then confirmed.
        rows[1].GetComponent<PlayerSelector>().Remove();
        Assert.True(menu.RemovePlayerQuery.activeSelf);
        menu.CancelRemovingPlayer();
        Assert.False(menu.RemovePlayerQuery.activeSelf);
        // RemovePlayer after the cancel removes nobody, as the count of two shows, so the choice
        // made by Remove does not outlive the cancel.
        menu.RemovePlayer();
        Assert.Equal(2, CareerStorageModel.GetPlayers().Length);
        Engine.Step();
        rows = Children(menu.usersContainer.transform);
        rows[1].GetComponent<PlayerSelector>().Remove();
        menu.RemovePlayer();
        Assert.False(menu.RemovePlayerQuery.activeSelf);
        Assert.Equal(new[] { "Ann" }, CareerStorageModel.GetPlayers());
        // Removing a player deletes its tutorial rover as well as its name.
        Assert.False(StorageModel.HasRover("Bob", Tutorial));
        Engine.Step();
        rows = Children(menu.usersContainer.transform);
        Assert.Single(rows);

        // LoadCareer reads the toggled row: a different player selected in the session beforehand
        // is replaced by that row's name.
        rows[0].GetComponent<Toggle>().isOn = true;
        UserSession.Instance.SelectPlayer("Other");
        menu.LoadCareer();
        Assert.Equal("Ann", UserSession.Instance.Name);
        // ClearData removes every player and their rovers, and after a step the mission menu is
        // found again.
        menu.ClearData();
        Assert.Empty(CareerStorageModel.GetPlayers());
        Assert.False(StorageModel.HasRover("Ann", Tutorial));
        Engine.Step();
        Assert.NotNull(Find<MissionMenuHandler>());
    }

    [Fact]
    public void Sandbox()
    {
        // The sandbox runs as this fixed player; a rover stored in advance under its slot-0 name
        // should be the one that gets built.
        const string player = global::Sandbox._playerName;
        StorageModel.AddRoverName(player, "sandboxRover_0");
        StorageModel.SaveRover(player, "sandboxRover_0", PreFilledRovers.rover1);
        // Another player with a current mission is selected first, so the test can show that the
        // sandbox switches the session to its own player and clears the mission.
        UserSession.Instance.SelectPlayer("Ann");
        UserSession.Instance.Career.CurrentMission = UserSession.Instance.Career.Planets[0].Missions[0];

        var game = OpenSandbox();
        Assert.IsType<global::Sandbox>(game);
        Assert.Equal(player, UserSession.Instance.Name);
        Assert.Null(UserSession.Instance.Career.CurrentMission);
        Assert.Contains(player, CareerStorageModel.GetPlayers());
        Assert.Equal(0, game.CurrentSlot);
        Assert.Equal("sandboxRover_0", game.GetRoverId());
        Assert.NotNull(game.CurrentRover);
        var stored = JsonUtility.FromJson<SerializableRover>(PreFilledRovers.rover1);
        // Comparing the scene's Beam and Tire counts with the stored JSON shows that the slot-0
        // rover was rebuilt from storage part for part.
        Assert.Equal(stored.Beams.Length, UnityEngine.Object.FindObjectsOfType<Beam>().Length);
        Assert.Equal(stored.Tires.Length, UnityEngine.Object.FindObjectsOfType<Tire>().Length);
        // The menu music has already stopped once the sandbox is open.
        var music = GameObject.Find("MenuMusic").GetComponent<AudioSource>();
        Assert.False(music.isPlaying);
    }

    [Fact]
    public void MissionMenu()
    {
        UserSession.Instance.CreatePlayer("Ann");
        var career = UserSession.Instance.Career;
        // Three passed Mars missions: the menu should draw them green and pick the first unpassed
        // one, index 3, as the current mission.
        for (int i = 0; i < 3; i++) career.Planets[0].Missions[i].Passed = true;
        Load("missionMenuScene", 3);
        var handler = Find<MissionMenuHandler>();
        var planets = Children(handler.PlanetsLayout.transform);
        Assert.Equal(2, planets.Length);
        var mars = planets[0].GetComponentsInChildren<Toggle>();
        var titan = planets[1].GetComponentsInChildren<Toggle>();
        Assert.Equal(8, mars.Length);
        // Colors are compared with exact Color equality; green marks passed Mars missions and grey
        // the rest.
        Color green = new Color(0.57f, 0.83f, 0.57f), grey = new Color(0.5f, 0.5f, 0.5f);
        for (int i = 0; i < 8; i++)
        {
            Assert.Equal(i < 3 ? green : grey, mars[i].transform.Find("Background").GetComponent<Image>().color);
            Assert.True(mars[i].interactable);
            // Titan stays locked while Mars is unfinished: its toggles are not interactable and
            // their labels are drawn at half alpha.
            Assert.False(titan[i].interactable);
            Assert.Equal(0.5f, titan[i].transform.Find("TextMeshPro Text").GetComponent<TextMeshProUGUI>().color.a);
            Assert.Equal(i == 3, mars[i].isOn);
        }
        // The player name is shown in upper case, and the completed count of 3 matches the
        // missions passed above.
        Assert.Equal("ANN", handler.PlayerInfo.transform.Find("PlayerName").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("3", handler.PlayerInfo.transform.Find("MissionsCompleted").GetComponent<TextMeshProUGUI>().text);
        Assert.Same(career.Planets[0].Missions[3], career.CurrentMission);
        // Mission names are one-based, so index 3 shows as MISSION 4.
        Assert.Equal("MISSION 4", handler.MissionName.text);
        Assert.Equal(MissionData.GetMissionDescription(Planet.PlanetTypes.Mars, 3), handler.MissionObjective.text);
        Assert.Same(career.Planets[0].RankImg, handler.MissionRankImage.sprite);
        Assert.False(handler.PassedText.activeSelf);
        // The preview prefab under PlanetTransform is named by the zero-based index, so index 3
        // loads Mission3, and exactly one preview is present.
        Assert.Equal("prefabs/MissionControlLevels/Mars/Mission3(Clone)", Assert.Single(Children(handler.PlanetTransform)).name);

        // A player picks passed mission 2.
        mars[1].isOn = true;
        Engine.Step(2);
        // Picking index 1 replaces the single preview with Mission1 and shows PassedText, because
        // that mission was passed.
        Assert.Equal("MISSION 2", handler.MissionName.text);
        Assert.True(handler.PassedText.activeSelf);
        Assert.Equal("prefabs/MissionControlLevels/Mars/Mission1(Clone)", Assert.Single(Children(handler.PlanetTransform)).name);

        // Beginning a mission keeps the picked mission as current even though it is already
        // passed, and the building scene follows.
        handler.BeginMission();
        Engine.Step();
        Assert.Same(career.Planets[0].Missions[1], career.CurrentMission);
        Assert.NotNull(Find<CareerBuilding>());

        Load("missionMenuScene", 3);
        // Back leaves the mission menu for the main menu, and no MissionMenuHandler is left.
        Find<MissionMenuHandler>().Back();
        Engine.Step();
        Assert.NotNull(Find<MainMenu>());
        Assert.Null(Find<MissionMenuHandler>());
    }

    [Fact]
    public void MenuMusic()
    {
        UserSession.Instance.CreatePlayer("Ann");
        // An object of that name, there before the music is first asked for, becomes the player.
        UnityEngine.Object.DontDestroyOnLoad(new GameObject("MenuMusic"));
        Load("mainMenuScene");
        var music = GameObject.Find("MenuMusic").GetComponent<AudioSource>();
        // The music plays in the main menu; its volume at this point is the level FadesOut expects
        // to be restored.
        Assert.True(music.isPlaying);
        var volume = music.volume;
        Find<MainMenu>().OpenSandbox();
        FadesOut(music, volume);
        Assert.NotNull(Find<global::Sandbox>());
        Load("mainMenuScene");
        // Back in the main menu, the same source plays again after the fade.
        Assert.True(music.isPlaying);
        UserSession.Instance.SelectPlayer("Ann");
        Load("missionMenuScene", 3);
        // The same AudioSource carries through the scene changes into the mission menu; no second
        // one replaces it.
        Assert.Same(music, GameObject.Find("MenuMusic").GetComponent<AudioSource>());
        Assert.True(music.isPlaying);
        Find<MissionMenuHandler>().BeginMission();
        FadesOut(music, volume);
        Assert.NotNull(Find<CareerBuilding>());
        Load("mainMenuScene");
        Assert.True(music.isPlaying);
    }

    // The music goes on playing while its volume falls, then stops with its volume put back.
    static void FadesOut(AudioSource music, float volume)
    {
        // At most 200 steps are taken, so a fade that never ends fails on the asserts below
        // instead of hanging the test.
        var faded = false;
        for (int i = 0; i < 200 && music.isPlaying; i++)
        {
            Engine.Step();
            // Becomes true once any step shows the source still playing below its start volume,
            // which proves a gradual fade rather than an abrupt stop.
            faded |= music.isPlaying && music.volume < volume;
        }
        Assert.True(faded);
        Assert.False(music.isPlaying);
        // The volume must be back at its start level after stopping, so the next scene plays at
        // full level again.
        Assert.Equal(volume, music.volume);
    }

    [Fact]
    public void SteamName()
    {
        // Console output is captured across the scene load, and the old writer is put back in
        // finally, so a failing load does not leave later tests writing into this buffer.
        var output = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            Load("mainMenuScene", 2);
        }
        finally
        {
            Console.SetOut(output);
        }
        // Some line of the output must equal the OS user name exactly; splitting on NewLine makes
        // the match a whole line rather than a substring.
        Assert.Contains(Environment.UserName, log.ToString().Split(Environment.NewLine));
    }

    [Fact]
    public void CareerLevelAndNextMission()
    {
        // A fresh career is level 0, and the three scattered passes below do not raise it.
        var career = CareerDataModel.GenerateNewDataModel();
        Assert.Equal(0, career.Level);
        var mars = career.Planets[0].Missions;
        foreach (var i in new[] { 0, 2, 7 }) mars[i].Passed = true;
        Assert.Equal(0, career.Level);

        // Mars mission 7, the planet not cleared: no next mission.
        career.CurrentMission = mars[7];
        // When there is nowhere to go, NextMission returns false and leaves CurrentMission
        // unchanged.
        Assert.False(career.NextMission());
        Assert.Same(mars[7], career.CurrentMission);
        career.CurrentMission = mars[3];
        // From a middle mission it moves to the next index on the same planet, whether that
        // mission is passed or not.
        Assert.True(career.NextMission());
        Assert.Same(mars[4], career.CurrentMission);

        // Any four passes clear a planet.
        mars[5].Passed = true;
        // The level counts cleared planets: four passes on Mars, missions 0, 2, 5 and 7, make
        // level 1.
        Assert.Equal(1, career.Level);
        career.CurrentMission = mars[7];
        // From the last Mars mission, with Mars cleared, NextMission moves on to the next planet's
        // first mission.
        Assert.True(career.NextMission());
        Assert.Same(career.Planets[1].Missions[0], career.CurrentMission);

        foreach (var m in career.Planets[1].Missions.Take(4)) m.Passed = true;
        Assert.Equal(2, career.Level);
        career.CurrentMission = career.Planets[1].Missions[7];
        // The second planet's last mission has no planet after it in this career, so there is no
        // next mission even though that planet is cleared.
        Assert.False(career.NextMission());

        // Passes survive a save and load; a missing career is a fresh one.
        CareerStorageModel.SaveUserCareer(career, "Ann");
        // Level 2 after reloading shows that the passes on both planets were saved.
        Assert.Equal(2, CareerStorageModel.GetUserCareer("Ann").Level);
        Assert.Equal(0, CareerStorageModel.GetUserCareer("Nobody").Level);
    }

    // DeletePlayer is internal to the game.
    static void Delete(string name)
    {
        // DeletePlayer is looked up as a non-public static method; if it is renamed or its
        // parameters change, GetMethod returns null and the Invoke call throws.
        typeof(CareerStorageModel).GetMethod("DeletePlayer", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { name });
    }

    [Fact]
    public void CareerStorageDuplicateAndDelete()
    {
        Assert.True(CareerStorageModel.CreatePlayer("Ann"));
        Assert.True(CareerStorageModel.CreatePlayer("Bob"));
        // CreatePlayer reports a duplicate by returning false, and the list stays unchanged.
        Assert.False(CareerStorageModel.CreatePlayer("Bob"));
        Assert.Equal(new[] { "Ann", "Bob" }, CareerStorageModel.GetPlayers());

        var career = CareerDataModel.GenerateNewDataModel();
        career.Planets[0].Missions[0].Passed = true;
        CareerStorageModel.SaveUserCareer(career, "Bob");
        StorageModel.AddGalleryRoverName("Bob", "g1");
        // The gallery rover's JSON is written straight to PlayerPrefs under the storage key form,
        // so the test can check that deleting the player removes it too.
        PlayerPrefs.SetString("player_Bob_gallery_rover_g1", PreFilledRovers.rover1);

        // An unknown name changes no list.
        Delete("Cid");
        Assert.Equal(new[] { "Ann", "Bob" }, CareerStorageModel.GetPlayers());

        Delete("Bob");
        Assert.Equal(new[] { "Ann" }, CareerStorageModel.GetPlayers());
        // PlayerPrefs keys are case-sensitive; the career key checked here starts with upper-case
        // Player, while the rover keys start with lower-case player.
        Assert.False(PlayerPrefs.HasKey("Player_Bob_career"));
        // Loading a deleted career gives a fresh one, so the earlier pass is gone.
        Assert.False(CareerStorageModel.GetUserCareer("Bob").Planets[0].Missions[0].Passed);
        Assert.Empty(StorageModel.GetRoverNames("Bob"));
        Assert.Empty(StorageModel.GetGalleryRoverNames("Bob"));
        Assert.False(PlayerPrefs.HasKey("player_Bob_gallery_rover_g1"));
        Assert.False(StorageModel.HasRover("Bob", Tutorial));
        // Deleting one player leaves the other player's tutorial rover in place.
        Assert.True(StorageModel.HasRover("Ann", Tutorial));

        // Bob may be created again, with a fresh tutorial rover.
        Assert.True(CareerStorageModel.CreatePlayer("Bob"));
        Assert.True(StorageModel.HasRover("Bob", Tutorial));
    }

    [Fact]
    public void StorageNamesAndHasRover()
    {
        StorageModel.AddRoverName("Ann", "b");
        StorageModel.AddRoverName("Ann", "a");
        StorageModel.AddRoverName("Ann", "b");
        StorageModel.AddRoverName("Ann", "");
        // The empty name is dropped and the duplicate kept, and the names come back sorted: b, a,
        // b added reads back as a, b, b.
        Assert.Equal(new[] { "a", "b", "b" }, StorageModel.GetRoverNames("Ann"));
        Assert.Empty(StorageModel.GetRoverNames("Bob"));

        StorageModel.AddGalleryRoverName("Ann", "y");
        StorageModel.AddGalleryRoverName("Ann", "x");
        // Gallery names keep insertion order, unlike rover names.
        Assert.Equal(new[] { "y", "x" }, StorageModel.GetGalleryRoverNames("Ann"));
        PlayerPrefs.SetString("player_Ann_gallery_rover_y", "{\"Beams\":[]}");
        // RemoveGalleryRover drops the name and also deletes that rover's stored JSON key.
        StorageModel.RemoveGalleryRover("Ann", "y");
        Assert.Equal(new[] { "x" }, StorageModel.GetGalleryRoverNames("Ann"));
        Assert.False(PlayerPrefs.HasKey("player_Ann_gallery_rover_y"));

        // A rover needs both its listed name and its stored JSON, longer than "{}".
        Assert.False(StorageModel.HasRover("Ann", "a"));
        StorageModel.SaveRover("Ann", "a", "{}");
        Assert.False(StorageModel.HasRover("Ann", "a"));
        StorageModel.SaveRover("Ann", "a", PreFilledRovers.rover1);
        Assert.True(StorageModel.HasRover("Ann", "a"));
        StorageModel.SaveRover("Ann", "c", PreFilledRovers.rover1);
        // Saving JSON under a name that was never added to the list does not make it a rover.
        Assert.False(StorageModel.HasRover("Ann", "c"));
        Assert.False(StorageModel.HasRover("Bob", "a"));
        // SaveRover with an empty name returns null.
        Assert.Null(StorageModel.SaveRover("Ann", "", PreFilledRovers.rover1));

        // RemoveAllRovers clears both the rover list and the gallery list.
        StorageModel.RemoveAllRovers("Ann");
        Assert.False(StorageModel.HasRover("Ann", "a"));
        Assert.Empty(StorageModel.GetRoverNames("Ann"));
        Assert.Empty(StorageModel.GetGalleryRoverNames("Ann"));
    }
}
