/*
 * On the local player only, reads the client's round-trip time every frame and draws it as a label
 * in the top-left corner.
 */
using UnityEngine;
using UnityEngine.Networking;


public class ShowLatency : NetworkBehaviour
{
    NetworkClient _client;
    int _latency;

    void Start()

    {
        // Requires a scene object named exactly "NetworkManager" with a NetworkManager component.
        _client = GameObject.Find("NetworkManager").GetComponent<NetworkManager>().client;

    }

    void Update()

    {

        if (isLocalPlayer)
        {
            _latency = _client.GetRTT();
        }
    }

    void OnGUI()
    {

        if (isLocalPlayer)
        {
            GUI.Label(new Rect(0, 0, 100, 100), "Latency: " + _latency);
        }

    }
}
