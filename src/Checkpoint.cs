using UnityEngine;

/// <summary>
/// A trigger on the track, tagged "Checkpoint". Each holds the next one; the first is named
/// "Checkpoint1", and the finish line closes the lap.
/// </summary>
public class Checkpoint : MonoBehaviour
{
    public Checkpoint next;
    public bool isFinishLine;
}
