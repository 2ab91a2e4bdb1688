using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts with an empty scene, a fresh PlayerPrefs file and the host's scenes registered.
/// </summary>
public abstract class GameTest : IDisposable
{
    readonly string prefs = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");

    protected GameTest()
    {
        Engine.Reset();
        Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", prefs);
        PlayerPrefs.DeleteAll();
        Scenes.Register();
    }

    public void Dispose()
    {
        Engine.Reset();
        File.Delete(prefs);
    }

    protected static void Load(string scene, int frames = 1)
    {
        SceneManager.LoadSceneAsync(scene);
        Engine.Step(frames);
    }

    protected static T Find<T>() where T : UnityEngine.Object
    {
        return UnityEngine.Object.FindObjectOfType<T>();
    }

    /// <summary>Puts the mouse over a world point, as seen by the main camera.</summary>
    protected static void MouseAt(Vector3 world)
    {
        var screen = Camera.main.WorldToScreenPoint(world);
        Input.mousePosition = new Vector3(screen.x, screen.y, 0);
    }

    /// <summary>Presses the left button at one world point, drags to another and releases.</summary>
    protected static void Drag(Vector3 from, Vector3 to)
    {
        MouseAt(from);
        Engine.Step();
        Input.SetMouseButton(0, true);
        Engine.Step();
        MouseAt(to);
        Engine.Step();
        Input.SetMouseButton(0, false);
        Engine.Step(15);
    }

    /// <summary>Clicks the left button at a world point.</summary>
    protected static void Click(Vector3 at)
    {
        Drag(at, at);
    }

    /// <summary>Loads the sandbox as the main menu's button does and waits for the slot-0 rover.</summary>
    protected static GameHandler OpenSandbox()
    {
        Load("mainMenuScene");
        Find<MainMenu>().OpenSandbox();
        for (int i = 0; i < 100 && (GameHandler.Instance == null || GameHandler.Instance.CurrentRover == null); i++) Engine.Step();
        Engine.Step(15);
        return GameHandler.Instance;
    }
}
