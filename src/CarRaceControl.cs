using System;
using UnityEngine;

/// <summary>
/// A car's place in the race: the checkpoints it has passed, its laps and its finish. Sorting a list
/// of them puts the leading car first.
/// </summary>
public class CarRaceControl : MonoBehaviour, IComparable<CarRaceControl>
{
    /// <summary>
    /// The chosen track's name: "Race", "Mountain" or "Desert".
    /// </summary>
    public static string currentSelectedTrack;
    /// <summary>
    /// How many cars have finished this race; the race managers reset it.
    /// </summary>
    public static int pos;
    /// <summary>
    /// The finishers' names and race times in finishing order.
    /// </summary>
    public static string[] player;
    public static string[] lapTime;

    public int id;
    public int currentPosition;
    public string playerName;
    public CarController carController;
    public Checkpoint currentWaypoint;
    public int lap;
    public int laps = 3;

    private int checkpointsPassed;
    private int finishPosition;

    private void Awake()
    {
        carController = GetComponent<CarController>();
    }

    private void OnTriggerEnter(Collider otherCollider)
    {
        // Only the checkpoint the car must pass next counts.
        Checkpoint checkpoint = otherCollider.GetComponent<Checkpoint>();
        if (checkpoint == null || checkpoint != currentWaypoint)
            return;

        currentWaypoint = checkpoint.next;
        checkpointsPassed++;
        if (checkpoint.isFinishLine)
        {
            lap++;
            checkpointsPassed = 0;
            if (lap >= laps)
                OnGameOver();
        }
    }

    /// <summary>
    /// Finishes the car, by laps or when the time runs out: it takes the next place.
    /// </summary>
    public void OnGameOver()
    {
        if (finishPosition > 0)
            return;
        finishPosition = ++pos;
        if (player == null)
        {
            player = new string[4];
            lapTime = new string[4];
        }
        player[pos - 1] = playerName;
        lapTime[pos - 1] = CarGUI.FormatTime(CarGUI.RaceTime);
        carController.ChangeState(PlayerState.FINISHED);
    }

    /// <summary>
    /// Finished cars first in finishing order, then more laps, then more checkpoints passed, then
    /// nearer the next checkpoint.
    /// </summary>
    public int CompareTo(CarRaceControl other)
    {
        if (finishPosition != other.finishPosition)
            return finishPosition == 0 ? 1 : other.finishPosition == 0 ? -1 : finishPosition - other.finishPosition;
        if (lap != other.lap)
            return other.lap - lap;
        if (checkpointsPassed != other.checkpointsPassed)
            return other.checkpointsPassed - checkpointsPassed;
        return DistanceToCheckpoint().CompareTo(other.DistanceToCheckpoint());
    }

    private float DistanceToCheckpoint()
    {
        return (currentWaypoint.transform.position - transform.position).sqrMagnitude;
    }

    private void OnDestroy()
    {
        // A player's car leaving the game drops it from the race.
        RaceUnetManager.TriggerPlayerDisconnect(this);
    }
}
