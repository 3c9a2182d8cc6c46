/*
 * Holds the UI references for one scoreboard row, which Scoreboard fills in.
 */
using UnityEngine;
using UnityEngine.UI;


public class ScoreData : MonoBehaviour
{

    public Text userName;
    public Text kills;
    public Text deaths;
    public Text score;
    public Text position;
    public Image Panel;

}
