/*
 * Drop starts a coroutine that keeps the part invisible and non-colliding for the delay. It then
 * moves the part to the given position, turns it back on and attaches a newly configured
 * Rigidbody, after which the component disables itself.
 */
namespace IxriNo.Prototype.Crafting;

using System.Collections;
using UnityEngine;

/// <summary>A delivered part that stays hidden, with its colliders disabled, until its delivery delay has passed.</summary>
public sealed class BinStockItem : MonoBehaviour
{
    /// <summary>
    /// Null until the delay has passed and Release has added the Rigidbody.
    /// </summary>
    public Rigidbody Body { get; private set; }

    public void Drop(Vector3 position, float delay) => StartCoroutine(Release(position, delay));

    IEnumerator Release(Vector3 position, float delay)
    {
        // Renderers and colliders are gathered once before the wait, so children added during the
        // delay are not re-enabled afterwards.
        var renderers = GetComponentsInChildren<Renderer>();
        var colliders = GetComponentsInChildren<Collider>();
        foreach (var part in renderers) part.enabled = false;
        foreach (var part in colliders)
        {
            part.enabled = false;
            part.contactOffset = 0.001f;
        }
        // Every child goes to layer 2, Unity's built-in Ignore Raycast layer, and Release never
        // switches it back.
        foreach (var part in GetComponentsInChildren<Transform>()) part.gameObject.layer = 2;
        yield return new WaitForSeconds(delay);
        transform.position = position;
        foreach (var part in renderers) part.enabled = true;
        foreach (var part in colliders) part.enabled = true;
        Body = gameObject.AddComponent<Rigidbody>();
        Body.mass = 0.07f;
        Body.linearDamping = 1.1f;
        Body.angularDamping = 2.8f;
        Body.sleepThreshold = 0.03f;
        Body.maxDepenetrationVelocity = 0.6f;
        Body.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
        Body.interpolation = RigidbodyInterpolation.Interpolate;
        Body.angularVelocity = Random.insideUnitSphere * 1.2f;
        enabled = false;
    }
}
