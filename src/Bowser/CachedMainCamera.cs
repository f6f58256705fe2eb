using UnityEngine;

namespace Bowser
{
    public static class CachedMainCamera
    {
        private static Camera mainCamera;

        /// <summary>
        /// The main camera, looked up again only once the cached one is gone.
        /// </summary>
        public static Camera MainCamera => mainCamera ? mainCamera : (mainCamera = Camera.main);
    }
}
