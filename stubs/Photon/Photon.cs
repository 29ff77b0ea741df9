// Stand-in for Photon PUN classic's client: rooms, players and RPCs through the room service of stubs/Server.
using System;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Photon
{
    public class PunBehaviour : MonoBehaviour
    {
        public virtual void OnDisconnectedFromPhoton() { }
    }
}

public enum ClientState { PeerCreated, Disconnected, ConnectedToMaster, Joined }

public enum PhotonTargets { Others }

public class PunRPC : Attribute { }

public class TypedLobby { public static TypedLobby Default = new(); }

public class RoomOptions { public bool IsVisible = true; public byte MaxPlayers; }

public class Room { public string name; public int masterClientId; }

public class PhotonPlayer { public int ID; public string userId; }

public class PhotonView : MonoBehaviour
{
    public int viewID;

    public static PhotonView Get(GameObject gameObject) => gameObject.GetComponent<PhotonView>();

    // Sends to every other player in the room.
    public void RPC(string methodName, PhotonTargets target, params object[] parameters) =>
        PhotonNetwork.Call("rpc/" + PhotonNetwork.player.userId, JsonConvert.SerializeObject(new { view = viewID, method = methodName, args = parameters }));
}

public static class PhotonNetwork
{
    public static string serverAddress;
    public static ClientState connectionStateDetailed = ClientState.PeerCreated;
    public static PhotonPlayer player = new();
    public static Room room;
    static HttpClient client = new();

    public static bool inRoom => room != null;

    public static string Call(string path, string body = "") =>
        client.PostAsync(serverAddress + "/photon/" + path, new StringContent(body)).Result.Content.ReadAsStringAsync().Result;

    /// <summary>
    /// Connects synchronously and ignores gameVersion; PUN classic only starts connecting here and
    /// reports the result later through callbacks.
    /// </summary>
    public static bool ConnectUsingSettings(string gameVersion)
    {
        room = null;
        try
        {
            player.userId = Call("connect");
        }
        catch
        {
            connectionStateDetailed = ClientState.Disconnected;
            Engine.Send("OnDisconnectedFromPhoton");
            return false;
        }
        connectionStateDetailed = ClientState.ConnectedToMaster;
        new GameObject("PhotonMono", typeof(PhotonHandler));
        return true;
    }

    /// <summary>
    /// Joins synchronously and ignores typedLobby, where PUN classic queues the request and answers
    /// through callbacks.
    /// </summary>
    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) =>
        Join(Call("join/" + player.userId + "/" + roomName + "/" + roomOptions.MaxPlayers + "/" + roomOptions.IsVisible));

    /// <summary>
    /// When there is no free room this returns false and sends no OnPhotonRandomJoinFailed, which
    /// PUN classic would call.
    /// </summary>
    public static bool JoinRandomRoom() => Join(Call("random/" + player.userId));

    // The service answers "room,actor,master", or nothing when there is no room to join.
    static bool Join(string reply)
    {
        if (reply == "") return false;
        var parts = reply.Split(',');
        room = new Room { name = parts[0], masterClientId = int.Parse(parts[2]) };
        player.ID = int.Parse(parts[1]);
        connectionStateDetailed = ClientState.Joined;
        return true;
    }

    public static bool LeaveRoom()
    {
        Call("leave/" + player.userId);
        room = null;
        connectionStateDetailed = ClientState.ConnectedToMaster;
        return true;
    }
}

// Hands on, each frame while in a room, the players who joined and the RPCs the service holds for this player.
public class PhotonHandler : MonoBehaviour
{
    void Update()
    {
        if (!PhotonNetwork.inRoom) return;
        foreach (var e in JArray.Parse(PhotonNetwork.Call("poll/" + PhotonNetwork.player.userId)))
        {
            if (e["join"] != null)
            {
                Engine.Send("OnPhotonPlayerConnected", new PhotonPlayer { ID = (int)e["join"] });
                continue;
            }
            var view = Engine.Active<PhotonView>().First(v => v.viewID == (int)e["view"]);
            foreach (var c in view.gameObject.components)
            {
                var method = c.GetType().GetMethod((string)e["method"]);
                if (method?.GetCustomAttribute<PunRPC>() != null)
                {
                    method.Invoke(c, method.GetParameters().Select((p, i) => e["args"][i].ToObject(p.ParameterType)).ToArray());
                }
            }
        }
    }
}
