// The start: plays the host's part around the plug-in, on the stand-ins in stubs/. It loads the plug-in as
// BepInEx would, creates the game's objects, sets the level and lands the ship, runs the engine and quits.
// Options: [--planet NAME] [--water-at T] [--client HIGH|LOW WAIT] [--leave-at T] [--day START] [--seconds N]
using System;
using System.Reflection;
using Unity.Netcode;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        string Option(string name, string fallback, int at = 1) => Array.IndexOf(args, name) is int i && i >= 0 ? args[i + at] : fallback;
        bool client = Array.IndexOf(args, "--client") >= 0;
        int waterAt = int.Parse(Option("--water-at", "0")), leaveAt = int.Parse(Option("--leave-at", "-1"));

        GameObject bepInEx = new GameObject("BepInEx_Manager");
        GameObject.DontDestroyOnLoad(bepInEx);
        bepInEx.AddComponent<BilgeTideSystem.BilgeTideSystem>();

        NetworkManager.Singleton = new NetworkManager { IsHost = !client, IsServer = !client };
        GameObject systems = new GameObject("Systems");
        GameObject.DontDestroyOnLoad(systems);
        systems.AddComponent<HUDManager>();
        systems.AddComponent<TimeOfDay>().currentDayTime = int.Parse(Option("--day", "380"));
        StartOfRound round = systems.AddComponent<StartOfRound>();
        GameObject player = new GameObject("Player");
        GameObject.DontDestroyOnLoad(player);
        player.AddComponent<GameNetcodeStuff.PlayerControllerB>();

        round.currentLevel = new Level { PlanetName = Option("--planet", "3 Bilge") };
        round.shipHasLanded = true;

        Transform water = null;
        for (int second = 0; second < int.Parse(Option("--seconds", "900")); second++)
        {
            if (second == waterAt)
            {
                water = new GameObject("BilgeWater").transform;
                water.position = new Vector3(0f, -59.4f, 0f);
            }
            if (client && second == 5)
            {
                // What the network does with the host's message: the client's RPC method runs with its values.
                BilgeTide tide = GameObject.Find("BilgeTideSystem").GetComponent<BilgeTide>();
                typeof(BilgeTide).GetMethod("SyncTideStateClientRpc", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(tide, new object[] { Option("--client", "", 1) == "HIGH", float.Parse(Option("--client", "", 2)) });
            }
            if (second == leaveAt)
            {
                Debug.Log("The ship takes off; the level is unloaded.");
                round.shipHasLanded = false;
                Engine.UnloadLevel();
            }
            if (second % 15 == 0 && water != null)
                Debug.Log($"BilgeWater y = {water.position.y}");

            Engine.Run(1f);
            TimeOfDay.Instance.currentDayTime++;
        }
        Engine.Quit();
    }
}
