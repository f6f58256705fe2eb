using System;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace Bowser.Core
{
    /// <summary>
    /// An object that players pick up. The game's interaction system starts and ends the grabs and
    /// respawns it; the grab events report the local player's grabs only.
    /// </summary>
    public class GrabbableData : MonoBehaviour
    {
        public PhotonView photonView;
        public RespawnGrabbable respawnGrabbable = new RespawnGrabbable();

        /// <summary>
        /// The interaction system lets the local player grab this only while it is set.
        /// </summary>
        public bool localGrabbingEnabled = true;

        public event Action<LocalPlayer, RGXR_Device> OnGrabBegin;
        public event Action<Vector3> OnGrabEnd;

        private Player remoteGrabber;

        public LocalPlayer locallyGrabbedBy { get; private set; }
        public RGXR_Device localInputDevice { get; private set; }
        public bool IsLocalGrabbedWithTwoHands { get; private set; }
        public bool IsLocallyGrabbed => locallyGrabbedBy != null;
        public bool IsGrabbed => IsLocallyGrabbed || remoteGrabber != null;

        /// <summary>
        /// The local player grabs this with the hand of that device, and with the other hand too
        /// when twoHands is set, and takes it over.
        /// </summary>
        public void BeginLocalGrab(LocalPlayer player, RGXR_Device device, bool twoHands)
        {
            locallyGrabbedBy = player;
            localInputDevice = device;
            IsLocalGrabbedWithTwoHands = twoHands;
            photonView.RequestOwnership();
            OnGrabBegin?.Invoke(player, device);
        }

        /// <summary>
        /// The local player lets go, throwing it with that velocity.
        /// </summary>
        public void EndLocalGrab(Vector3 velocity)
        {
            locallyGrabbedBy = null;
            IsLocalGrabbedWithTwoHands = false;
            OnGrabEnd?.Invoke(velocity);
        }

        /// <summary>
        /// Another player grabs this and takes it over, or lets go when the grabber is null.
        /// </summary>
        public void SetRemoteGrab(Player grabber)
        {
            remoteGrabber = grabber;
            if (grabber != null)
            {
                photonView.TransferOwnership(grabber);
            }
        }
    }

    /// <summary>
    /// The part of a grabbable that puts it back at its spawn point when it is dropped far away.
    /// </summary>
    [Serializable]
    public class RespawnGrabbable
    {
        public Action onResetCallback;

        /// <summary>
        /// Called by the interaction system once the object is back at its spawn point.
        /// </summary>
        public void Respawn()
        {
            onResetCallback?.Invoke();
        }
    }
}
