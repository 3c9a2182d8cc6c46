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
        // The menu needs a free, visible cursor, since play can leave it locked.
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

}
