// Stand-in for the NGUI widgets that the game's scripts use (UILabel, UITexture), written for this
// project from those calls: a label keeps its text, and nothing is drawn.
using UnityEngine;

public class UILabel : MonoBehaviour
{
    public string text;
}

public class UITexture : MonoBehaviour { }
