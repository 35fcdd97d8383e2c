// Stand-in for the game's own classes that the plug-in calls, which no registry serves: the round, its level,
// the HUD (which shows dialogue on the console), the day clock and the player.
using UnityEngine;

public class StartOfRound : MonoBehaviour
{
    public static StartOfRound Instance;
    public Level currentLevel;
    public bool shipHasLanded;

    private void Awake() => Instance = this;
}

public class Level
{
    public string PlanetName;
}

public class HUDManager : MonoBehaviour
{
    public static HUDManager Instance;

    private void Awake() => Instance = this;

    public void ReadDialogue(DialogueSegment[] dialogueArray)
    {
        foreach (DialogueSegment segment in dialogueArray)
            Engine.Print($"HUD {segment.speakerText}: {segment.bodyText}");
    }
}

public class DialogueSegment
{
    public string speakerText;
    public string bodyText;
    public float waitTime;
}

public class TimeOfDay : MonoBehaviour
{
    public static TimeOfDay Instance;
    public float currentDayTime;

    private void Awake() => Instance = this;
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : MonoBehaviour
    {
        private void Awake() { }
    }
}
