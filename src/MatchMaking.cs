/*
 * Creates a public matchmaker room with the name set from the UI and the serialized size, default
 * 8. It first makes sure the matchmaker is running and the cursor is free for menu use.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;



public class MatchMaking : MonoBehaviour
{
    private string _roomName = "";

    private NetworkManager _networkManager;

    [SerializeField]
    private uint _roomSize = 8;

    void Start()
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        _networkManager = NetworkManager.singleton;
        if (_networkManager.matchMaker == null)
        {
            _networkManager.StartMatchMaker();
        }
    }

    public void SetRoomName(string _name)
    {
        _roomName = _name;
    }

    public void CreateRoom()
    {
        // An empty or null name makes the call do nothing, with no message.
        if (_roomName != "" && _roomName != null)
        {
            Debug.Log("Creating Room: " + _roomName + " with room for " + _roomSize + " players.");
            // Advertised, no password or client addresses; the NetworkManager's own OnMatchCreate
            // handles the reply.
            _networkManager.matchMaker.CreateMatch(_roomName, _roomSize, true, "", "", "", 0, 0, _networkManager.OnMatchCreate);
        }
    }

}
