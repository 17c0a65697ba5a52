// A plain stand-in for Unity's networking (UNet), not the network layer: one machine that hosts,
// where a [Command] method runs where it is called.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Networking
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
    }

    public class NetworkConnection
    {
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        // Set by the start on the player that it spawns for this machine.
        public bool isLocalPlayer;

        public virtual void OnStartLocalPlayer()
        {
        }

        public virtual void OnNetworkDestroy()
        {
        }
    }

    public static class NetworkServer
    {
        // The start adds one a player.
        public static readonly List<NetworkConnection> connections = new List<NetworkConnection>();

        public static void Destroy(GameObject obj)
        {
            foreach (NetworkBehaviour behaviour in obj.components.OfType<NetworkBehaviour>())
            {
                behaviour.OnNetworkDestroy();
            }
            Object.Destroy(obj);
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public static string networkSceneName = "";

        public NetworkManager()
        {
            singleton = this;
        }

        public void ServerChangeScene(string newSceneName)
        {
            networkSceneName = newSceneName;
        }
    }
}
