using UnityEngine;
using UnityEngine.Events;

namespace Bowser.Interactables.States.UnityUI
{
    /// <summary>
    /// A button of the world-space UI; the interaction system invokes onClick when a player presses it.
    /// </summary>
    public class UIButton : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }
}
