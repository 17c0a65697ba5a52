using UnityEngine;

/// <summary>
/// Follows its car round the track's checkpoints and counts its laps.
/// </summary>
public class RPS_Lap : MonoBehaviour
{
    public bool hasFinished;

    // Over all laps; the car starts on checkpoint 0.
    public int checkpointsPassed;

    private RPS_Storage storage;

    void Start()
    {
        storage = GameObject.Find("RPS_Storage").GetComponent<RPS_Storage>();
    }

    void Update()
    {
        // The next checkpoint counts as passed when it is the one nearest the car.
        float next = DistanceToNextCheckpoint();
        for (int i = 0; i < storage.checkpoints.Length; i++)
        {
            if (Distance(i) < next)
            {
                return;
            }
        }
        checkpointsPassed++;
        // Passing checkpoint 0 after the last one ends a lap; the end of the last lap finishes the race.
        if (checkpointsPassed == storage.checkpoints.Length * storage.laps)
        {
            hasFinished = true;
            GetComponent<RPS_Position>().Finish();
        }
    }

    public float DistanceToNextCheckpoint()
    {
        return Distance((checkpointsPassed + 1) % storage.checkpoints.Length);
    }

    private float Distance(int checkpoint)
    {
        return (storage.checkpoints[checkpoint].position - transform.position).sqrMagnitude;
    }
}
