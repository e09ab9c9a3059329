using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game from the host's scenes and plays it as the host does.</summary>
static class Play
{
    /// <summary>What the game logged since boot.</summary>
    public static StringWriter Log;

    public static void Boot()
    {
        Log = new StringWriter();
        Console.SetOut(Log);
        CheckTurn.IS_ON_TURN = false;
        CarRaceControl.currentSelectedTrack = null;
        Scenes.Start();
        Engine.Run(0.1f);
    }

    public static void Load(string scene)
    {
        SceneManager.LoadScene(scene);
        Engine.Frame();
    }

    /// <summary>Runs frames until the condition holds, failing after the given game time.</summary>
    public static void Until(Func<bool> condition, float seconds = 100f)
    {
        for (int frames = (int)(seconds * 60); !condition(); frames--)
        {
            Assert.True(frames > 0, "timed out");
            Engine.Frame();
        }
    }

    /// <summary>Boots, picks the track and races on it until the start; the phone is held level.</summary>
    public static CarController Drive(string track)
    {
        Boot();
        CarRaceControl.currentSelectedTrack = track;
        Load(track);
        Until(() => RaceManager.instance.state == RaceState.RACING);
        return RaceManager.instance.car.GetComponent<CarController>();
    }

    /// <summary>The car touches a trigger, as the engine tells it.</summary>
    public static void Touch(Component car, string trigger)
    {
        car.gameObject.SendMessage("OnTriggerEnter", GameObject.Find(trigger).GetComponent<Collider>());
    }

    public static string Label(string name)
    {
        return GameObject.Find(name).GetComponent<UILabel>().text;
    }

    public static T Active<T>()
    {
        return UnityEngine.Object.FindObjectsOfType<T>().Single();
    }
}
