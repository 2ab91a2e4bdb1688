// One short run, as a player starts the game: the main menu, the sandbox button, one beam drawn from the
// central unit with the mouse, Save; then the saved rover is printed. Exits with 1 when it holds no beam.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main()
    {
        Scenes.Register();
        SceneManager.LoadSceneAsync("mainMenuScene");
        Engine.Step();
        UnityEngine.Object.FindObjectOfType<MainMenu>().OpenSandbox();
        for (int i = 0; i < 100 && (GameHandler.Instance == null || GameHandler.Instance.CurrentRover == null); i++) Engine.Step();
        var game = GameHandler.Instance;
        if (game == null || game.CurrentRover == null)
        {
            Console.WriteLine("The sandbox did not bring up the rover of slot 0.");
            return 1;
        }
        Engine.Step(15);

        Input.mousePosition = ScreenPoint(new Vector3(0.25f, 0, -0.5f));
        Engine.Step(3);
        Input.SetMouseButton(0, true);
        Engine.Step();
        Input.mousePosition = ScreenPoint(new Vector3(1.5f, 0, -0.5f));
        Engine.Step();
        Input.SetMouseButton(0, false);
        Engine.Step(5);

        UnityEngine.Object.FindObjectOfType<MenuHandler>().Save();
        Engine.Step(2);

        var roverId = game.GetRoverId();
        var json = PlayerPrefs.GetString(string.Format("player_{0}_rover_{1}_key", UserSession.Instance.Name, roverId));
        Console.WriteLine("Saved rover " + roverId + ":");
        Console.WriteLine(json);
        var rover = JsonUtility.FromJson<SerializableRover>(json);
        return rover != null && rover.Beams != null && rover.Beams.Length > 0 ? 0 : 1;
    }

    static Vector3 ScreenPoint(Vector3 world)
    {
        var screen = Camera.main.WorldToScreenPoint(world);
        return new Vector3(screen.x, screen.y, 0);
    }
}
