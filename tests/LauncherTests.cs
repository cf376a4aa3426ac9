using System;
using System.CodeDom.Compiler;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;
using Microsoft.CSharp;
using Xunit;

// Each test lays out the example's scene from an empty VelraRix folder, in a folder holding the link C: -> /.
public class LauncherTests
{
    /// <summary>
    /// Where C: is no drive, this path is relative, so it resolves through the C: link in the
    /// working directory to /Program Files/VelraRix/.
    /// </summary>
    const string Root = "C:/Program Files/VelraRix/";
    static readonly string Here = Path.Combine(Path.GetTempPath(), "rmlauncher-tests");

    /// <summary>
    /// xUnit builds a new instance per test, so this runs before each one; the working directory
    /// must be set before the C: check because that path is relative.
    /// </summary>
    public LauncherTests()
    {
        Directory.CreateDirectory(Here);
        Directory.SetCurrentDirectory(Here);
        if (!Directory.Exists("C:"))
            Process.Start("ln", "-s / C:").WaitForExit();
        if (Directory.Exists(Root))
            Directory.Delete(Root, true);
        Directory.CreateDirectory(Root + "RMLauncher");
    }

    /// <summary>
    /// The archive must be disposed before ToArray, because closing it writes the central
    /// directory; nested archives are passed as entry data, as in the update test.
    /// </summary>
    static byte[] Zip(params (string Name, byte[] Data)[] entries)
    {
        var bytes = new MemoryStream();
        using (var zip = new ZipArchive(bytes, ZipArchiveMode.Create))
            foreach (var (name, data) in entries)
                using (var entry = zip.CreateEntry(name).Open())
                    entry.Write(data, 0, data.Length);
        return bytes.ToArray();
    }

    static byte[] Text(string text) => System.Text.Encoding.UTF8.GetBytes(text);

    static string Serve(string name, byte[] data)
    {
        var path = Path.Combine(Here, name);
        File.WriteAllBytes(path, data);
        return new Uri(path).AbsoluteUri;
    }

    static string PublishVersion(string lines) =>
        Serve("LauncherVersion.zip", Zip(("VelraRix-main/LauncherVersion.txt", Text(lines)), ("VelraRix-main/README.md", Text("VelraRix"))));

    // A tiny RMLauncher.exe that leaves RMLauncher.exe.started beside itself when it is started.
    static byte[] MarkingExe()
    {
        // The program is compiled at run time into Here/mark.exe, which each call overwrites; any
        // compiler error fails the test through Assert.Empty.
        var options = new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(Here, "mark.exe") };
        var built = new CSharpCodeProvider().CompileAssemblyFromSource(options,
            "class P { static void Main() { System.IO.File.WriteAllText(typeof(P).Assembly.Location + \".started\", \"\"); } }");
        Assert.Empty(built.Errors);
        return File.ReadAllBytes(options.OutputAssembly);
    }

    static void AssertStarted(string exe)
    {
        // The started program runs in a process of its own, so this polls up to 300 times every
        // 100 ms, about 30 seconds, before failing.
        for (int i = 0; i < 300 && !File.Exists(exe + ".started"); i++)
            Thread.Sleep(100);
        Assert.True(File.Exists(exe + ".started"), exe + " was not started");
    }

    static void Save(string version, bool newLauncher)
    {
        Directory.CreateDirectory(Root + "rzz");
        SaveSystem.SavePlayer(new Player { Version_Launcher = version, New_Launcher = newLauncher });
    }

    /// <summary>
    /// A null newLauncherUrl still enters the collection, but its indexer then gives null, which
    /// Scene.Run skips, so Download_new_Launcher keeps its default.
    /// </summary>
    static RMLauncher Run(string versionUrl, string newLauncherUrl = null) =>
        Run(new NameValueCollection { { "Version_Launcher", "1.0" }, { "Download_Launch_Version", versionUrl }, { "Download_new_Launcher", newLauncherUrl } });

    static RMLauncher Run(NameValueCollection inspector, params string[] buttons)
    {
        // Swapping Console.Error catches whatever FrameLoop.Report writes, so an exception in any
        // Start or coroutine fails the test; the finally restores the real stream before
        // asserting.
        var stderr = Console.Error;
        var errors = new StringWriter();
        Console.SetError(errors);
        try
        {
            return Scene.Run(inspector, buttons);
        }
        finally
        {
            Console.SetError(stderr);
            Assert.Equal("", errors.ToString());
        }
    }

    [Fact]
    public void FirstStartSavesTheDefaultVersionAndShowsGamesWhenItIsPublished()
    {
        var launcher = Run(PublishVersion("0.9\n1.0\n"));

        var saved = SaveSystem.LoadPlayer();
        Assert.Equal("1.0", saved.Version_Launcher);
        Assert.False(saved.New_Launcher);
        Assert.Equal("1.0", launcher.Launcher_Version.text);
        Assert.Equal("Current Version", launcher.Kb.text);
        Assert.Equal((1920, 1080), (UnityEngine.Screen.width, UnityEngine.Screen.height));
        Assert.True(launcher.Button_Games.activeSelf);
        Assert.False(File.Exists(Root + "RMLauncher/VelraRix-main/LauncherVersion.txt"));
        Assert.False(File.Exists(Root + "RMLauncher/LauncherVersion.zip"));
        // A second start unpacks the same archive again.
        Assert.True(Run(PublishVersion("1.0")).Button_Games.activeSelf);
    }

    [Fact]
    public void LaterStartShowsTheSavedVersion()
    {
        Save("0.9", false);

        var launcher = Run(PublishVersion("0.9"));

        Assert.Equal("0.9", launcher.Launcher_Version.text);
        Assert.True(launcher.Button_Games.activeSelf);
    }

    [Fact]
    public void FailedVersionDownloadKeepsGamesHidden()
    {
        // The file does not exist, so the stub's download throws inside its thread and ends with
        // ConnectionError.
        var launcher = Run(new Uri(Path.Combine(Here, "missing.zip")).AbsoluteUri);

        Assert.False(launcher.Button_Games.activeSelf);
        Assert.False(Directory.Exists(Root + "temp"));
    }

    [Fact]
    public void NewVersionIsDownloadedUnpackedSavedAndStarted()
    {
        // The update's top folder holds the marking executable and two nested archives; the
        // asserts expect their contents unpacked beside them under temp.
        var update = Serve("Launcher.zip", Zip(
            ("VelraRix-Test/RMLauncher.exe", MarkingExe()),
            ("VelraRix-Test/UnityDll.zip", Zip(("UnityEngine.dll", Text("dll")))),
            ("VelraRix-Test/RMLauncher_Data/sharedassets0.assets.resS.zip", Zip(("sharedassets0.assets.resS", Text("art"))))));

        var launcher = Run(PublishVersion("2.0"), update);

        Assert.StartsWith("Download Patch : ", launcher.Kb.text);
        Assert.True(File.Exists(Root + "temp/VelraRix-Test/UnityEngine.dll"));
        Assert.True(File.Exists(Root + "temp/VelraRix-Test/RMLauncher_Data/sharedassets0.assets.resS"));
        var saved = SaveSystem.LoadPlayer();
        Assert.Equal("2.0", saved.Version_Launcher);
        Assert.True(saved.New_Launcher);
        AssertStarted(Root + "temp/VelraRix-Test/RMLauncher.exe");
    }

    [Fact]
    public void PendingUpdateIsInstalledFromTempAndStarted()
    {
        // Seeds a pending update: the save marks a new launcher, RMLauncher holds a stale file and
        // temp holds an unpacked update.
        Save("2.0", true);
        File.WriteAllText(Root + "RMLauncher/old.dll", "");
        Directory.CreateDirectory(Root + "temp/VelraRix-Test/RMLauncher_Data");
        File.WriteAllBytes(Root + "temp/VelraRix-Test/RMLauncher.exe", MarkingExe());
        File.WriteAllText(Root + "temp/VelraRix-Test/UnityEngine.dll", "");
        File.WriteAllText(Root + "temp/VelraRix-Test/RMLauncher_Data/sharedassets0.assets.resS", "");

        // The cast picks the one-URL overload; a bare null would fit both Run overloads and not
        // compile.
        var launcher = Run((string)null);

        Assert.StartsWith("Patch Extraction : ", launcher.Kb.text);
        Assert.False(File.Exists(Root + "RMLauncher/old.dll"));
        Assert.True(File.Exists(Root + "RMLauncher/UnityEngine.dll"));
        Assert.True(File.Exists(Root + "RMLauncher/RMLauncher_Data/sharedassets0.assets.resS"));
        Assert.False(SaveSystem.LoadPlayer().New_Launcher);
        AssertStarted(Root + "RMLauncher/RMLauncher.exe");
    }

    [Fact]
    public void NormalStartCleansTemp()
    {
        Directory.CreateDirectory(Root + "temp/VelraRix-Test");
        File.WriteAllText(Root + "temp/Launcher.zip", "");

        Run((string)null);

        Assert.False(File.Exists(Root + "temp/Launcher.zip"));
        Assert.False(Directory.Exists(Root + "temp/VelraRix-Test"));
    }

    [Fact]
    public void EachButtonOpensItsOwnAddress()
    {
        var links = new NameValueCollection();
        foreach (var field in new[] { "Web_Site", "News_1", "News_2", "Social_1", "Social_2", "Social_3" })
            links[field] = "https://velrarix.example/" + field;
        // Console.Out is swapped because the stub's Application.OpenURL writes each address there.
        var stdout = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);

        Run(links, "WebSite", "News1", "News2", "Facebook", "Discord", "Youtube");

        Console.SetOut(stdout);
        // With the shared prefix stripped, the output must list the field names in click order,
        // one address per button.
        Assert.Equal("Web_Site News_1 News_2 Social_1 Social_2 Social_3", output.ToString().Replace("https://velrarix.example/", "").Replace(Environment.NewLine, " ").Trim());
    }
}
