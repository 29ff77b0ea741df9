/*
 * Handles account creation and login against an HTTP game server, then joins a Photon room and
 * keeps several polling loops running. A login reply carrying an id leads to LogIn, then JoinGame.
 * Once the room is joined, the id is stored and the player-list, heartbeat and, for the master
 * client only, resource load/save loops start. The stored id feeds every later request URL and the
 * map seed. loggedIn drives the login-dependent UI objects and ends the loops that check it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Photon;

/// <summary>
/// One entry of the server's user list. Field names must match the JSON keys for JsonUtility to
/// fill them.
/// </summary>
[System.Serializable]
public class Player
{
    public string name;
    public string _id;

    public Player(string _name, string id){
        name = _name;
        _id = id;
    }
}

/// <summary>
/// Wrapper object, needed because JsonUtility can only parse a top-level object; the list reply is
/// read as an object with a players array.
/// </summary>
[System.Serializable]
public class PlayerList
{
    public List<Player> players;

    public PlayerList(List<Player> _p)
    {
        players = _p;

    }
}

public class Connect : PunBehaviour {
    /// <summary>
    /// The list stays null until the first successful GetPlayerList.
    /// </summary>
    public PlayerList players = new PlayerList(null);
    public InputField createAccountName;
    public InputField createAccountPassword;
    public InputField loginName;
    public InputField loginPassword;
    /// <summary>
    /// Set while a login request is in flight and cleared once the server replies without a network
    /// error.
    /// </summary>
    public bool gettingUserInformation;
    /// <summary>
    /// JoinGame waits on this flag so the map is generated only after resources are loaded.
    /// </summary>
    bool gettingResources;
    /// <summary>
    /// Server-issued player id. It is placed in the logout, heartbeat and resource URLs, and its
    /// digits seed the map.
    /// </summary>
    public string id;
    public bool loggedIn;
    GUIStyle style = new GUIStyle();
    public bool canLogOut = true;
    public string url = "https://game-server.example";
    Coroutine playerListCoroutine;
    Coroutine heartbeatCoroutine;
    Coroutine joinGameCoroutine;
    public int stressTestTries;
    public bool joinRandomRoom;
    public GameObject[] activeWhenLogged;
    public GameObject[] inactiveWhenLogged;

    void Start(){
        style.normal.textColor = Color.black;
        PhotonNetwork.ConnectUsingSettings("v0.1");
        SaveResources();
    }

    void Update(){
        foreach (var item in activeWhenLogged)
        {
            item.SetActive(loggedIn);
        }
        foreach (var item in inactiveWhenLogged)
        {
            item.SetActive(!loggedIn);
        }
    }

    /// <summary>
    /// Names and passwords are random numbers from 0 to 1999, so repeats are likely, and the server
    /// then answers "2".
    /// </summary>
    public void StressTest(int numAccounts){
        for (int i = 0; i < numAccounts; i++)
        {
            StartCoroutine(CreateUser(UnityEngine.Random.Range(0, 2000).ToString(), UnityEngine.Random.Range(0, 2000).ToString()));
        }
    }

    public void GenerateHash(string input)
    {
        print(Hash(input));
    }

    public override void OnDisconnectedFromPhoton()
    {
        Debug.Log("Disconnected");
    }

    void OnGUI(){
        GUILayout.Label(PhotonNetwork.connectionStateDetailed.ToString(), style);
        GUILayout.Label("Player id is: " + PhotonNetwork.player.userId, style);
        if (PhotonNetwork.inRoom)
        {
            GUILayout.Label("Room Name is : " + PhotonNetwork.room.name, style);
        }
    }

    public void CallCreateUser()
    {
		StartCoroutine(CreateUser(createAccountName.text,createAccountPassword.text));
    }
     
    public void CallLogin()
    {
        StartCoroutine(LogInRequest(loginName.text,loginPassword.text));
    }

    public void CallLogout(){
        StartCoroutine(LogOutRequest());
    }

    /// <summary>
    /// Only a hash of the password is sent. _id is the hash of name plus password hash, so the same
    /// name and password always give the same id. Replies other than "1" or "2" print nothing.
    /// </summary>
    IEnumerator CreateUser(string name, string password)
    {
        string hash = Hash(password);

        WWWForm form = new WWWForm();
        form.AddField("username", name);
        form.AddField("passwordhash", hash);
        form.AddField("_id", Hash(name + hash));
        print("Attempt to create account with parameters: "
        + "Username: " + name + " ID: " + Hash(name + hash));

        WWW post = new WWW(url + "/users/create", form);
        yield return post;

        if (post.error != null){
            print(post.error);
        }
        else {
            switch (post.text)
            {
				case null:
					print("Account creation unavailable");
					break;
				case "1":
					print("Account Successfully Created");
					break;
                case "2":
                    print("Account already exists");
                    break;
            }
        }
    }

    /// <summary>
    /// Replies "0" and "1" are failures; any other text is taken as the player id and passed to
    /// LogIn.
    /// </summary>
    IEnumerator LogInRequest(string name, string password)
    {
        gettingUserInformation = true;
        string hash = Hash(password);

        WWWForm form = new WWWForm();
        form.AddField("username", name);
        form.AddField("passwordhash", hash);

        print("Attempt to login with parameters: "
        + "Username: " + name);

        WWW post = new WWW(url + "/users/login", form);
        yield return post;

        if (post.error != null)
        {
            print(post.error);
        }
        else
        {
            string idResult = null;
            switch (post.text)
            {
                case null:
                    print("Login servers offline");
                    break;
                case "0":
                    print("Account does not exist");
                    break;
                case "1":
                    print("Accout already logged in");
                    break;

                default:
                    idResult = post.text;
                    break;
            }
            gettingUserInformation = false;
            if (idResult != null)
            {
                LogIn(idResult);
            }
        }
    }

    /// <summary>
    /// Replaces the whole list with the parsed reply, waits 2 s and starts a fresh copy of itself.
    /// The stored handle lets JoinGame avoid starting a second loop.
    /// </summary>
    IEnumerator GetPlayerList()
    {
        WWW get = new WWW(url + "/users/list");
        yield return get;

        if (get.error != null){
            print(get.error);
        }
        else {
            players = JsonUtility.FromJson<PlayerList>(get.text);
        }

        yield return new WaitForSeconds(2.0f);
        playerListCoroutine = StartCoroutine(GetPlayerList());
    }

    /// <summary>
    /// Only a "1" reply triggers the local LogOut; any other text leaves the client logged in.
    /// </summary>
    IEnumerator LogOutRequest(){
        if (id == string.Empty){
            yield break;
        }
        WWW get = new WWW(url + "/users/logout/" + id );
        yield return get;

        if (get.error != null){
            print(get.error);
        }
        else{
            if (get.text == "1"){
                LogOut();
            }
            else{
                print("Failed to log out");
            }
        }
    }

    /// <summary>
    /// Pings the server every 4 s, each round as a new coroutine, and stops once loggedIn is false.
    /// </summary>
    IEnumerator HeartBeat()
    {
        if (id == string.Empty || heartbeatCoroutine != null)
        {
            yield return null;
        }
        WWW get = new WWW(url + "/users/heartbeat/" + id);
        yield return get;

        if (get.error != null)
        {
            print(get.error);
        }
        else
        {
            print(get.text);
        }

        yield return new WaitForSeconds(4.0f);
        if (loggedIn){
            heartbeatCoroutine = StartCoroutine(HeartBeat()); 
        }
  
    }

    /// <summary>
    /// DestroyMap only clears MapGenerator's flag; its Update then destroys every chunk and
    /// resource on the next frames.
    /// </summary>
    public void LogOut(){
        print("Logged out");
        PhotonNetwork.LeaveRoom();
        FindObjectOfType<MapGenerator>().DestroyMap();
        loggedIn = false;
    }

    /// <summary>
    /// The first Toggle found in the scene decides between joining a random room and a room named
    /// after the id.
    /// </summary>
    public void LogIn(string _id){
        print(_id);
        joinGameCoroutine = StartCoroutine(JoinGame(_id, FindObjectOfType<Toggle>().isOn));

    }

    /// <summary>
    /// Without random join, the room is named after the player's id, holds up to four players and
    /// is created if missing.
    /// </summary>
    IEnumerator JoinGame(string _id, bool joinRandom = false){
        bool joinSuccessful = false;

        if (!joinRandom){
            RoomOptions roomOptions = new RoomOptions();
            roomOptions.IsVisible = true;
            roomOptions.MaxPlayers = 4;
            PhotonNetwork.JoinOrCreateRoom(_id, roomOptions, TypedLobby.Default);
            joinSuccessful = true;
        }
        else{
            joinSuccessful = PhotonNetwork.JoinRandomRoom();
        }

        if (joinSuccessful)
        {
            // The id and loggedIn are set only after Photon reports Joined, so the loops below
            // already have a valid id.
            yield return new WaitUntil(() => PhotonNetwork.connectionStateDetailed == ClientState.Joined);
            id = _id;
            loggedIn = true;
            if (playerListCoroutine == null)
            {
                playerListCoroutine = StartCoroutine(GetPlayerList());
            }
            heartbeatCoroutine = StartCoroutine(HeartBeat());

            // Only the room's master client loads resources, builds the map from its own id and
            // saves periodically. Other clients receive the seed through MapGenerator.SendMap and
            // collect tiles already tagged "Tile".
            if (PhotonNetwork.room.masterClientId == PhotonNetwork.player.ID){
                print("Room is yours");
                StartCoroutine(GetResources());
                // Generation waits until GetResources clears the flag, so the tracker is loaded
                // before new resource patches call CheckID.
                yield return new WaitUntil(() => !gettingResources);
                FindObjectOfType<MapGenerator>().GenerateMap();
                yield return new WaitForSeconds(3.0f);
                StartCoroutine(SaveResources());
            }
            else
            {
                FindObjectOfType<Build>().tiles = GameObject.FindGameObjectsWithTag("Tile").ToList();
            }
        }
        else{
            print("Unable to join server");
            StartCoroutine(LogOutRequest());
        }
    }

    /// <summary>
    /// The tracker's save string goes in the URL path. A network error retries at once. "1" repeats
    /// the save after 5 s while logged in, "2" logs out, and any other reply ends the loop.
    /// </summary>
    IEnumerator SaveResources()
    {
        string save = FindObjectOfType<ResourceTracker>().GetResourceSaveString();
        WWW get = new WWW(url + "/users/saveResources/" + id + "/" + save);
        yield return get;

        if (get.error != null)
        {
            StartCoroutine(SaveResources());
            print(get.error);
        }
        else
        {
            if (get.text == "1"){
                print("Saved Resources");
                yield return new WaitForSeconds(5.0f);
                if (loggedIn) StartCoroutine(SaveResources());
            }
            else if (get.text == "2"){
                print("Error saving resources");
                StartCoroutine(LogOutRequest());
            }
        }
    }

    /// <summary>
    /// An "Empty reply from server" error counts as no saved data, and the reply text is still
    /// handed to the tracker. Both branches clear gettingResources so JoinGame can proceed.
    /// </summary>
    IEnumerator GetResources()
    {
        gettingResources = true;
        WWW get = new WWW(url + "/users/getResources/" + id);
        yield return get;

        if (get.error != null)
        {
            if (get.error == "Empty reply from server")
            {
                print("No resources currently exist");
                FindObjectOfType<ResourceTracker>().LoadResourcesFromSaveString(get.text);
            }
            print(get.error);
            gettingResources = false;
        }
        else
        {
            FindObjectOfType<ResourceTracker>().LoadResourcesFromSaveString(get.text);
            gettingResources = false;
        }
    }

    /// <summary>
    /// SHA-1 of the UTF-8 bytes as 40 lowercase hex characters, two per byte; for example, byte 10
    /// becomes "0a".
    /// </summary>
    string Hash(string input)
    {
        var hash = new SHA1Managed().ComputeHash(Encoding.UTF8.GetBytes(input));
        return string.Join(string.Empty, hash.Select(b => b.ToString("x2")).ToArray());
    }
}
