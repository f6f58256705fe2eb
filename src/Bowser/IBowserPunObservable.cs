using Photon.Pun;

namespace Bowser
{
    /// <summary>
    /// Serializes the state of one scene instance; a PhotonObservableProxy hands the instance in, so
    /// one handler can serve many objects.
    /// </summary>
    public interface IBowserPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info, UnityEngine.Object instance);
    }
}
