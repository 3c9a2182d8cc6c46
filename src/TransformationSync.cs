/*
 * Syncs a ship's position, hull and graphics rotations, and speed. The local player sends each
 * value to the server through a command, but only once it has changed past a threshold, and
 * SyncVars pass the values on. Other clients interpolate toward the received values every frame,
 * either directly or through a queue of received positions. Sending runs in FixedUpdate and
 * interpolation in Update. In non-LAN games, after 1.2 seconds, Unity's NetworkTransform
 * components are enabled and this path stops.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;

[NetworkSettings(channel = 0, sendInterval = 0.1f)]
public class TransformationSync : NetworkBehaviour
{
    [SyncVar(hook = "SyncPositionValues")]
    public Vector3 _syncPosition;

    [SyncVar]
    public Quaternion _syncRotationPlayer;
    [SyncVar]

    public Quaternion _syncRotationGraphics;
    [SyncVar]

    public float _syncSpeed;



    [SerializeField]
    Transform _targetTransform;
    [SerializeField]
    Transform _graphicsTransform;

    float _lerpRate;
    /// <summary>
    /// Interpolation speed stays between these two rates: 10 normally, 35 when catching up.
    /// </summary>
    float _normalLerpRate = 10;
    float _fasterLerpRate = 35;


    [SerializeField]
    bool _useHistoricLerp = false;

    List<Vector3> _syncPositionList = new List<Vector3>();
    /// <summary>
    /// A queued position counts as reached once the ship is within 0.1 units of it.
    /// </summary>
    float _distanceForNextPoint = 0.1f;

    float _lastSpeed;

    /// <summary>
    /// Send thresholds: a speed change of 0.05, a move of 0.25 units, or a turn of 3 degrees.
    /// </summary>
    float _updateSpeedThreshhold = 0.05f;

    float _updatePositionThreshold = 0.25f;
    float _updateRotationThreshold = 3;

    Vector3 _lastPosition;
    Quaternion _lastTargetRotation;
    Quaternion _lastGraphicsRotation;



    Ship _ship;

    public bool disableFastTransformSync;




    void Start()
    {

        _lerpRate = _normalLerpRate;

        _ship = GetComponent<Ship>();

        // Until CheckIfLAN runs, disableFastTransformSync keeps its serialized value, so the
        // custom sync is active during the first 1.2 seconds.
        Invoke("CheckIfLAN", 1.2f);

    }

    void CheckIfLAN()
    {


        disableFastTransformSync = !GameManager.instance.LANGame;

        if (disableFastTransformSync)
        {
            // The built-in transform components are only ever enabled here, never turned off
            // again.
            GetComponent<NetworkTransform>().enabled = true;
            GetComponent<NetworkTransformChild>().enabled = true;
        }

    }

    void FixedUpdate()
    {
        if (!disableFastTransformSync)
        {

            TransmitPosition();
            TransmitRotations();
        }
    }

    void Update()

    {
        if (!disableFastTransformSync)
        {

            LerpPosition();

            LerpRotations();
        }
    }




    void LerpPosition()
    {
        if (!isLocalPlayer)
        {

            if (_useHistoricLerp)
            {

                HistoricLerp();

            }
            else
            {

                StandardLerp();
            }

        }
    }

    void HistoricLerp()
    {
        if (_syncPositionList.Count > 0)
        {
            // Each frame covers deltaTime * rate of the remaining gap. At 60 fps and rate 10, that
            // is about one sixth of the distance to the oldest queued point.
            _targetTransform.position = Vector3.Lerp(_targetTransform.position, _syncPositionList[0], Time.deltaTime * _lerpRate);

            if (Vector3.Distance(_targetTransform.position, _syncPositionList[0]) < _distanceForNextPoint)
            {
                _syncPositionList.RemoveAt(0);

            }
            // A backlog of more than 10 points raises the rate to 35 so the ship catches up.
            if (_syncPositionList.Count > 10)
            {
                _lerpRate = _fasterLerpRate;
            }
            else
            {
                _lerpRate = _normalLerpRate;
            }
        }

        Debug.Log(_syncPositionList.Count);
    }

    void StandardLerp()
    {
        // The synced speed serves as the rate, clamped to 10–35. A speed of 20 gives 20, and a
        // speed of 3 gives 10.
        _lerpRate = Mathf.Clamp(_syncSpeed, _normalLerpRate, _fasterLerpRate);
        _targetTransform.position = Vector3.Lerp(_targetTransform.position, _syncPosition, Time.deltaTime * _lerpRate);
    }

    [Client]
    void SyncPositionValues(Vector3 latestPosition)
    {
        if (!NetworkClient.active)
        {
            Debug.LogWarning("[Client] function 'System.Void TransformationSync::SyncPositionValues(UnityEngine.Vector3)' called on server");
            return;
        }

        // Once a SyncVar has a hook, UNET no longer writes the field itself, so the hook must
        // assign it.
        _syncPosition = latestPosition;
        // Received positions are queued only when HistoricLerp follows them.
        if (_useHistoricLerp)
        {
            _syncPositionList.Add(_syncPosition);
        }
    }

    void LerpRotations()
    {
        if (!isLocalPlayer)
        {
            // The rotations reuse _lerpRate, which LerpPosition has just set this frame.
            _targetTransform.rotation = Quaternion.Lerp(_targetTransform.rotation, _syncRotationPlayer, Time.deltaTime * _lerpRate);
            _graphicsTransform.rotation = Quaternion.Lerp(_graphicsTransform.rotation, _syncRotationGraphics, Time.deltaTime * _lerpRate);
        }
    }

    [Command]
    void CmdSendPositionToServer(Vector3 position)
    {

        _syncPosition = position;
    }

    [Command]
    void CmdSendRotationsToServer(Quaternion playerRotation, Quaternion graphicsRotation)
    {

        _syncRotationPlayer = playerRotation;

        _syncRotationGraphics = graphicsRotation;
    }

    [Command]
    void CmdSendSpeedToServer(float speed)
    {

        _syncSpeed = speed;

    }


    [ClientCallback]
    public void TransmitSpeed(float vel)
    {
        if (!NetworkClient.active)
        {
            return;
        }

        // The speed is compared with the last value sent. If that was 1.00, a new value of 1.03 is
        // not sent but 1.06 is.
        if (isLocalPlayer && Mathf.Abs(_lastSpeed - vel) >= _updateSpeedThreshhold)
        {

            CmdSendSpeedToServer(vel);
            _lastSpeed = vel;
        }
    }

    [ClientCallback]
    void TransmitPosition()

    {
        if (!NetworkClient.active)
        {
            return;
        }

        // The position is compared with the last sent one, not the last frame, so slow drift piles
        // up until it reaches 0.25 units.
        if (isLocalPlayer && Vector3.Distance(_targetTransform.position, _lastPosition) >= _updatePositionThreshold)
        {

            CmdSendPositionToServer(_targetTransform.position);
            _lastPosition = _targetTransform.position;
        }
    }

    [ClientCallback]
    void TransmitRotations()

    {
        if (!NetworkClient.active)
        {
            return;
        }

        if (isLocalPlayer)
        {

            // If either rotation turns by 3 degrees or more, both are sent and both baselines
            // reset.
            if (Quaternion.Angle(_targetTransform.rotation, _lastTargetRotation) >= _updateRotationThreshold || (Quaternion.Angle(_graphicsTransform.rotation, _lastGraphicsRotation) >= _updateRotationThreshold))
            {

                CmdSendRotationsToServer(_targetTransform.rotation, _graphicsTransform.rotation);
                _lastTargetRotation = _targetTransform.rotation;
                _lastGraphicsRotation = _graphicsTransform.rotation;

            }
        }
    }
}
