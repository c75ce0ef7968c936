// Stand-in for PUN 1.x and the Photon server, in process: rooms, the lobby, callbacks on the next
// frame, networked copies of prefabs and RPCs. The other player's device is played by the host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object> { }
}

namespace Photon
{
    /// <summary>The callbacks that the game's scripts override; each arrives on the next frame.</summary>
    public class PunBehaviour : MonoBehaviour
    {
        public virtual void OnJoinedLobby() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
        public virtual void OnConnectionFail(DisconnectCause cause) { }
    }
}

public class PhotonPlayer { }

public enum DisconnectCause { Exception }

public enum PhotonLogLevel { Full }

public enum PhotonTargets { Others }

public enum ClientState { PeerCreated, ConnectingToMasterserver, JoinedLobby, Joining, Joined, Disconnected }

public class PunRPC : Attribute { }

public class TypedLobby { }

public class RoomOptions
{
    public bool isOpen;
    public byte MaxPlayers;
    public Hashtable customRoomProperties;
    public string[] customRoomPropertiesForLobby;
}

public class Room
{
    public string Name;
    public int PlayerCount;
    public RoomOptions Options;
}

public class PhotonView : UnityEngine.MonoBehaviour
{
    public bool isMine;

    public static PhotonView Get(Component component) => component.GetComponent<PhotonView>();

    /// <summary>Goes to the other player's device: recorded as sent.</summary>
    public void RPC(string methodName, PhotonTargets target, params object[] parameters) =>
        PhotonNetwork.Sent.Add(methodName + "(" + string.Join(", ", parameters) + ")");
}

public static class PhotonNetwork
{
    public static PhotonLogLevel logLevel;
    public static ClientState connectionStateDetailed = ClientState.PeerCreated;
    public static Room room;
    /// <summary>The server's rooms, and the RPCs sent to the other player.</summary>
    public static List<Room> Rooms = new();
    public static List<string> Sent = new();
    static bool connected;
    static List<Action> arriving = new();

    public static int countOfPlayers => Rooms.Sum(r => r.PlayerCount) + (connected && room == null ? 1 : 0);

    /// <summary>Runs what has arrived since the last frame.</summary>
    public static void Dispatch()
    {
        var now = arriving.ToList();
        arriving.Clear();
        now.ForEach(a => a());
    }

    static void Later(ClientState state, string callback, params object[] args) =>
        arriving.Add(() => { connectionStateDetailed = state; Engine.Broadcast(callback, args); });

    public static bool ConnectUsingSettings(string gameVersion)
    {
        connected = true;
        connectionStateDetailed = ClientState.ConnectingToMasterserver;
        Later(ClientState.JoinedLobby, "OnJoinedLobby");
        return true;
    }

    static bool Open(Room r) => r.Options.isOpen && r.PlayerCount < r.Options.MaxPlayers;

    public static bool JoinRoom(string roomName) =>
        Enter(Rooms.Find(r => r.Name == roomName && Open(r)), "OnPhotonJoinRoomFailed");

    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers) =>
        Enter(Rooms.Find(r => Open(r) && (expectedMaxPlayers == 0 || r.Options.MaxPlayers == expectedMaxPlayers)
            && expectedCustomRoomProperties.All(p => r.Options.customRoomPropertiesForLobby.Contains(p.Key)
                && r.Options.customRoomProperties.TryGetValue(p.Key, out var v) && Equals(v, p.Value))), "OnPhotonRandomJoinFailed");

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        var r = new Room { Name = roomName ?? Guid.NewGuid().ToString(), Options = roomOptions };
        Rooms.Add(r);
        return Enter(r, null);
    }

    static bool Enter(Room r, string failed)
    {
        if (r == null)
        {
            Later(ClientState.JoinedLobby, failed, (object)new object[] { (short)32760, "No match found" });
            return false;
        }
        connectionStateDetailed = ClientState.Joining;
        r.PlayerCount++;
        room = r;
        Later(ClientState.Joined, "OnJoinedRoom");
        return true;
    }

    public static void Disconnect()
    {
        Leave(room);
        room = null;
        connected = false;
        arriving.Clear();
        connectionStateDetailed = ClientState.Disconnected;
    }

    /// <summary>A player leaves a room; an empty room is gone.</summary>
    static void Leave(Room r)
    {
        if (r != null && --r.PlayerCount == 0) Rooms.Remove(r);
    }

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group) =>
        Spawn(prefabName, position, rotation, true);

    public static void Destroy(GameObject targetGo) => UnityEngine.Object.Destroy(targetGo);

    /// <summary>A networked copy of a prefab: this player's, or the other player's as it appears here.</summary>
    public static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, bool mine)
    {
        var o = UnityEngine.Object.Instantiate(Engine.Prefabs[prefabName], position, rotation);
        Own(o.transform, mine);
        return o;
    }

    static void Own(Transform t, bool mine)
    {
        var view = t.GetComponent<PhotonView>();
        if (view != null) view.isMine = mine;
        t.children.ForEach(c => Own(c, mine));
    }

    /// <summary>An RPC from the other player runs the [PunRPC] method of that name on the view's object,
    /// once the copy here has started, as their device sent it after making the object.</summary>
    public static void Receive(PhotonView view, string methodName, params object[] parameters) => arriving.Add(() =>
    {
        var scripts = view.gameObject.components.OfType<UnityEngine.MonoBehaviour>().ToList();
        if (scripts.Any(b => !b.started)) Receive(view, methodName, parameters);
        else scripts.Where(b => b.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.IsDefined(typeof(PunRPC)) == true)
            .ToList().ForEach(b => Engine.Call(b, methodName, parameters));
    });

    /// <summary>The other player leaves their room, which tells this player when it is theirs too.</summary>
    public static void OtherLeaves(Room r)
    {
        Leave(r);
        if (r == room) Later(ClientState.Joined, "OnPhotonPlayerDisconnected", new PhotonPlayer());
    }

    /// <summary>This player's connection fails.</summary>
    public static void Fail()
    {
        Disconnect();
        Later(ClientState.Disconnected, "OnConnectionFail", DisconnectCause.Exception);
    }
}
