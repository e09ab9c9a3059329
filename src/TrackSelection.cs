/*
 * Track picker screen: the chosen track's name is stored in CarRaceControl.currentSelectedTrack,
 * its tile is scaled to 1.25 and the selection sprite moved onto it. The Next button then loads
 * the scene with that name. Each time the screen is enabled, the stored choice is highlighted
 * again after half a second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TrackSelection : MonoBehaviour {

	public GameObject nextButton;
	public GameObject trackSelectedSprite;
	public UILabel header;
	public GameObject[] tracks;
	public UITexture[] Txtr;
	
	static int currentSelectedTrack;

	void Start () {
	
	}

	void OnEnable () {
		StartCoroutine (CheckSelectedTrack ());
	}
	
	IEnumerator CheckSelectedTrack() {
		yield return new WaitForSeconds (0.5f);

		nextButton.gameObject.SetActive(true);
		GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
		Debug.Log("Selected Track : "+CarRaceControl.currentSelectedTrack);
		// Only the first three tracks are checked, matched by object name.
		for (int i=0; i<3; i++) {
			if (tracks[i].name == CarRaceControl.currentSelectedTrack) {
				tracks[i].transform.localScale = new Vector3 (1.25f,1.25f,1.25f);
				trackSelectedSprite.transform.position = tracks[i].transform.position;
				ShowSelectedTrack(tracks[i]);
			} else {
				tracks[i].transform.localScale = Vector3.one;
			}
		}

		header.text = "YOUR TRACK";
	}

	public void OnTrackSeleted(GameObject track) {
		CarRaceControl.currentSelectedTrack = track.name;
		ShowSelectedTrack(track);
	}


	void ShowSelectedTrack(GameObject track) {
		Debug.Log("ShowSelectedTrack : " + track.name);

		if (!nextButton.gameObject.activeInHierarchy)
			nextButton.gameObject.SetActive(true);
		if (!trackSelectedSprite.activeSelf)
			trackSelectedSprite.SetActive(true);
		// All tiles are reset first so only one stays enlarged.
		foreach (GameObject _track in tracks)
			_track.transform.localScale = Vector3.one;

		track.transform.localScale = new Vector3 (1.25f,1.25f,1.25f);

		trackSelectedSprite.transform.position = track.transform.position;	
	}

	public void OnNextButtonClick() {
		// Track object names must match scene names for this to load.
		UnityEngine.SceneManagement.SceneManager.LoadScene(CarRaceControl.currentSelectedTrack);
	}
}
