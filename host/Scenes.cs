using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.Utility;

/// <summary>
/// The engine's part in each scene the game loads: builds in code just the objects and inspector
/// values that the scripts look up or are wired with. Art is a blank placeholder.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// The scene names as the game's scripts load them; each track scene instead takes its name
    /// from TrackType.
    /// </summary>
    public const string Boot = "Boot", Menu = "Menu 1", Lobby = "UI_Scene", Online = "Online";

    /// <summary>The centre lane's radius round the middle of the track, and the lanes' spacing.</summary>
    public const float Radius = 200f, LaneWidth = 4f;

    /// <summary>Clears the engine, registers the scenes and builds the boot scene.</summary>
    public static void Start()
    {
        // Reset runs first so that a second Start begins with no objects, frame 0 and no input.
        Engine.Reset();
        SceneManager.scenesInBuild = new[] { Boot, Menu, Lobby, Online }.Concat(Enum.GetNames(typeof(TrackType))).ToArray();
        // The builder must be set before the first load, because SceneManager.Apply calls it
        // without a null check.
        SceneManager.builder = Build;
        SceneManager.LoadScene(Boot);
        // LoadScene only marks Boot as pending, and the frame's last step builds it. The boot
        // objects are awake after this call, but their Start runs only in the next frame.
        Engine.Frame();
    }

    static void Build(string scene)
    {
        if (scene == Boot)
            BuildBoot();
        else if (scene == Menu)
            BuildMenu();
        else if (scene == Lobby)
            BuildLobby();
        else if (scene == Online)
            BuildTrack(Make<NetworkRaceManager>("NetworkRaceManager"));
        else
            BuildTrack(Make<RaceManager>("RaceManager"));
    }

    static GameObject Make(string name, Transform parent = null, bool active = true)
    {
        var gameObject = new GameObject(name);
        gameObject.transform.parent = parent;
        // While a scene is loading, SetActive only records the flag. SceneManager wakes the
        // scene's active root objects once Build returns.
        gameObject.SetActive(active);
        return gameObject;
    }

    static T Make<T>(string name, Transform parent = null, bool active = true) where T : Component
    {
        return Make(name, parent, active).AddComponent<T>();
    }

    static AudioClip Clip(string name)
    {
        return new AudioClip { name = name };
    }

    static void BuildBoot()
    {
        GameObject boot = Make("Bootstrap");
        boot.AddComponent<DontDestroyOnLoad>();
        Audiomanager audio = boot.AddComponent<Audiomanager>();
        // The only sound effect registered is the engine sound.
        audio._sfxitems = new[] { new SFXItem { _sfx = SFX.engine_sound, _audioClip = Clip("engine_sound") } };
        // There is one music item per listed Music value, and each clip is named after its value.
        audio._musicItems = new[] { Music.music_for_tracks, Music.music_for_UI, Music.Waterfall }
            .Select(music => new MusicItem { _music = music, _audioMusic = Clip(music.ToString()) }).ToArray();
        audio._sfxAudioSource = Make<AudioSource>("SfxSource", boot.transform);
        audio._musicAudioSource = Make<AudioSource>("MusicSource", boot.transform);
        audio._sfxLoudVolAudioSource = Make<AudioSource>("LoudSfxSource", boot.transform);
    }

    static void BuildMenu()
    {
        GameObject mainScreen = Make("MainScreen");
        Make<SplashHandler>("Splash").mainScreen = mainScreen;

        TrackSelection selection = Make<TrackSelection>("TrackSelection", mainScreen.transform);
        // There is one child per TrackType name, in enum order.
        selection.tracks = Enum.GetNames(typeof(TrackType)).Select(name => Make(name, selection.transform)).ToArray();
        for (int i = 0; i < selection.tracks.Length; i++)
            selection.tracks[i].transform.position = new Vector3(2 * i - 2, 0, 0);
        // This starts inactive, so nothing shows as selected until a script turns it on.
        selection.trackSelectedSprite = Make("SelectedTrack", selection.transform, false);
        selection.nextButton = Make("Next", selection.transform, false);
        selection.header = Make<UILabel>("Header", selection.transform);
        selection.header.text = "SELECT TRACK";

        Zoom zoom = Make<Zoom>("Showroom", mainScreen.transform);
        // There are three showroom cars, and only the first starts active.
        zoom.cars = Enumerable.Range(1, 3).Select(i => Make("ShowroomCar" + i, zoom.transform, i == 1)).ToArray();
        foreach (GameObject car in zoom.cars)
            car.transform.localScale = new Vector3(250f, 250f, 250f);
        zoom.gameobjectsToHide = new[] { Make("CarDetails", mainScreen.transform), Make("MenuButtons", mainScreen.transform) };
    }

    static void BuildLobby()
    {
        foreach (string input in new[] { "NameInput", "ipAddress" })
            Make<UILabel>("Label", Make(input).transform);
        RaceUnetManager manager = Make<RaceUnetManager>("NetworkManager");
        // These are three inactive, networked car prefabs, in the order given.
        manager.cars = new[] { "Baleno", "Ciaz", "Swift" }.Select(name => BuildCar(name, true)).ToArray();
        manager.spawnPoints = SpawnPoints();
    }

    /// <summary>A point on the track, degrees round it, offset outward by lane (the right lane is outward).</summary>
    public static Vector3 OnTrack(float degrees, float lane)
    {
        // The lane is added to the radius, so a positive lane lies outward. For example,
        // OnTrack(90, 4) gives about (0, 0, 204).
        float angle = degrees * Mathf.Deg2Rad;
        return new Vector3((Radius + lane) * MathF.Cos(angle), 0, (Radius + lane) * MathF.Sin(angle));
    }

    static GameObject Sphere(string name, string tag, Vector3 position, float radius)
    {
        GameObject sphere = Make(name);
        sphere.tag = tag;
        sphere.transform.position = position;
        sphere.AddComponent<SphereCollider>().radius = radius;
        return sphere;
    }

    /// <summary>The grid: slot 0 in the centre lane, 1 left, 2 right, 3 behind slot 0.</summary>
    static Transform[] SpawnPoints()
    {
        // Slots 0 to 2 sit abreast at 2°, and slot 3 sits at -1°, 3° further back along the centre
        // lane.
        float[] degrees = { 2, 2, 2, -1 }, lanes = { 0, -LaneWidth, LaneWidth, 0 };
        return Enumerable.Range(0, 4).Select(i =>
        {
            Transform point = Make("SpawnPoint" + i).transform;
            point.position = OnTrack(degrees[i], lanes[i]);
            // Dividing by Radius turns the point 90° further round into a unit vector (-sin d, 0,
            // cos d), the tangent towards increasing degrees, which is the order the checkpoints
            // run in.
            point.forward = OnTrack(degrees[i] + 90, 0) / Radius;
            return point;
        }).ToArray();
    }

    /// <summary>
    /// The one track of every race scene, a ring of three lanes, wired into the race manager of
    /// that scene, which has fields of the same names in both race modes.
    /// </summary>
    static void BuildTrack(dynamic manager)
    {
        string[] laneNames = { "Right", "Center", "Left" };
        var lanes = new GameObject[3];
        for (int lane = 0; lane < 3; lane++)
        {
            // The lane roots are made inactive, so their components do not wake with the scene.
            lanes[lane] = Make("Waypoints" + laneNames[lane], null, false);
            lanes[lane].AddComponent<WaypointCircuit>();
            for (int i = 0; i < 36; i++)
                Make("Waypoint", lanes[lane].transform).transform.position = OnTrack(10 * i, LaneWidth * (1 - lane));
            lanes[lane].AddComponent<RenameChild>().WaypointParent = lanes[lane];
            lanes[lane].SendMessage("OnValidate");
        }

        // Checkpoints round the centre lane; the finish line lies just behind the grid.
        float[] checkpointDegrees = { 90, 180, 270, 356 };
        // The first three checkpoints are named Checkpoint1 to Checkpoint3 at 90°, 180° and 270°;
        // the fourth is the finish line at 356°. All are tagged "Checkpoint" and have a radius of
        // 8.
        Checkpoint[] checkpoints = Enumerable.Range(0, 4).Select(i => Sphere(i < 3 ? "Checkpoint" + (i + 1) : "FinishLine", "Checkpoint",
            OnTrack(checkpointDegrees[i], 0), 8f).AddComponent<Checkpoint>()).ToArray();
        for (int i = 0; i < 4; i++)
            checkpoints[i].next = checkpoints[(i + 1) % 4];
        checkpoints[3].isFinishLine = true;

        // Each obstacle sits in a different lane and carries its lane's tag.
        Sphere("LeftObstacle", "LeftLaneObstacle", OnTrack(60, -LaneWidth), 1f);
        Sphere("CenterObstacle", "CenterLaneObstacle", OnTrack(152, 0), 1f);
        Sphere("RightObstacle", "RightLaneObstacle", OnTrack(250, LaneWidth), 1f);

        // One right-hand turn holding the centre obstacle.
        foreach (var (name, degrees, isEntry) in new[] { ("TurnEntry", 150f, true), ("TurnExit", 160f, false) })
        {
            // The entry at 150° and the exit at 160° bracket the centre obstacle at 152°. Their
            // radius of 10 is wider than the 4-unit lane spacing.
            CheckTurn turn = Sphere(name, "CheckTurn", OnTrack(degrees, 0), 10f).AddComponent<CheckTurn>();
            turn.turnType = WayPointDirection.RIGHT;
            turn.isEntry = isEntry;
        }

        TutorialScreen tutorial = Make<TutorialScreen>("Tutorial");
        // The tutorial's TutorialObj refers to its own object.
        tutorial.TutorialObj = tutorial.gameObject;
        // Because manager is dynamic, each field below is bound by name at run time. A field
        // missing from either manager type throws a RuntimeBinderException while the scene is
        // built.
        manager.TutorialScreen = tutorial.gameObject;
        manager.WaypointObjects = lanes;
        manager.spawnPoints = SpawnPoints();
        manager.cameraControl = Make<SmoothFollow>("Main Camera");
        manager.WaterfallAudioLeft = Make<AudioSource>("WaterfallLeft");
        manager.WaterfallAudioRight = Make<AudioSource>("WaterfallRight");
        // Both waterfall sources share one clip.
        manager.WaterfallAudioLeft.clip = manager.WaterfallAudioRight.clip = Clip("Waterfall");
        manager.Timer = Make<UILabel>("Timer");
        manager.TimeRemaining = Make<UILabel>("TimeRemaining");
        manager.currentPosition = Make<UILabel>("Position");
        manager.Gear = Make<UILabel>("Gear");
        manager.Speed = Make<UILabel>("Speed");
        manager.countDownTimer = Make<UILabel>("CountDown");
        // The race time limit is 2.5 minutes.
        manager.maxRaceTimeInMin = 2.5f;

        if (manager is RaceManager race)
        {
            // Single-player gets a one-car prefab list.
            race.playerPrefabs = new[] { BuildCar("Car", false) };
        }
        else
        {
            NetworkRaceManager network = (NetworkRaceManager)manager;
            network.lapGUI = Make<Text>("Lap");
            // There are four player name labels.
            network.playerNames = Enumerable.Range(1, 4).Select(i => Make<Text>("Player" + i)).ToArray();
            network.ResetServerObject = Make("ResetServer");
            network.ResetClientObject = Make("ResetClient");
        }
    }

    /// <summary>The inactive car prefab; a networked one also syncs its pose.</summary>
    static GameObject BuildCar(string name, bool networked)
    {
        // The car is tagged "Player" and starts inactive, so none of its behaviours wake as part
        // of the scene.
        GameObject car = Make(name, null, false);
        car.tag = "Player";
        CarController controller = car.AddComponent<CarController>();
        for (int i = 0; i < 3; i++)
            car.AddComponent<WaypointProgressTracker>().enabled = false;
        car.AddComponent<Rigidbody>();
        car.AddComponent<SphereCollider>().radius = 1f;
        // This gives two laps instead of the CarRaceControl default of three.
        car.AddComponent<CarRaceControl>().laps = 2;
        CarGUI gui = car.AddComponent<CarGUI>();
        gui.enabled = false;
        gui.lapGUI = Make<Text>("LapText", car.transform);
        if (networked)
            car.AddComponent<CommandRpcs>();

        controller.allTyres = new[] { "TyreFrontLeft", "TyreFrontRight", "TyreRearLeft", "TyreRearRight" }
            .Select(tyre => Make(tyre, car.transform).transform).ToArray();
        // The front tyres are the first two of allTyres, so that list's order matters.
        controller.frontTyres = controller.allTyres.Take(2).ToArray();
        controller.particle = Make<ParticleSystem>("Sparks", car.transform, false);
        controller.particleLeftTyre = Make<ParticleSystem>("DustLeft", car.transform, false);
        controller.particleRightTyre = Make<ParticleSystem>("DustRight", car.transform, false);
        Make<Renderer>("Body", car.transform);
        // BrakeHandler shares its object with the BrakeLight renderer.
        BrakeHandler brakeLight = Make<Renderer>("BrakeLight", car.transform).gameObject.AddComponent<BrakeHandler>();
        brakeLight.BrakeOn = new Material { name = "BrakeOn" };
        brakeLight.BrakeOff = new Material { name = "BrakeOff" };
        return car;
    }
}
