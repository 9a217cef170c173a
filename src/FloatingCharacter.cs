using UnityEngine;

namespace IxriNo.Prototype
{
    /// <summary>
    /// Bobs gently up and down about the position it was enabled at, with the amplitude and pace
    /// of the tour's float.
    /// </summary>
    public sealed class FloatingCharacter : MonoBehaviour
    {
        [SerializeField, Min(0f)] private float height = 0.025f;
        [SerializeField, Min(0f)] private float speed = 2.1f;
        private Vector3 origin;
        private float since;

        private void OnEnable()
        {
            origin = transform.position;
            since = Time.time;
        }

        private void Update() => transform.position = origin + Vector3.up * (Mathf.Sin((Time.time - since) * speed) * height);
    }
}
