/*
 * Drives the multiplayer lobby and online race through the host's own scenes. Lobby boots the
 * game, fills the lobby's nickname and address labels and starts a host. Join adds further players
 * over fresh connections, and Race does both before loading the online scene and waiting for
 * racing to begin. The tests build on these helpers in that order, since joining needs the host
 * already running. They then check car selection, checkpoint ranking, collision outcomes, pose
 * syncing through a private ClientRpc reached by reflection, and message field order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.SceneManagement;
using Xunit;

public class NetworkTests
{
    /// <summary>Types the nickname and address into the lobby and starts the host, as its buttons do.</summary>
    static RaceUnetManager Lobby(string nickname)
    {
        Play.Boot();
        Play.Load(Scenes.Lobby);
        // One more frame runs after Load's own before the lobby's input objects are looked up by
        // name.
        Engine.Frame();
        // The visible text sits on the first child of each input object, so the label is set there
        // rather than on the named object.
        GameObject.Find("NameInput").transform.GetChild(0).GetComponent<UILabel>().text = nickname;
        GameObject.Find("ipAddress").transform.GetChild(0).GetComponent<UILabel>().text = "localhost";
        RaceUnetManager manager = Play.Active<RaceUnetManager>();
        // The labels are filled first so that both calls see the nickname and address; test
        // LobbyBringsInTheChosenCarCarryingTheNickname confirms networkAddress ends as
        // "localhost".
        manager.OnClientStart();
        manager.StartHost();
        return manager;
    }

    /// <summary>Another player joins over its own connection.</summary>
    static CarController Join(string details, int connectionId)
    {
        // The details string travels as a StringMessage in the form name_car_..., for example
        // "Bob_Swift_AlloyBase1_Red"; Race numbers these connections from 1 upward.
        ClientScene.AddPlayer(new NetworkConnection { connectionId = connectionId }, 0, new StringMessage(details));
        // The joined car is taken as the last Player-tagged object found, so this relies on the
        // newest car being listed last.
        return GameObject.FindGameObjectsWithTag("Player").Last().GetComponent<CarController>();
    }

    static CarController Race(params string[] others)
    {
        Lobby("Alice");
        // With no arguments only Alice races; two extra detail strings join on connection ids 1
        // and 2.
        for (int i = 0; i < others.Length; i++)
            Join(others[i], i + 1);
        Play.Load(Scenes.Online);
        // Until fails after 6000 frames, which is 100 s of game time at 60 frames a second, if
        // RACING never comes.
        Play.Until(() => NetworkRaceManager.instance.state == RaceState.RACING);
        return GameObject.Find("Ciaz(Clone)").GetComponent<CarController>();
    }

    [Fact]
    public void LobbyBringsInTheChosenCarCarryingTheNickname()
    {
        RaceUnetManager manager = Lobby("Alice");
        GameObject car = GameObject.Find("Ciaz(Clone)");
        Assert.Equal("Alice", car.GetComponent<CarRaceControl>().playerName);
        Assert.True(car.GetComponent<CommandRpcs>().isLocalPlayer);
        Assert.Equal("localhost", manager.networkAddress);
    }

    [Fact]
    public void LobbyMapsCarTypesAndKeepsTheFirstAddress()
    {
        RaceUnetManager manager = Lobby("Alice");
        // The cars array is ordered Baleno, Ciaz, Swift, which differs from the order these types
        // are asked for.
        Assert.Same(manager.cars[1], manager.SelectedCar(CarType.Ciaz));
        Assert.Same(manager.cars[0], manager.SelectedCar(CarType.Baleno));
        Assert.Same(manager.cars[2], manager.SelectedCar(CarType.Swift));
        // Entering a new address after the host has started leaves networkAddress at the first
        // value.
        manager.ipAddress.text = "elsewhere";
        manager.EnteredIpAddress();
        Assert.Equal("localhost", manager.networkAddress);
    }

    [Fact]
    public void NetworkedRaceRanksThePlayersAndEndsWhenTheFirstFinishes()
    {
        Lobby("Alice");
        CarController bob = Join("Bob_Swift_AlloyBase1_Red", 1);
        Play.Load(Scenes.Online);
        Engine.Frame();
        NetworkRaceManager race = NetworkRaceManager.instance;
        CarController alice = GameObject.Find("Ciaz(Clone)").GetComponent<CarController>();
        Assert.Equal(race.spawnPoints[0].position, alice.transform.position);
        // Bob, joining second, starts ranked 2.
        Assert.Equal(2, bob.GetComponent<CarRaceControl>().currentPosition);

        Play.Until(() => race.state == RaceState.RACING);
        Engine.Run(2.9f);
        Assert.Equal(RaceState.RACING, race.state);
        // 2:27 is 147 s left after 2.9 s of racing.
        Assert.Equal("2:27", Play.Label("TimeRemaining"));
        Play.Touch(alice, "Checkpoint1");
        Engine.Frame();
        // playerNames holds four label slots, and unused slots stay empty. One checkpoint puts
        // Alice ahead of Bob, who has none.
        Assert.Equal(new[] { "Alice", "Bob", "", "" }, race.playerNames.Select(name => name.text));
        Play.Touch(bob, "Checkpoint1");
        Play.Touch(bob, "Checkpoint2");
        Engine.Frame();
        // Bob's two checkpoints beat Alice's one.
        Assert.Equal(new[] { "Bob", "Alice", "", "" }, race.playerNames.Select(name => name.text));
        Object.Destroy(bob.gameObject);
        Engine.Frame();
        // Destroying Bob's car drops him from the board and moves Alice to the first slot.
        Assert.Equal(new[] { "Alice", "", "", "" }, race.playerNames.Select(name => name.text));

        // One car finishing ends the whole race, and about 20 s later the host returns to Menu 1.
        alice.GetComponent<CarRaceControl>().OnGameOver();
        Engine.Frame();
        Assert.Equal(RaceState.FINISHED, race.state);
        Engine.Run(20.1f);
        Assert.Equal("Menu 1", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ResetServerLeavesForTheMenu()
    {
        Race();
        NetworkRaceManager.instance.ResetServer();
        Engine.Frame();
        Assert.Equal("Menu 1", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void RaceOrderIsFinishedThenLapsThenCheckpointsThenNearest()
    {
        CarRaceControl alice = Race("Bob_Swift_a_b", "Carol_Baleno_a_b").GetComponent<CarRaceControl>();
        CarRaceControl bob = GameObject.Find("Swift(Clone)").GetComponent<CarRaceControl>();
        CarRaceControl carol = GameObject.Find("Baleno(Clone)").GetComponent<CarRaceControl>();
        string Order()
        {
            // The list starts in reverse of the first expected order, so Sort, using
            // CarRaceControl's own comparison, must really reorder it.
            var cars = new List<CarRaceControl> { carol, bob, alice };
            cars.Sort();
            return string.Join(" ", cars.Select(car => car.playerName));
        }

        // No one has a checkpoint yet, so position decides: Alice stands on Checkpoint1 and Carol
        // is 1000 units out.
        alice.transform.position = GameObject.Find("Checkpoint1").transform.position;
        carol.transform.position = new Vector3(1000f, 0, 0);
        Assert.Equal("Alice Bob Carol", Order());
        Play.Touch(bob, "Checkpoint1");
        Play.Touch(bob, "Checkpoint2");
        Assert.Equal("Bob Alice Carol", Order());
        // A full lap for Carol outranks Bob's two checkpoints.
        foreach (string checkpoint in new[] { "Checkpoint1", "Checkpoint2", "Checkpoint3", "FinishLine" })
            Play.Touch(carol, checkpoint);
        Assert.Equal("Carol Bob Alice", Order());
        // Once finished, Alice and Bob both go ahead of Carol's completed lap.
        alice.OnGameOver();
        bob.OnGameOver();
        Assert.Equal("Alice Bob Carol", Order());
    }

    [Fact]
    public void CarToCarCollisionsHitTheCarBehindOrTheOneThatRanIntoABrakingCar()
    {
        Race("Bob_Swift_a_b", "Carol_Baleno_a_b");
        // Ordering by currentPosition gives first, second and last whatever ranks the start
        // assigned them.
        CarController[] cars = new[] { "Ciaz(Clone)", "Swift(Clone)", "Baleno(Clone)" }.Select(name => GameObject.Find(name).GetComponent<CarController>())
            .OrderBy(car => car.GetComponent<CarRaceControl>().currentPosition).ToArray();
        CarController first = cars[0], second = cars[1], last = cars[2];

        // The braking car behind only shakes; the car ahead that runs into it is hit.
        last.brake = true;
        // Each contact is sent to both cars, as the engine reports a trigger to each side.
        Play.Touch(last, second.name);
        Play.Touch(second, last.name);
        Assert.Equal(PlayerState.RUNNING, last.state);
        Assert.True(last.particle.gameObject.activeSelf);
        Assert.Equal(PlayerState.HIT, second.state);

        last.brake = false;
        // Without braking, the rear car takes the hit and the car ahead keeps running.
        Play.Touch(first, last.name);
        Play.Touch(last, first.name);
        Assert.Equal(PlayerState.RUNNING, first.state);
        Assert.Equal(PlayerState.HIT, last.state);
        var cameraHeights = new List<float>();
        // The camera's height over five frames must spread by more than 0.1 units to show the
        // shake.
        for (int i = 0; i < 5; i++)
        {
            Engine.Frame();
            cameraHeights.Add(NetworkRaceManager.instance.cameraControl.transform.position.y);
        }
        Assert.True(cameraHeights.Max() - cameraHeights.Min() > 0.1f, "the camera did not shake");
    }

    [Fact]
    public void PoseSyncSendsTheLocalPoseAndMovesOtherCopiesToTheOneReceived()
    {
        Lobby("Alice");
        CommandRpcs local = GameObject.Find("Ciaz(Clone)").GetComponent<CommandRpcs>();
        CarController bob = Join("Bob_Swift_a_b", 1);
        local.transform.position = new Vector3(5f, 0, 7f);
        Engine.Frame();
        // positionToSync is private, so reflection reads it. After one frame it holds the local
        // car's position.
        Assert.Equal(local.transform.position, typeof(CommandRpcs).GetField("positionToSync", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(local));

        // A copy that is not yet running jumps straight to the received position.
        Deliver(bob, new Vector3(30f, 0, 40f));
        Engine.Frame();
        Assert.Equal(new Vector3(30f, 0, 40f), bob.transform.position);

        // Once running, the copy covers only part of the way from 30 to 40 in one frame, and its
        // tyres turn.
        bob.ChangeState(PlayerState.RUNNING);
        Deliver(bob, new Vector3(40f, 0, 40f));
        Quaternion tyre = bob.allTyres[3].rotation;
        Engine.Frame();
        Assert.InRange(bob.transform.position.x, 30.1f, 39.9f);
        Assert.NotEqual(tyre.eulerAngles, bob.allTyres[3].rotation.eulerAngles);
    }

    /// <summary>The server's ClientRpc with a pose reaches this copy, as the network would deliver it.</summary>
    static void Deliver(CarController copy, Vector3 position)
    {
        // RpcUpdatePos is invoked directly with a position and two forward vectors, so no network
        // is needed.
        typeof(CommandRpcs).GetMethod("RpcUpdatePos", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(copy.GetComponent<CommandRpcs>(), new object[] { position, Vector3.forward, Vector3.forward });
    }

    [Fact]
    public void PlayerDetailsReadBackInTheOrderWritten()
    {
        var writer = new NetworkWriter();
        // Serialize writes the fields and ReadMessage must read them back in the same order.
        new PlayerDetails { playerName = "Alice", carName = "Swift", carColor = "Red" }.Serialize(writer);
        var details = new NetworkReader(writer.ToArray()).ReadMessage<PlayerDetails>();
        Assert.Equal(("Alice", "Swift", "Red"), (details.playerName, details.carName, details.carColor));
    }
}
