/*
 * Extends the UNet NetworkManager to choose cars and spawn players. When a client reaches
 * "UI_Scene", it joins its nickname, car type, alloy and colour with underscores and sends the
 * result with AddPlayer. The server splits that string, spawns the matching prefab at the next
 * spawn point and registers it with a sequential id. OnPlayerDisconnected is a static event that
 * the race scene uses to drop a car.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class RaceUnetManager : NetworkManager
{
    public UILabel edtNickname;

    public bool IsCurrentUserServer;

    /// <summary>
    /// Both the next spawn-point index and the next car id. It is reset to 0 on each OnEnable.
    /// </summary>
    public int playersCount;

    public UILabel ipAddress;

    //stores the spawn points for each level and street name and lap could also be stored
    public Transform[] spawnPoints;
    
    public GameObject[] cars;

    public CarType currentSelectedCar;

    public string currentAlloy;
    public string currentColor;

    public TrackType currentTrackType;

    /// <summary>
    /// Once set, later calls to EnteredIpAddress leave networkAddress unchanged.
    /// </summary>
    string selectedIpAddress;
    // EVENTS
    public static Action<CarRaceControl> OnPlayerDisconnected;


    #region I Forgot

    private void Awake()
    {
    }
    void Start()
    {
        currentSelectedCar = CarType.Ciaz;
        currentTrackType = TrackType.Race;

        currentAlloy = "AlloyBase1";
        currentColor = "Red";
        
    }
    private void OnEnable()
    {
        // Only a non-server user has a name input to read.
        if (IsCurrentUserServer == false)
        { 
        edtNickname = GameObject.Find("NameInput").transform.GetChild(0).GetComponent<UILabel>();
         }

        playersCount = 0;

        ipAddress = GameObject.Find("ipAddress").transform.GetChild(0).GetComponent<UILabel>();

    }

    #endregion
    public GameObject SelectedCar(CarType carType)
    {
        // The prefab indices do not follow the enum values, for example Ciaz (0) maps to cars[1].
        // Any other value falls back to cars[0].
        GameObject car = cars[0];
        switch (carType)
        {
            case CarType.Baleno: car = cars[0]; break;
            case CarType.Ciaz: car = cars[1]; break;
            case CarType.Swift: car = cars[2]; break;
        }
        return car;
    }
     
    public void EnteredNickname()
    {
        // The nickname becomes this object's name and the first field of the add-player message.
        // It must not contain '_', because the server splits the message on that character.
        this.name = edtNickname.text;
    }

    public void EnteredIpAddress()
    {
        if(selectedIpAddress == null)
        {
            selectedIpAddress = ipAddress.text;
            this.networkAddress = ipAddress.text;
        }

    }
    public static void TriggerPlayerDisconnect(CarRaceControl carRaceControl)
    {
        // With no subscribers the event is null, and the disconnect is ignored.
        if (OnPlayerDisconnected != null)
        {
            OnPlayerDisconnected(carRaceControl);
        }
    }

    public override void OnClientSceneChanged(NetworkConnection conn)
    {
        if (SceneManager.GetActiveScene().name == "UI_Scene")
        {
            playerPrefab = SelectedCar(currentSelectedCar);
            Debug.Log ("CarRaceControl.currentSelectedTrack " + CarRaceControl.currentSelectedTrack + "_" + currentAlloy + "_" + currentColor);
            // Sends a message such as "Ace_Ciaz_AlloyBase1_Red", using the connection id, cast to
            // short, as the player controller id.
            ClientScene.AddPlayer(conn, (short)conn.connectionId, new UnityEngine.Networking.NetworkSystem.StringMessage(this.name + "_" +currentSelectedCar+"_"+currentAlloy+"_"+ currentColor));           
        }
        else
        {
            // All other scenes keep the base NetworkManager behaviour.
            base.OnClientSceneChanged(conn);
        }
    }

    /// <summary>
    /// Reads the "name_car_alloy_colour" message and adds that car, carrying the name, as the
    /// connection's player.
    /// </summary>
    public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId, NetworkReader extraMessageReader)
    {
        // details[0] is the nickname and details[1] the car type name. The alloy and colour fields
        // are not read here.
        string[] details = extraMessageReader.ReadMessage<UnityEngine.Networking.NetworkSystem.StringMessage>().value.Split('_');
        // playersCount picks the spawn point, so there must be more spawn points than players
        // joined so far.
        GameObject car = Instantiate(SelectedCar((CarType)Enum.Parse(typeof(CarType), details[1])), spawnPoints[playersCount].position, spawnPoints[playersCount].rotation);
        car.GetComponent<CarRaceControl>().playerName = details[0];
        // Post-increment gives the first player id 0 and the next id 1. NetworkRaceManager later
        // uses this id to pick the spawn point.
        car.GetComponent<CarRaceControl>().id = playersCount++;
        NetworkServer.AddPlayerForConnection(conn, car, playerControllerId);
    }

    public void OnServerStart()
    {
    }

    public void OnClientStart()
    {
        // Reads the nickname and then the server address from the UI.
        EnteredNickname();
        EnteredIpAddress();
    }

    public void RestartGame()
    {
    }
}
