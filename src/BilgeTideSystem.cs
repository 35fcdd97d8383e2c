/*
 * Shows tide warnings on the HUD while the ship is landed on the level whose PlanetName is "3
 * Bilge". A Harmony postfix on the player's Awake creates one persistent host object carrying
 * BilgeTideHUDWarning. Its Start launches a three-second poll that watches the landing state. On
 * landing, the poll starts a one-second loop that compares the day time against three time
 * windows. Each window fires one dialogue through HUDManager, and shared flags stop a window from
 * firing twice.
 */
using BepInEx;
using HarmonyLib;
using System.Collections;
using UnityEngine;

[HarmonyPatch(typeof(GameNetcodeStuff.PlayerControllerB), "Awake")]
public static class BilgeTideHook
{
    [HarmonyPostfix]
    public static void Postfix()
    {
        // Awake can run for several player controllers, so the lookup by name keeps a second host
        // object from being made.
        if (GameObject.Find("BilgeTideWarningSystem") == null)
        {
            GameObject sys = new GameObject("BilgeTideWarningSystem");
            // Keeps the host, and so its coroutines and flags, alive across scene loads.
            Object.DontDestroyOnLoad(sys);
            sys.AddComponent<BilgeTideHUDWarning>();
            Debug.Log("[BilgeTide] System instantiated from PlayerControllerB.Awake");
        }
    }
}

public class BilgeTideHUDWarning : MonoBehaviour
{
    /// <summary>
    /// Holds the running WarningLoop so that leaving the level or disabling the component can stop
    /// it.
    /// </summary>
    private Coroutine monitorCoroutine;
    private bool hasWarned390 = false;
    private bool hasWarned585 = false;
    private bool hasWarned810 = false;
    private bool isBilgeActive = false;

    void Start()
    {
        StartCoroutine(BilgeCheck());
    }

    private IEnumerator BilgeCheck()
    {
        while (true)
        {
            // Either singleton can be missing, for example outside a round, and then this tick is
            // skipped.
            if (StartOfRound.Instance != null && StartOfRound.Instance.currentLevel != null)
            {
                // Check if the ship has landed on Bilge
                bool isOnBilge = StartOfRound.Instance.shipHasLanded &&
                                 StartOfRound.Instance.currentLevel.PlanetName == "3 Bilge";

                if (isOnBilge && !isBilgeActive)
                {
                    Debug.Log("[BilgeTide] Entered Bilge. Starting warning system.");
                    isBilgeActive = true;
                    // Clears the flags on each landing so a new visit warns again.
                    hasWarned390 = hasWarned585 = hasWarned810 = false;
                    monitorCoroutine = StartCoroutine(WarningLoop());
                }
                else if (!isOnBilge && isBilgeActive)
                {
                    Debug.Log("[BilgeTide] Left Bilge. Resetting.");
                    isBilgeActive = false;
                    StopCoroutine(monitorCoroutine);
                    monitorCoroutine = null;
                    hasWarned390 = hasWarned585 = hasWarned810 = false;
                }
            }
            // Retry check every 3 seconds so it doesn't miss the Start-of-Round landing
            yield return new WaitForSeconds(3f);
        }
    }

    private IEnumerator WarningLoop()
    {
        // This loop ends on its own once isBilgeActive turns false, as well as through
        // StopCoroutine.
        while (isBilgeActive)
        {
            if (TimeOfDay.Instance != null)
            {
                float time = TimeOfDay.Instance.currentDayTime;

                // Each window is ten time units wide, so a one-second poll falls inside it if time
                // advances by less than ten per poll. For example, at time 392 this branch fires,
                // and at 393 the flag blocks a repeat.
                if (!hasWarned390 && time >= 390f && time < 400f)
                {
                    ShowWarning("HIGH");
                    hasWarned390 = true;
                }
                if (!hasWarned585 && time >= 585f && time < 595f)
                {
                    ShowWarning("LOW");
                    hasWarned585 = true;
                }
                if (!hasWarned810 && time >= 810f && time < 820f)
                {
                    ShowWarning("HIGH");
                    hasWarned810 = true;
                }

                // Reset for the next in-game day
                if (time >= 1260f)
                {
                    // This runs on every tick once time reaches 1260. That is harmless, because
                    // every window lies earlier in the day.
                    hasWarned390 = hasWarned585 = hasWarned810 = false;
                    Debug.Log("[BilgeTide] Reset daily warnings.");
                }
            }
            yield return new WaitForSeconds(1f);
        }
    }

    private void ShowWarning(string tideType)
    {
        if (HUDManager.Instance == null) return;

        // Any tideType other than "HIGH" gets the low-tide text.
        string bodyText = tideType == "HIGH"
            ? "WARNING! A massive environmental shift has been detected. All personel is instructed to seek highly elevated ground immediately. A HIGH TIDE is coming."
            : "WARNING! A LOW TIDE has been detected to occur momentarily. Low elevation areas will be accessible to navigate in the following minutes.";

        // Shows a single dialogue segment whose waitTime is 12.
        HUDManager.Instance.ReadDialogue(new DialogueSegment[]
        {
            new DialogueSegment
            {
                speakerText = "PILOT COMPUTER - BILGE",
                bodyText = bodyText,
                waitTime = 12f
            }
        });

        Debug.Log($"[BilgeTide] {tideType} tide warning shown.");
    }

    void OnDisable()
    {
        // Guards against calling StopCoroutine with null when WarningLoop was never started.
        if (monitorCoroutine != null) StopCoroutine(monitorCoroutine);
        Debug.Log("[BilgeTide] OnDisable called. Cleaned up.");
    }
}
