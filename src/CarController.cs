/*
 * Drives a lane-following car from device tilt. Each frame while RUNNING, Update reads the
 * accelerometer into a control and a direction, maps the direction to one of three lanes, and
 * takes the target of that lane's WaypointProgressTracker. It then steers the tyres and body
 * toward the target and eases speed toward a value set by the control. Trigger contacts with
 * obstacles, or losing a car-to-car contact, call ChangeState(HIT). That zeroes speed and starts
 * ResetCar, which moves to SPAWNING after 0.5 s and to RUNNING one second later. On SPAWNING the
 * car blinks and is placed on a lane chosen from the turn or the lane that was hit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;
using UnityStandardAssets.Utility;
using OpenCVForUnitySample;

/// <summary>
/// One live car at a time is reachable through the static instance, which the latest Awake
/// overwrites.
/// </summary>
public class CarController : MonoBehaviour
{
    /// <summary>
    /// Gear index, kept by GearChanging within 0..NoOfGears-1.
    /// </summary>
    private int m_GearNum;
    /// <summary>
    /// Smoothed 0..1 position of speed inside the current gear's band; InverseLerp clamps the
    /// target and Lerp never overshoots it.
    /// </summary>
    private float m_GearFactor;
    /// <summary>
    /// Set to this car's own transform on HIT; the SPAWNING branch repositions the car through it.
    /// </summary>
    private Transform player;

    [SerializeField] private float m_Topspeed = 20f;

    /// <summary>
    /// Chooses in ManualControl between setting the rigidbody velocity and moving the transform
    /// directly.
    /// </summary>
    public bool activatePhysics;

    public WaypointProgressTracker LeftWaypointTrack;
    public WaypointProgressTracker CenterWaypointTrack;
    public WaypointProgressTracker RightWaypointTrack;
    /// <summary>
    /// Lane whose tracker target the car steers toward; SwitchTarget reads it.
    /// </summary>
    public WayPointDirection lane;
    public WayPointDirection wayPointDirection;
    public Control currentControl;
    public Direction currentDirection;

    private float currentSpeed = 0;

    public Rigidbody rigid;
    public Transform[] frontTyres;
    public Transform[] allTyres;


    [SerializeField] private static int NoOfGears = 5;

    public bool brake;

    public Transform m_Target;

    public PlayerState state;

    public Renderer[] render;

    public ParticleSystem particle;
    public ParticleSystem particleLeftTyre, particleRightTyre;

    public static CarController instance;
    /// <summary>
    /// Passed to all three trackers' SetRoutePoint on SPAWNING; each crash path sets it to -10
    /// before entering HIT.
    /// </summary>
    public float spawnDistance;
    /// <summary>
    /// Lane of the last lane-tagged obstacle; it keeps its previous value when the hit object has
    /// none of the three lane tags.
    /// </summary>
    private WayPointDirection hitLane;
    /// <summary>
    /// Replaced per track in ManualControl; a track name other than the three listed keeps the last
    /// value, starting at 1.2.
    /// </summary>
    private float speedMultiplier = 1.2f;

    public float CurrentSpeed
    {
        get
        {
            return currentSpeed;
        }
    }

    public float MaxSpeed
    {
        get
        {
            return m_Topspeed;
        }
        set
        {
            m_Topspeed = value;
        }
    }

    public int GearNum
    {
        get
        {
            return m_GearNum;
        }
        set
        {
            m_GearNum = value;
        }
    }

    /// <summary>
    /// Write-only wrapper over the public brake flag, which OnCollision reads on both cars.
    /// </summary>
    private bool isBrake
    {
        set
        {
            if (brake != value)
                brake = value;
        }
    }

    private static Dictionary<string, int> gp;

    /// <summary>
    /// The camera of whichever race manager is live.
    /// </summary>
    private SmoothFollow cameraControl
    {
        // RaceManager wins; NetworkRaceManager.instance is read only when RaceManager.instance is
        // null.
        get { return RaceManager.instance != null ? RaceManager.instance.cameraControl : NetworkRaceManager.instance.cameraControl; }
    }
    // Use this for initialization
    private void Awake()
    {
        instance = this;
        rigid = GetComponent<Rigidbody>();
        render = gameObject.GetComponentsInChildren<Renderer>();

        // Indexes rely on component order on the GameObject: first right, second centre, third
        // left. Fewer than three trackers throws here.
        WaypointProgressTracker[] waypointProgressTrackers = GetComponents<WaypointProgressTracker>();
        RightWaypointTrack = waypointProgressTrackers[0];
        CenterWaypointTrack = waypointProgressTrackers[1];
        LeftWaypointTrack = waypointProgressTrackers[2];
        // Update does nothing until the state is changed to RUNNING.
        state = PlayerState.WAITING;
    }

	void Start()
    {
        Debug.Log("CarController Start");
        wayPointDirection = WayPointDirection.CENTER;
        SwitchWayPointTrack(wayPointDirection);
	}

    /// <summary>
    /// Only records the lane; m_Target follows on the next SwitchTarget call.
    /// </summary>
    public void SwitchWayPointTrack(WayPointDirection wpd)
    {
        lane = wpd;
    }

    void GearChanging()
    {
        // Shifts up once f passes (GearNum+1)/NoOfGears and down once it drops below
        // GearNum/NoOfGears. GearNum stays within 0..NoOfGears-1 and moves at most one step per
        // check. With MaxSpeed 20 each gear spans 4 of speed: f passes 0.2 above speed 4.
        float f = Mathf.Abs(CurrentSpeed / MaxSpeed);
        float upgearlimit = (1 / (float)NoOfGears) * (GearNum + 1);
        float downgearlimit = (1 / (float)NoOfGears) * GearNum;

        if (GearNum > 0 && f < downgearlimit)
        {
            GearNum--;
        }

        if (f > upgearlimit && (GearNum < (NoOfGears - 1)))
        {
            GearNum++;
        }
    }

    void CalculateGearFactor()
    {
        float f = (1 / (float)NoOfGears);
        // gear factor is a normalised representation of the current speed within the current gear's range of speeds.
        // We smooth towards the 'target' gear factor, so that revs don't instantly snap up or down when changing gear.
        var targetGearFactor = Mathf.InverseLerp(f * GearNum, f * (GearNum + 1), Mathf.Abs(CurrentSpeed / MaxSpeed));
        // With the 5x factor at 60 fps, about 8% of the remaining gap is closed each frame.
        m_GearFactor = Mathf.Lerp(m_GearFactor, targetGearFactor, Time.deltaTime * 5f);
    }

    /// <summary>
    /// Hides and shows all child renderers every 0.1 s. State is checked only after the shown
    /// phase, so the car always ends visible.
    /// </summary>
    private IEnumerator BlinkCar()
    {
        while (state == PlayerState.SPAWNING)
        {
            foreach (var ren in render)
            {
                ren.enabled = false;
            }

            yield return new WaitForSeconds(0.1f);

            foreach (var ren in render)
            {
                ren.enabled = true;
            }
            yield return new WaitForSeconds(0.1f);
        }
    }
	/// <summary>
	/// Order matters: the lane is set from tilt before SwitchTarget, so the new target is used in
	/// the same frame's movement.
	/// </summary>
	void Update()
    {
        if (state == PlayerState.RUNNING)
        {
            GetDirectionAndControl();
            ControlCarByFaceDetection();
            GearChanging();

            if (CrossPlatformInputManager.GetButton("Fire3"))
            {
                Unflip();
            }
            SwitchTarget();
            ManualControl();
        }
	}

    /// <summary>
    /// A lane value outside the three cases leaves m_Target unchanged.
    /// </summary>
    private void SwitchTarget()
    {
        switch (lane)
        {
            case WayPointDirection.RIGHT:
                m_Target = RightWaypointTrack.target.transform;
                break;
            case WayPointDirection.CENTER:
                m_Target = CenterWaypointTrack.target.transform;
                break;
            case WayPointDirection.LEFT:
                m_Target = LeftWaypointTrack.target.transform;
                break;
        }
    }

    /// <summary>
    /// Keyboard alternative: arrows pick a lane, Down toggles IDLE and BRAKE, Space turns IDLE into
    /// ACCEL or BRAKE into IDLE. The else-if chain handles one key per frame, and ACCEL is left
    /// untouched by Down.
    /// </summary>
    private void ControlCarByInput()
    {
        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            SwitchWayPointTrack(WayPointDirection.LEFT);
        }
        else if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            SwitchWayPointTrack(WayPointDirection.CENTER);
        }
        else if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            SwitchWayPointTrack(WayPointDirection.RIGHT);
        }
        else if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            switch (currentControl)
            {
                case Control.IDLE:
                    isBrake = true;
                    currentControl = Control.BRAKE;
                    break;
                case Control.BRAKE:
                    isBrake = false;
                    currentControl = Control.IDLE;
                    break;
            }
        }
        else if (Input.GetKeyDown(KeyCode.Space))
        {
            switch (currentControl)
            {
                case Control.IDLE:
                    isBrake = false;
                    currentControl = Control.ACCEL;
                    break;
                case Control.BRAKE:
                    isBrake = false;
                    currentControl = Control.IDLE;
                    break;
            }
        }
    }

    /// <summary>
    /// Tilt thresholds: y above -0.3 accelerates, below -0.6 brakes, between idles (y = -0.45 gives
    /// IDLE). x beyond ±0.3 picks a side.
    /// </summary>
    private void GetDirectionAndControl()
    {
        if (Input.acceleration.y > -0.3f)
        {
            currentControl = Control.ACCEL;
        }
        else if (Input.acceleration.y < -0.6f)
        {
            currentControl = Control.BRAKE;
        }
        else
        {
            currentControl = Control.IDLE;
        }

        if (Input.acceleration.x > 0.3f)
        {
            currentDirection = Direction.RIGHT;
        }
        else if (Input.acceleration.x < -0.3f)
        {
            currentDirection = Direction.LEFT;
        }
        else
        {
            currentDirection = Direction.IDLE;
        }
    }

    /// <summary>
    /// Runs every frame, so the lane snaps back to CENTER as soon as tilt returns to the dead zone.
    /// </summary>
    private void ControlCarByFaceDetection()
    {
        switch (currentDirection)
        {
            case Direction.IDLE:
                SwitchWayPointTrack(WayPointDirection.CENTER);
                break;
            case Direction.LEFT:
                SwitchWayPointTrack(WayPointDirection.LEFT);
                break;

            case Direction.RIGHT:
                SwitchWayPointTrack(WayPointDirection.RIGHT);
                break;
        }
    }

    /// <summary>
    /// Zeroes roll only, keeping pitch and yaw.
    /// </summary>
    private void Unflip()
    {
        Vector3 thisRot = transform.eulerAngles;
        thisRot.z = 0;
        transform.eulerAngles = thisRot;
    }

    private void ManualControl()
    {
        Vector3 dir = transform.forward;
        // While CheckTurn reports a turn whose TURN_TYPE differs from this lane, dir stays the
        // car's own forward and the car does not steer toward its target.
        if (CheckTurn.IS_ON_TURN == false || CheckTurn.TURN_TYPE == lane)
            dir = (m_Target.position - transform.position).normalized;

        foreach(var tyre in frontTyres)
        {
            tyre.forward = Vector3.Slerp(tyre.forward, dir, Time.deltaTime * 10);
        }
        RotateTyres();

        // The body follows the first front tyre at a fifth of the tyres' turn rate (2 vs 10 per
        // second), so it lags the tyres; at least one front tyre is required.
        transform.forward = Vector3.Slerp(transform.forward,frontTyres[0].forward, Time.deltaTime * 2f);

        switch (CarRaceControl.currentSelectedTrack)
        {
            case "Desert":
                speedMultiplier = 1f;
                break;
            case "Mountain":
                speedMultiplier = 1.35f;
                break;
            case "Race":
                speedMultiplier = 1f;
                break;
        }

        // These defaults apply only if currentControl matches none of the cases below.
        float targetSpeed = 25;
        float lerpSpeed = 0.005f;

        switch (currentControl)
        {
            case Control.IDLE:
                isBrake = false;
                targetSpeed = 25f * speedMultiplier;
                lerpSpeed = 0.005f;
                break;

            case Control.ACCEL:
                isBrake = false;
                targetSpeed = 50f * speedMultiplier;
                lerpSpeed = 0.01f;
                break;

            case Control.BRAKE:
                isBrake = true;
                targetSpeed = 2;
                lerpSpeed = 0.05f;
                break;
        }

        // The lerp factor is per frame, not per second: IDLE from 0 toward 25 adds 0.125 on the
        // first frame.
        currentSpeed = Mathf.Lerp(currentSpeed, targetSpeed, lerpSpeed);

        float dotProduct = Vector3.Dot(dir, transform.forward);
        // Squaring the alignment slows the car in bends. At 30° off target, dot ≈ 0.866 gives 0.75
        // of speed, so speed 40 yields velocity 30, and the step below moves speed to 39.
        float velocity = Mathf.Abs(dotProduct * dotProduct * currentSpeed);

        // The cornering slowdown only applies above speed 15.
        if (currentSpeed > 15f)
        {
            currentSpeed = Mathf.Lerp(currentSpeed, velocity, 0.1f);
        }

        if (activatePhysics)
        {
            // Velocity is overwritten every frame along the car's forward, so the rigidbody keeps
            // no sideways or vertical speed of its own from the previous frame.
            rigid.velocity = transform.forward * currentSpeed;
        }
        else
        {
            transform.position += transform.forward * Time.deltaTime * currentSpeed;
        }
    }

    void RotateTyres()
    {
        foreach(var tyre in allTyres)
        {
            // Spins each tyre about its local -forward by CurrentSpeed degrees per frame.
            tyre.Rotate(-Vector3.forward * CurrentSpeed);
        }
    }

    public void OnStateChange(PlayerState newState)
    {
        Debug.Log("OnStateChange - new State" + newState);
        // Repeating the current state is ignored, so a second hit while HIT does not start another
        // ResetCar.
        if (state != newState)
        {
            state = newState;
            switch (newState)
            {
                case PlayerState.WAITING:
                    break;
                case PlayerState.FINISHED:
                    break;
                case PlayerState.HIT:
                    // player must be set here before SPAWNING uses it; ResetCar guarantees that
                    // HIT precedes SPAWNING.
                    player = this.transform;

                    currentSpeed = 0;
                    SwitchTarget();

                    // ResetCar drives the rest of the cycle: HIT, then SPAWNING, then RUNNING.
                    StartCoroutine(ResetCar());
                    particle.gameObject.SetActive(true);
                    StartCoroutine(cameraControl.CameraShake(true));
                    break;
                case PlayerState.RUNNING:
                    // Tyre particles are switched on here; nothing in this class switches them
                    // off.
                    particleLeftTyre.gameObject.SetActive(true);
                    particleRightTyre.gameObject.SetActive(true);
                    break;
                case PlayerState.SPAWNING:
                    StartCoroutine(BlinkCar());

                    WaypointCircuit.RoutePoint r;
                    r = new WaypointCircuit.RoutePoint();

                    // All three trackers are moved to the same spawnDistance before one of them is
                    // sampled for the respawn pose.
                    CenterWaypointTrack.SetRoutePoint(spawnDistance);
                    LeftWaypointTrack.SetRoutePoint(spawnDistance);
                    RightWaypointTrack.SetRoutePoint(spawnDistance);


                    // Picks the respawn lane: on a turn, the turn's lane; otherwise away from the
                    // obstacle, with CENTER→LEFT, LEFT→RIGHT and RIGHT→LEFT.
                    if (CheckTurn.IS_ON_TURN)
                    {
                        lane = CheckTurn.TURN_TYPE;
                    }
                    else
                    {
                        if (hitLane == WayPointDirection.CENTER)
                        {
                            lane = WayPointDirection.LEFT;
                        }
                        else
                        {
                            if(hitLane == WayPointDirection.LEFT)
                            {
                                lane = WayPointDirection.RIGHT;
                            }
                            else
                            {
                                if (hitLane == WayPointDirection.RIGHT)
                                {
                                    lane = WayPointDirection.LEFT;
                                }
                            }
                        }
                        
                    }

                    // Samples the chosen lane's tracker at -5. If the lane matched no case, r
                    // stays a default RoutePoint.
                    switch (lane)
                    {
                        case WayPointDirection.RIGHT:
                            r = RightWaypointTrack.GetRoutePoint(-5);
                            break;
                        case WayPointDirection.CENTER:
                            r = CenterWaypointTrack.GetRoutePoint(-5);
                            break;
                        case WayPointDirection.LEFT:
                            r = LeftWaypointTrack.GetRoutePoint(-5);
                            break;
                    }

                    player.transform.forward = r.direction;
                    player.transform.position = r.position;

                    cameraControl.ResetCam();
                    cameraControl.CameraShake(false);

                    break;
            }
        }
    }

    /// <summary>
    /// Public entry point; all state changes go through OnStateChange.
    /// </summary>
    public void ChangeState(PlayerState newState)
    {
        OnStateChange(newState);
    }

    /// <summary>
    /// Acts only while RUNNING. Any tag other than Player, CheckTurn or Checkpoint counts as a
    /// crash, including the three lane-obstacle tags recorded just above. A running player car goes
    /// to OnCollision instead.
    /// </summary>
    private void OnTriggerEnter(Collider otherCollider)
    {

        if (state == PlayerState.RUNNING)
        {
            if (otherCollider.tag == "RightLaneObstacle")
            {
                hitLane = WayPointDirection.RIGHT;
                Debug.Log("<b>Collided with Right Lane Obstacle</b>");
            }
            else if (otherCollider.tag == "LeftLaneObstacle")
            {
                hitLane = WayPointDirection.LEFT;
                Debug.Log("<b>Collided with Left Lane Obstacle</b>");
            }
            else if (otherCollider.tag == "CenterLaneObstacle")
            {
                hitLane = WayPointDirection.CENTER;
                Debug.Log("<b>Collided with Center Lane Obstacle</b>");
            }
            if (otherCollider.gameObject.tag != "Player"
                   && otherCollider.gameObject.tag != "CheckTurn"
                   && otherCollider.gameObject.tag != "Checkpoint")
            {
                spawnDistance = -10;
                ChangeState(PlayerState.HIT);
            }
            else if (otherCollider.gameObject.tag == "Player" && otherCollider.GetComponent<CarController>().state == PlayerState.RUNNING)
            {
                OnCollision(otherCollider);
            }
        }
            
    }

    /// <summary>
    /// Waits 0.03 s and then resolves a car-to-car contact through OnCollision.
    /// </summary>
    private IEnumerator HandleCollision(Collider otherCollider)
    {
        yield return new WaitForSeconds(0.03f);
            
        OnCollision(otherCollider);
    }

    /// <summary>
    /// Decides who loses a car-to-car contact. A braking car survives with sparks and a shake.
    /// Otherwise, if the other car brakes, this car is HIT. Failing that, the higher
    /// currentPosition number loses: mePos 3 against 2 means HIT, and equal positions survive. The
    /// other collider must carry CarController and CarRaceControl.
    /// </summary>
    private void OnCollision(Collider otherCollider)
    {
        if (brake)
        {
            particle.gameObject.SetActive(true);
            StartCoroutine(cameraControl.CameraShake(true));
        }
        else if (otherCollider.GetComponent<CarController>().brake)
        {
            Debug.Log("other car brake true");
            spawnDistance = -10;
            ChangeState(PlayerState.HIT);
        }
        else
        {
            int otherEntityPos = otherCollider.GetComponent<CarRaceControl>().currentPosition;
            int mePos = GetComponent<CarRaceControl>().currentPosition;

            Debug.Log("Tag here..." + otherCollider.gameObject.name);
            if (mePos > otherEntityPos)
            {
                spawnDistance = -10;
                ChangeState(PlayerState.HIT);
            }
            else
            {
                particle.gameObject.SetActive(true);
                StartCoroutine(cameraControl.CameraShake(true));
            }
        }
        
    }

    /// <summary>
    /// Stays HIT for 0.5 s, then SPAWNING (BlinkCar's loop runs) for 1 s, then RUNNING, which also
    /// ends the blinking.
    /// </summary>
    private IEnumerator ResetCar()
    {
        yield return new WaitForSeconds(.5f);

        ChangeState(PlayerState.SPAWNING);

        yield return new WaitForSeconds(1f);

        ChangeState(PlayerState.RUNNING);
    }
}
