using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DontDestroyOnLoad : MonoBehaviour
{
    /// <summary>
    /// Bootstrap object: it lives on across scenes and then opens the menu.
    /// </summary>
    void Start () {
    	// will make sure this object doesn't destroy when loading different scene
        DontDestroyOnLoad(this.gameObject);
        
        SceneManager.LoadScene("Menu 1");
    }
 }
