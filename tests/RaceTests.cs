/*
 * Plays single-player races on the host's scenes. Play.Drive boots, picks a track and waits out
 * the countdown, then the tests steer through Input.acceleration and fire triggers with
 * Play.Touch. They check the countdown and time limit, tilt thresholds, speed easing and gears,
 * obstacle hits and respawn lanes, turns, the brake light, lap and checkpoint counting on the HUD,
 * and the chase camera. Static state such as CheckTurn.IS_ON_TURN and the selected track is reset
 * by each boot, and tests never run in parallel because they share one engine.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class RaceTests
{
    [Fact]
    public void RaceCountsDownEndsOnTheTimeLimitAndReturnsToTheMenu()
    {
        Play.Boot();
        CarRaceControl.currentSelectedTrack = "Mountain";
        Play.Load("Mountain");
        RaceManager race = RaceManager.instance;
        // 0.05 minutes is 3 seconds, so the race ends on time soon after GO!.
        race.maxRaceTimeInMin = 0.05f;
        Engine.Frame();
        Assert.Equal(race.spawnPoints[0].position, race.car.transform.position);
        Assert.True(race.car.GetComponent<CarGUI>().enabled);
        Assert.Equal("music_for_tracks", Audiomanager.Audio._musicAudioSource.clip.name);

        var shown = new List<string>();
        // Each countdown text is recorded only when it changes, so the sequence ends on the empty
        // text that follows GO!.
        Play.Until(() =>
        {
            if (shown.LastOrDefault() != race.countDownTimer.text)
                shown.Add(race.countDownTimer.text);
            return shown.LastOrDefault() == "";
        });
        Assert.Equal(new[] { "4", "3", "2", "1", "GO!", "" }, shown);
        Assert.True(race.WaterfallAudioLeft.isPlaying && race.WaterfallAudioRight.isPlaying);

        // With a 3 s limit, the race finishes within 3 more seconds and the first lap time reads
        // 0:03.
        Play.Until(() => race.state == RaceState.FINISHED, 3f);
        Assert.Equal(PlayerState.FINISHED, race.m_carController.state);
        Assert.Equal("0:03", CarRaceControl.lapTime[0]);
        // The return to Menu 1 falls between 19.9 s and 20.1 s after the finish.
        Engine.Run(19.9f);
        Assert.Equal("Mountain", SceneManager.GetActiveScene().name);
        Engine.Run(0.2f);
        Assert.Equal("Menu 1", SceneManager.GetActiveScene().name);

        Play.Load("Race");
        // Escape on the Race scene also leads straight back to Menu 1.
        Input.pressed.Add("Escape");
        Engine.Frame();
        Assert.Equal("Menu 1", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void TiltDrivesTheCarAlongItsLane()
    {
        CarController car = Play.Drive("Race");
        Transform tyre = car.allTyres[3];
        Quaternion tyreTurn = tyre.rotation;
        Engine.Run(3f);
        Vector3 position = car.transform.position;
        // Covering 60 to 150 units of z in 3 s means 20 to 50 units per second on average. Staying
        // within 1.5 of Scenes.Radius means the car follows a circular lane.
        Assert.InRange(position.z, 60f, 150f);
        Assert.InRange(position.magnitude, Scenes.Radius - 1.5f, Scenes.Radius + 1.5f);
        Assert.InRange(car.CurrentSpeed, 30f, 60f);
        Assert.NotEqual(tyreTurn.eulerAngles, tyre.rotation.eulerAngles);

        car.activatePhysics = true;
        Engine.Frame();
        // With physics on, the rigidbody's velocity equals forward times CurrentSpeed at the
        // precision ToString prints.
        Assert.Equal((car.transform.forward * car.CurrentSpeed).ToString(), car.rigid.velocity.ToString());
    }

    [Fact]
    public void TiltPicksControlAndLaneAtItsThresholds()
    {
        CarController car = Play.Drive("Race");
        // y picks the control and x the lane: -0.2 accelerates, -0.3 and -0.6 idle, and -0.7
        // brakes. Sideways, 0.3 stays centred, 0.4 moves right and -0.4 moves left.
        var cases = new[]
        {
            (new Vector3(0, -0.2f, 0), OpenCVForUnitySample.Control.ACCEL, WayPointDirection.CENTER),
            (new Vector3(0.3f, -0.3f, 0), OpenCVForUnitySample.Control.IDLE, WayPointDirection.CENTER),
            (new Vector3(0.4f, -0.6f, 0), OpenCVForUnitySample.Control.IDLE, WayPointDirection.RIGHT),
            (new Vector3(-0.4f, -0.7f, 0), OpenCVForUnitySample.Control.BRAKE, WayPointDirection.LEFT),
        };
        foreach (var (tilt, control, lane) in cases)
        {
            Input.acceleration = tilt;
            Engine.Frame();
            Assert.Equal(control, car.currentControl);
            Assert.Equal(lane, car.lane);
        }
    }

    [Fact]
    public void SpeedEasesTowardTheTracksTargetAndGearsClimbToTheTop()
    {
        // The first nonzero speed differs by track, 0.675 on Mountain and 0.5 on Desert, checked
        // to four decimals.
        foreach (var (track, firstFrame) in new[] { ("Mountain", 0.675f), ("Desert", 0.5f) })
        {
            CarController car = Play.Drive(track);
            Play.Until(() => car.CurrentSpeed > 0);
            Assert.Equal(firstFrame, car.CurrentSpeed, 4);
        }
        CarController last = Play.Drive("Race");
        var gears = new List<int>();
        Play.Until(() =>
        {
            gears.Add(last.GearNum);
            return last.CurrentSpeed > 40;
        });
        // Distinct keeps first-seen order, so gears 0 to 4 must appear one after another while
        // speed climbs past 40.
        Assert.Equal(new[] { 0, 1, 2, 3, 4 }, gears.Distinct());
    }

    [Fact]
    public void ObstacleStopsTheCarThenItRespawnsBehindAndRacesOn()
    {
        CarController car = Play.Drive("Race");
        // Driving level with no steering runs into an obstacle on this track.
        Play.Until(() => car.state == PlayerState.HIT);
        Vector3 crash = car.transform.position;
        Assert.Equal(0f, car.CurrentSpeed);
        Assert.True(car.particle.gameObject.activeSelf);
        float hit = Time.time;
        Play.Until(() => car.state == PlayerState.SPAWNING, 1f);
        // SPAWNING comes about 0.5 s after the hit and RUNNING about 1.5 s after it, so the car
        // stays hidden for about one second.
        Assert.Equal(0.5, Time.time - hit, 1);
        // The car is put back 10 to 20 units from the crash point.
        Assert.InRange((car.transform.position - crash).magnitude, 10f, 20f);
        Assert.All(car.render, renderer => Assert.False(renderer.enabled));
        Play.Until(() => car.state == PlayerState.RUNNING, 2f);
        Assert.Equal(1.5, Time.time - hit, 1);
        Assert.All(car.render, renderer => Assert.True(renderer.enabled));
        Engine.Run(1f);
        Assert.True(car.CurrentSpeed > 10);
    }

    [Fact]
    public void RespawnLaneMovesOffTheHitLaneOrKeepsTheTurnsLane()
    {
        CarController car = Play.Drive("Race");
        // A centre hit respawns left, a left hit respawns right and a right hit respawns left.
        // Each round lasts 1.6 s, past the 1.5 s respawn, so the car is running before the next
        // touch.
        var cases = new[] { ("CenterObstacle", WayPointDirection.LEFT), ("LeftObstacle", WayPointDirection.RIGHT), ("RightObstacle", WayPointDirection.LEFT) };
        foreach (var (obstacle, lane) in cases)
        {
            Play.Touch(car, obstacle);
            Engine.Run(0.6f);
            Assert.Equal(lane, car.lane);
            Engine.Run(1f);
        }
        // TurnEntry receives the car's collider as if the car drove in. After that, even a centre
        // hit respawns in the turn's right lane.
        GameObject.Find("TurnEntry").SendMessage("OnTriggerEnter", car.GetComponent<Collider>());
        Play.Touch(car, "CenterObstacle");
        Engine.Run(0.6f);
        Assert.Equal(WayPointDirection.RIGHT, car.lane);
    }

    [Fact]
    public void OnATurnOnlyItsLaneSteersAndACrashRespawnsInIt()
    {
        CarController car = Play.Drive("Race");
        Play.Until(() => CheckTurn.IS_ON_TURN);
        Assert.Equal(WayPointDirection.RIGHT, CheckTurn.TURN_TYPE);
        float radius = car.transform.position.magnitude;
        // Tilting left on this right turn must not carry the car inward: it ends farther from the
        // origin than where the turn began, and it crashes within 2 s.
        Input.acceleration = new Vector3(-0.5f, 0, 0);
        Play.Until(() => car.state == PlayerState.HIT, 2f);
        Assert.True(car.transform.position.magnitude > radius, "the car kept on toward the inner lane");
        Play.Until(() => car.state == PlayerState.SPAWNING);
        Assert.Equal(WayPointDirection.RIGHT, car.lane);
        Play.Until(() => !CheckTurn.IS_ON_TURN, 5f);
    }

    [Fact]
    public void BrakeLightShowsWhileBraking()
    {
        CarController car = Play.Drive("Race");
        Renderer light = GameObject.Find("BrakeLight").GetComponent<Renderer>();
        BrakeHandler handler = light.GetComponent<BrakeHandler>();
        // A tilt of -0.8 goes past the -0.7 braking case, so within 0.1 s the light shows BrakeOn,
        // and a level tilt restores BrakeOff.
        Input.acceleration = new Vector3(0, -0.8f, 0);
        Engine.Run(0.1f);
        Assert.Same(handler.BrakeOn, light.material);
        Input.acceleration = Vector3.zero;
        Engine.Run(0.1f);
        Assert.Same(handler.BrakeOff, light.material);
    }

    [Fact]
    public void LapsAreCountedOnTheHudUntilTheCarFinishes()
    {
        CarController car = Play.Drive("Race");
        CarRaceControl race = car.GetComponent<CarRaceControl>();
        float start = Time.time;
        Play.Until(() => race.lap == 1);
        Engine.Frame();
        // Completing lap 1 shows 2/2, the second of two laps.
        Assert.Equal("2/2", GameObject.Find("LapText").GetComponent<UnityEngine.UI.Text>().text);
        // Timer shows elapsed whole seconds and TimeRemaining counts down from 149. For example,
        // 40 s elapsed gives 0:40 on the Timer, and the 109 s left show as 1:49.
        int seconds = (int)(Time.time - start), left = 149 - seconds;
        Assert.Equal("0:" + seconds.ToString("00"), Play.Label("Timer"));
        Assert.Equal(left / 60 + ":" + (left % 60).ToString("00"), Play.Label("TimeRemaining"));
        Assert.Equal("1", Play.Label("Position"));
        Assert.Equal("5", Play.Label("Gear"));
        Assert.Equal(((int)car.CurrentSpeed).ToString(), Play.Label("Speed"));
        Play.Until(() => car.state == PlayerState.FINISHED);
        Assert.Equal(2, race.lap);
        // Racing alone, the car finishes in position 1 and ends the race.
        Assert.Equal(1, CarRaceControl.pos);
        Assert.Equal(RaceState.FINISHED, RaceManager.instance.state);
    }

    [Fact]
    public void OnlyTheNextCheckpointCountsAndTheFinishLineCompletesALap()
    {
        CarController car = Play.Drive("Race");
        CarRaceControl race = car.GetComponent<CarRaceControl>();
        // Out-of-turn checkpoints are ignored: the next waypoint stays Checkpoint1 and no lap
        // counts.
        Play.Touch(car, "Checkpoint2");
        Play.Touch(car, "FinishLine");
        Assert.Equal("Checkpoint1", race.currentWaypoint.name);
        Assert.Equal(0, race.lap);
        // Visiting all four triggers in order counts one lap and wraps the next waypoint back to
        // Checkpoint1.
        foreach (string checkpoint in new[] { "Checkpoint1", "Checkpoint2", "Checkpoint3", "FinishLine" })
            Play.Touch(car, checkpoint);
        Assert.Equal(1, race.lap);
        Assert.Equal("Checkpoint1", race.currentWaypoint.name);
    }

    [Fact]
    public void CameraFollowsShakesOnACrashAndSnapsBackOnRespawn()
    {
        CarController car = Play.Drive("Race");
        Transform camera = RaceManager.instance.cameraControl.transform;
        Engine.Run(8f);
        // After 8 s the camera is more than 10 units behind along the car's forward axis, at
        // height 5 within 0.1, and aimed at the car with a dot product within 0.001 of 1.
        Assert.True(Vector3.Dot(car.transform.forward, car.transform.position - camera.position) > 10f);
        Assert.InRange(camera.position.y, 4.9f, 5.1f);
        Assert.InRange(Vector3.Dot(camera.forward, (car.transform.position - camera.position).normalized), 0.999f, 1.001f);
        Play.Until(() => car.state == PlayerState.HIT);
        var heights = new HashSet<float>();
        for (int i = 0; i < 5; i++)
        {
            Engine.Frame();
            heights.Add(camera.position.y);
        }
        // Five frames must give more than two distinct heights to show shaking.
        Assert.True(heights.Count > 2);
        Play.Until(() => car.state == PlayerState.SPAWNING);
        // At respawn the camera snaps to exactly 10 units behind the car and 5 units up, compared
        // through ToString.
        Vector3 behind = car.transform.position - car.transform.forward * 10f + Vector3.up * 5f;
        Assert.Equal(behind.ToString(), camera.position.ToString());
    }
}
