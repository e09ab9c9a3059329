/*
 * Runs one race scene. On Start it collects every car tagged "Player", places each at the spawn
 * point given by its id and hands the HUD labels to its CarGUI. Each frame, Update steps the
 * RaceState machine: PRE_START, a four-second COUNTDOWN, then RACING, where cars are re-sorted,
 * ranked and listed on the leaderboard, and FINISHED, which reloads the menu after 20 seconds.
 * raceTime is reset at each phase change, so it times the current phase. Disconnects arrive
 * through RaceUnetManager's static event, which is subscribed in OnEnable and removed in
 * OnDisable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class NetworkRaceManager : MonoBehaviour {
	
	/// <summary>
	/// Set in Awake. RpcStartRace reads WaypointObjects through it.
	/// </summary>
	public static NetworkRaceManager instance;
	public SmoothFollow cameraControl;
	public GameObject carPrefab;
		
	public Text lapGUI;
	public Text lapTimeGUI;
	public Text lapTimeRemainGUI;
	
	public Text positionGUI;
	public Text currentGearGUI;
	public Text speedGUI;
	public Text messagesGUI;
	public Text[] playerNames;

	public UILabel currentPosition;
	public UILabel Timer;
	public UILabel TimeRemaining;
	public UILabel Gear;
	public UILabel Speed;
	public UILabel countDownTimer;

	public GameObject ResetServerObject;
	public GameObject ResetClientObject;
	
	/// <summary>
	/// Seconds since the current phase began. It is reset to 0 when racing starts, when the race
	/// finishes and on a forced game over.
	/// </summary>
	public float raceTime = 0;
	
	/// <summary>
	/// The Time.time value at which the countdown ends.
	/// </summary>
	public double startTimestamp;
	
	public int countdownTime;
	
	public RaceState state = RaceState.PRE_START;
	
	/// <summary>
	/// Sorted in place every RACING frame, so the cars' own ordering decides their race positions.
	/// </summary>
	private List<CarRaceControl> carRaceControllers = new List<CarRaceControl>();
	
	/// <summary>
	/// The last "Player" car found in Start. Only this car's waypoint trackers are set up in
	/// RpcStartRace.
	/// </summary>
	public CarController m_carController;
	
	// to prepare the tracker waypoints array
	public GameObject[] WaypointObjects;
	
	public GameObject TutorialScreen;
	
	//stores the spawn points for each level and street name and lap could also be stored
	public Transform[] spawnPoints;

    //Timer
    public float maxRaceTimeInMin = 15;
    /// <summary>
    /// Seconds left in the race. It counts down every frame in every state and is refilled to the
    /// full limit when racing starts.
    /// </summary>
    public float maxTimeCountDown;

   
    /// <summary>
    /// Makes sure the engine sound and waterfall audio start once per countdown. It is never
    /// cleared, so they start once per scene.
    /// </summary>
    private bool isOnce;

    private bool checkOnce = false;

    public AudioSource WaterfallAudioLeft;
    public AudioSource WaterfallAudioRight;

    void OnEnable()
	{
		// Paired with the removal in OnDisable, so a disabled manager gets no disconnect
		// callbacks.
		RaceUnetManager.OnPlayerDisconnected += PlayerDisconnected;
	}
	
	void OnDisable()
	{
		RaceUnetManager.OnPlayerDisconnected -= PlayerDisconnected;
	}
	
	
	void Awake ()
	{
		instance = this;
		
		ResetServerObject.SetActive(false);	
		
		ResetClientObject.SetActive(false);	

        // Converts minutes to seconds, for example 15 minutes gives 900 seconds.
        maxTimeCountDown = maxRaceTimeInMin * 60;
    }
    // Use this for initialization
    void Start()
    {
        Audiomanager.Audio.StopMusic(Music.music_for_UI);
        Audiomanager.Audio.PlayMusic(Music.music_for_tracks);
      
        // Only cars that already exist at Start are tracked. Later ones are added to neither the
        // list nor the leaderboard.
        GameObject[] cars = GameObject.FindGameObjectsWithTag("Player");
        foreach (GameObject obj in cars)
        {
            Debug.Log("pLAYER " + obj.name);
            carRaceControllers.Add(obj.GetComponent<CarRaceControl>());
            // Overwritten on each pass, so both this field and the camera target end up on the
            // last car found.
            m_carController = obj.GetComponent<CarController>();
            cameraControl.target = obj.transform;
            this.CreateCar(obj);
        }
    }
	void CreateCar (GameObject carObj)
	{		
		// The car's id doubles as its spawn index, so it must be below spawnPoints.Length.
		int pos = carObj.GetComponent<CarRaceControl>().id;
		
		Debug.Log("CreateCar "+pos);
		
		carObj.transform.position = spawnPoints[pos].position;
		carObj.transform.rotation = spawnPoints[pos].rotation;
		carObj.transform.localScale = spawnPoints[pos].localScale;
		
		// The starting rank follows grid order, for example id 0 starts in 1st place.
		carObj.GetComponent<CarRaceControl>().currentPosition = pos+1;
		
		carObj.GetComponent<CarGUI>().enabled = true;
		carObj.GetComponent<CarGUI>().lapGUI = lapGUI;
		carObj.GetComponent<CarGUI>().lapTimeGUI = Timer;
		carObj.GetComponent<CarGUI>().timeRemain = TimeRemaining;
		carObj.GetComponent<CarGUI>().positionGUI = currentPosition;
		carObj.GetComponent<CarGUI>().CurrentGearGUI = Gear;
		carObj.GetComponent<CarGUI>().speedGUI = Speed;
	}
    // Update is called once per frame
    void Update()
    {
        // Both timers advance every frame, whatever the state.
        raceTime += Time.deltaTime;
        maxTimeCountDown -= Time.deltaTime;
        switch (state)
        {
            case RaceState.PRE_START:
                // Waits at least one second and until the tutorial screen is closed.
                if (raceTime >= 1 && (!this.TutorialScreen.activeSelf))
                {
                    state = RaceState.COUNTDOWN;
                    startTimestamp = Time.time + 4f;
                    RpcStartCountdown(Time.time + 4f);
                }
                checkOnce = false;
                break;
            case RaceState.COUNTDOWN:
                // The cast truncates toward zero. With 2.3 s left it shows 1+2 = 3, and with 0.4 s
                // left it shows 1, so the display runs 4, 3, 2, 1.
                countdownTime = 1 + (int)((startTimestamp - Time.time));
                countDownTimer.text = string.Empty + countdownTime.ToString();
                if (!isOnce)
                {
                    isOnce = true;
                    Audiomanager.Audio.PlaySfx(SFX.engine_sound);
                    if (CarRaceControl.currentSelectedTrack == "Mountain")
                    {
                        WaterfallAudioLeft.Play();
                        WaterfallAudioRight.Play();
                    }
                }
                // Fires once Time.time reaches the timestamp. RpcStartRace then turns on the
                // waypoints and switches every car to RUNNING.
                if ((Time.time - startTimestamp) >= 0)
                {
                    state = RaceState.RACING;
                    maxTimeCountDown = maxRaceTimeInMin * 60;
                    raceTime = 0f;
                    RpcStartRace();
                }
                break;
            case RaceState.RACING:

                // raceTime restarted at 0, so "GO!" stays on screen for the first second of
                // racing.
                if (raceTime > 1)
                    countDownTimer.text = string.Empty;
                else
                    countDownTimer.text = "GO!";
                // raceTime is measured in seconds and maxRaceTimeInMin in minutes; with 15 the race
                // ends after 15 minutes of raceTime.
                if (raceTime > maxRaceTimeInMin * 60)
                {
                    Debug.Log("hERE over after certain time");
                  
                    // ForceGameOver switches to FINISHED. Resetting raceTime starts the 20-second
                    // wait before the restart.
                    ForceGameOver();
                    raceTime = 0;
                }

                //Sort cars by race calculation
                carRaceControllers.Sort();
                // Ranks are handed out 1, 2, 3… in sorted order, so the first car in the list is
                // the leader.
                int leadingCarPosition = 1;
                int finishedCars = 0;
                
                foreach (CarRaceControl carRaceControl in carRaceControllers)
                {
                    if (carRaceControl.carController.state == PlayerState.FINISHED)
                    finishedCars ++;
                
                    carRaceControl.currentPosition = leadingCarPosition;
                    leadingCarPosition++;
                }
                // The race ends for everyone when exactly one car has finished, and raceTime
                // restarts as the FINISHED timer.
                if (finishedCars == 1)
                {
                	raceTime = 0;
                	state = RaceState.FINISHED;
                }

                //LeaderBoard
                foreach (Text playerName in playerNames)
                {
                    // All names are cleared first, so a label whose car is gone stays blank.
                    playerName.text = string.Empty;
                }
                foreach (CarRaceControl carRaceControl in carRaceControllers)
                {
                    // Rank k is written to playerNames[k-1], for example 1st place goes to the
                    // first label.
                    if (carRaceControl.currentPosition > 0)
                        playerNames[carRaceControl.currentPosition - 1].text = carRaceControl.playerName;
                }
                break;
            case RaceState.FINISHED:

                // The results stay on screen for 20 seconds before the menu reloads.
                if (raceTime > 20)
                {
                    ForceGameRestart();
                }
                break;

        }
    }

    void ForceGameRestart()
    {
        SceneManager.LoadScene("Menu 1");
    }
    void ForceGameOver()
    {
        state = RaceState.FINISHED;
        // Only cars that have not yet finished receive OnGameOver.
        foreach (CarRaceControl carRaceControl in carRaceControllers)
        {
            if (carRaceControl.carController.state != PlayerState.FINISHED)
            {
                carRaceControl.OnGameOver();
            }
        }

    }
    /// <summary>
    /// Coroutine that finishes once the given WWW request completes.
    /// </summary>
    IEnumerator WaitForRequest(WWW www)
	{
	    yield return www;	    
	}
	
	public void ResetServer()
	{
        SceneManager.LoadScene("Menu 1");
	}
	public void PlayerDisconnected(CarRaceControl race)
	{
		// Removing the car drops it from sorting and ranking. The names are cleared here and
		// refilled on the next RACING frame.
		carRaceControllers.Remove(race);
		
		foreach (Text playerName in playerNames)
		{
			playerName.text = string.Empty;
		}
	}
			
	//*************************************************
	//Confix Rpc - Update and synch your stuffs Here...
	//*************************************************
    public void RpcStartRace()
    {
        // Called directly from Update when the countdown ends, on this machine only. It turns on
        // the waypoint objects before the cars start moving.
        foreach (GameObject go in WaypointObjects)
        {
            go.SetActive(true);
        }
        // start for Waypoint
        GameObject[] vehicles = GameObject.FindGameObjectsWithTag("Player");
        foreach (GameObject player in vehicles)
        {

            // Each car's first target is the scene object named "Checkpoint1", so that object must
            // exist.
            player.GetComponent<CarRaceControl>().currentWaypoint = GameObject.Find("Checkpoint1").GetComponent<Checkpoint>();
            player.GetComponent<CarController>().ChangeState(PlayerState.RUNNING);
        }

        if (m_carController != null)
        {
            m_carController.LeftWaypointTrack.enabled = true;
            m_carController.RightWaypointTrack.enabled = true;
            m_carController.CenterWaypointTrack.enabled = true;

            // This mapping needs at least three WaypointObjects: index 2 is the left lane, 0 the
            // right lane and 1 the centre lane.
            m_carController.LeftWaypointTrack.circuit = instance.WaypointObjects[2].GetComponent<UnityStandardAssets.Utility.WaypointCircuit>();
            m_carController.RightWaypointTrack.circuit = instance.WaypointObjects[0].GetComponent<UnityStandardAssets.Utility.WaypointCircuit>();
            m_carController.CenterWaypointTrack.circuit = instance.WaypointObjects[1].GetComponent<UnityStandardAssets.Utility.WaypointCircuit>();
        }
        // end for Waypoint
        raceTime = 0;
        maxTimeCountDown = maxRaceTimeInMin * 60;
    }
    public void RpcStartCountdown(double startTimestamp)
    {
        // Stores the countdown end time. Update already sets the same value just before calling
        // this.
        this.startTimestamp = startTimestamp;
    }

    IEnumerator WaitForPostRequest(WWW www)
    {
        yield return www;
        
    }
    void OnDestroy()
    {
        // These are static inputs, so they would otherwise carry this race's values into the next
        // scene.
        OpenCVForUnitySample.WebCamTextureAsyncDetectFaceSample.BreakValue = 0;
        OpenCVForUnitySample.WebCamTextureAsyncDetectFaceSample.AccelerateValue = 0;
        OpenCVForUnitySample.WebCamTextureAsyncDetectFaceSample.CenterPosition = 0;
        OpenCVForUnitySample.WebCamTextureAsyncDetectFaceSample.SetFirstTimeValues = false;
        OpenCVForUnitySample.WebCamTextureAsyncDetectFaceSample.Celebrate = false;
        OpenCVForUnitySample.WebCamTextureAsyncDetectFaceSample.Flag = false;

        // Clears CarRaceControl's static state for the next race.
        CarRaceControl.player = null;
        CarRaceControl.lapTime = null;
        CarRaceControl.pos = 0;
    } 
}
