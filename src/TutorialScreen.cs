/*
 * Hides the tutorial object on start; DeactivateTutorialScreen can hide it again.
 */
using UnityEngine;
public class TutorialScreen : MonoBehaviour {
	public GameObject TutorialObj;

	// Use this for initialization
	void Start () {
		DeactivateTutorialScreen ();
	}

	public void DeactivateTutorialScreen(){
		TutorialObj.SetActive (false);
	}
}
