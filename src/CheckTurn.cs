/*
 * A trigger that flags when the player enters a turn, storing the turn type, the player's forward
 * and a point three units behind the player in shared statics. A non-entry trigger clears the
 * flag.
 */
using UnityEngine;

public class CheckTurn : MonoBehaviour
{
    public WayPointDirection turnType;
    public static bool IS_ON_TURN;
    public static WayPointDirection TURN_TYPE;
    public static Vector3 TURN_POS, TURN_ROT;
    public bool isEntry;

    private void OnTriggerEnter(Collider collider)
    {
        if (collider.gameObject.tag == "Player" && collider.gameObject.tag != "Checkpoint")
        {
            if (!IS_ON_TURN && isEntry)
            {
                IS_ON_TURN = isEntry;
                if (IS_ON_TURN)
                {
                    TURN_TYPE = turnType;
                    // A player at (10,0,5) facing (0,0,1) gives (10,0,2).
                    TURN_POS = collider.transform.position - collider.transform.forward * 3;
                    TURN_ROT = collider.transform.forward;
                }
            }

            else
            {
                IS_ON_TURN = isEntry;
            }


        }
    }
}
