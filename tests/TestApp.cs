using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AdvancedInputFieldPlugin;
using Assets.Scripts.Common.Services.Navigation;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The app as the start joins it (AppScene), against the backend stand-in on a free local port, with
/// PlayerPrefs in a temporary folder and the frame loop on a fast clock.
/// </summary>
public sealed class TestApp : IDisposable
{
    private static readonly Dictionary<int, string> backends = new Dictionary<int, string>();
    private readonly UiDriver driver = new UiDriver(false);
    public readonly string DataPath;

    public TestApp(int flow = 1, string dataPath = null)
    {
        DataPath = dataPath ?? Directory.CreateTempSubdirectory("app-test").FullName;
        var backend = Backend(flow);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
        Environment.SetEnvironmentVariable("UNITY_HOST_MAP", "backend.example=" + backend + ";maps.googleapis.com=" + backend);
        EngineLoop.Reset();
        AppScene.Build();
        Step(3);
    }

    /// <summary>A backend stand-in whose new accounts take the given onboarding flow (one per flow).</summary>
    public static string Backend(int flow)
    {
        if (backends.TryGetValue(flow, out var url)) return url;
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Backend.dll")) { UseShellExecute = false, RedirectStandardOutput = true };
        info.Environment["BACKEND_PORT"] = port.ToString();
        info.Environment["BACKEND_REGISTRATION_FLOW"] = flow.ToString();
        var process = Process.Start(info);
        AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { process.Kill(); } catch (InvalidOperationException) { } };
        for (var i = 0; i < 200; i++)
        {
            try { using (new TcpClient("127.0.0.1", port)) break; }
            catch (SocketException) { Thread.Sleep(50); }
        }
        return backends[flow] = "http://127.0.0.1:" + port;
    }

    public string Screen => Navigator.Instance.CurrentScreen?.GetType().Name;

    public void Step(int frames = 1)
    {
        for (var i = 0; i < frames; i++) EngineLoop.Step(0.05f);
    }

    /// <summary>Runs frames until the condition holds; network answers come in real time.</summary>
    public void Until(Func<bool> condition, string what, double seconds = 20)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out waiting for " + what + " (screen " + Screen + ")");
            EngineLoop.Step(0.05f);
            Thread.Sleep(1);
        }
    }

    public void UntilScreen(string screen) => Until(() => Screen == screen, screen);

    /// <summary>A user's action, in the start's command language (see UiDriver), a frame after the last.</summary>
    public void Do(string command)
    {
        Step();
        driver.Run(command);
        Step();
    }

    public GameObject Find(string path) => UiDriver.Find(path);

    /// <summary>Whether the object is on screen (active).</summary>
    public bool Shown(string path)
    {
        try { return Find(path) != null; }
        catch (ArgumentException) { return false; }
    }

    /// <summary>The text of a label, shown or not: the path up to it must be on screen.</summary>
    public string Text(string path)
    {
        var cut = path.LastIndexOf('/');
        var label = Find(path.Substring(0, cut)).GetComponentsInChildren<Transform>(true).First(t => t.name == path.Substring(cut + 1));
        return label.GetComponents<Text>().Single().text;
    }
    public string Input(string path) => Find(path).GetComponents<AdvancedInputField>().Single().GetText();

    /// <summary>The messages of the toasts on screen.</summary>
    public IEnumerable<string> Toasts => UnityEngine.Object.FindObjectsOfType<Assets.Scripts.UI.Utils.Toast>()
        .Select(t => t.GetComponentsInChildren<Text>(true).Single().text);

    public void Dispose() => EngineLoop.Reset();
}
