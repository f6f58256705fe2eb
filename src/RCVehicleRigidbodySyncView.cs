/*
 * Synchronises a vehicle's Rigidbody over Photon. The owner writes position, velocity, rotation
 * and yaw spin on each serialization. Other clients keep the newest message and blend their copy
 * toward it in FixedUpdate. The smoothed message age, divided by maxInterpolationLatency and
 * clamped to 0..1, selects values from the prediction and snap-distance ranges. Kinematic state is
 * recomputed on ownership change or when forced. Messages sent earlier than the latest accepted
 * one are read and discarded.
 */
using Bowser;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.Serialization;

namespace Bowser.RCVehicle
{
    public class RCVehicleRigidbodySyncView : MonoBehaviour, IPunObservable, IOnPhotonViewOwnerChange
    {
        [FormerlySerializedAs("rigidbody")]
        public Rigidbody myRigidbody;

        [Header("Settings")]
        public bool enablePrediction = true;
        /// <summary>
        /// In milliseconds. A smoothed message age of 250 ms with the default 500 gives a latency
        /// factor of 0.5, and any age at or above 500 gives 1.
        /// </summary>
        public float maxInterpolationLatency = 500f;
        /// <summary>
        /// Seconds of synced velocity to extrapolate. With a velocity of 5 and a value of 0.2, the
        /// target is 1 unit ahead.
        /// </summary>
        public FloatRange positionPrediction = new FloatRange(0.2f, 0.2f);

        [Range(0f, 1f)]
        public float positionInterpolation = 0.2f;
        /// <summary>
        /// Gap beyond which the body jumps straight to the synced position instead of blending.
        /// </summary>
        public FloatRange positionSnapDistance = new FloatRange(1f, 3f);

        [Space(10f)]
        public FloatRange rotationPrediction = new FloatRange(10f, 10f);

        [Range(0f, 1f)]
        public float rotationInterpolation = 0.2f;

        public PhotonView view;

        /// <summary>
        /// Created with 30 in Awake. It receives each accepted message's age in seconds and
        /// supplies the smoothed value that FixedUpdate converts to milliseconds.
        /// </summary>
        private SmoothNumber timeSinceSyncSmoothed;
        private Vector3 syncedPosition;
        public Vector3 syncedVelocity;
        private Quaternion syncedRotation;
        private float syncedAngularVelocityY;

        /// <summary>
        /// Server send time of the newest accepted message; anything sent earlier is discarded.
        /// </summary>
        private double latestMessageTime;
        private bool forceKinematic;
        /// <summary>
        /// True once a remote copy has data to blend toward. Writing clears it, so a client that
        /// stops owning the vehicle waits for fresh data instead of reusing old values.
        /// </summary>
        private bool hasGotFirstMessage;

        private void Awake()
        {
            syncedRotation = Quaternion.identity;

            timeSinceSyncSmoothed = new SmoothNumber(30);

            // In online play, bodies this client does not own are kinematic, so only synced values
            // move them. Offline, every body simulates.
            myRigidbody.isKinematic = !view.IsMine && !PhotonNetwork.OfflineMode;

            // Registers for the ownership-change callback that recomputes kinematic state.
            view.AddCallbackTarget(this);
        }

        public void ForceKinematic(bool forceKinematic)
        {
            this.forceKinematic = forceKinematic;
            RefreshIsKinematic();
        }

        public void OnOwnerChange(Player newOwner, Player previousOwner)
        {
            RefreshIsKinematic();
        }

        private void RefreshIsKinematic()
        {
             var isKinematic = !view.AmOwner && !PhotonNetwork.OfflineMode;
            // A forced flag wins over ownership, even for the owner.
            if (forceKinematic)
            {
                isKinematic = true;
            }

            myRigidbody.isKinematic = isKinematic;
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsWriting)
            {
                // The field order must match the four ReceiveNext calls on the reading side.
                stream.SendNext(myRigidbody.position);
                stream.SendNext(myRigidbody.velocity);
                stream.SendNext(myRigidbody.rotation);
                stream.SendNext(myRigidbody.angularVelocity.y);

                hasGotFirstMessage = false;
            }
            else
            {
                var sentTime = info.SentServerTime;
                // Stale messages must still be read so the stream stays aligned, but their values
                // are dropped.
                if (sentTime < latestMessageTime)
                {
                    // sendNoAllocReceivedBuffer
                    stream.ReceiveNext();
                    stream.ReceiveNext();
                    stream.ReceiveNext();
                    stream.ReceiveNext();
                    return;
                }

                latestMessageTime = sentTime;

                // floating value of seconds since last message
                // should be 0...* (unless we get receive messages more than once a frame)
                var timeSinceMessageSeconds = Mathf.Max(0f, (float) (PhotonNetwork.Time - latestMessageTime));
                // A message sent 80 ms before PhotonNetwork.Time adds 0.08.
                timeSinceSyncSmoothed.AddValue(timeSinceMessageSeconds);

                syncedPosition          = (Vector3)stream.ReceiveNext();
                syncedVelocity          = (Vector3)stream.ReceiveNext();
                syncedRotation          = (Quaternion)stream.ReceiveNext();
                syncedAngularVelocityY  = (float)stream.ReceiveNext();

                hasGotFirstMessage = true;
            }
        }

        #region Movement

        private void FixedUpdate()
        {
            // Owned and offline vehicles are moved by their own physics, not by synced data.
            if (view.IsMine || PhotonNetwork.OfflineMode)
                return;

            var timeSinceMessageMilliseconds = timeSinceSyncSmoothed.GetSmoothValue() * 1000f;
            var latencyInterpolation01       = Mathf.Clamp01(timeSinceMessageMilliseconds / maxInterpolationLatency);

            // Until the first message arrives, the body keeps its own pose instead of blending
            // toward zeroed fields.
            if (hasGotFirstMessage)
            {
                myRigidbody.position = GetInterpolatedPosition(latencyInterpolation01);
                myRigidbody.rotation = GetInterpolatedRotation(latencyInterpolation01);
            }
        }

        private Vector3 GetInterpolatedPosition(float latencyInterpolation01)
        {
            var currentPosition = myRigidbody.position;

            var snapDistance = positionSnapDistance.Lerp(latencyInterpolation01);
            // Squared distances are compared to avoid a square root. A snap returns the raw synced
            // position, with no prediction.
            var isSnappingPosition = (currentPosition - syncedPosition).sqrMagnitude > (snapDistance * snapDistance);

            if (isSnappingPosition)
            {
                return syncedPosition;
            }

            var targetPosition = syncedPosition;
            if (enablePrediction)
            {
                // predict ahead
                targetPosition = syncedPosition + syncedVelocity * positionPrediction.Lerp(latencyInterpolation01);
            }

            // Blends toward the target with factor positionInterpolation instead of jumping to it.
            return currentPosition.HermiteLerp(targetPosition, positionInterpolation);
        }

        private Quaternion GetInterpolatedRotation(float latencyInterpolation01)
        {
            var currentRotation = myRigidbody.rotation;

            var targetRotation = syncedRotation;
            if (enablePrediction)
            {
                // predict ahead
                targetRotation = syncedRotation * Quaternion.Euler(0f, syncedAngularVelocityY * rotationPrediction.Lerp(latencyInterpolation01), 0f);
            }

            // With the default 0.2, this closes 20 percent of the remaining angle on each fixed
            // step.
            return Quaternion.Slerp(currentRotation, targetRotation, rotationInterpolation);
        }

        #endregion Movement
    }
}
