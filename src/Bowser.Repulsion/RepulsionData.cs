using UnityEngine;

namespace Bowser.Repulsion
{
    /// <summary>
    /// The repulsion between the boats of a scene.
    /// </summary>
    public class RepulsionData : MonoBehaviour
    {
    }
}
