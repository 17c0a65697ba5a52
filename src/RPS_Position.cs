using System.Linq;
using UnityEngine;

/// <summary>
/// A car's place in the race, written by RPS_Storage, and the prize for the place it finished in.
/// </summary>
public class RPS_Position : MonoBehaviour
{
    // 0 = leading.
    public int currentRacePosition;
    public int mullaOnPosition;

    // Kept once set; CarPlayer clears only RPS_Lap's flag after paying.
    public bool hasFinished;

    // 0 for the first car to finish, 1 for the next, and so on.
    public int finishPlace;

    private RPS_Storage storage;

    void Start()
    {
        // The AI cars have no CarPlayer to register them.
        storage = GameObject.Find("RPS_Storage").GetComponent<RPS_Storage>();
        storage.positionScript.Add(this);
    }

    /// <summary>
    /// Called by this car's RPS_Lap when its last lap ends.
    /// </summary>
    public void Finish()
    {
        finishPlace = storage.positionScript.Count(p => p.hasFinished);
        hasFinished = true;
        // 550 for first and 150 less for each place after.
        mullaOnPosition = 550 - 150 * finishPlace;
    }
}
