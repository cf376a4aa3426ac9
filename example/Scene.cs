// Does the Unity editor's part: lays out the launcher's scene, with the inspector values from
// RMLauncher.exe.config, runs its frames, then clicks the buttons named on the command line.
using System;
using System.Collections.Specialized;
using System.Configuration;
using UnityEngine;
using UnityEngine.UI;

public static class Scene
{
    /// <summary>
    /// Builds one GameObject holding both components, gives the launcher fresh UI objects, and
    /// copies each non-null inspector string into the public field of the same name on either
    /// component. Only then does it run the frame loop, so Start already sees those values; buttons
    /// are clicked after the loop has returned.
    /// </summary>
    public static RMLauncher Run(NameValueCollection inspector, params string[] buttons)
    {
        var target = new GameObject();
        var launcher = target.AddComponent<RMLauncher>();
        var player = target.AddComponent<Player>();
        launcher.Target = player.Target = target;
        launcher.Launcher_Version = new Text();
        launcher.Kb = new Text();
        launcher.Patcher = new Slider();
        launcher.Button_Games = new GameObject();
        launcher.Button_Games.SetActive(false);
        foreach (var component in new MonoBehaviour[] { launcher, player })
            foreach (var field in component.GetType().GetFields())
                if (inspector[field.Name] != null)
                    field.SetValue(component, inspector[field.Name]);

        FrameLoop.Run();
        // Each button is the name of a public RMLauncher method, called with no arguments; a name
        // with no such method makes GetMethod return null and Invoke throw.
        foreach (var button in buttons)
            typeof(RMLauncher).GetMethod(button).Invoke(launcher, null);
        return launcher;
    }

    static void Main(string[] buttons)
    {
        var launcher = Run(ConfigurationManager.AppSettings, buttons);
        Console.WriteLine("Version: " + launcher.Launcher_Version.text);
        Console.WriteLine("Kb: " + launcher.Kb.text);
        Console.WriteLine("Games shown: " + launcher.Button_Games.activeSelf);
    }
}
