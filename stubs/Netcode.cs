// Stand-in for Unity Netcode for GameObjects (Unity.Netcode), which no registry serves: no network and no IL
// patch step, so a [ClientRpc] method called on the host runs in place, the host being a client too.
using System.Linq;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkManager
    {
        public static NetworkManager Singleton;
        public bool IsHost;
        public bool IsServer;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool IsServer => NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer;

        public virtual void OnNetworkSpawn() { }

        public virtual void OnNetworkDespawn() { }
    }

    public class NetworkObject : MonoBehaviour
    {
        private bool spawned;

        public void Spawn()
        {
            spawned = true;
            foreach (NetworkBehaviour behaviour in gameObject.components.OfType<NetworkBehaviour>())
                behaviour.OnNetworkSpawn();
        }

        // A spawned object despawns when it goes away, at a level unload or at the quit.
        private void OnDisable()
        {
            if (!spawned) return;
            spawned = false;
            foreach (NetworkBehaviour behaviour in gameObject.components.OfType<NetworkBehaviour>())
                behaviour.OnNetworkDespawn();
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Method)]
    public class ClientRpcAttribute : System.Attribute
    {
    }
}
