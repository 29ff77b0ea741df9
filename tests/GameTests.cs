/*
 * xUnit tests that drive Game in-process as a typed session would. Start takes a fresh port,
 * optionally starts the in-memory Server there, sends Console into a StringWriter, rebuilds the
 * scene and runs one frame. Each test then issues Game.Run commands and steps frames through
 * WaitFor until a condition holds. It asserts on scene objects, on Console output and on the
 * Server's replies to direct HTTP posts. Game and Engine state is static, so each test relies on
 * Start to rebuild the scene.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class GameTests
{
    /// <summary>
    /// Server.Start never stops its listener, so each Start takes the next port; the first test
    /// uses 5391.
    /// </summary>
    static int port = 5390;
    static HttpClient client = new();
    static MapGenerator map => Game.map;
    /// <summary>
    /// Captures everything written to Console, Debug.Log included; Out is the whole log so far, so
    /// Contains also sees earlier messages.
    /// </summary>
    StringWriter output = new();
    string Out => output.ToString();

    string Start(bool server = true)
    {
        var url = "http://127.0.0.1:" + ++port;
        // Without a server nothing answers on the port, so the Photon connect fails, which
        // DisconnectedWithoutTheRoomService checks right after Start.
        if (server) Server.Start(port);
        Console.SetOut(output);
        Game.Build(url);
        Game.Frame();
        return url;
    }

    string Login(string name, string failingUrl = null)
    {
        var url = Start();
        Game.Run("create " + name + " pw");
        Game.Run("wait 1");
        Game.Run("login " + name + " pw");
        // With failingUrl given, connect.url changes right after the login command, before any
        // frame has run.
        Game.connect.url = failingUrl ?? url;
        WaitFor(() => map.chunks.Count == 9);
        return url;
    }

    static string Post(string url, string body = "") => client.PostAsync(url, new StringContent(body)).Result.Content.ReadAsStringAsync().Result;

    void WaitFor(Func<bool> condition)
    {
        for (int frames = 0; !condition(); frames++)
        {
            // 400 frames is about 13 seconds of wall time; on failure the assertion message
            // carries the log.
            Assert.True(frames < 400, Out);
            Game.Frame();
        }
    }

    [Fact]
    public void MapStreamsChunksAroundTheTracker()
    {
        Start(false);
        var tiles = Component.FindObjectOfType<Build>().tiles;
        Game.connect.id = "ab12cd34ef5678x9";
        map.GenerateMap();
        Game.Frame();
        Assert.Equal(12345678, map.seed);
        Assert.All(map.chunks, c => Assert.NotNull(c.GetComponent<ChunkIdentifier>().biomeName));
        Assert.Equal(9, map.chunks.Count);
        Assert.Equal(900, tiles.Count);

        // Marks a patch of column -1 as saved; moving the tracker from x 5 to 15 shifts the loaded
        // chunks one column, and the saved patch must outlive its chunk.
        var patch = map.chunks.Where(c => c.name.StartsWith("Chunk-1,")).SelectMany(c => c.GetComponent<ChunkIdentifier>().GetComponentsInChildren<ResourcePatch>()).First();
        Component.FindObjectOfType<ResourceTracker>().LoadResourcesFromSaveString(patch.ID);
        patch.CheckID();
        map.tracker.transform.position = new Vector3(15f, 4.94f, 5f);
        Game.Frame();
        Assert.Equal(9, map.chunks.Count);
        Assert.Contains(map.chunks, c => c.name == "Chunk2,1");
        Assert.DoesNotContain(map.chunks, c => c.name.StartsWith("Chunk-1,"));
        Assert.Equal(900, tiles.Count);
        Assert.DoesNotContain(tiles, t => t.name.StartsWith("Chunk-1,"));
        Assert.Contains(patch.gameObject, Engine.objects);
    }

    [Theory]
    [InlineData(0.1f, "Oasis")]
    [InlineData(0.3f, "Desert")]
    [InlineData(0.5f, "Forest")]
    [InlineData(0.7f, "Tundra")]
    [InlineData(0.9f, "Rarething")]
    public void BiomeFollowsTheChunkValue(float value, string biome)
    {
        var chunk = new ChunkIdentifier { pValue = value };
        chunk.SetName();
        Assert.Equal(biome, chunk.biomeName);
    }

    [Fact]
    public void NoiseIsTheSameForTheSameSeedAndChunk()
    {
        Assert.Equal(Noise.GenerateNoiseMap(42, 10, 10, 1, 2), Noise.GenerateNoiseMap(42, 10, 10, 1, 2));
        Assert.Equal(Noise.GetChunkBiome(42, 1, 2, 10f), Noise.GetChunkBiome(42, 1, 2, 10f));
    }

    [Fact]
    public void CameraPansByDragAndZoomsWithinLimits()
    {
        Start(false);
        var control = Component.FindObjectOfType<CameraControl>();
        Game.Run("drag 200 100");
        var p = control.transform.position;
        // The drag's y lands on z through the camera's rotation, and height y stays 4.94.
        Assert.Equal(5.5, p.x, 3);
        Assert.Equal(4.94, p.y, 3);
        Assert.Equal(5.333, p.z, 3);
        Game.Run("scroll -10");
        Assert.Equal(7f, control.targetSize);
        Game.Run("scroll 10");
        Assert.Equal(3f, control.targetSize);
    }

    [Fact]
    public void CreateAccountOnce()
    {
        Start();
        Game.Run("create alice pw");
        WaitFor(() => Out.Contains("Account Successfully Created"));
        Game.Run("create alice pw");
        WaitFor(() => Out.Contains("Account already exists"));
    }

    [Fact]
    public void LoginJoinsTheOwnRoomAndGeneratesTheMap()
    {
        Login("alice");
        Assert.Equal("df6405b0b98712ea08a506411ac61d13ac318f59", PhotonNetwork.room.name);
        Assert.Contains("Room is yours", Out);
        Assert.Equal(64050987, map.seed);
        Assert.True(Game.panels[1].activeSelf);
        WaitFor(() => Game.connect.players.players.Single().name == "alice" && Out.Split('\n').Contains("1"));
        // The server answers 1 for the already logged-in account and 0 for the unknown name, which
        // lead to the two messages awaited below.
        Game.Run("login alice pw");
        Game.Run("login nobody pw");
        WaitFor(() => Out.Contains("Accout already logged in") && Out.Contains("Account does not exist"));
    }

    [Fact]
    public void LogoutClearsTheMap()
    {
        Login("bob");
        Game.Run("logout");
        WaitFor(() => Out.Contains("Logged out"));
        // Destroy takes effect only at the end of a frame, so these frames let the cleanup queued
        // by logout run.
        Game.Frame();
        Game.Frame();
        Assert.Empty(map.chunks);
        Assert.Empty(GameObject.FindGameObjectsWithTag("Tile"));
        Assert.Empty(GameObject.FindGameObjectsWithTag("Resource"));
        Assert.Empty(Component.FindObjectOfType<Build>().tiles);
        Assert.True(Game.panels[0].activeSelf);
        WaitFor(() => Game.connect.players.players.Count == 0);
    }

    [Fact]
    public void SavedResourcesAreLoadedAndSaved()
    {
        var url = Start() + "/users/";
        var id = "550e22e2bfd5af1d7e5f9285b79ecf99bb195458";
        Game.Run("create carol pw");
        // Lets the create request finish so that the direct save finds the user; otherwise the
        // server answers 2 and stores nothing.
        Game.Run("wait 1");
        Post(url + "saveResources/" + id + "/12,2;9,9");
        Game.Run("login carol pw");
        WaitFor(() => map.chunks.Count == 9);
        var patches = GameObject.FindGameObjectsWithTag("Resource").Select(o => o.GetComponent<ResourcePatch>());
        Assert.Equal(new[] { "12,2" }, patches.Where(p => p.needToSave).Select(p => p.ID));
        // Saves an empty string, then waits for the client to write both IDs back; 9,9 comes from
        // savedIDs although no loaded patch has it.
        Post(url + "saveResources/" + id + "/");
        WaitFor(() => Post(url + "getResources/" + id) == "12,2;9,9");
    }

    [Fact]
    public void MapIsGeneratedWhenTheResourcesRequestFails() => Login("frank", "http://127.0.0.1:1");

    [Fact]
    public void StressTestCreatesAccounts()
    {
        Start();
        Game.Run("stress 3");
        // Split gives one more piece than there are matches, so a sum of 5 means 3 messages in
        // all.
        WaitFor(() => Out.Split("Account Successfully Created").Length + Out.Split("Account already exists").Length == 5);
    }

    [Fact]
    public void DisconnectedWithoutTheRoomService()
    {
        Start(false);
        Assert.Contains("Disconnected", Out);
    }

    [Fact]
    public void SecondPlayerIsSentTheSeed()
    {
        var url = Login("dave") + "/photon/";
        var other = Post(url + "connect");
        // A second peer joins by raw HTTP; the server queues a join event for this client, whose
        // answer as master is a SendMap RPC carrying the seed.
        Post(url + "join/" + other + "/" + PhotonNetwork.room.name + "/4/True");
        var events = "[]";
        WaitFor(() => (events = Post(url + "poll/" + other)) != "[]");
        var rpc = JArray.Parse(events)[0];
        Assert.Equal("SendMap", (string)rpc["method"]);
        Assert.Equal(map.seed, (int)rpc["args"][0]);
    }

    [Fact]
    public void SendMapFromTheMasterGeneratesTheSameMap()
    {
        var url = Start() + "/photon/";
        var other = Post(url + "connect");
        // The other peer makes a visible room first, so random on sends erin's join there and
        // leaves that peer as master.
        Post(url + "join/" + other + "/room/4/True");
        Game.Run("random on");
        Game.Run("create erin pw");
        Game.Run("wait 1");
        Game.Run("login erin pw");
        WaitFor(() => PhotonNetwork.inRoom);
        // Posted as if from the master peer to view 1, the map; the asserts expect seed 1234 and
        // myMap false.
        Post(url + "rpc/" + other, "{\"view\":1,\"method\":\"SendMap\",\"args\":[1234]}");
        WaitFor(() => map.chunks.Count == 9);
        Assert.Equal("room", PhotonNetwork.room.name);
        Assert.Equal(1234, map.seed);
        Assert.False(map.myMap);
    }
}
