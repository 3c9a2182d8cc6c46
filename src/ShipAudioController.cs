/*
 * Drives a ship's engine and effect sounds. Each frame the engine pitch follows the ship's speed,
 * read directly for the local player and from the synced speed for others, while the volume fades
 * in from zero. A shot plays locally at once, then goes through a command to the server, which has
 * every other client spawn a temporary copy of the sound at that position.
 */
using UnityEngine;
using UnityEngine.Networking;


public class ShipAudioController : NetworkBehaviour
{
    private void Awake()
    {
        mainAudio.volume = 0f;
    }

    private void Update()
    {
        if (isLocalPlayer)
        {
            // Speed maps to a target pitch between 0.1 and 3, with the top reached at speed 1/3.
            // For example, speed 0.1 targets 0.1 + 0.3 × 2.9 ≈ 0.97, and the current pitch eases
            // toward that target.
            mainAudio.pitch = Mathf.Lerp(mainAudio.pitch, Mathf.Lerp(0.1f, 3f, Mathf.Abs(playerShip._currentVelocity) * 3f), Time.deltaTime * 2f);
            mainAudio.volume = Mathf.MoveTowards(mainAudio.volume, maxEngineVolume, Time.deltaTime); 
        }
        else
        {
            mainAudio.pitch = Mathf.Lerp(mainAudio.pitch, Mathf.Lerp(0.1f, 3f, Mathf.Abs(playerShip.GetComponent<TransformationSync>()._syncSpeed) * 3f), Time.deltaTime * 2f);
            // Remote ships fade up to full volume rather than to maxEngineVolume.
            mainAudio.volume = Mathf.MoveTowards(mainAudio.volume, 1f, Time.deltaTime);
        }
    }

    public void ConfirmHit()
    {
        sfxAudio.PlayOneShot(SoundEffects[2]);
    }

    public void TookDamage()
    {
        sfxAudio.pitch = Random.Range(0.5f, 1.3f);
        sfxAudio.clip = SoundEffects[1];
        sfxAudio.volume = 0.3f;
        sfxAudio.Play();
    }
    public void ShotFired()
    {
        PlayNetworkSound(this.gameObject.transform.position, 1f, 0);
    }

    public void PlayNetworkSound(Vector3 location, float volume, uint sfxIndex)
    {
        if (isLocalPlayer)
        {
            sfxAudio.PlayOneShot(SoundEffects[0]);
            // The owner hears its shot immediately, and the copies sent to others use clip 0.
            CmdRequestAudioObjectSpawn(location, volume, this.netId.Value,0);
        }
    }

    [Command]
    private void CmdRequestAudioObjectSpawn(Vector3 location, float volume, uint originalNetID, uint sfxIndex)
    {
        RpcCreateNetworkedSound(location, volume, originalNetID, sfxIndex);
    }

    [ClientRpc]
    private void RpcCreateNetworkedSound(Vector3 location, float volume, uint originalNetID, uint sfxIndex)
    {
        // The owner already played the sound, so it skips the spawned copy.
        if (!isLocalPlayer)
        {
            var x = Instantiate(audioObject, location, Quaternion.identity);
            AudioSource a = x.GetComponent<AudioSource>();
            float clipTime = SoundEffects[sfxIndex].length;
            a.PlayOneShot(SoundEffects[sfxIndex]);
            a.volume = volume;
            // The spawned object lives one second past the length of the clip.
            Destroy(x, clipTime + 1f);
        }
    }

    public AudioSource mainAudio;
    public AudioSource sfxAudio;
    public Ship playerShip;
    public AudioClip[] SoundEffects;
    public GameObject audioObject;
    public float maxEngineVolume = 0.5f;
}
