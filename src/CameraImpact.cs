/*
 * Adds a short, fading wobble to the camera's local position and rotation after Shake is called.
 * LateUpdate takes the camera's current local pose as the baseline and writes an offset pose on
 * top of it. Early in the next frame, Update puts the baseline back, but only where the transform
 * still holds the offset pose. This means moves made by other scripts are kept. OnDisable undoes
 * any pending offset and cancels the shake.
 */
using UnityEngine;

namespace IxriNo.Prototype
{
    /// <summary>
    /// Runs early so the restore in Update comes before other scripts move the camera; the shake
    /// itself waits for LateUpdate, after every script's Update has placed the camera this frame.
    /// </summary>
    [DefaultExecutionOrder(-100), RequireComponent(typeof(Camera))]
    public sealed class CameraImpact : MonoBehaviour
    {
        private Camera view;
        private float remaining, duration, strength;
        private bool applied;
        private Vector3 baselinePosition, appliedPosition;
        private Quaternion baselineRotation, appliedRotation;

        private void Awake() => view = GetComponent<Camera>();

        public void Shake(bool broken)
        {
            // A broken hit lasts longer and is 1.5 times stronger; a new call restarts the timer
            // rather than adding to it.
            duration = broken ? 0.65f : 0.42f;
            remaining = duration;
            strength = broken ? 1.5f : 1f;
        }

        private void Restore()
        {
            if (!applied) return;
            // A changed pose means another script moved the camera, so that value is kept instead
            // of being overwritten.
            if ((transform.localPosition - appliedPosition).sqrMagnitude < 0.00000001f)
                transform.localPosition = baselinePosition;
            if (Quaternion.Angle(transform.localRotation, appliedRotation) < 0.001f)
                transform.localRotation = baselineRotation;
            applied = false;
        }

        private void Update() => Restore();

        private void LateUpdate()
        {
            if (remaining <= 0f) return;
            // The timer uses scaled time, so it still runs down while the camera is inactive.
            remaining = Mathf.Max(0f, remaining - Time.deltaTime);
            if (!view.isActiveAndEnabled) return;
            // The falloff is the square of the remaining fraction: with 0.21 of 0.42 left, amount
            // is 0.25 times strength.
            float amount = Mathf.Pow(remaining / duration, 2f) * strength, t = Time.unscaledTime * 73f;
            baselinePosition = transform.localPosition;
            baselineRotation = transform.localRotation;
            Vector3 offset = new Vector3(Mathf.Sin(t) * .014f, Mathf.Sin(t * 1.37f) * .011f, 0f) * amount;
            // Dividing by the parent's scale keeps the world-space offset the same size under a
            // scaled parent.
            Vector3 parentScale = transform.parent ? transform.parent.lossyScale : Vector3.one;
            appliedPosition = baselinePosition + new Vector3(offset.x / parentScale.x, offset.y / parentScale.y, 0f);
            appliedRotation = baselineRotation * Quaternion.Euler(Mathf.Sin(t * .83f) * 1.3f * amount, Mathf.Cos(t * 1.13f) * 1.1f * amount, Mathf.Sin(t * 1.61f) * 1.8f * amount);
            transform.SetLocalPositionAndRotation(appliedPosition, appliedRotation);
            applied = true;
        }

        private void OnDisable()
        {
            Restore();
            remaining = 0f;
        }
    }
}
