/*
 * Drives the sandbox through building, saving, driving, the gallery, the camera and the tutorial
 * video. Rovers are put in place before OpenSandbox by Store, which both lists the name and saves
 * the JSON for a slot. They are read back by Stored directly from PlayerPrefs, so each test checks
 * the stored form and the scene objects together. FullRover extends rover1 with one of each
 * remaining part type, and Summary reduces a stored rover to one string of counts, joint totals
 * and key bindings, so a save and reload compares in a single assert. Press holds a key for one
 * step and releases it for one, and Select turns on a slot toggle and then steps 40 times before
 * the slot's rover is checked.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Part options, slots and saving, driving, the rover gallery, the camera and the tutorial.</summary>
public class RoverTests : GameTest
{
    /// <summary>
    /// Stored builds PlayerPrefs keys from this name, so it must equal the name the sandbox saves
    /// its rovers under.
    /// </summary>
    const string Player = "rover_builder_player_sandbox";
    // Beams of PreFilledRovers.rover1: the left and right long beams.
    const string Left = "3b6c76f7-9afd-476a-9118-1de967d09810", Right = "74a28428-1327-457c-a209-ab4f2dfaa7ff";

    static Vector3 V(float x, float y, float z) => new Vector3(x, y, z);

    /// <summary>rover1 (beams, rods, a tire, a steering) with a link, spring, hydraulic, motor, rotor and bearing added.</summary>
    static string FullRover()
    {
        // Each call parses a new object, so the changes below never touch PreFilledRovers.rover1.
        var r = JsonUtility.FromJson<SerializableRover>(PreFilledRovers.rover1);
        // The link's two joints attach it to the Left and Right beams.
        r.Links = new[] { new SerializableLink("l", V(-0.5f, 0, 0.5f), V(0.5f, 0, 0.5f), 0, new[] { new SerializableLinkJoint("l", Left, 6000, "beam"), new SerializableLinkJoint("l", Right, 6000, "beam") }) };
        r.Springs = new[] { new SerializableSpring { Id = "s", MainBeamId = Left, StartPos = V(-0.5f, 0, 0), EndPos = V(0.5f, 0, 0) } };
        r.Hydraulics = new[] { new SerializableHydraulic { Id = "h", MainBeamId = Left, StartPos = V(-0.5f, 0, -1), EndPos = V(0.5f, 0, -1), Actions = new[] { (int)KeyCode.I, (int)KeyCode.K }, InitializeLength = 0.8f } };
        r.Motors = new[] { new SerializableMotor { Id = "m", Position = V(0.5f, -0.125f, 2), Forward = V(1, 0, 0) } };
        r.Rotors = new[] { new SerializableRotor { Id = "r", Position = V(1.25f, -0.25f, -1.25f), Forward = V(1, 0, 0), Actions = new[] { (int)KeyCode.J, (int)KeyCode.L }, Speed = 300 } };
        r.Bearings = new[] { new SerializableBearing { Id = "b", Position = V(0.5f, 0, -1.25f) } };
        // Tire keys T and G and speed 700 are the values PartOptions and Summary expect to read
        // back.
        r.Tires[0].Actions = new[] { (int)KeyCode.T, (int)KeyCode.G };
        r.Tires[0].Speed = 700;
        return JsonUtility.ToJson(r);
    }

    static void Store(int slot, string json)
    {
        // A rover counts only when its name is listed and its JSON is saved, so both are written.
        StorageModel.AddRoverName(Player, "sandboxRover_" + slot);
        StorageModel.SaveRover(Player, "sandboxRover_" + slot, json);
    }

    /// <summary>
    /// PlayerPrefs.GetString returns an empty string for a missing key, so an unsaved slot reads as
    /// empty rather than throwing.
    /// </summary>
    static string Stored(int slot) => PlayerPrefs.GetString("player_" + Player + "_rover_sandboxRover_" + slot + "_key");

    static void Select(MenuHandler menu, int slot)
    {
        menu.slots[slot].toggle.isOn = true;
        Engine.Step(40);
    }

    static void Press(KeyCode key)
    {
        // Holding the key for one step and releasing it for the next makes a polled key press show
        // up exactly once.
        Input.SetKey(key, true);
        Engine.Step();
        Input.SetKey(key, false);
        Engine.Step();
    }

    static string Text(Button button) => button.transform.Find("Text").GetComponent<Text>().text;

    /// <summary>
    /// The FindObjectsOfType overload without a flag returns active objects only.
    /// </summary>
    static T[] All<T>() where T : Object => Object.FindObjectsOfType<T>();

    /// <summary>Part counts, joint counts, keys and speeds of a stored rover.</summary>
    static string Summary(string json)
    {
        // Fields are joined in a fixed order: ten part counts, five joint totals, then keys and
        // speed for tires, rotors, rams (with the initial length) and steerings (with 0).
        var r = JsonUtility.FromJson<SerializableRover>(json);
        return string.Join("|", r.Beams.Length, r.Rods.Length, r.Links.Length, r.Springs.Length, r.Hydraulics.Length,
            r.Tires.Length, r.Motors.Length, r.Steerings.Length, r.Rotors.Length, r.Bearings.Length,
            r.Beams.Sum(b => b.FixedJoints.Length), r.Rods.Sum(b => b.HingeJoints.Length + b.FixedJoints.Length),
            r.Links.Sum(l => l.LinkJoints.Length), r.CentralUnit.joints.Length, r.Rotors.Sum(o => o.rodJoints.Length),
            Keys(r.Tires.Select(t => (t.Actions, t.Speed))), Keys(r.Rotors.Select(o => (o.Actions, o.Speed))),
            Keys(r.Hydraulics.Select(h => (h.Actions, h.InitializeLength))), Keys(r.Steerings.Select(o => (o.Actions, 0f))));
    }

    /// <summary>
    /// Each part becomes its KeyCode names joined by plus, then @ and its speed, for example
    /// T+G@700; parts are separated by commas.
    /// </summary>
    static string Keys(System.Collections.Generic.IEnumerable<(int[] keys, float speed)> parts) =>
        string.Join(",", parts.Select(p => string.Join("+", p.keys.Select(k => (KeyCode)k)) + "@" + p.speed));

    [Fact]
    public void PartOptions()
    {
        Store(0, FullRover());
        OpenSandbox();
        var menu = Find<MenuHandler>();
        var parts = menu.GetComponent<PartsMenu>();
        var tire = Find<Tire>();
        var hydraulic = Find<Hydraulic>();
        // With a tire and a ram selected, the parts menu shows exactly their panels, tires and
        // hydraulics, and not steering.
        tire.SetSelected(true);
        hydraulic.SetSelected(true);

        menu.OpenPartsMenu();
        Engine.Step();
        Assert.True(menu.PartsMenu.gameObject.activeSelf);
        Assert.False(menu.BuildingMenu.gameObject.activeSelf);
        Assert.True(parts.TiresPanel.gameObject.activeSelf);
        Assert.True(parts.HydraulicsPanel.gameObject.activeSelf);
        Assert.False(parts.SteeringPanel.gameObject.activeSelf);
        Assert.Equal("T", Text(parts.TireUpBtn));
        // The velocity slider starts at the tire's stored 700.
        Assert.Equal(700, parts.RotatyVelocitySlider.value);

        // Each key button picks the action, then waits for a key.
        parts.ForwardTire();
        parts.SelectKey(parts.TireUpBtn);
        Engine.Step();
        Press(KeyCode.X);
        parts.ShortenHydraulics();
        parts.SelectKey(parts.HydraulicDownBtn);
        Engine.Step();
        Press(KeyCode.Y);
        // Only the chosen action changes: tire action 0 takes X, ram action 1 takes Y, and tire
        // action 1 keeps G.
        Assert.Equal(KeyCode.X, tire.GetActionKey(0));
        Assert.Equal(KeyCode.Y, hydraulic.GetActionKey(1));
        Assert.Equal(KeyCode.G, tire.GetActionKey(1));
        Assert.Equal("X", Text(parts.TireUpBtn));

        parts.RotatyVelocitySlider.value = 250;
        parts.HydraulicSlider.value = 0.5f;
        // The sliders write through to the selected parts at once, and the title shows the length
        // as a percentage, 0.5 as 50%.
        Assert.Equal(250, tire.Speed);
        Assert.Equal(0.5f, hydraulic.InitializeLength);
        Assert.Equal("Initialize length (50%):", parts.HydraulicSliderTitle.text);
    }

    [Fact]
    public void PartsMenuCapturesOneKeyAndShowsDashForMixedValues()
    {
        Store(0, FullRover());
        OpenSandbox();
        var menu = Find<MenuHandler>();
        var parts = menu.GetComponent<PartsMenu>();
        var tire = Find<Tire>();
        var rotor = Find<Rotor>();
        tire.SetSelected(true);
        rotor.SetSelected(true);
        menu.OpenPartsMenu();
        Engine.Step();
        // Tire T/G at 700 rpm, rotor J/L at 300 rpm.
        Assert.Equal("-", Text(parts.TireUpBtn));
        Assert.Equal("max velocity (- rpm):", parts.RotatyVelocitySliderTitle.text);
        // The speeds of 700 and 300 differ, so the slider reads 0 and the title shows a dash.
        Assert.Equal(0, parts.RotatyVelocitySlider.value);
        // No ram is selected, so the hydraulics panel stays hidden.
        Assert.False(parts.HydraulicsPanel.gameObject.activeSelf);

        // A key already down when the action is picked is not taken.
        parts.BackwardTire();
        parts.SelectKey(parts.TireDownBtn);
        Input.SetKey(KeyCode.M, true);
        Engine.Step();
        Input.SetKey(KeyCode.M, false);
        // The held M is ignored, and the button shows blank while it waits.
        Assert.Equal("", Text(parts.TireDownBtn));
        // Return and Enter are never captured; the next key binds every selected part, once.
        Press(KeyCode.Return);
        Press(KeyCode.KeypadEnter);
        Press(KeyCode.PageUp);
        Press(KeyCode.N);
        // Only PageUp, the first key after the ignored Return and KeypadEnter, is bound; the N
        // that follows changes nothing, since both parts still hold PageUp.
        Assert.Equal(KeyCode.PageUp, tire.GetActionKey(1));
        Assert.Equal(KeyCode.PageUp, rotor.GetActionKey(1));
        // A key name of two words is split over two lines on the button.
        Assert.Equal("Page" + Environment.NewLine + "Up", Text(parts.TireDownBtn));

        // Cancelled capture shows the old key again.
        parts.BackwardTire();
        parts.SelectKey(parts.TireDownBtn);
        Engine.Step();
        // OnBack ends the wait, so the later N press binds nothing.
        parts.OnBack();
        Press(KeyCode.N);
        Assert.Equal(KeyCode.PageUp, tire.GetActionKey(1));
        Assert.Equal("Page" + Environment.NewLine + "Up", Text(parts.TireDownBtn));
        // So does picking another key button while one waits.
        parts.BackwardTire();
        parts.SelectKey(parts.TireDownBtn);
        Engine.Step();
        parts.ForwardTire();
        parts.SelectKey(parts.TireUpBtn);
        Assert.Equal("Page" + Environment.NewLine + "Up", Text(parts.TireDownBtn));
    }

    [Fact]
    public void SlotsAndSaving()
    {
        Store(1, PreFilledRovers.rover1);
        var game = OpenSandbox();
        var menu = Find<MenuHandler>();
        // The empty slot 0 got a new rover, saved with its central unit only.
        Assert.Contains("sandboxRover_0", StorageModel.GetRoverNames(Player));
        Assert.Empty(JsonUtility.FromJson<SerializableRover>(Stored(0)).Beams);

        Select(menu, 1);
        Assert.Equal(1, game.CurrentSlot);
        Assert.Equal(15, All<Beam>().Length);
        Assert.Equal(4, All<Rod>().Length);
        Assert.Single(All<Tire>());
        Assert.Single(All<Steering>());
        // Once rover1 is built, the central unit carries two FixedJoints.
        Assert.Equal(2, game.CurrentRover.GetComponents<FixedJoint>().Length);
        Find<Tire>().SetKey(0, KeyCode.Z);
        // Save writes the current slot, so the changed key lands in slot 1's JSON.
        menu.Save();
        Engine.Step();
        Assert.Equal((int)KeyCode.Z, JsonUtility.FromJson<SerializableRover>(Stored(1)).Tires[0].Actions[0]);

        // Slot 2 was empty, so picking it leaves a lone central unit in the scene and lists a new
        // name for the slot.
        Select(menu, 2);
        Assert.Equal(2, game.CurrentSlot);
        Assert.Empty(All<Beam>());
        Assert.Single(All<CentralUnit>());
        Assert.Contains("sandboxRover_2", StorageModel.GetRoverNames(Player));

        // Back in slot 1, the saved Z returns with the rover, and CurrentRover is the newly built
        // central unit.
        Select(menu, 1);
        Assert.Equal(15, All<Beam>().Length);
        Assert.Equal(KeyCode.Z, Find<Tire>().GetActionKey(0));
        Assert.Equal(game.CurrentRover, Find<CentralUnit>());
    }

    [Fact]
    public void SavedRoverIsRebuiltWithEveryPart()
    {
        Store(0, FullRover());
        OpenSandbox();
        Find<MenuHandler>().Save();
        Engine.Step();
        var first = Stored(0);
        var summary = Summary(first);
        // Every part; rover1's 16 beam joints less the two the bearing replaced; the keys, speeds and length set above.
        Assert.Equal("15|4|1|1|1|1|1|1|1|1|14|12|2|2|0|T+G@700|J+L@300|I+K@0.8|LeftArrow+RightArrow@0", summary);

        // Loaded again from the stored rover, it saves the same.
        OpenSandbox();
        Find<MenuHandler>().Save();
        Engine.Step();
        // Summary leaves out ids and positions, so only counts, joints and keys must match between
        // the two saves.
        Assert.Equal(summary, Summary(Stored(0)));

        // A ram whose main beam is unknown is left out, and the parts after it still load.
        var rover = JsonUtility.FromJson<SerializableRover>(FullRover());
        rover.Hydraulics[0].MainBeamId = "none";
        rover.Hydraulics[0].Index = 1;
        Store(0, JsonUtility.ToJson(rover));
        OpenSandbox();
        Assert.Empty(All<Hydraulic>());
        Assert.Single(All<Rotor>());
        Assert.Single(All<Tire>());
        // With the ram left out, the builder's CurrentIndex stays 0 and does not take the skipped
        // ram's Index of 1.
        Assert.Equal(0, Find<HydraulicBuilder>().CurrentIndex);
    }

    [Fact]
    public void Driving()
    {
        Store(0, FullRover());
        var game = OpenSandbox();
        var menu = Find<MenuHandler>();
        var sounds = Find<RoverSoundEffects>();
        menu.Play();
        Engine.Step(2);
        Assert.Equal(GameHandler.GameMode.Driving, game.Mode);
        Assert.True(menu.DrivingMenu.gameObject.activeSelf);
        Assert.False(menu.BuildingMenu.gameObject.activeSelf);
        var cu = game.CurrentRover;
        // Every part in the scene must belong to this central unit's connection group and be out
        // of building mode.
        Assert.Equal(All<BasePart>().Length, cu.FindConnections().Count(p => p.ConnectedCU == cu.ConnectionUid && !p.BuildingMode));
        // Driving makes parts physical: the tire's body is no longer kinematic.
        Assert.False(Find<Tire>().GetComponent<Rigidbody>().isKinematic);

        var keys = new[] { KeyCode.T, KeyCode.J, KeyCode.UpArrow, KeyCode.LeftArrow, KeyCode.I };
        foreach (var key in keys) Input.SetKey(key, true);
        Engine.Step(10);
        var tire = Find<Tire>().Joint;
        var rotor = Find<Rotor>().Joint;
        var motor = Find<Motor>().Joint;
        Assert.True(tire.useMotor && rotor.useMotor && motor.useMotor);
        // The expected motor values with the first key of each pair held are: tire -100 at force
        // 10000, rotor -300 and motor -500.
        Assert.Equal(-100, tire.motor.targetVelocity);
        Assert.Equal(10000, tire.motor.force);
        Assert.Equal(-300, rotor.motor.targetVelocity);
        Assert.Equal(-500, motor.motor.targetVelocity);
        Assert.True(Find<Steering>().SteeringJoint.targetPosition.x > 0.05f);
        var ram = (SpringJoint)Find<Hydraulic>().Joint;
        Assert.True(ram.minDistance > 1.05f && ram.maxDistance == ram.minDistance);
        // Exactly two looping sounds play while parts are driven.
        Assert.Equal(2, sounds.GetComponents<AudioSource>().Count(s => s.isPlaying && s.loop));
        foreach (var key in keys) Input.SetKey(key, false);
        Engine.Step(2);
        // Releasing the keys turns the tire motor off and sets the rotor's target back to 0.
        Assert.False(tire.useMotor);
        Assert.Equal(0, rotor.motor.targetVelocity);

        // A broken link joint reconnects the rover.
        var uid = cu.ConnectionUid;
        Object.Destroy(Find<Link>().GetComponent<ConfigurableJoint>());
        Engine.Step(2);
        // A new ConnectionUid marks the regrouping after the joint is gone.
        Assert.NotEqual(uid, cu.ConnectionUid);

        // Driven out of the building area, the rover frees the slots; clicking it switches back to it.
        foreach (var part in cu.FindConnections()) part.transform.position += V(20, 0, 0);
        Engine.Step(2);
        Select(menu, 1);
        menu.Play();
        Engine.Step(2);
        Assert.Equal(1, game.CurrentSlot);
        // The click is aimed just above the central unit's position.
        Click(cu.transform.position + V(0, 0.12f, 0));
        Assert.Equal(0, game.CurrentSlot);
        Assert.Equal(cu, game.CurrentRover);

        menu.ReturnGarage();
        Engine.Step(40);
        Assert.Equal(GameHandler.GameMode.Building, game.Mode);
        Assert.True(menu.BuildingMenu.gameObject.activeSelf);
        // cu == null uses Unity's overloaded equality, which is true for a destroyed object, so
        // the driven rover was destroyed and the slot's rover rebuilt.
        Assert.True(cu == null);
        Assert.Equal(15, All<Beam>().Length);
        Assert.Equal(game.CurrentRover, Find<CentralUnit>());

        // Driven from the building area, the rover locks the slots each time; back in the garage they are free.
        for (int i = 0; i < 2; i++)
        {
            menu.Play();
            Engine.Step(2);
            Assert.False(menu.slots[1].toggle.enabled);
            menu.ReturnGarage();
            Engine.Step(40);
            Assert.True(menu.slots[1].toggle.enabled);
        }
    }

    [Fact]
    public void BrokenRoverDisablesItsSlotForGood()
    {
        Store(0, PreFilledRovers.rover1);
        var game = OpenSandbox();
        var menu = Find<MenuHandler>();
        menu.Play();
        Engine.Step(2);
        // The whole rover falls below y = -30.
        foreach (var part in game.CurrentRover.FindConnections()) part.transform.position += V(0, -31, 0);
        Engine.Step(40);
        // The next slot without a healthy rover is chosen and built.
        Assert.Equal(1, game.CurrentSlot);
        Assert.True(game.HasRoversAvailable);
        Assert.Equal(GameHandler.GameMode.Building, game.Mode);
        var broken = menu.slots[0];
        Assert.True(broken.Broken);
        Assert.False(broken.toggle.enabled);
        // A broken slot's background is drawn at half alpha.
        Assert.Equal(new Color(1, 1, 1, 0.5f), broken.transform.Find("Background").GetComponent<Image>().color);

        // SetSlotEnabled cannot re-enable a broken slot, while a healthy slot switches both ways
        // and gets its white background back.
        menu.SetSlotEnabled(0, true);
        menu.SetSlotEnabled(2, false);
        Assert.False(broken.toggle.enabled);
        Assert.False(menu.slots[2].toggle.enabled);
        menu.SetSlotEnabled(2, true);
        Assert.True(menu.slots[2].toggle.enabled);
        Assert.Equal(Color.white, menu.slots[2].transform.Find("Background").GetComponent<Image>().color);
    }

    [Fact]
    public void RoverGallery()
    {
        Store(0, PreFilledRovers.rover1);
        OpenSandbox();
        var menu = Find<MenuHandler>();
        var gallery = menu.RoverGalleryMenu.GetComponent<RoverGalleryMenu>();
        menu.ShowRoverGallery();
        Engine.Step();
        Assert.True(menu.RoverGalleryMenu.gameObject.activeSelf);
        Assert.False(menu.BuildingMenu.gameObject.activeSelf);
        // The grid starts with only the save-new item.
        Assert.Single(gallery.GridLayout.transform.Cast<Transform>());

        gallery.SaveToGallery();
        Engine.Step(3);
        // The first gallery rover gets the name Rover 1.
        Assert.Equal(new[] { "Rover 1" }, StorageModel.GetGalleryRoverNames(Player));
        var image = StorageModel.LoadRoverImageFromGallery(Player, "Rover 1");
        Assert.Equal(64, image.Width);
        // The stored image is 64 by 64 pixels at three bytes each, kept as base64 in Data.
        Assert.Equal(64 * 64 * 3, Convert.FromBase64String(image.Data).Length);
        // The capturer is inactive again once saving has ended.
        Assert.False(gallery.GalleryCapturer.gameObject.activeSelf);
        var items = gallery.GridLayout.transform.Cast<Transform>().Select(t => t.name).ToArray();
        // Saved rovers are listed before the SaveNew item.
        Assert.Equal(new[] { "Rover 1", "SaveNew" }, items);
        var item = gallery.GridLayout.transform.Find("Rover 1");
        Assert.Equal(64, item.GetComponentInChildren<RawImage>().texture.width);

        menu.BackToBuilding();
        Select(menu, 2);
        Assert.Empty(All<Beam>());
        menu.ShowRoverGallery();
        Engine.Step();
        // CopyToSlot builds the gallery rover in the current slot, which is the empty slot 2,
        // returns to Build mode and saves the rover to that slot.
        gallery.GridLayout.transform.Find("Rover 1").GetComponent<RoverGalleryItem>().CopyToSlot();
        Engine.Step(40);
        Assert.Equal(MenuHandler.MenuMode.Build, menu.Mode);
        Assert.Equal(15, All<Beam>().Length);
        Assert.Equal(15, JsonUtility.FromJson<SerializableRover>(Stored(2)).Beams.Length);

        menu.ShowRoverGallery();
        Engine.Step();
        // Remove deletes both the name and the image, leaving only the save-new item.
        gallery.GridLayout.transform.Find("Rover 1").GetComponent<RoverGalleryItem>().Remove();
        Engine.Step();
        Assert.Empty(StorageModel.GetGalleryRoverNames(Player));
        Assert.Null(StorageModel.LoadRoverImageFromGallery(Player, "Rover 1"));
        Assert.Single(gallery.GridLayout.transform.Cast<Transform>());
    }

    [Fact]
    public void Camera()
    {
        var game = OpenSandbox();
        var view = Find<camera>();
        var cam = view.transform;
        // Holds a key for ten steps, releases it for one, and returns how far the camera moved.
        Vector3 Hold(KeyCode key)
        {
            var from = cam.position;
            Input.SetKey(key, true);
            Engine.Step(10);
            Input.SetKey(key, false);
            Engine.Step();
            return cam.position - from;
        }
        // W and S move along z, D and A along x, and Q and E along y, each by more than 0.1.
        Assert.True(Hold(KeyCode.W).z > 0.1f);
        Assert.True(Hold(KeyCode.S).z < -0.1f);
        Assert.True(Hold(KeyCode.D).x > 0.1f);
        Assert.True(Hold(KeyCode.A).x < -0.1f);
        Assert.True(Hold(KeyCode.Q).y > 0.1f);
        Assert.True(Hold(KeyCode.E).y < -0.1f);

        // The right button pans 100 pixels per unit.
        Input.mousePosition = V(900, 500, 0);
        Engine.Step();
        var from = cam.position;
        Input.SetMouseButton(1, true);
        Input.mousePosition = V(1000, 500, 0);
        Engine.Step();
        Input.SetMouseButton(1, false);
        // Moving the mouse 100 pixels to the right moves the camera 1 unit to the left.
        Assert.Equal(from.x - 1, cam.position.x, 3);
        // The middle button turns the view.
        Input.SetMouseButton(2, true);
        Input.mousePosition = V(1100, 500, 0);
        // This is read before the step, so it holds the view direction from before the drag.
        var turned = cam.forward;
        Engine.Step();
        Input.SetMouseButton(2, false);
        Assert.True(Vector3.Angle(turned, cam.forward) > 5);
        // One wheel notch brings the view 10% closer.
        var distance = Vector3.Distance(cam.position, view.buildingPosition);
        Input.mouseScrollDelta = new Vector2(0, 1);
        Engine.Step(100);
        // The 100 steps let the zoom settle before the distance to buildingPosition is compared
        // with 90% of the old distance.
        Assert.Equal(distance * 0.9f, Vector3.Distance(cam.position, view.buildingPosition), 2);

        // Driving: the view follows the rover from behind and stays in front of a wall.
        Find<MenuHandler>().Play();
        game.CurrentRover.transform.position = V(20, 0, 20);
        Engine.Step(300);
        var target = V(20, 1, 20);
        // The view settles 6 units from a point 1 unit above the rover, on the lower-z side.
        Assert.Equal(6, Vector3.Distance(cam.position, target), 1);
        Assert.True(cam.position.z < 20);
        var wall = new GameObject("Wall").AddComponent<BoxCollider>();
        wall.transform.position = V(20, 1, 12);
        wall.size = V(10, 10, 10);
        Engine.Step(100);
        // A box 10 units wide centred at z 12 reaches z 17, so the camera must stay past 17.1,
        // between the wall and the rover.
        Assert.True(cam.position.z > 17.1f);
    }

    [Fact]
    public void Tutorial()
    {
        OpenSandbox();
        var menu = Find<MenuHandler>();
        menu.ShowTutorial();
        Engine.Step(30);
        Assert.True(menu.TutorialCanvas.gameObject.activeSelf);
        Assert.False(menu.BuildingMenu.gameObject.activeSelf);
        // Opening the tutorial turns the ambient sound almost off.
        Assert.True(menu.AmbientSound.volume < 0.05f);

        var video = menu.TutorialCanvas.GetComponent<videoPlayer>();
        Assert.True(video.Player.isPlaying);
        // The slider shows the frame divided by 300, within one frame of the player's position.
        Assert.InRange(video.VideoSlider.value, (video.Player.frame - 1) / 300f, video.Player.frame / 300f);
        video.PlayButtonClicked();
        var frame = video.Player.frame;
        Engine.Step(5);
        // While paused, the frame stays the same over five steps and the button shows the play
        // sprite.
        Assert.Equal(frame, video.Player.frame);
        Assert.Equal(video.PlaySprite, video.PlayButton.image.sprite);
        video.PlayButtonClicked();
        Assert.Equal(video.PauseSprite, video.PlayButton.image.sprite);

        // Seeking: the slider's fraction picks the frame, and playing goes on after half a second.
        video.SliderEditBegin();
        video.VideoSlider.value = 0.5f;
        Engine.Step(5);
        video.SliderEditEnd();
        // Half of 300 frames is frame 150, and playing is held back until half a second has
        // passed.
        Assert.Equal(150, video.Player.frame);
        Assert.False(video.Player.isPlaying);
        Engine.Step(30);
        Assert.True(video.Player.isPlaying);
        Assert.True(video.VideoSlider.value > 0.5f);

        menu.CloseTutorial();
        Engine.Step(30);
        Assert.False(menu.TutorialCanvas.gameObject.activeSelf);
        Assert.True(menu.BuildingMenu.gameObject.activeSelf);
        Assert.True(menu.AmbientSound.volume > 0.95f);

        // Escape leaves the tutorial as Close does, ambient sound included.
        menu.ShowTutorial();
        Engine.Step(30);
        Input.SetKey(KeyCode.Escape, true);
        Engine.Step();
        Input.SetKey(KeyCode.Escape, false);
        Engine.Step(30);
        Assert.False(menu.TutorialCanvas.gameObject.activeSelf);
        Assert.True(menu.AmbientSound.volume > 0.95f);
    }
}
