/*
 * Rotates the weapon model opposite to recent mouse motion and eases it back to its starting local
 * rotation, giving a trailing sway. Swing is 3 degrees per unit of mouse axis, cut to 0.2 of that
 * while the aim key is held. Only objects whose isMine is set read the mouse; on others both
 * inputs stay zero, so they settle at the origin rotation.
 */
using UnityEngine;

namespace Com.Norvotec.BioRunner
{
    public class Sway : MonoBehaviour
    {
        // 1 intensity = 1 degree

        private const float INTENSITY = 3f;
        /// <summary>
        /// While aiming, sway is 3 * 0.2 = 0.6 degrees per unit of mouse axis.
        /// </summary>
        private const float ADS_INTENSITY_MULTIPLIER = 0.2f;
        /// <summary>
        /// Each frame closes deltaTime*10 of the gap, about 0.17 of it at 60 fps.
        /// </summary>
        private const float SMOOTH = 10f;

        private bool isAiming = false;
        /// <summary>
        /// Public and not set in this class; when false, mouse input is ignored.
        /// </summary>
        public bool isMine;
        private Quaternion originRotation;
        private void Start()
        {
            // The rest pose that every target rotation is built from.
            originRotation = transform.localRotation;
        }
        private void Update()
        {
            // scoping
            if (Input.GetKey(Controls.aimDownSightKey))
            {
                isAiming = true;
            }
            else
            {
                isAiming = false;
            }

            updateSway();
        }
        private void updateSway()
        {
            float xDiff = 0;
            float yDiff = 0;

            if (isMine)
            {
                xDiff = Input.GetAxis("Mouse X");
                yDiff = Input.GetAxis("Mouse Y");
            }

            if (isAiming)
            {
                // calculate target rotation
                Quaternion rotationX = Quaternion.AngleAxis(INTENSITY * ADS_INTENSITY_MULTIPLIER * xDiff, -Vector3.up);
                Quaternion rotationY = Quaternion.AngleAxis(INTENSITY * ADS_INTENSITY_MULTIPLIER * yDiff, Vector3.right);
                // Yaw uses -up and pitch uses +right, the opposite of the player's own look
                // rotations, so the weapon lags behind the camera. A Mouse X of 1 targets 0.6
                // degrees of yaw.
                Quaternion targetRotation = originRotation * rotationX * rotationY;

                // rotate towards target rotation
                transform.localRotation = Quaternion.Lerp(transform.localRotation, targetRotation, Time.deltaTime * SMOOTH);
            }
            else
            {
                // calculate target rotation
                Quaternion rotationX = Quaternion.AngleAxis(INTENSITY * xDiff, -Vector3.up);
                Quaternion rotationY = Quaternion.AngleAxis(INTENSITY * yDiff, Vector3.right);
                Quaternion targetRotation = originRotation * rotationX * rotationY;

                // rotate towards target rotation
                transform.localRotation = Quaternion.Lerp(transform.localRotation, targetRotation, Time.deltaTime * SMOOTH);
            }
        }
    }
}
