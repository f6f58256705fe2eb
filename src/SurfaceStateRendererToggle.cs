/*
 * Shows the assigned renderer when the vehicle enters the configured surface state and hides it
 * when the vehicle leaves. Before the first change, the renderer keeps whatever state the scene
 * gives it.
 */
using Bowser;
using UnityEngine;
using UnityEngine.Serialization;

namespace Bowser.RCVehicle
{
    public class SurfaceStateRendererToggle : SurfaceStateComponent
    {
        [FormerlySerializedAs("renderer")]
        public Renderer surfaceRenderer;

        public override void OnStateEnabled()
        {
            surfaceRenderer.enabled = true;
        }

        public override void OnStateDisabled()
        {
            surfaceRenderer.enabled = false;
        }
    }
}
