using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using MiteniaServerStandIn;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One server stand-in for the test run, and a fresh scene built as the example builds it, run
/// frame by frame. Settings are the environment variables of DESIGN.md.
/// </summary>
public static class World
{
    public static readonly MiteniaServer Server = StartServer();
    public static UIRoot Root;

    [System.Runtime.InteropServices.DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    private static MiteniaServer StartServer()
    {
        MiteniaServer server = new MiteniaServer();
        server.Start(0);
        Environment.SetEnvironmentVariable("MITENIA_SERVER", server.BaseUrl);
        Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", Path.Combine(Path.GetTempPath(), "mitenia-tests-" + server.Port + ".prefs"));
        // The map host that GoogleMap names reaches the server stand-in through the proxy.
        Environment.SetEnvironmentVariable("http_proxy", server.BaseUrl);
        Environment.SetEnvironmentVariable("no_proxy", "127.0.0.1,localhost");
        // The native radio reads the process environment, which SetEnvironmentVariable leaves alone.
        setenv("UXBLUETOOTH_DEVICES", "AA:01=Lyter 7=1=0;AA:02=LyteStrip 3=0=0;AA:03=Proximity 1=0=1;AA:04=Unit 9=0=0", 1);
        Resources.Register(UxInitializationManager.TypeListFilename, UxInitializationManager.CreateManager(true).InitializationPriorityList);
        return server;
    }

    /// <summary>A new scene signed out, for that user at that location ("lat,lon" or null).</summary>
    public static UIRoot NewScene(string user, string firstScreen = "Title", string location = null)
    {
        PlayerLoop.Clear();
        Environment.SetEnvironmentVariable("MITENIA_USER", user);
        Environment.SetEnvironmentVariable("UNITY_LOCATION", location);
        Environment.SetEnvironmentVariable("UNITY_HEADING", null);
        PlayerPrefs.SetString("MiteNiaSession", string.Empty);
        MiteNiaManager.SessionCookie = null;
        MiteNiaManager.LyterAddress = string.Empty;
        MiteNiaManager.LyteStripAddress = string.Empty;
        MiteNiaManager.LyterConnectionID = -1;
        MiteNiaManager.LyteStripConnectionID = -1;
        MiteNiaManager.ActionPerformList.Clear();
        AssassinGameManager.GamesBeingPlayed.Clear();
        AssassinGameManager.Missions.Clear();
        AssassinGameManager.PlayerProfile = new UserProfile();
        AssassinGameManager.gameEventDelegate = null;
        AssassinGameManager.playerEventDelegate = null;
        Root = SceneBuilder.Build(firstScreen);
        Frames(2);
        return Root;
    }

    public static void Frames(int count, float deltaTime = 1f / 30f)
    {
        for (int i = 0; i < count; i++) PlayerLoop.RunFrame(deltaTime);
    }

    /// <summary>Runs frames until the condition holds; fails the test after the timeout.</summary>
    public static void Until(Func<bool> condition, string what, float seconds = 15f)
    {
        DateTime end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < end, "Timed out waiting for " + what + "\n" + Show());
            PlayerLoop.RunFrame(1f / 30f);
            Thread.Sleep(5);
        }
    }

    /// <summary>Runs frames for a while of real time, so that requests in flight land.</summary>
    public static void Settle(float seconds = 1f)
    {
        DateTime end = DateTime.UtcNow.AddSeconds(seconds);
        while (DateTime.UtcNow < end)
        {
            PlayerLoop.RunFrame(1f / 30f);
            Thread.Sleep(5);
        }
    }

    public static string Show()
    {
        return Root == null ? string.Empty : Program.Show(Root.gameObject, 0);
    }

    /// <summary>An example command: send, set or show.</summary>
    public static string Command(string line)
    {
        return Program.Execute(Root, line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries));
    }

    public static T Screen<T>() where T : LS_UIScreen
    {
        return LS_UIManager.Instance.PeekScreen() as T;
    }

    /// <summary>Everything the game logs while the action runs.</summary>
    public static string Log(Action action)
    {
        TextWriter original = Console.Error;
        StringWriter captured = new StringWriter();
        Console.SetError(captured);
        try
        {
            action();
        }
        finally
        {
            Console.SetError(original);
        }
        return captured.ToString();
    }
}

/// <summary>A second player, on another phone, talking to the server directly.</summary>
public class OtherPlayer
{
    private readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false });
    private string cookie;

    public OtherPlayer(string alias, string lat = null, string lon = null)
    {
        Dictionary<string, string> form = new Dictionary<string, string> { { "alias", alias } };
        if (lat != null) { form["lat"] = lat; form["lon"] = lon; }
        HttpResponseMessage response = client.PostAsync(World.Server.BaseUrl + "/2/profiles", new FormUrlEncodedContent(form)).Result;
        foreach (string header in response.Headers.GetValues("Set-Cookie")) cookie = header.Split(';')[0];
    }

    public string Call(HttpMethod method, string path, string form = "")
    {
        HttpRequestMessage request = new HttpRequestMessage(method, World.Server.BaseUrl + "/2" + path);
        request.Headers.Add("Cookie", cookie);
        if (method == HttpMethod.Post) request.Content = new StringContent(form, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");
        HttpResponseMessage response = client.SendAsync(request).Result;
        return (int)response.StatusCode + " " + response.Content.ReadAsStringAsync().Result;
    }
}
