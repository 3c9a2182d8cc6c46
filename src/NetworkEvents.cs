/*
 * On every networked instance that isn't the local player's, it deactivates the listed GameObjects
 * and disables the listed behaviours, once.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;

public class NetworkEvents : NetworkBehaviour {

    public GameObject[] disableGameObjectOnJoin;
    public Behaviour[] disableBehaviourOnJoin;

    /// <summary>
    /// Makes disabling one-shot; nothing here re-enables the objects if isLocalPlayer later becomes
    /// true.
    /// </summary>
    private bool _disabled = false;

    public override void OnStartLocalPlayer()
    {
    }

    void DisableNetworkedObjects()
    {
        foreach (GameObject go in disableGameObjectOnJoin)
        {
            go.SetActive(false);
        }
        foreach (Behaviour b in disableBehaviourOnJoin)
        {
            b.enabled = false;
        }
    }
	
	void Update () {
        //During editor play all PCs are local and havent finnished setting up.
        if (!isLocalPlayer && !_disabled)
        {
            DisableNetworkedObjects();
            _disabled = true;
        }
	}
}
