/*
 * Saves the last server name and LAN IP to PlayerPrefs under fixed keys.
 */
using UnityEngine;

public class PlayerPreferences : MonoBehaviour {

	public void StoreLastServerName(string name) 
    {
        PlayerPrefs.SetString("LastServerName", name);
	}

    public void StoreLastLANIP(string ip)
    {
        PlayerPrefs.SetString("LastLANIP", ip);
    }
}
