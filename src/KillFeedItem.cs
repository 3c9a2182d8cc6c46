/*
 * Formats one kill line as rich text: the killer's name in its color, a bold skull, then the
 * victim's name in its color.
 */
using UnityEngine;
using UnityEngine.UI;

public class KillFeedItem : MonoBehaviour {

    [SerializeField]
    private Text _feedText;

    public void Setup(string playerName, Color playerColor, string sourceName, Color sourceColor)
    {
        // ToHtmlStringRGBA returns eight hex digits without a leading '#', e.g. opaque red gives
        // FF0000FF, so the markup below adds the '#'.
        string playerColorString = ColorUtility.ToHtmlStringRGBA(playerColor);
        string sourceColorString = ColorUtility.ToHtmlStringRGBA(sourceColor);

        _feedText.text = "<color=#" + sourceColorString + ">" + sourceName + "</color> <b>☠</b> <color=#" + playerColorString + ">" + playerName + "</color>";
    }
}
