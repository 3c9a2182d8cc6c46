/*
 * Holds a ship's synced health and handles what follows when health runs out. Awake caches the
 * sibling Ship and audio components, collects the spawn points and fills health. TakeDamage runs
 * on the server and uses those cached parts. The three ClientRpc methods carry the damage sound,
 * the kill report for GameManager's callback, and the respawn index to each client.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Health : NetworkBehaviour
{
    public int maxHealth = 100;
    [SyncVar] public int currentHealth;

    public GameObject[] spawnPoints;
    public GameObject deathModel;

    private Ship _ship;
    private ShipAudioController _audio;

    void Awake()
    {
        _ship = GetComponent<Ship>();
        _audio = GetComponent<ShipAudioController>();
        // The points are collected once, when the ship wakes, so only points that are active at
        // that moment are used.
        spawnPoints = GameObject.FindGameObjectsWithTag("Respawn");
        currentHealth = maxHealth;
    }

    public void SetHealthToMax()
    {
        currentHealth = maxHealth;
    }

    /// <summary>
    /// Server only. At zero health the ship leaves a wreck, the kill is counted and told to every
    /// client, and the ship respawns with full health.
    /// </summary>
    public void TakeDamage(int amount, Ship source)
    {
        currentHealth -= amount;
        // This is sent before the death check, so the owner hears the damage sound even on the
        // killing shot.
        RpcTookDamage();

        // At 25 damage a full 100 ends on the fourth hit. Any overshoot below zero is discarded by
        // the refill further down.
        if (currentHealth <= 0)
        {
            _ship.deaths++;
            source.kills++;

            GameObject wreck = Instantiate(deathModel, transform.position, transform.rotation);
            NetworkServer.Spawn(wreck);
            // The dying ship's speed and colour are read before the respawn, so they are the
            // values at the moment of death.
            wreck.GetComponent<DeathModel>().Setup(_ship._currentVelocity, _ship._shipColorMotif);

            RpcDie(name, _ship._shipColorMotif, source.name, source._shipColorMotif);

            SetHealthToMax();
            // With int bounds Random.Range excludes the maximum, so four points give an index from
            // 0 to 3. Each client then uses that index in its own spawnPoints array.
            RpcRespawnSpecific(Random.Range(0, spawnPoints.Length));
        }
    }

    [ClientRpc]
    void RpcTookDamage()
    {
        if (isLocalPlayer)
        {
            _audio.TookDamage();
        }
    }

    [ClientRpc]
    void RpcDie(string playerName, Color playerColor, string sourceName, Color sourceColor)
    {
        if (GameManager.instance.onPlayerKilledCallback != null)
        {
            GameManager.instance.onPlayerKilledCallback(playerName, playerColor, sourceName, sourceColor);
        }
    }

    [ClientRpc]
    public void RpcRespawnSpecific(int index)
    {
        transform.position = spawnPoints[index].transform.position;
        transform.rotation = spawnPoints[index].transform.rotation;

        // The synced transform is moved too, so other players' ships are not pulled back.
        if (isServer)
        {
            TransformationSync sync = GetComponent<TransformationSync>();
            sync._syncPosition = transform.position;
            sync._syncRotationPlayer = transform.rotation;
        }
    }
}
