/*
 * Drives the menu, showroom, tutorial, audio and waypoint scripts through boots, scene loads and
 * simulated time, and asserts the scene names, found objects, scales, labels and states each step
 * should leave. Every test begins with Play.Boot(). Time then moves by Engine.Run for a number of
 * seconds or by Engine.Frame for one frame, so each assertion depends on how much time has passed
 * before it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MenuTests
{
    [Fact]
    public void BootstrapOpensTheMenuAndOutlivesSceneLoads()
    {
        Play.Boot();
        Assert.Equal("Menu 1", SceneManager.GetActiveScene().name);
        Play.Load("Race");
        Assert.Equal("Race", SceneManager.GetActiveScene().name);
        // After the Race load, Audiomanager.Audio must still be the component on the Bootstrap
        // object, so that object and its audio manager outlive the scene change.
        Assert.True(Audiomanager.Audio == GameObject.Find("Bootstrap").GetComponent<Audiomanager>());
    }

    [Fact]
    public void SplashHidesTheMainScreenForTwoSeconds()
    {
        Play.Boot();
        // 1.8 s is just short of two seconds, so the main screen is still missing; the next 0.2 s
        // reaches two seconds, and the splash must then be gone as well.
        Engine.Run(1.8f);
        Assert.Null(GameObject.Find("MainScreen"));
        Engine.Run(0.2f);
        Assert.NotNull(GameObject.Find("MainScreen"));
        Assert.Null(GameObject.Find("Splash"));
    }

    [Fact]
    public void ChosenTrackIsMarkedRememberedAndRaced()
    {
        Play.Boot();
        // 2.1 s is past the two-second splash, so the track buttons can be found.
        Engine.Run(2.1f);
        GameObject mountain = GameObject.Find("Mountain");
        Play.Active<TrackSelection>().OnTrackSeleted(mountain);
        Assert.Equal("Mountain", CarRaceControl.currentSelectedTrack);
        // Choosing a track scales it to 1.25 and moves the SelectedTrack marker to its position.
        Assert.Equal(1.25f, mountain.transform.localScale.x);
        Assert.Equal(mountain.transform.position, GameObject.Find("SelectedTrack").transform.position);
        Assert.NotNull(GameObject.Find("Next"));

        // Reloading the menu checks that the choice is kept: at 2.3 s the header still reads
        // SELECT TRACK, and at 2.6 s it reads YOUR TRACK. Mountain keeps its 1.25 scale while Race
        // stays at 1.
        Play.Load("Menu 1");
        Engine.Run(2.3f);
        Assert.Equal("SELECT TRACK", Play.Label("Header"));
        Engine.Run(0.3f);
        Assert.Equal("YOUR TRACK", Play.Label("Header"));
        Assert.Equal(1.25f, GameObject.Find("Mountain").transform.localScale.x);
        Assert.Equal(1f, GameObject.Find("Race").transform.localScale.x);

        Play.Active<TrackSelection>().OnNextButtonClick();
        // One frame after Next, the active scene is the one named after the chosen track.
        Engine.Frame();
        Assert.Equal("Mountain", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ShowroomZoomsInStepsOfFiftyBetween250And350()
    {
        Play.Boot();
        Engine.Run(2.1f);
        Zoom zoom = Play.Active<Zoom>();
        Transform car = GameObject.Find("ShowroomCar1").transform;
        // Each zoom-in adds 50 and stops at 350: 250 → 300 → 350 → 350. CarDetails stays hidden
        // while the car is zoomed in.
        foreach (float scale in new[] { 300f, 350f, 350f })
        {
            zoom.OnZoomIn();
            Engine.Run(0.2f);
            Assert.Equal(scale, car.localScale.x);
            Assert.Null(GameObject.Find("CarDetails"));
        }
        // Zooming out mirrors this and stops at 250: 350 → 300 → 250 → 250.
        foreach (float scale in new[] { 300f, 250f, 250f })
        {
            zoom.OnZoomOut();
            Engine.Run(0.2f);
            Assert.Equal(scale, car.localScale.x);
        }
        // A second tap while the car is still scaling steps on from the first step's target.
        foreach (var (tap, scale) in new (System.Action, float)[] { (zoom.OnZoomIn, 350f), (zoom.OnZoomOut, 250f) })
        {
            tap();
            // A single frame between the taps makes the second tap land mid-scale. From 250, two
            // ins end at 350, and from there two outs end at 250.
            Engine.Frame();
            tap();
            Engine.Run(0.2f);
            Assert.Equal(scale, car.localScale.x);
        }
        // Once the car is back at 250, CarDetails can be found again.
        Assert.NotNull(GameObject.Find("CarDetails"));
    }

    [Fact]
    public void TutorialHidesItselfAndHoldsTheCountdown()
    {
        Play.Boot();
        Play.Load("Race");
        Engine.Frame();
        GameObject tutorial = RaceManager.instance.TutorialScreen;
        // The tutorial starts hidden, and the test shows it by hand. Two seconds later the race is
        // still PRE_START, and one frame after DeactivateTutorialScreen it is COUNTDOWN.
        Assert.False(tutorial.activeSelf);
        tutorial.SetActive(true);
        Engine.Run(2f);
        Assert.Equal(RaceState.PRE_START, RaceManager.instance.state);
        tutorial.GetComponent<TutorialScreen>().DeactivateTutorialScreen();
        Engine.Frame();
        Assert.Equal(RaceState.COUNTDOWN, RaceManager.instance.state);
    }

    [Fact]
    public void SoundsAndMusicPlayAndStopByName()
    {
        Play.Boot();
        Audiomanager audio = Audiomanager.Audio;
        audio.PlayMusic(Music.music_for_UI);
        // The music clip is expected to carry the enum value's name.
        Assert.Equal("music_for_UI", audio._musicAudioSource.clip.name);
        Assert.True(audio._musicAudioSource.isPlaying);
        audio.PlaySfx(SFX.engine_sound);
        Assert.True(audio._sfxAudioSource.isPlaying);
        // StopSfx on the same sound must stop the shared sfx source.
        audio.StopSfx(SFX.engine_sound);
        Assert.False(audio._sfxAudioSource.isPlaying);
        // OnMusicMute is expected to stop the music source.
        audio.OnMusicMute();
        Assert.False(audio._musicAudioSource.isPlaying);
    }

    [Fact]
    public void WaypointsAreNamedInChildOrder()
    {
        Play.Boot();
        Play.Load("Race");
        GameObject lane = RaceManager.instance.WaypointObjects[1];
        // After child 7 is renamed, OnValidate must name it back by its child index, padded to
        // three digits. Child 12, which was left alone, checks the same padding.
        lane.transform.GetChild(7).name = "moved";
        lane.SendMessage("OnValidate");
        Assert.Equal("Waypoint 007", lane.transform.GetChild(7).name);
        Assert.Equal("Waypoint 012", lane.transform.GetChild(12).name);
    }
}
