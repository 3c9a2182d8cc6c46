/*
 * Shows one room as 'name (current/max)', for example 'Arena (2/8)'. JoinRoom passes that room to
 * the callback given in Setup, so Setup must run first.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking.Match;

public class RoomListItem : MonoBehaviour
{
    public delegate void JoinRoomDelegate(MatchInfoSnapshot _match);
    private JoinRoomDelegate _joinRoomCallback;

    [SerializeField]
    private Text _roomNameText;

    private MatchInfoSnapshot _match;

    public void Setup(MatchInfoSnapshot _match, JoinRoomDelegate _joinRoomCallback)
    {
        this._match = _match;
        this._joinRoomCallback = _joinRoomCallback;

        _roomNameText.text = _match.name + " (" + _match.currentSize + "/" + _match.maxSize + ")";
    }

    public void JoinRoom()
    {
        _joinRoomCallback.Invoke(_match);
    }
}
