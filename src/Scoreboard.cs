/*
 * Rebuilds the scoreboard once per second while enabled. Each pass creates one row per ship from
 * GameManager and fills in kills, deaths and score (kills minus deaths). It then orders the rows
 * by score, shows them for a second and destroys them before the next pass. Disabling the
 * component stops the loop and removes the rows.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Scoreboard : MonoBehaviour
{

    public Transform playerListTransform;
    public GameObject playerScoreObject;

    List<GameObject> scoreItems = new List<GameObject>();
    Coroutine drawRoutine;

    void OnEnable()
    {
        drawRoutine = StartCoroutine(DrawScoreboard());


    }

    IEnumerator DrawScoreboard()
    {
        while (true)
        {
            Ship[] players = GameManager.GetAllPlayers();


            // scores[i] lines up with scoreItems[i], because the list is cleared at the end of
            // every pass and both are filled once per player.
            int[] scores = new int[players.Length];

            int i = 0;


            foreach (Ship player in players)
            {
                GameObject p = Instantiate(playerScoreObject);
                p.transform.SetParent(playerListTransform);
                p.transform.localScale = Vector3.one;
                scoreItems.Add(p);

                ScoreData pp = p.GetComponent<ScoreData>();

                pp.userName.text = player.name;
                pp.kills.text = player.kills.ToString();
                pp.deaths.text = player.deaths.ToString();
                pp.score.text = (player.kills - player.deaths).ToString();

                scores[i] = player.kills - player.deaths;

                pp.Panel.color = player._shipColorMotif;

                Debug.Log(player.name + " | " + player.kills + " | " + player.deaths);

                i++;
            }

            GameObject[] si = scoreItems.ToArray();

            // Sorts si in the same order as scores, ascending. Example: scores [2, -1, 5] give
            // rows ordered [-1, 2, 5]. Moving each row to first sibling in turn leaves 5 on top,
            // then 2, then -1. Position text 3 - j gives the -1 row a 3 and the 5 row a 1.
            System.Array.Sort(scores, si);

            for (int j = 0; j < si.Length; j++)
            {

                si[j].transform.SetAsFirstSibling();
                si[j].GetComponent<ScoreData>().position.text = (si.Length - j).ToString();

            }


            yield return new WaitForSeconds(1);
            // The rows are destroyed only after the wait, so each set stays on screen for one
            // second before it is rebuilt.
            DestroyScoreboardItems();
        }
    }

    void DestroyScoreboardItems()
    {
        foreach (GameObject go in scoreItems)
        {

            Destroy(go);
        }

        scoreItems.Clear();
    }

    void OnDisable()
    {
        // If the component is disabled mid-pass, DestroyScoreboardItems still removes any rows
        // already created.
        if (drawRoutine != null)
        {
            StopCoroutine(drawRoutine);
            drawRoutine = null;
        }
        DestroyScoreboardItems();

    }
}
