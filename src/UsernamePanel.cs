/*
 * Hides the login panel on wake when the network manager already has a logged-in user.
 */
using UnityEngine;

public class UsernamePanel : MonoBehaviour {

    void Awake()
    {
        CustomNetworkManager cnm = GameObject.FindGameObjectWithTag("NetworkManager").GetComponent<CustomNetworkManager>();
        if (cnm.loggedIn)
        {
            gameObject.SetActive(false);
        }
    }
}
