using System;
using UnityEngine;

/// <summary>
/// The start: does the engine's part (builds the boot scene, registers the scenes), loads the
/// level through GameManager and runs frames, printing the log.
/// </summary>
public static class Program
{
    public static int Main()
    {
        Application.persistentDataPath = System.IO.Path.Combine(AppContext.BaseDirectory, "persistent");
        GameManager gameManager = Boot.Start();
        Console.WriteLine("Boot: GameManager " + (gameManager != null ? "up" : "missing"));
        EngineHost.RunFrames(10);

        gameManager.LoadScene(1);
        EngineHost.RunFrames(120);
        Console.WriteLine("Scene: " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name
            + ", player at " + gameManager.player?.transform.position + " in " + gameManager.player?.fsm.State);

        var input = Rewired.ReInput.players.GetPlayer(0);
        input.SetAxis("Horizontal", 1);
        EngineHost.RunFrames(60);
        input.SetAxis("Horizontal", 0);
        input.Press("Jump");
        EngineHost.RunFrames(10);
        input.Release("Jump");
        EngineHost.RunFrames(60);
        Console.WriteLine("Frames run: " + Time.frameCount + ", player at " + gameManager.player.transform.position
            + ", exceptions: " + EngineHost.Exceptions.Count);
        return EngineHost.Exceptions.Count == 0 ? 0 : 1;
    }
}
