/*
 * Drives the match screen's texts and the end-of-round panel. UpdateTime shows the time rounded up
 * to whole seconds as m:ss. InitiateCountdown also counts 3, 2, 1 one second apart. StopGame opens
 * the panel and has EndOfRoundController draw the places a second later, and Reset hides
 * everything again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class UIController : MonoBehaviour
{
    public Text timeText;
    public Text countdownText;
    public Text nextMatchText;
    public GameObject endOfRoundPanel;

    private EndOfRoundController _endOfRound;

    void Awake()
    {
        _endOfRound = GetComponent<EndOfRoundController>();
    }

    public void UpdateTime(float seconds)
    {
        // Rounding up makes 59.2 seconds show 1:00, 0.4 show 0:01 and 125 show 2:05.
        int s = Mathf.CeilToInt(seconds);
        timeText.text = (s / 60) + ":" + (s % 60).ToString("00");
    }

    public void UpdateNextMatchCountdown(float seconds)
    {
        nextMatchText.text = "Next match in " + Mathf.CeilToInt(seconds);
    }

    public void InitiateCountdown(float seconds)
    {
        UpdateTime(seconds);
        StartCoroutine(Countdown());
    }

    IEnumerator Countdown()
    {
        for (int i = 3; i > 0; i--)
        {
            countdownText.text = i.ToString();
            yield return new WaitForSeconds(1);
        }
        // The countdown text is cleared three seconds after the call, following the third wait.
        countdownText.text = string.Empty;
    }

    public void StopGame()
    {
        endOfRoundPanel.SetActive(true);
        // The places are picked after this call and reach clients with the next sync, a second on.
        Invoke("DrawPlaces", 1f);
    }

    void DrawPlaces()
    {
        _endOfRound.DrawPlacePanels();
    }

    public void Reset()
    {
        _endOfRound.HidePanels();
        endOfRoundPanel.SetActive(false);
        countdownText.text = string.Empty;
        nextMatchText.text = string.Empty;
    }
}
