/*
 * Fills the end-of-round podium. For each of three places it looks up the player by the net id
 * stored in GameManager and shows their name, score, tinted panel and a coloured ship preview, or
 * it blanks the slot. HidePanels resets all three slots to grey and empty. The arrays are indexed
 * by place from 0 to 2, so each needs at least three entries.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class EndOfRoundController : MonoBehaviour
{
    public Image[] placePanels;
    public Text[] placeNames;
    public Text[] placeScores;
    public RawImage[] endGameShipRenderTextures;
    public GameObject[] endGameShips;

    public void DrawPlacePanels()
    {
        // The Invalid net id marks an empty place, for rounds with fewer than three players, or
        // none left at the end.
        Ship p;
        if (GameManager.instance.place1_id != NetworkInstanceId.Invalid.Value)
        {
            // GetPlayer takes the id as a string, so the numeric id is converted first.
            p = GameManager.GetPlayer(GameManager.instance.place1_id.ToString());
            FillPanelInformation(p, 0);
        }
        else
        {
            BlankPanel(0);
        }

        if (GameManager.instance.place2_id != NetworkInstanceId.Invalid.Value)
        {
            p = GameManager.GetPlayer(GameManager.instance.place2_id.ToString());
            FillPanelInformation(p, 1);
        }
        else
        {
            BlankPanel(1);
        }


        if (GameManager.instance.place3_id != NetworkInstanceId.Invalid.Value)
        {
            p = GameManager.GetPlayer(GameManager.instance.place3_id.ToString());
            FillPanelInformation(p, 2);
        }
        else
        {
            BlankPanel(2);
        }
    }

    void FillPanelInformation(Ship p, uint index)
    {
        // The player's colour is kept, but alpha is fixed at 0.4 so the panel stays translucent.
        placePanels[index].color = new Color(p._shipColorMotif.r, p._shipColorMotif.g, p._shipColorMotif.b, 0.4f);
        placeNames[index].text = p.name;
        // S is kills minus deaths, so 7 kills and 3 deaths show K:7 D:3 S:4.
        placeScores[index].text = "K:" + p.kills + "   D:" + p.deaths + "   S:" + (p.kills - p.deaths);
        endGameShips[index].SetActive(true);
        endGameShipRenderTextures[index].enabled = true;
        endGameShips[index].GetComponentInChildren<EndgameColor>().SetColor(p._shipColorMotif);

    }

    /// <summary>
    /// Unlike HidePanels, this leaves the panel colour unchanged.
    /// </summary>
    void BlankPanel(uint index)
    {
        placeNames[index].text = string.Empty;
        placeScores[index].text = string.Empty;
        endGameShips[index].SetActive(false);
        endGameShipRenderTextures[index].enabled = false;
    }

    public void HidePanels()
    {
        for (int i = 0; i < 3; i++)
        {
            placeNames[i].text = string.Empty;
            placeScores[i].text = string.Empty;
            // Multiplying grey by (1,1,1,0.4) keeps grey's RGB values and sets alpha to 0.4.
            placePanels[i].color = Color.gray * new Color(1, 1, 1, 0.4f);
            endGameShips[i].SetActive(false);
            endGameShipRenderTextures[i].enabled = false;
        }
    }
}
