// Starts one of the two apps: registers its scene as scene 0 and runs the player on standard
// input and output.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main(string[] args)
    {
        Action scene = args.Length != 1 ? null : args[0] switch
        {
            "client" => ClientScene.Build,
            "panel" => PanelScene.Build,
            _ => null
        };
        if (scene == null)
        {
            Console.Error.WriteLine("usage: Example client|panel");
            return 2;
        }
        SceneManager.scenes.Add(scene);
        UnityPlayer.Run(Console.In, Console.Out);
        return 0;
    }
}
