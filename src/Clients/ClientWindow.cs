/*
 * Models the service window's glass as a pane that takes two hits: the first shows cracks, the
 * second hides the glass and its collider and bursts shards. Awake records the glass's resting
 * position and builds the crack lines and the shard particle system once; TakeHit and ResetWindow
 * only switch them on and off. Each hit also plays a sound, shakes the camera impacts and starts a
 * short horizontal shake, which Update decays back to the resting position.
 */
using System;
using UnityEngine;

namespace IxriNo.Prototype.Clients
{
    public sealed class ClientWindow : MonoBehaviour
    {
        [SerializeField] private Renderer glass;
        [SerializeField] private AudioSource impactAudio;
        [SerializeField] private AudioClip hitSound;
        [SerializeField] private AudioClip breakSound;
        [SerializeField] private CameraImpact[] cameraImpacts;
        [SerializeField] private Material crackMaterial;
        /// <summary>
        /// Parent of the crack lines, hidden until the first hit.
        /// </summary>
        private GameObject cracks;
        private ParticleSystem shards;
        /// <summary>
        /// Mesh built at runtime for the shard particles and destroyed in OnDestroy.
        /// </summary>
        private Mesh shardMesh;
        private Collider glassCollider;
        private Vector3 restPosition;
        /// <summary>
        /// Seconds of shake left; the value also scales the shake's amplitude.
        /// </summary>
        private float shakeRemaining;

        /// <summary>
        /// Hits left before the glass shatters: 2 after ResetWindow, never below 0.
        /// </summary>
        public int Integrity { get; private set; } = 2;

        void Awake()
        {
            // Recorded before any shake moves the glass, so ResetWindow, Update and OnDisable
            // return it to this position.
            restPosition = glass.transform.localPosition;
            glassCollider = glass.GetComponent<Collider>();
            BuildDamageVisuals();
        }

        /// <summary>Restores an undamaged window at its resting position.</summary>
        public void ResetWindow()
        {
            Integrity = 2;
            shakeRemaining = 0f;
            glass.enabled = true;
            if (glassCollider) glassCollider.enabled = true;
            if (cracks) cracks.SetActive(false);
            // Stopping this way also clears shards still in flight, not just emission.
            if (shards) shards.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            glass.transform.localPosition = restPosition;
        }

        public void TakeHit()
        {
            // A broken window ignores further hits.
            if (Integrity == 0) return;
            Integrity = Mathf.Max(0, Integrity - 1);
            shakeRemaining = .35f;
            bool shattered = Integrity == 0;
            if (impactAudio)
            {
                impactAudio.clip = shattered ? breakSound : hitSound;
                impactAudio.Play();
            }
            foreach (var impact in cameraImpacts)
                if (impact) impact.Shake(shattered);
            // Cracks show after a non-final hit; on shattering they are hidden along with the
            // glass.
            if (cracks) cracks.SetActive(!shattered);
            if (!shattered) return;
            glass.enabled = false;
            if (glassCollider) glassCollider.enabled = false;
            if (shards) shards.Play();
        }

        private void BuildDamageVisuals()
        {
            cracks = new GameObject("Impact cracks");
            cracks.transform.SetParent(glass.transform, false);
            // Bounds are in world space, so the crack points below are world positions that
            // CrackLine converts.
            Bounds bounds = glass.bounds;
            // The impact point sits left of and above the centre, 0.003 beyond the glass's extent
            // along z.
            Vector3 center = bounds.center + new Vector3(-bounds.extents.x * .14f,
                bounds.extents.y * .12f, bounds.extents.z + .003f);
            // The fixed seed gives the same crack pattern on every run.
            var random = new System.Random(417);
            for (int i = 0; i < 9; i++)
            {
                // Nine rays, 40° apart, rotated by 0.12 rad.
                float angle = i * Mathf.PI * 2f / 9f + .12f;
                var points = new Vector3[5];
                points[0] = center;
                for (int p = 1; p < 5; p++)
                {
                    // Points at quarter steps out to 85% of the extents, each angle wobbled by up
                    // to ±0.055 rad.
                    float t = p / 4f;
                    float wobble = (float)(random.NextDouble() - .5) * .11f;
                    points[p] = center + new Vector3(Mathf.Cos(angle + wobble) * bounds.extents.x
                        * t * .85f, Mathf.Sin(angle + wobble) * bounds.extents.y * t * .85f, 0f);
                }
                CrackLine(points);
                // A short side branch starts at the ray's midpoint, turned 0.65 rad from the ray,
                // with a slight upward kink halfway along.
                Vector3 branch = points[2] + new Vector3(Mathf.Cos(angle + .65f) * .095f,
                    Mathf.Sin(angle + .65f) * .075f, 0f);
                CrackLine(new[] { points[2], Vector3.Lerp(points[2], branch, .5f)
                    + Vector3.up * .014f, branch });
            }
            cracks.SetActive(false);

            var shardObject = new GameObject("Glass fragments");
            shardObject.transform.SetParent(transform, false);
            shardObject.transform.position = bounds.center;
            // AddComponent<ParticleSystem> also adds the ParticleSystemRenderer fetched further
            // down.
            shards = shardObject.AddComponent<ParticleSystem>();
            // Stopped at once so the new system stays idle until TakeHit plays it.
            shards.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = shards.main;
            main.playOnAwake = false;
            main.loop = false;
            main.duration = .1f;
            main.startLifetime = new ParticleSystem.MinMaxCurve(.45f, .9f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(.25f, .8f);
            main.startSize = new ParticleSystem.MinMaxCurve(.018f, .055f);
            main.startRotation3D = true;
            main.startRotation = new ParticleSystem.MinMaxCurve(0f, 6.28f);
            main.gravityModifier = 1.1f;
            main.maxParticles = 32;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            var emission = shards.emission;
            emission.rateOverTime = 0f;
            // A single burst of 28 particles at time 0; with a 0.1 s duration and no looping, each
            // Play emits one burst.
            emission.SetBursts(new[] { new ParticleSystem.Burst(0f, 28) });
            var shape = shards.shape;
            shape.shapeType = ParticleSystemShapeType.Box;
            // Particles are emitted from a thin box covering 90% of the glass.
            shape.scale = new Vector3(bounds.size.x * .9f, bounds.size.y * .9f, .01f);
            var rotation = shards.rotationOverLifetime;
            rotation.enabled = true;
            rotation.z = new ParticleSystem.MinMaxCurve(7f);
            shardMesh = new Mesh { name = "Glass triangle" };
            shardMesh.vertices = new[] {
                new Vector3(-.5f, -.5f, 0), new Vector3(.5f, -.3f, 0), new Vector3(-.1f, .5f, 0) };
            // Both windings are listed so the triangle is visible from either side.
            shardMesh.triangles = new[] { 0, 1, 2, 2, 1, 0 };
            shardMesh.RecalculateNormals();
            var particleRenderer = shardObject.GetComponent<ParticleSystemRenderer>();
            particleRenderer.renderMode = ParticleSystemRenderMode.Mesh;
            particleRenderer.mesh = shardMesh;
            particleRenderer.sharedMaterial = crackMaterial;
            particleRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        private void CrackLine(Vector3[] points)
        {
            var line = new GameObject("Fracture", typeof(LineRenderer)).GetComponent<LineRenderer>();
            line.transform.SetParent(cracks.transform, false);
            // Positions are local to the line, so the world points are converted with
            // InverseTransformPoint.
            line.useWorldSpace = false;
            line.sharedMaterial = crackMaterial;
            line.widthMultiplier = .0014f;
            line.positionCount = points.Length;
            line.numCornerVertices = 0;
            line.numCapVertices = 0;
            line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            line.receiveShadows = false;
            for (int i = 0; i < points.Length; i++)
                line.SetPosition(i, line.transform.InverseTransformPoint(points[i]));
        }

        void Update()
        {
            if (shakeRemaining <= 0f) return;
            shakeRemaining = Mathf.Max(0f, shakeRemaining - Time.deltaTime);
            // Offset along local x is sin(100·t)·t·0.05. At t=0.35 it is at most 0.0175, and it
            // fades to 0 as t runs out.
            glass.transform.localPosition = restPosition + Vector3.right
                * (Mathf.Sin(shakeRemaining * 100f) * shakeRemaining * .05f);
        }

        void OnDisable()
        {
            // Puts the glass back if the component is disabled mid-shake.
            if (glass != null) glass.transform.localPosition = restPosition;
        }

        void OnDestroy()
        {
            // Meshes created in code are not freed with the object, so this one is destroyed
            // explicitly.
            if (shardMesh) Destroy(shardMesh);
        }
    }
}
