/*
 * Raises and lowers a water object on the level named "3 Bilge" between two heights. BilgeCheck
 * polls for that level and the BilgeWater object, then places the water at its starting height. On
 * the server it also picks the first tide and wait time, broadcasts them through
 * SyncTideStateClientRpc, and starts TideCycle; clients start their own TideCycle when that
 * message arrives. Each cycle counts down, warns about 15 seconds ahead, moves the water over 45
 * seconds and flips isHighTide, after which the server rerolls the wait time and rebroadcasts.
 * DisableTides stops the running cycle when the level or the object goes away, or when the
 * component is disabled.
 */
using Unity.Netcode;
using UnityEngine;
using System.Collections;

public class BilgeTide : NetworkBehaviour
{
    /// <summary>
    /// World Y heights for the water; each shift moves it from one of these to the other.
    /// </summary>
    public float lowTideY = -59.4f;
    public float highTideY = -30.3f;

    private bool isHighTide;
    private Transform waterTransform;
    private Coroutine tideCoroutine;
    private float syncedWaitTime;
    private bool isActive = false;
    private void Start()
    {
        Debug.Log($"[BilgeTide] Start called on: {(IsServer ? "HOST" : "CLIENT")}");
        StartCoroutine(BilgeCheck());
    }

    public override void OnNetworkSpawn()
    {
        Debug.Log("[BilgeTide] OnNetworkSpawn.");
    }

    public override void OnNetworkDespawn()
    {
        Debug.Log("[BilgeTide] OnNetworkDespawn.");
    }

    private IEnumerator BilgeCheck()
    {
        while (true)
        {
            // Waits until a round and a level exist before PlanetName is read.
            while (StartOfRound.Instance == null || StartOfRound.Instance.currentLevel == null)
                yield return new WaitForSeconds(1);

            if (StartOfRound.Instance.currentLevel.PlanetName == "3 Bilge")
            {
                GameObject bilgeWater = null;
                float timeout = 10f;
                float elapsed = 0f;
                // elapsed counts one-second attempts, so the object is searched for about ten
                // times before the code logs a warning and retries the whole check after 5
                // seconds.
                while (bilgeWater == null && elapsed < timeout)
                {
                    bilgeWater = GameObject.Find("BilgeWater");
                    if (bilgeWater == null)
                    {
                        yield return new WaitForSeconds(1);
                        elapsed++;
                    }
                }

                if (bilgeWater == null)
                {
                    Debug.LogWarning("[BilgeTide] 'BilgeWater' not found. Retrying...");
                    yield return new WaitForSeconds(5);
                    continue;
                }

                waterTransform = bilgeWater.transform;

                if (IsServer)
                {
                    // Gives roughly a one-in-four chance of starting at high tide.
                    isHighTide = Random.value > 0.75f;
                    syncedWaitTime = Random.Range(160f, 330f);
                    // The RPC also runs on the host, but its !IsServer guard skips the restart
                    // there, so the host relies on the TideCycle started below.
                    SyncTideStateClientRpc(isHighTide, syncedWaitTime);

                    tideCoroutine = StartCoroutine(TideCycle());
                }

                // On clients this uses whatever isHighTide the last sync set.
                float startY = isHighTide ? highTideY : lowTideY;
                waterTransform.position = new Vector3(waterTransform.position.x, startY, waterTransform.position.z);

                isActive = true;

                Debug.Log("[BilgeTide] Bilge detected. Starting tide system...");

                // Holds here, rechecking every 2 seconds, until the level changes or BilgeWater
                // disappears.
                while (StartOfRound.Instance != null && StartOfRound.Instance.currentLevel?.PlanetName == "3 Bilge" && GameObject.Find("BilgeWater") != null)
                {
                    yield return new WaitForSeconds(2);
                }

                Debug.Log("[BilgeTide] Left Bilge or BilgeWater missing. Resetting...");
                DisableTides();
                bilgeWater = null;
            }

            yield return new WaitForSeconds(5);
        }
    }

    [ClientRpc]
    private void SyncTideStateClientRpc(bool highTide, float waitTime)
    {
        Debug.Log($"[BilgeTide] Sync received on CLIENT. HighTide: {highTide}, WaitTime: {waitTime}");
        isHighTide = highTide;
        syncedWaitTime = waitTime;

        // The host already runs its own cycle; clients stop any running cycle so only the newest
        // sync drives the water.
        if (!IsServer)
        {
            if (tideCoroutine != null)
                StopCoroutine(tideCoroutine);

            tideCoroutine = StartCoroutine(TideCycle());
        }
    }

    private IEnumerator TideCycle()
    {
        float timeLeft = syncedWaitTime;

        while (timeLeft > 0)
        {
            // timeLeft drops by whole seconds, so exactly one value falls in (15, 16]; for
            // example, a start of 200.4 reaches 15.4 and the warning plays once.
            if (timeLeft <= 16f && timeLeft > 15f)
            {
                if (HUDManager.Instance != null)
                {
                    // The message is the opposite of the current state because the coming shift
                    // goes to the other level: during high tide, a low tide is announced.
                    HUDManager.Instance.ReadDialogue(new DialogueSegment[]
                    {
                        new DialogueSegment
                        {
                            speakerText = "PILOT COMPUTER - BILGE",
                            bodyText = isHighTide
                                ? "WARNING! A significant environmental shift has been detected. A LOW TIDE is about to take place. Low elevation areas will appear to be safe to navigate."
                                : "WARNING! A significant environmental shift has been detected. Evacuate from the low elevation areas immediately. A HIGH TIDE is coming.",
                            waitTime = 9f
                        }
                    });
                }
            }

            yield return new WaitForSeconds(1f);
            timeLeft -= 1f;
        }

        float switchDuration = 45f;
        // Starts from the actual current height rather than the stored level.
        float startY = waterTransform.position.y;
        float endY = isHighTide ? lowTideY : highTideY;

        Debug.Log("[BilgeTide] Shifting tide...");

        float elapsed = 0f;
        while (elapsed < switchDuration)
        {
            // After 22.5 seconds t is 0.5, so with the default heights the water sits at about
            // -44.85.
            float t = elapsed / switchDuration;
            float newY = Mathf.Lerp(startY, endY, t);
            waterTransform.position = new Vector3(waterTransform.position.x, newY, waterTransform.position.z);
            elapsed += Time.deltaTime;
            yield return null;
        }

        // The loop ends with t just under 1, so the final height is set exactly here.
        waterTransform.position = new Vector3(waterTransform.position.x, endY, waterTransform.position.z);
        isHighTide = !isHighTide;

        // Only the server schedules the next cycle; clients wait for its RPC to start theirs.
        if (IsServer)
        {
            syncedWaitTime = Random.Range(160f, 330f);
            SyncTideStateClientRpc(isHighTide, syncedWaitTime);
            tideCoroutine = StartCoroutine(TideCycle());
        }
    }

    /// <summary>
    /// Clears tideCoroutine after stopping it, so a second call only logs again.
    /// </summary>
    public void DisableTides()
    {
        isActive = false;

        if (tideCoroutine != null)
        {
            StopCoroutine(tideCoroutine);
            tideCoroutine = null;
        }

        Debug.Log("[BilgeTide] Tides have been disabled.");
    }

    /// <summary>
    /// Stops a running cycle if the object is disabled or destroyed.
    /// </summary>
    private void OnDisable()
    {
        DisableTides();
    }
}
