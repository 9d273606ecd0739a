using UnityEngine;

namespace QuickDraw.Samples
{
    internal class DemoBase : MonoBehaviour
    {
        private const float AUTO_ROTATION_SPEED = 10f; // Degrees per second

        public bool UseAutoRotation { get; set; } = true;

        // Turns the main camera around the demo while auto rotation is on.
        protected void ControlCamera()
        {
            var mainCamera = Camera.main;
            if (UseAutoRotation && mainCamera != null)
            {
                // Scaling by Time.deltaTime keeps the orbit at AUTO_ROTATION_SPEED degrees per
                // second at any frame rate, pivoting on this object's position.
                mainCamera.transform.RotateAround(transform.position, Vector3.up, AUTO_ROTATION_SPEED * Time.deltaTime);
            }
        }
    }
}
