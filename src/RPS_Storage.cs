using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The race-position storage on the scene object "RPS_Storage": ranks the registered cars every frame.
/// </summary>
public class RPS_Storage : MonoBehaviour
{
    public List<RPS_Position> positionScript = new List<RPS_Position>();

    // Set by the scene: the checkpoints in driving order (0 is the start and finish line) and the laps.
    public Transform[] checkpoints;
    public int laps;

    void Update()
    {
        // Cars that finished come first, in the order they finished, then the others by checkpoints
        // passed and nearness to their next checkpoint.
        List<RPS_Position> ranked = positionScript
            .OrderBy(p => p.hasFinished ? p.finishPlace : int.MaxValue)
            .ThenByDescending(p => p.GetComponent<RPS_Lap>().checkpointsPassed)
            .ThenBy(p => p.GetComponent<RPS_Lap>().DistanceToNextCheckpoint())
            .ToList();
        for (int i = 0; i < ranked.Count; i++)
        {
            ranked[i].currentRacePosition = i;
        }
    }
}
