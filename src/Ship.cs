/*
 * Flies a player's ship and fires. Update copies the colour from NetworkIdentity every frame. On
 * other players' ships it only mirrors the synced speed. The local player turns, accelerates,
 * moves and sends its speed unless controls are locked. A shot casts a ray along the ship's
 * forward; a hit ship is reported to the server by net id, and the server applies the damage with
 * this ship as the source.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Ship : NetworkBehaviour
{
    [SyncVar] public int kills;
    [SyncVar] public int deaths;
    [SyncVar] public bool lockControls = false;

    public Color _shipColorMotif;
    public float _currentVelocity;
    public Health _health;

    public float turnSpeed = 90f;
    public float acceleration = 0.5f;
    public float maxSpeed = 60f;
    public float range = 500f;
    public int damage = 25;

    private NetworkIdentity _identity;
    private TransformationSync _sync;
    private ShipAudioController _audio;

    void Awake()
    {
        _health = GetComponent<Health>();
        _identity = GetComponent<NetworkIdentity>();
        _sync = GetComponent<TransformationSync>();
        _audio = GetComponent<ShipAudioController>();
    }

    void Update()
    {
        _shipColorMotif = _identity.playerColor;

        // Other players' ships move by their synced transform; their speed arrives the same way.
        if (!isLocalPlayer)
        {
            _currentVelocity = _sync._syncSpeed;
            return;
        }
        if (lockControls) return;

        // turnSpeed is in degrees per second: axis 1, 90 and a 0.05 s frame turn the ship 4.5
        // degrees.
        transform.rotation = transform.rotation * Quaternion.Euler(0f, Input.GetAxis("Horizontal") * turnSpeed * Time.deltaTime, 0f);
        // Speed is a fraction of maxSpeed kept within -1 to 1. With the axis held at 1 and
        // acceleration 0.5, it takes two seconds to go from rest to full; with no input the speed
        // stays as it was.
        _currentVelocity = Mathf.Clamp(_currentVelocity + Input.GetAxis("Vertical") * acceleration * Time.deltaTime, -1f, 1f);
        // At full speed the ship covers 60 units a second, which is 3 units per 0.05 s frame.
        transform.position = transform.position + transform.forward * (_currentVelocity * maxSpeed * Time.deltaTime);
        _sync.TransmitSpeed(_currentVelocity);

        if (Input.GetButtonDown("Fire1"))
        {
            Shoot();
        }
    }

    void Shoot()
    {
        _audio.ShotFired();

        RaycastHit hit;
        if (Physics.Raycast(transform.position, transform.forward, out hit, range))
        {
            Ship target = hit.collider.GetComponent<Ship>();
            if (target != null)
            {
                // The id travels as a string and GetPlayer resolves it on the server. The hit
                // sound plays locally at once, before the server applies any damage.
                CmdPlayerShot(target.netId.ToString(), damage);
                _audio.ConfirmHit();
            }
        }
    }

    [Command]
    void CmdPlayerShot(string _playerID, int _damage)
    {
        Debug.Log(_playerID + " has been shot.");
        GameManager.GetPlayer(_playerID)._health.TakeDamage(_damage, this);
    }
}
