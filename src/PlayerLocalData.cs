/// <summary>
/// The player's choices kept between scenes.
/// </summary>
public static class PlayerLocalData
{
    /// <summary>
    /// Index into RaceManager.playerPrefabs.
    /// </summary>
    public static int CurrentSelectedCar;
}
