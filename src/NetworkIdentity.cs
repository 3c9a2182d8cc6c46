/*
 * Gives each player ship a network-synced display name and color, both taken from the local
 * CustomNetworkManager's user settings. When the local player starts, it sends its name and color
 * to the server through commands, and the SyncVars carry them to the other clients. Until a name
 * arrives, Update keeps renaming the transform. On client start the ship is registered with
 * GameManager under its netId string, and it is unregistered under the same key when disabled.
 */
using UnityEngine;
using UnityEngine.Networking;

[NetworkSettings(channel = 1, sendInterval = 0.1f)]
public class NetworkIdentity : NetworkBehaviour
{
    [SyncVar]
    public string playerUniqueID;
    [SyncVar]
    public Color playerColor;
    NetworkInstanceId playerNetworkID;
    Transform _transform;
    CustomNetworkManager cnm;

    void Awake()

    {
        // FindGameObjectWithTag returns null when no object has the "NetworkManager" tag, so in
        // that case this line throws and the name and color lookups have no source.
        cnm = GameObject.FindGameObjectWithTag("NetworkManager").GetComponent<CustomNetworkManager>();
        _transform = transform;
    }




    public override void OnStartLocalPlayer()
    {
        // The server gets the name and color first, then the local transform is named and the
        // local color is set from the same CustomNetworkManager values.
        GetNetworkID();
        SetIdentity();
        SetColor();
    }

    void Update()

    {
        // "Ship(Clone)" is the name Unity gives an instance of a prefab named Ship. For a remote
        // ship whose playerUniqueID has not synced yet, SetIdentity sets the name to the empty
        // string, so the check keeps firing every frame until a real name arrives.
        if (_transform.name == "" || _transform.name == "Ship(Clone)")
        {

            SetIdentity();
            SetColor();
        }
    }

    [Client]
    void GetNetworkID()

    {

        if (!NetworkClient.active)
        {
            Debug.LogWarning("[Client] function 'System.Void NetworkIdentity::GetNetworkID()' called on server");
            return;
        }

        playerNetworkID = GetComponent<NetworkIdentity>().netId;
        CmdTransmitIdentity(CreateIdentity());
        CmdTransmitColor(CreateColor());
    }

    



    void SetIdentity()

    {

        if (!isLocalPlayer)
        {

            _transform.name = playerUniqueID;
        }

        else
        {
            _transform.name = CreateIdentity();

        }
    }



    void SetColor()
    {

        if (isLocalPlayer)
        {
            // A SyncVar assigned on a client is not sent anywhere, so this only changes the local
            // copy; the server's value comes from CmdTransmitColor.
            playerColor = CreateColor();
        }

    }

    public Color CreateColor()
    {
        return cnm.userColor;
    }

    string CreateIdentity()
    {
        return cnm.userName; 
    }




    [Command]
    void CmdTransmitIdentity(string n)

    {
        playerUniqueID = n;
    }

    [Command]
    void CmdTransmitColor(Color c)

    {
        playerColor = c;
    }





    public override void OnStartClient()
    {
        base.OnStartClient();

        // OnDisable unregisters with this same netId string, so both calls must build the key the
        // same way.
        GameManager.RegisterPlayer(GetComponent<NetworkIdentity>().netId.ToString(), GetComponent<Ship>());
    }


    public void OnDisable()
    {
        GameManager.UnregisterPlayer(GetComponent<NetworkIdentity>().netId.ToString());

    }
}
