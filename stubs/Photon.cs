// Stand-in for Photon networking (Photon.Pun, Photon.Realtime): one player on this machine and no
// network. Ownership changes raise their callbacks here; an RPC to All runs here and now, as Photon
// does for the sender; no one else is reached. The clock follows the engine stand-in's Time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Realtime
{
    public class Player
    {
        public Player(int actorNumber)
        {
            ActorNumber = actorNumber;
        }

        public int ActorNumber { get; }
        public bool IsLocal => this == Photon.Pun.PhotonNetwork.LocalPlayer;
    }
}

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        public static bool OfflineMode { get; set; }
        public static Player LocalPlayer { get; } = new Player(1);

        /// <summary>
        /// Milliseconds of the simulated clock.
        /// </summary>
        public static int ServerTimestamp => (int)Math.Round(UnityEngine.Time.time * 1000.0);

        /// <summary>
        /// Seconds of the simulated clock.
        /// </summary>
        public static double Time => UnityEngine.Time.time;
    }

    public enum RpcTarget
    {
        All,
        Others
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute
    {
    }

    public interface IPhotonViewCallback
    {
    }

    public interface IOnPhotonViewOwnerChange : IPhotonViewCallback
    {
        void OnOwnerChange(Player newOwner, Player previousOwner);
    }

    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    public struct PhotonMessageInfo
    {
        public PhotonMessageInfo(int timestamp)
        {
            SentServerTime = timestamp / 1000.0;
        }

        public double SentServerTime { get; }
    }

    /// <summary>
    /// A stream made for writing collects what is sent; ToArray hands it to a stream made for reading.
    /// </summary>
    public class PhotonStream
    {
        readonly List<object> values;
        int readIndex;

        public PhotonStream(bool write, object[] incomingData)
        {
            IsWriting = write;
            values = new List<object>(incomingData ?? new object[0]);
        }

        public bool IsWriting { get; }

        public void SendNext(object value) => values.Add(value);

        public object ReceiveNext() => values[readIndex++];

        public object[] ToArray() => values.ToArray();
    }

    public class PhotonView : MonoBehaviour
    {
        readonly List<IPhotonViewCallback> callbackTargets = new List<IPhotonViewCallback>();
        Player owner;

        /// <summary>
        /// The local player until the view is handed to another.
        /// </summary>
        public Player Owner => owner ?? PhotonNetwork.LocalPlayer;
        public bool AmOwner => Owner == PhotonNetwork.LocalPlayer;
        public bool IsMine => PhotonNetwork.OfflineMode || AmOwner;
        public int ControllerActorNr => Owner.ActorNumber;

        public void AddCallbackTarget(IPhotonViewCallback target) => callbackTargets.Add(target);

        public void AddCallback<T>(IPhotonViewCallback target) where T : IPhotonViewCallback => callbackTargets.Add(target);

        public void RemoveCallbackTarget(IPhotonViewCallback target) => callbackTargets.Remove(target);

        public void RequestOwnership() => TransferOwnership(PhotonNetwork.LocalPlayer);

        public void TransferOwnership(Player newOwner)
        {
            var previousOwner = Owner;
            if (newOwner == previousOwner)
            {
                return;
            }

            owner = newOwner;
            foreach (var target in callbackTargets.OfType<IOnPhotonViewOwnerChange>().ToArray())
            {
                target.OnOwnerChange(newOwner, previousOwner);
            }
        }

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (target != RpcTarget.All)
            {
                return;
            }

            foreach (var behaviour in gameObject.components.OfType<MonoBehaviour>())
            {
                var method = behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method != null && method.IsDefined(typeof(PunRPC)))
                {
                    method.Invoke(behaviour, parameters);
                }
            }
        }
    }
}
