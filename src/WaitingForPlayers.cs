/*
 * Networked lobby component holding a start button, a static instance, a minimum player count, and
 * player labels, cars and a sprite.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


public class WaitingForPlayers : NetworkBehaviour
{
    public GameObject startButton;
    public static WaitingForPlayers instance;
    
    int minPlayers;

    public UILabel[] playerMenus;
    public GameObject[] playerCars;
    public Sprite blueColor;
}
