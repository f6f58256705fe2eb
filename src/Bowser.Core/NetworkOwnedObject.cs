using Photon.Pun;
using UnityEngine;

namespace Bowser.Core
{
    /// <summary>
    /// Tells whether this client owns the object, through the PhotonView beside it.
    /// </summary>
    public class NetworkOwnedObject : MonoBehaviour
    {
        /// <summary>
        /// Owned by the local player, or offline.
        /// </summary>
        public bool IsMine => GetComponent<PhotonView>().IsMine;
    }
}
