/*
 * Runs a single-player race scene: on start it spawns the selected car prefab, hands it the HUD
 * labels and points the camera at it, then each frame steps a state machine from PRE_START through
 * COUNTDOWN and RACING to FINISHED. raceTime is reset at each state change, so each stage measures
 * its own elapsed seconds. StartRace switches on the waypoints and gives the car its circuits.
 * OnDestroy clears static values on other classes so they do not carry over to the next scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class RaceManager : MonoBehaviour {

	/// <summary>
	/// Set in Awake to the most recently awakened manager; StartRace reads WaypointObjects through
	/// it.
	/// </summary>
	public static RaceManager instance;	// For Singleton

	public SmoothFollow cameraControl;	// Camera control

	public Text lapTimeGUI;
	public Text lapTimeRemainGUI;
	public Text positionGUI;
	public Text currentGearGUI;
	public Text speedGUI;
	public Text messagesGUI;

	//for 3d text
	public UILabel currentPosition;
	public UILabel Timer;
    public UILabel TimeRemaining;
	public UILabel Gear;
	public UILabel Speed;
	public UILabel countDownTimer;

	public GameObject[] playerPrefabs;

	public GameObject car;
	private CarRaceControl carRaceController;

	public float raceTime = 0;
	public float maxRaceTimeInMin = 15;
	/// <summary>
	/// Time.time at which COUNTDOWN switches to RACING; set four seconds ahead when PRE_START ends.
	/// </summary>
	public double startTimestamp;
	public int countdownTime;
	public RaceState state;
	public CarController m_carController;
	public GameObject[] WaypointObjects;

	//Screens
 	public GameObject TutorialScreen;

	public Transform[] spawnPoints;

	/// <summary>
	/// Seconds left in the race, reloaded as maxRaceTimeInMin times 60 (900 for the default 15) and
	/// lowered each frame; the race-over check itself uses raceTime.
	/// </summary>
	public float maxTimeCountDown;
	/// <summary>
	/// Makes the engine sound and waterfall audio start only on the first COUNTDOWN frame.
	/// </summary>
	bool isOnce;
	bool checkOnce;

	// For Waterfall effect
	public AudioSource WaterfallAudioLeft,WaterfallAudioRight;

	void OnEnable() {
		Debug.Log("OnEnable...");
	}

	void Awake() {
		instance = this;
		maxTimeCountDown=maxRaceTimeInMin * 60;
	}

	void Start () {
		Audiomanager.Audio.StopMusic(Music.music_for_UI);
		Audiomanager.Audio.PlayMusic(Music.music_for_tracks);
		CreateCar();
		carRaceController = car.GetComponent<CarRaceControl>();
		m_carController = car.GetComponent<CarController>();
		cameraControl.target = car.transform;
	}

	void CreateCar() {
		// Spawned at the first spawn point, then moved below to the point indexed by the car's id,
		// so id must be a valid index into spawnPoints.
		GameObject _newCar = Instantiate(playerPrefabs[PlayerLocalData.CurrentSelectedCar], spawnPoints[0].position, spawnPoints[0].rotation);
		car = _newCar;
		car.SetActive(true);

		int _position = _newCar.GetComponent<CarRaceControl>().id;

		Debug.Log("CreateCar "+_position);

		_newCar.transform.position = spawnPoints[_position].position;
		_newCar.transform.rotation = spawnPoints[_position].rotation;
		_newCar.transform.localScale = spawnPoints[_position].localScale;

		// Positions are one-based: id 0 shows as position 1.
		_newCar.GetComponent<CarRaceControl>().currentPosition = _position+1;

		//Following line makes HUD GUIs visible for local player
		_newCar.GetComponent<CarGUI>().enabled = true;

		//setting GUI's of player
		_newCar.GetComponent<CarGUI> ().lapTimeGUI = Timer;				
		_newCar.GetComponent<CarGUI> ().timeRemain = TimeRemaining;		
		_newCar.GetComponent<CarGUI> ().positionGUI = currentPosition;
		_newCar.GetComponent<CarGUI> ().CurrentGearGUI = Gear;			
		_newCar.GetComponent<CarGUI> ().speedGUI = Speed;			
	}
		
	void Update () {
		raceTime   += Time.deltaTime;
		maxTimeCountDown -= Time.deltaTime;
		// Escape returns to the menu from any state.
		if (Input.GetKey (KeyCode.Escape))
			UnityEngine.SceneManagement.SceneManager.LoadScene("Menu 1");

		switch (state) {
		case RaceState.PRE_START:
			// Waits at least one second and until the tutorial screen is closed.
			if (raceTime >= 1 && !TutorialScreen.activeSelf) {
				state = RaceState.COUNTDOWN;
				startTimestamp = Time.time+4.0f;
			}
			checkOnce = false;
			break;
		case RaceState.COUNTDOWN:
			// Truncates the remaining seconds and adds one: with 3.98 s left it shows 4, with 0.5
			// s left it shows 1.
			countdownTime = 1+(int)(startTimestamp-Time.time);
			countDownTimer.text = string.Empty + countdownTime.ToString(); 
			if (!isOnce) {
				isOnce = true;
				Audiomanager.Audio.PlaySfx(SFX.engine_sound);
				// Enable Waterfall if Moutain
				if (CarRaceControl.currentSelectedTrack == "Mountain") {
					WaterfallAudioLeft.Play ();
					WaterfallAudioRight.Play ();	
				}
			}
			if (Time.time >= startTimestamp) {
				state = RaceState.RACING;
				// Resetting raceTime here makes RACING measure from the start signal; StartRace
				// resets it again.
				maxTimeCountDown = maxRaceTimeInMin * 60;
				raceTime = 0;
				StartRace ();
			}
			break;
		case RaceState.RACING:

			if (raceTime > 1)
			{
				countDownTimer.text = string.Empty; 
			}else
			{
				countDownTimer.text = "GO!"; 
			}
		
			// raceTime counts seconds and maxRaceTimeInMin minutes, so the default 15 ends the race
			// after 15 minutes.
			if (raceTime > maxRaceTimeInMin * 60) {
				Debug.Log ("hERE over after certain time");
				ForceGameOver ();
				raceTime = 0;
			} 
			if (m_carController.state == PlayerState.FINISHED) {
				// Reset so the FINISHED branch waits 20 seconds from the finish before loading the
				// menu.
				raceTime = 0;
				state = RaceState.FINISHED;
			}
			break;
		case RaceState.FINISHED:
			if (raceTime > 20)
				UnityEngine.SceneManagement.SceneManager.LoadScene ("Menu 1");	
			break;
		}
	}

	void ForceGameOver() {
		state = RaceState.FINISHED;
			carRaceController.OnGameOver();
		}

	public void StartRace() {
		Debug.Log ("start race....");

		foreach (GameObject _waypoint in WaypointObjects)
			_waypoint.SetActive (true);
		
		// The car is found by its Player tag rather than the car field, and it begins at the
		// object named Checkpoint1.
		GameObject _player = GameObject.FindGameObjectWithTag ("Player");

		_player.GetComponent<CarRaceControl>().currentWaypoint = GameObject.Find("Checkpoint1").GetComponent<Checkpoint>();
		Debug.Log("car.GetComponent<CarRaceControl> ().currentWaypoint  = "+_player.GetComponent<CarRaceControl> ().currentWaypoint.ToString());
		_player.GetComponent<CarController>().ChangeState(PlayerState.RUNNING);
		Debug.Log("car.GetComponent<CarController> ().state  = "+_player.GetComponent<CarController>().state);

		if (m_carController != null) {
			m_carController.LeftWaypointTrack.enabled = true;
			m_carController.RightWaypointTrack.enabled = true;
			m_carController.CenterWaypointTrack.enabled = true;
			// Needs at least three waypoint objects: index 2 feeds the left track, 0 the right and
			// 1 the center.
			m_carController.LeftWaypointTrack.circuit = instance.WaypointObjects[2].GetComponent<UnityStandardAssets.Utility.WaypointCircuit>();
			m_carController.RightWaypointTrack.circuit = instance.WaypointObjects[0].GetComponent<UnityStandardAssets.Utility.WaypointCircuit>();
			m_carController.CenterWaypointTrack.circuit = instance.WaypointObjects[1].GetComponent<UnityStandardAssets.Utility.WaypointCircuit>();
		}
		raceTime = 0;
		maxTimeCountDown=maxRaceTimeInMin * 60;
	}

	public void RpcStartCountdown(double startTimestamp) {
		// Overwrites the timestamp that the COUNTDOWN branch compares against Time.time, moving
		// the start signal.
		this.startTimestamp = startTimestamp;
	}

	void OnDestroy()
	{
		// These fields are static and outlive the scene, so without this reset they would carry
		// into the next load.
		OpenCVForUnitySample.WebCamTextureAsyncDetectFaceSample.BreakValue = 0;
		OpenCVForUnitySample.WebCamTextureAsyncDetectFaceSample.AccelerateValue= 0;
		OpenCVForUnitySample.WebCamTextureAsyncDetectFaceSample.CenterPosition= 0;
		OpenCVForUnitySample.WebCamTextureAsyncDetectFaceSample.SetFirstTimeValues= false;
		OpenCVForUnitySample.WebCamTextureAsyncDetectFaceSample.Celebrate = false;
		OpenCVForUnitySample.WebCamTextureAsyncDetectFaceSample.Flag = false;
		CarRaceControl.pos = 0;
		
	}
}
