/*
 * When the process is started with the -batchmode flag, it asks the scene's CustomNetworkManager
 * to host a LAN server at once.
 */
using UnityEngine;

public class HeadlessServer : MonoBehaviour {

    void Awake()
    {
        string[] args = System.Environment.GetCommandLineArgs();
        if (System.Array.IndexOf(args, "-batchmode") >= 0)
        {
            Debug.Log("Called batchmode");
            GameObject.FindGameObjectWithTag("NetworkManager").GetComponent<CustomNetworkManager>().HeadlessServerHostLan();
        }
    }

}
