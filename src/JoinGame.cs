/*
 * Lists online matchmaker matches as instantiated prefab rows, refreshing immediately and then
 * every five seconds. Each row gets JoinRoom as its callback. Joining clears the list and shows a
 * ten-second countdown. If the NetworkManager still has no matchInfo after that, it reports
 * failure and refreshes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.UI;

public class JoinGame : MonoBehaviour
{
    private NetworkManager _networkManager;

    [SerializeField]
    private Text _status;

    //Prefab for room
    [SerializeField]
    private GameObject _roomListItemPrefab;

    [SerializeField]
    private Transform _roomListParent;

    /// <summary>
    /// Rows created here are destroyed and the list cleared before each repopulation, so results
    /// never pile up.
    /// </summary>
    private List<GameObject> _roomList = new List<GameObject>();

    void Start()
    {
        _networkManager = NetworkManager.singleton;
        if(_networkManager.matchMaker == null)
        {
            _networkManager.StartMatchMaker();
        }

        RefreshRoomList();
        // Loops until the component's GameObject is disabled or destroyed, since Unity stops its
        // coroutines then.
        StartCoroutine(AutoRefreshRoomList());
    }

    private IEnumerator AutoRefreshRoomList()
    {
        while (true)
        {
            yield return new WaitForSeconds(5f);
            RefreshRoomList();
        }
    }

    public void RefreshRoomList()
    {
        // Requests the first page of up to 20 matches with no name filter, excluding private
        // matches; the status text updates before the async reply arrives.
        _networkManager.matchMaker.ListMatches(0, 20, string.Empty, true, 0, 0, OnMatchList);
        _status.text = "Searching for matches...";
    }

    public void OnMatchList(bool success, string extendedInfo, List<MatchInfoSnapshot> matchList)
    {
        // If the status field was lost, it is looked up by tag; if that fails, the reply is
        // ignored silently.
        if (_status == null)
        {
            try
            {
                _status = GameObject.FindGameObjectWithTag("Status").GetComponent<Text>();
            }
            catch { return; }
        }
        _status.text = string.Empty;
        if (matchList == null || !success)
        {
            _status.text = "Could not find matches...";
            return;
        }
        ClearRoomList();

        foreach (var match in matchList)
        {
            GameObject _roomListItemGO = Instantiate(_roomListItemPrefab);
            _roomListItemGO.transform.SetParent(_roomListParent);

            RoomListItem _roomListItem = _roomListItemGO.GetComponent<RoomListItem>();
            if (_roomListItem != null)
            {
                _roomListItem.Setup(match, JoinRoom);
            }

            _roomList.Add(_roomListItemGO);
        }

        // Checked after the loop, so an empty successful reply shows this message instead of a
        // blank status.
        if (_roomList.Count == 0)
        {
            _status.text = "No matches available";
        }
    }

    private void ClearRoomList()
    {
        for (int i = 0; i < _roomList.Count; i++)
        {
            Destroy(_roomList[i]);
        }

        _roomList.Clear();
    }

    public void JoinRoom(MatchInfoSnapshot _match)
    {
        Debug.Log("Joining " + _match.name);
        _networkManager.matchMaker.JoinMatch(_match.networkId, "", "", "", 0, 0, _networkManager.OnMatchJoined);
        StartCoroutine(WaitForJoin());
    }

    IEnumerator WaitForJoin()
    {
        // Clearing first stops a second row from being clicked during the join attempt.
        ClearRoomList();

        int countdown = 10;
        while (countdown > 0)
        {
            _status.text = "Joining... (" + countdown + ")";

            yield return new WaitForSeconds(1);

            countdown--;
        }

        //Check to see if still in a room, if not, failed to connect
        if (_networkManager.matchInfo == null)
        {
            _status.text = "Failed to connect...";

            // Only a failure refreshes the list; on success the countdown simply ends.
            RefreshRoomList();
        }
    }

}
