// Stand-in for Unity's UNET network layer (UnityEngine.Networking), written for this project from the
// game's calls; it is not UNET. It runs as a host does in one process: commands and client RPCs run
// where they are called, and the host's own connection (id 0) owns the local player.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    public class CommandAttribute : Attribute { }
    public class ClientRpcAttribute : Attribute { }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isLocalPlayer { get; internal set; }
    }

    public class NetworkConnection
    {
        public int connectionId;
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;

        public string networkAddress = "localhost";
        public GameObject playerPrefab;
        NetworkConnection connection;

        /// <summary>Starts server and client in this process; the client's scene is ready at once and after each load.</summary>
        public void StartHost()
        {
            singleton = this;
            DontDestroyOnLoad(gameObject);
            connection = new NetworkConnection();
            OnClientSceneChanged(connection);
        }

        internal void SceneLoaded()
        {
            OnClientSceneChanged(connection);
        }

        public virtual void OnClientSceneChanged(NetworkConnection conn) { }

        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId, NetworkReader extraMessageReader)
        {
            NetworkServer.AddPlayerForConnection(conn, Instantiate(playerPrefab), playerControllerId);
        }
    }

    public static class NetworkServer
    {
        /// <summary>Spawns the player, which is the local player when the connection is the host's own.</summary>
        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            foreach (NetworkBehaviour b in player.GetComponents<NetworkBehaviour>())
                b.isLocalPlayer = conn.connectionId == 0;
            player.SetActive(true);
            return true;
        }
    }

    public static class ClientScene
    {
        /// <summary>Sends the message, written and read back, to the server's OnServerAddPlayer.</summary>
        public static bool AddPlayer(NetworkConnection readyConn, short playerControllerId, MessageBase extraMessage)
        {
            var writer = new NetworkWriter();
            extraMessage.Serialize(writer);
            NetworkManager.singleton.OnServerAddPlayer(readyConn, playerControllerId, new NetworkReader(writer.ToArray()));
            return true;
        }
    }

    public class MessageBase
    {
        public virtual void Serialize(NetworkWriter writer) { }
        public virtual void Deserialize(NetworkReader reader) { }
    }

    public class NetworkWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter writer;

        public NetworkWriter()
        {
            writer = new BinaryWriter(stream);
        }

        /// <summary>A null string is written as an empty one.</summary>
        public void Write(string value)
        {
            writer.Write(value ?? "");
        }

        public byte[] ToArray()
        {
            return stream.ToArray();
        }
    }

    public class NetworkReader
    {
        readonly BinaryReader reader;

        public NetworkReader(byte[] buffer)
        {
            reader = new BinaryReader(new MemoryStream(buffer));
        }

        public string ReadString()
        {
            return reader.ReadString();
        }

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            var message = new TMsg();
            message.Deserialize(this);
            return message;
        }
    }
}

namespace UnityEngine.Networking.NetworkSystem
{
    public class StringMessage : MessageBase
    {
        public string value;

        public StringMessage() { }

        public StringMessage(string v)
        {
            value = v;
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(value);
        }

        public override void Deserialize(NetworkReader reader)
        {
            value = reader.ReadString();
        }
    }
}
