/*
 * Game-wide enums: per-car states, car models, sound and music keys, track kinds, race phases and
 * waypoint lanes.
 */
using UnityEngine;

public enum PlayerState
{
    HIT =0,
    LEFT_HIT = 1,
    RIGHT_HIT = 2,
    FRONT_HIT = 3,
    BACK_HIT = 4,
    SPAWNING =5,
    WAITING = 6,
    RUNNING =7,
    FINISHED =8,

}
/// <summary>
/// The server turns these names back into values with Enum.Parse on the add-player message, so a
/// member's name must match the car string that clients send.
/// </summary>
public enum  CarType
{
    Ciaz = 0,
    Baleno =1,
    Swift =2
}

public enum SFX
{
    engine_sound,
    NONE
}

public enum Music
{
    music_for_tracks,
    music_for_UI,
    Waterfall,
    NONE
}

public enum TrackType
{
    Race,
    Mountain,
    Desert
}

public enum RaceState
{
    PRE_START,
    COUNTDOWN,
    RACING,
    FINISHED
}

public enum WayPointDirection
{
    CENTER,
    LEFT,
    RIGHT
}
