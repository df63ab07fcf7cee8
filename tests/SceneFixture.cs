using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the speech stand-in on a free port of 127.0.0.1 and gives the user's data a folder of its
/// own; starts the scene as the program does and keeps what it logs and what the service was asked.
/// </summary>
public class SceneFixture : IDisposable
{
    private readonly Process server;
    private readonly List<string> requests = new List<string>();
    private readonly List<string> log = new List<string>();
    private Scene scene;

    public SceneFixture()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
        TcpListener probe = new TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        string root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "stubs/elevenlabs/server.py")))
            root = Path.GetDirectoryName(root.TrimEnd('/'));
        ProcessStartInfo start = new ProcessStartInfo("python3", new[] { Path.Combine(root, "stubs/elevenlabs/server.py"), "--port", port.ToString() });
        start.RedirectStandardError = true;
        server = Process.Start(start);
        server.ErrorDataReceived += (sender, line) =>
        {
            lock (requests)
                requests.Add(line.Data ?? "");
        };
        server.BeginErrorReadLine();
        Stopwatch clock = Stopwatch.StartNew();
        while (!Listening(port) && clock.Elapsed.TotalSeconds < 10)
            System.Threading.Thread.Sleep(50);
        Environment.SetEnvironmentVariable("ELEVENLABS_URL", "http://127.0.0.1:" + port);

        Application.logMessageReceived += (message, stackTrace, type) =>
        {
            lock (log)
                log.Add(type + ": " + message);
        };
    }

    /// <summary>
    /// Quits the running scene, as the program does at its end, and starts a new one.
    /// </summary>
    public Scene Start(string studentName = "Maja")
    {
        if (scene != null)
            PlayerLoop.Quit();
        lock (log)
            log.Clear();
        scene = new Scene(studentName);
        scene.Wait(0);
        return scene;
    }

    public bool Logged(string text)
    {
        lock (log)
            return log.Any(line => line.Contains(text));
    }

    /// <summary>
    /// How many requests the service was sent whose line holds the text.
    /// </summary>
    public int Requests(string text = "POST")
    {
        lock (requests)
            return requests.Count(line => line.Contains(text));
    }

    public void Dispose()
    {
        PlayerLoop.Quit();
        server.Kill();
    }

    private static bool Listening(int port)
    {
        try
        {
            new TcpClient("127.0.0.1", port).Dispose();
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }
}

[CollectionDefinition("scene")]
public class SceneCollection : ICollectionFixture<SceneFixture>
{
}
