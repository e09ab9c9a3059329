using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The local car's HUD: lap, race time, time left, position, gear and speed. Disabled until a race
/// manager enables it and sets its labels.
/// </summary>
public class CarGUI : MonoBehaviour
{
    public Text lapGUI;
    public UILabel lapTimeGUI;
    public UILabel timeRemain;
    public UILabel positionGUI;
    public UILabel CurrentGearGUI;
    public UILabel speedGUI;

    private CarRaceControl raceControl;
    private CarController carController;

    /// <summary>
    /// The race time of whichever race manager is live.
    /// </summary>
    public static float RaceTime
    {
        get { return RaceManager.instance != null ? RaceManager.instance.raceTime : NetworkRaceManager.instance.raceTime; }
    }

    private void Awake()
    {
        raceControl = GetComponent<CarRaceControl>();
        carController = GetComponent<CarController>();
    }

    private void Update()
    {
        float timeLeft = RaceManager.instance != null ? RaceManager.instance.maxTimeCountDown : NetworkRaceManager.instance.maxTimeCountDown;

        if (lapGUI != null)
            lapGUI.text = Mathf.Min(raceControl.lap + 1, raceControl.laps) + "/" + raceControl.laps;
        lapTimeGUI.text = FormatTime(RaceTime);
        timeRemain.text = FormatTime(Mathf.Max(timeLeft, 0));
        positionGUI.text = raceControl.currentPosition.ToString();
        CurrentGearGUI.text = (carController.GearNum + 1).ToString();
        speedGUI.text = ((int)carController.CurrentSpeed).ToString();
    }

    /// <summary>
    /// Seconds as m:ss.
    /// </summary>
    public static string FormatTime(float seconds)
    {
        return (int)seconds / 60 + ":" + ((int)seconds % 60).ToString("00");
    }
}
