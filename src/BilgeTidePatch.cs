/*
 * After StartOfRound.Awake, creates a single persistent BilgeTideSystem object with a
 * NetworkObject and a BilgeTide, unless one with that name already exists; only a host spawns it
 * on the network.
 */
using HarmonyLib;
using UnityEngine;
using Unity.Netcode;

[HarmonyPatch(typeof(StartOfRound), "Awake")]
public static class BilgeTidePatch
{
    [HarmonyPostfix]
    public static void Postfix()
    {
        if (GameObject.Find("BilgeTideSystem") == null)
        {
            GameObject obj = new GameObject("BilgeTideSystem");
            GameObject.DontDestroyOnLoad(obj);

            NetworkObject networkObj = obj.AddComponent<NetworkObject>();
            obj.AddComponent<BilgeTide>();

            if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsHost)
            {
                networkObj.Spawn();
                Debug.Log("[BilgeTidePatch] Spawned BilgeTideSystem as Host.");
            }
        }
    }
}
