// Stand-in for the game's servers: the web API under Connect.url and Photon's room service, in memory, on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;

public class Server
{
    class User { public string name, passwordhash, _id, save = ""; public bool loggedIn; }

    class Room { public string name; public int maxPlayers, nextActor = 1; public bool visible; public List<Peer> peers = new(); }

    class Peer { public Room room; public int actor; public List<string> events = new(); }

    List<User> users = new();
    List<Room> rooms = new();
    Dictionary<string, Peer> peers = new();

    public static void Main(string[] args)
    {
        Start(int.Parse(args[0]));
        Console.WriteLine("Listening on http://127.0.0.1:" + args[0] + "/");
        Thread.Sleep(Timeout.Infinite);
    }

    public static void Start(int port)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        var server = new Server();
        new Thread(() =>
        {
            while (true)
            {
                var context = listener.GetContext();
                var path = context.Request.Url.AbsolutePath.Split('/').Select(Uri.UnescapeDataString).ToArray();
                var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                context.Response.KeepAlive = false;
                context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(server.Handle(path, body)));
                context.Response.Close();
            }
        }) { IsBackground = true }.Start();
    }

    string Handle(string[] path, string body)
    {
        var form = HttpUtility.ParseQueryString(body);
        var user = users.Find(u => path.Length > 3 && u._id == path[3]);
        peers.TryGetValue(path.Length > 3 ? path[3] : "", out var peer);
        switch (path[1] + "/" + path[2])
        {
            case "users/create":
                if (users.Any(u => u.name == form["username"])) return "2";
                users.Add(new User { name = form["username"], passwordhash = form["passwordhash"], _id = form["_id"] });
                return "1";
            case "users/login":
                user = users.Find(u => u.name == form["username"] && u.passwordhash == form["passwordhash"]);
                if (user == null) return "0";
                if (user.loggedIn) return "1";
                user.loggedIn = true;
                return user._id;
            case "users/list":
                return JsonConvert.SerializeObject(new { players = users.Where(u => u.loggedIn).Select(u => new { u.name, u._id }) });
            case "users/logout":
                if (user == null || !user.loggedIn) return "0";
                user.loggedIn = false;
                return "1";
            case "users/heartbeat":
                return user != null && user.loggedIn ? "1" : "0";
            case "users/saveResources":
                if (user == null) return "2";
                user.save = path[4];
                return "1";
            case "users/getResources":
                return user?.save ?? "";
            case "photon/connect":
                var userId = Guid.NewGuid().ToString("N");
                peers[userId] = new Peer();
                return userId;
            case "photon/join":
                var room = rooms.Find(r => r.name == path[4]);
                if (room == null)
                {
                    room = new Room { name = path[4], maxPlayers = int.Parse(path[5]), visible = bool.Parse(path[6]) };
                    rooms.Add(room);
                }
                return Join(peer, room);
            case "photon/random":
                room = rooms.Find(r => r.visible && r.peers.Count < r.maxPlayers);
                return room == null ? "" : Join(peer, room);
            case "photon/leave":
                Leave(peer);
                return "";
            case "photon/poll":
                var events = "[" + string.Join(",", peer.events) + "]";
                peer.events.Clear();
                return events;
            case "photon/rpc":
                peer.room.peers.Where(p => p != peer).ToList().ForEach(p => p.events.Add(body));
                return "";
        }
        return "";
    }

    string Join(Peer peer, Room room)
    {
        Leave(peer);
        peer.room = room;
        peer.actor = room.nextActor++;
        room.peers.ForEach(p => p.events.Add("{\"join\":" + peer.actor + "}"));
        room.peers.Add(peer);
        return room.name + "," + peer.actor + "," + room.peers[0].actor;
    }

    void Leave(Peer peer)
    {
        peer.room?.peers.Remove(peer);
        if (peer.room?.peers.Count == 0) rooms.Remove(peer.room);
        peer.room = null;
        peer.events.Clear();
    }
}
