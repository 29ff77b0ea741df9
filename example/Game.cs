// The start: does the Unity player's part. Builds the scene, runs frames about 30 a second, turns typed lines into input.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public static class Game
{
    /// <summary>
    /// Build sets these and a later Build replaces them; Run and Show need Build to have run first.
    /// </summary>
    public static Connect connect;
    public static MapGenerator map;
    public static GameObject[] panels;
    public static Toggle joinRandom;

    /// <summary>
    /// args[0] must hold the server base URL.
    /// </summary>
    public static void Main(string[] args)
    {
        Build(args[0]);
        // Frames run while each read is pending, so the scene keeps advancing between typed lines;
        // end of input gives null and stops the loop just as quit does.
        for (var line = Task.Run(Console.ReadLine); ; line = Task.Run(Console.ReadLine))
        {
            while (!line.IsCompleted) Frame();
            if (line.Result == null || line.Result == "quit") return;
            Run(line.Result);
        }
    }

    public static void Build(string url)
    {
        // Clearing first lets Build run again, as every test does, without objects or coroutines
        // left from an earlier scene.
        Engine.objects.Clear();
        Engine.coroutines.Clear();
        var camera = new GameObject("Main Camera", typeof(Camera), typeof(CameraControl)) { tag = "MainCamera" };
        camera.transform.position = new Vector3(5f, 4.94f, 5f);
        // A 90-degree turn about x: the stub's Translate of (a, b, 0) then moves the camera by (a,
        // 0, b), so screen moves land on the x–z ground.
        camera.transform.rotation = new Quaternion(0.7071068f, 0f, 0f, 0.7071068f);

        map = new GameObject("Map", typeof(MapGenerator), typeof(PhotonView)).GetComponent<MapGenerator>();
        // RPCs are matched by view ID; the tests send SendMap to view 1, which reaches this map.
        map.GetComponent<PhotonView>().viewID = 1;
        // From these sizes and this render range the tests expect 9 chunks and 900 tiles around
        // the tracker.
        map.xSize = map.ySize = 10;
        map.renderXMin = map.renderYMin = -1;
        map.renderXMax = map.renderYMax = 2;
        map.tracker = camera;
        // Prefabs stay inactive, so tag searches find only their clones.
        map.forestTile = Prefab("Forest", "Tile");
        map.snowTile = Prefab("Snow", "Tile");
        map.sandTile = Prefab("Sand", "Tile");
        map.waterTile = Prefab("Water", "Tile");
        map.rareTile = Prefab("Rare", "Tile");
        map.woodTile = Prefab("Wood", "Resource", typeof(ResourcePatch));
        map.stoneTile = Prefab("Stone", "Resource", typeof(ResourcePatch));
        map.oreTile = Prefab("Ore", "Resource", typeof(ResourcePatch));
        map.clayTile = Prefab("Clay", "Resource", typeof(ResourcePatch));
        new GameObject("Build", typeof(Build));
        new GameObject("ResourceTracker", typeof(ResourceTracker));

        var login = new GameObject("Login UI");
        panels = new[] { login, new GameObject("Game UI") };
        connect = new GameObject("Connect", typeof(Connect)).GetComponent<Connect>();
        connect.url = url;
        PhotonNetwork.serverAddress = url;
        // The tests expect the Game UI panel on after login and the login panel on after logout.
        connect.activeWhenLogged = new[] { panels[1] };
        connect.inactiveWhenLogged = new[] { login };
        connect.createAccountName = Child<InputField>(login, "Create Name");
        connect.createAccountPassword = Child<InputField>(login, "Create Password");
        connect.loginName = Child<InputField>(login, "Login Name");
        connect.loginPassword = Child<InputField>(login, "Login Password");
        // These fields sit under the login panel and go inactive with it; Run still sets their
        // text directly.
        joinRandom = Child<Toggle>(login, "Join Random");
    }

    static T Child<T>(GameObject parent, string name) where T : Component
    {
        var child = new GameObject(name, typeof(T));
        child.transform.parent = parent.transform;
        return child.GetComponent<T>();
    }

    static GameObject Prefab(string name, string tag, params Type[] types)
    {
        var prefab = new GameObject(name, types) { tag = tag };
        prefab.SetActive(false);
        return prefab;
    }

    public static void Frame()
    {
        Engine.Frame(1f / 30f);
        // Game time moves a fixed 1/30 s per frame, and the sleep keeps about the same pace in
        // wall time.
        Thread.Sleep(33);
    }

    public static void Run(string line)
    {
        // Words are split on single spaces: a missing argument throws IndexOutOfRangeException and
        // an unknown command does nothing.
        var words = line.Split(' ');
        switch (words[0])
        {
            case "create":
                connect.createAccountName.text = words[1];
                connect.createAccountPassword.text = words[2];
                connect.CallCreateUser();
                break;
            case "login":
                connect.loginName.text = words[1];
                connect.loginPassword.text = words[2];
                connect.CallLogin();
                break;
            case "random":
                joinRandom.isOn = words[1] == "on";
                break;
            case "logout":
                connect.CallLogout();
                break;
            case "hash":
                // Keeps everything after "hash ", spaces included: hash a b hashes a b.
                connect.GenerateHash(line.Substring(5));
                break;
            case "stress":
                connect.StressTest(int.Parse(words[1]));
                break;
            case "drag":
                // Press at the screen centre (400, 300) for one frame, move by the offset with the
                // button held for a second frame, then release.
                Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2, 0f);
                Input.leftButtonDown = Input.leftButton = true;
                Frame();
                Input.leftButtonDown = false;
                Input.mousePosition = Input.mousePosition + new Vector3(float.Parse(words[1]), float.Parse(words[2]), 0f);
                Frame();
                Input.leftButton = false;
                break;
            case "scroll":
                // The delta lasts exactly one frame.
                Input.mouseScrollDelta = new Vector2(0f, float.Parse(words[1]));
                Frame();
                Input.mouseScrollDelta = new Vector2(0f, 0f);
                break;
            case "wait":
                // About 30 frames per second asked for; float rounding of the sum can add one
                // more.
                for (float t = 0; t < float.Parse(words[1]); t += 1f / 30f) Frame();
                break;
            case "show":
                Console.Write(Show());
                break;
        }
    }

    public static string Show()
    {
        var camera = Camera.main;
        var p = camera.transform.position;
        var lines = Engine.DrawGUI().ToList();
        // A null player list prints as empty; each chunk line gives its name, biome and resource
        // count.
        lines.Add("ui " + string.Join(" ", panels.Where(x => x.activeSelf).Select(x => x.name)));
        lines.Add($"camera {p.x:F2} {p.y:F2} {p.z:F2} {camera.orthographicSize:F2}");
        lines.Add("players " + string.Join(" ", connect.players.players?.Select(x => x.name) ?? new string[0]));
        lines.AddRange(map.chunks.Select(c => c.name + " " + c.GetComponent<ChunkIdentifier>().biomeName + " " + c.GetComponent<ChunkIdentifier>().GetComponentsInChildren<ResourcePatch>().Length + " resources"));
        return string.Join("\n", lines) + "\n";
    }
}
