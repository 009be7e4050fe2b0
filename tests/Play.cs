using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Test helper: a fresh scene from the start program on a clean engine, game statics back at
/// their first values, saved prefs in a file of the test's own; frames and keys as a player gives them.
/// </summary>
public class Play
{
    static readonly Dictionary<FieldInfo, object> firstValues = FirstValues();
    public Scene scene;
    public GameController gc;

    // Requests that no test listens for go to a closed port on this machine, never out.
    const string ClosedPort = "http://127.0.0.1:9";

    static Dictionary<FieldInfo, object> FirstValues()
    {
        Environment.SetEnvironmentVariable("UNITYWEBREQUEST_BASE_URL", ClosedPort);
        var values = new Dictionary<FieldInfo, object>();
        foreach (Type t in typeof(GameController).Assembly.GetTypes())
        {
            RuntimeHelpers.RunClassConstructor(t.TypeHandle);
            foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.IsInitOnly && !f.IsLiteral && !t.ContainsGenericParameters && !(f.GetValue(null) is System.Collections.IDictionary))
                    values[f] = f.GetValue(null);
        }
        return values;
    }

    public Play(bool build = true)
    {
        EngineLoop.Reset();
        foreach (var pair in firstValues)
            pair.Key.SetValue(null, pair.Value);
        PlayerPrefs.path = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".json");
        if (build)
            Build();
    }

    public void Build()
    {
        scene = Scene.Build();
        gc = scene.gameController;
        UnityEngine.Random.InitState(7);
    }

    public GuyEntity guy
    {
        get { return gc.player.GetComponent<GuyEntity>(); }
    }

    /// <summary>A laser of the given prefab at that point, flying that way, as an entity's Init sets it.</summary>
    public BaseLaserEntity Laser(GameObject prefab, float x, float y, Direction direction)
    {
        var laser = UnityEngine.Object.Instantiate(prefab, gc.roomRoot.transform).GetComponent<BaseLaserEntity>();
        laser.Init(new Vector3(x, y, 0), direction, null);
        return laser;
    }

    public BaseLaserEntity GuyLaser(float x, float y, Direction direction = Direction.Right)
    {
        return Laser(guy.laserPrefab, x, y, direction);
    }

    public BaseLaserEntity RobotLaser(float x, float y, Direction direction)
    {
        return Laser(gc.robotPrefab.GetComponent<RobotEntity>().laserPrefab, x, y, direction);
    }

    public void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            EngineLoop.RunFrame(1f / 60f);
    }

    public void Seconds(float seconds)
    {
        Frames((int)Math.Round(seconds * 60));
    }

    public void Command(string command)
    {
        Program.Run(scene, command);
    }

    /// <summary>Waits out the attract mode's first second, presses fire and waits until the robots may fire.</summary>
    public void StartGame()
    {
        Seconds(1.1f);
        Command("0 fire");
        Seconds(5.2f);
    }

    public T[] All<T>() where T : UnityEngine.Object
    {
        return UnityEngine.Object.FindObjectsOfType<T>();
    }

    public T Add<T>(GameObject prefab, float x, float y) where T : Component
    {
        GameObject go = UnityEngine.Object.Instantiate(prefab, gc.roomRoot.transform);
        go.transform.position = new Vector3(x, y, 0);
        return go.GetComponent<T>();
    }

    /// <summary>An empty room with no Otto on the way: only what a test adds.</summary>
    public void Quiet()
    {
        Clear<RobotEntity>();
        Clear<TankEntity>();
        Clear<JellyBotEntity>();
        gc.destroyOtto();
    }

    /// <summary>Runs body with every web request pointed at a listener of the test's own on this machine.</summary>
    public static void WithEndpoint(Action<System.Net.HttpListener> body)
    {
        var listener = new System.Net.HttpListener();
        int port = new System.Random().Next(20000, 60000);
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Environment.SetEnvironmentVariable("UNITYWEBREQUEST_BASE_URL", "http://127.0.0.1:" + port);
        try
        {
            body(listener);
        }
        finally
        {
            Environment.SetEnvironmentVariable("UNITYWEBREQUEST_BASE_URL", ClosedPort);
            listener.Stop();
        }
    }

    /// <summary>Runs frames until the listener gets the next request.</summary>
    public System.Net.HttpListenerRequest NextRequest(System.Net.HttpListener listener)
    {
        var next = listener.GetContextAsync();
        for (int i = 0; i < 500 && !next.Wait(10); i++)
            Frames(1);
        next.Result.Response.Close();
        return next.Result.Request;
    }

    /// <summary>What the console shows while the action runs.</summary>
    public static string Output(Action action)
    {
        TextWriter was = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(was);
        }
        return output.ToString();
    }

    public void Clear<T>() where T : Component
    {
        foreach (T c in All<T>())
            UnityEngine.Object.DestroyImmediate(c.gameObject);
    }
}
