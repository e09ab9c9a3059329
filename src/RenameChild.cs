/*
 * Whenever inspector values change, including in edit mode, renames every child of WaypointParent
 * by its index.
 */
using UnityEngine;

[ExecuteInEditMode] 
public class RenameChild : MonoBehaviour {
    public GameObject WaypointParent;

    private void OnValidate()
    {
        for (int i = 0; i < WaypointParent.transform.childCount; i++)
        {
            // "000" pads the number to three digits, for example child 7 becomes "Waypoint 007".
            WaypointParent.transform.GetChild(i).name = "Waypoint " + i.ToString("000");
        }
    }
}
