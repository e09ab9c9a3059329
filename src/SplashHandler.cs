/*
 * A splash screen: hides mainScreen, waits two seconds, then shows mainScreen and deactivates its
 * own GameObject.
 */
using UnityEngine;
using System.Collections;

public class SplashHandler : MonoBehaviour {

    public GameObject mainScreen;
	// Use this for initialization
	void Start () {
        StartCoroutine("callMainScreen");
    }

    IEnumerator callMainScreen()
    {
        mainScreen.SetActive(false);
        yield return new WaitForSeconds(2f);
        mainScreen.SetActive(true);
        gameObject.SetActive(false);
        
    }
}
