using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace Bowser.Core
{
    /// <summary>
    /// The component that a PhotonView observes; it hands serialization on to its targets, in the
    /// order they were added, so that plain classes can be synced too.
    /// </summary>
    public class PhotonObservableProxy : MonoBehaviour, IPunObservable
    {
        private readonly List<(IPunObservable target, IBowserPunObservable handler, Object instance)> targets = new List<(IPunObservable, IBowserPunObservable, Object)>();

        public void AddTarget(IPunObservable target)
        {
            targets.Add((target, null, null));
        }

        /// <summary>
        /// The handler is handed the instance each time it serializes.
        /// </summary>
        public void AddHandlerTarget(IBowserPunObservable handler, Object instance)
        {
            targets.Add((null, handler, instance));
        }

        public void RemoveHandlerTarget(IBowserPunObservable handler, Object instance)
        {
            targets.Remove((null, handler, instance));
        }

        /// <summary>
        /// Drops all targets.
        /// </summary>
        public void Stop()
        {
            targets.Clear();
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            foreach (var (target, handler, instance) in targets.ToArray())
            {
                if (target != null)
                {
                    target.OnPhotonSerializeView(stream, info);
                }
                else
                {
                    handler.OnPhotonSerializeView(stream, info, instance);
                }
            }
        }
    }
}
