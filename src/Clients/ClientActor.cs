/*
 * Moves a client sprite between two scene points and animates it while it stands. BeginArrival and
 * BeginDeparture set a direction that Update advances along the line between arrivalStart and
 * windowStop, raising Arrived or Departed when a walk completes. Attack starts a short lunge that
 * plays only while the client is standing still. SetAppearance picks the sprite, scale and shader
 * colours, and records the base scale that LateUpdate's idle motion multiplies every frame, so
 * appearance changes have to go through it.
 */
using System;
using UnityEngine;

namespace IxriNo.Prototype.Clients
{
    /// <summary>Клиент у окна: подходит, бьёт по стеклу и уходит.</summary>
    public sealed class ClientActor : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer visual;
        [SerializeField] private FootstepEmitter footsteps;
        [SerializeField] private Transform arrivalStart;
        [SerializeField] private Transform windowStop;
        /// <summary>
        /// Walking speed in world units per second; Update divides it by the path length to get
        /// progress per second.
        /// </summary>
        [SerializeField, Min(0.05f)] private float walkingSpeed = 0.38f;
        [SerializeField, Min(0f)] private float hopHeight = 0.025f;
        [SerializeField, Min(0.1f)] private float hopPeriod = 0.7f;
        [SerializeField] private Vector2 placeholderSize = new Vector2(0.42f, 0.66f);
        private Sprite fallbackSprite;
        private Sprite neutralArtwork;
        private MaterialPropertyBlock properties;
        /// <summary>
        /// 1 while arriving, -1 while departing, and 0 while standing or hidden; the attack lunge
        /// runs only at 0.
        /// </summary>
        private int direction;
        /// <summary>
        /// Fraction of the current walk, from 0 to 1.
        /// </summary>
        private float progress;
        /// <summary>
        /// Seconds into the attack lunge; any value at or above 0.45 means no lunge is playing,
        /// which is why it starts at 1.
        /// </summary>
        private float attackTime = 1f;
        private float animationTime;
        private Vector3 restScale;
        private Vector3 restLocalPosition;
        private Quaternion restRotation;
        private float idleTime;
        private float idlePhase;
        public bool MechanicalIdle { get; private set; }

        public event Action Arrived;
        public event Action Departed;

        private void Awake()
        {
            // Setting pixels per unit to the texture height makes the placeholder exactly one
            // world unit square with a centred pivot, so SetAppearance can scale it straight to
            // placeholderSize.
            fallbackSprite = Sprite.Create(Texture2D.whiteTexture, new Rect(0f, 0f, Texture2D.whiteTexture.width,
                Texture2D.whiteTexture.height), Vector2.one * 0.5f, Texture2D.whiteTexture.height);
            fallbackSprite.name = "Client rectangle placeholder";
            properties = new MaterialPropertyBlock();
            // Rest pose of the visual child; LateUpdate offsets from it every frame rather than
            // adding offsets up.
            restLocalPosition = visual.transform.localPosition;
            restRotation = visual.transform.localRotation;
        }

        public void HideUntilShift()
        {
            direction = 0;
            visual.enabled = false;
        }

        /// <summary>Запускает вход клиента и выбирает манеру покачивания в ожидании.</summary>
        public void BeginArrival(ClientDefinition definition)
        {
            direction = 1;
            progress = 0f;
            animationTime = 0f;
            // Reset to 1 so that a lunge left over from the last client cannot play.
            attackTime = 1f;
            // Half of the clients get the jerky mechanical idle and half get the smooth sway.
            MechanicalIdle = UnityEngine.Random.value < 0.5f;
            // Random phase across roughly one full sine period, so clients standing side by side
            // don't sway in step.
            idlePhase = UnityEngine.Random.Range(0f, 6.28f);
            idleTime = 0f;
            transform.position = arrivalStart.position;
            visual.enabled = true;
            // Stored before SetAppearance, which falls back to this sprite when a mood sprite is
            // missing.
            neutralArtwork = definition.NeutralSprite;
            SetAppearance(definition.NeutralSprite, new Color(0.12f, 0.47f, 0.96f));
        }

        /// <summary>
        /// The colour is used only when artwork is missing; see SetAppearance.
        /// </summary>
        public void SetRepaired(ClientDefinition definition) => SetAppearance(definition.RepairedSprite, new Color(0.15f, 0.8f, 0.35f));

        public void SetAngry(ClientDefinition definition) => SetAppearance(definition.AngrySprite, new Color(0.95f, 0.12f, 0.15f));

        /// <summary>
        /// Resets the lunge timer; Update plays the lunge only once any walk has finished.
        /// </summary>
        public void Attack() => attackTime = 0f;

        public void BeginDeparture()
        {
            // The client walks back from windowStop toward arrivalStart; the position isn't set
            // here because Update lerps from windowStop starting on the next frame.
            direction = -1;
            progress = 0f;
            animationTime = 0f;
        }

        private void SetAppearance(Sprite sprite, Color fallbackColor)
        {
            // True when only the mood sprite is missing, so the neutral sprite is shown but tinted
            // toward the mood colour.
            var missingMoodArtwork = sprite == null && neutralArtwork != null;
            sprite = sprite != null ? sprite : neutralArtwork;
            visual.sprite = sprite != null ? sprite : fallbackSprite;
            var spriteSize = visual.sprite.bounds.size;
            // Real artwork gets a uniform scale that makes its height placeholderSize.y; a sprite
            // 2 units tall, for example, gets 0.33. The one-unit placeholder is stretched per axis
            // to 0.42 by 0.66.
            visual.transform.localScale = sprite != null ? Vector3.one * (placeholderSize.y / spriteSize.y)
                : new Vector3(placeholderSize.x / spriteSize.x, placeholderSize.y / spriteSize.y, 1f);
            // LateUpdate rebuilds the scale from this value every frame, so without it the new
            // size would be lost.
            restScale = visual.transform.localScale;
            visual.GetPropertyBlock(properties);
            // White for real artwork, a 32% blend toward the mood colour for the tinted neutral
            // sprite, and the full mood colour for the placeholder.
            var color = sprite != null ? missingMoodArtwork ? Color.Lerp(Color.white, fallbackColor, 0.32f) : Color.white : fallbackColor;
            // The same colour and texture go into both the unlit and the lit property names
            // through a property block, so whichever of these shaders the renderer uses receives
            // them without the shared material changing.
            properties.SetColor("_UnlitColor", color);
            properties.SetTexture("_UnlitColorMap", visual.sprite.texture);
            properties.SetColor("_BaseColor", color);
            properties.SetTexture("_BaseColorMap", visual.sprite.texture);
            // Artwork gets only a faint glow of 3.5% of its tint, while the placeholder glows in
            // its full mood colour.
            properties.SetColor("_EmissiveColor", sprite != null ? color * 0.035f : fallbackColor);
            properties.SetTexture("_EmissiveColorMap", visual.sprite.texture);
            properties.SetFloat("_EmissiveExposureWeight", 0f);
            visual.SetPropertyBlock(properties);
        }

        private void Update()
        {
            if (direction != 0)
            {
                // The path length is recomputed every frame, and the 0.01 floor avoids dividing by
                // zero when both points coincide. With 1.9 units and speed 0.38, a walk takes 5
                // seconds.
                var travel = Vector3.Distance(arrivalStart.position, windowStop.position);
                progress = Mathf.Min(1f, progress + Time.deltaTime * walkingSpeed / Mathf.Max(0.01f, travel));
                animationTime += Time.deltaTime;
                var from = direction > 0 ? arrivalStart.position : windowStop.position;
                var to = direction > 0 ? windowStop.position : arrivalStart.position;
                // One hop per hopPeriod seconds. The ramp factor is 0 at both ends and reaches
                // full height after the first eighth of the walk, so the client starts and stops
                // on the ground.
                var hop = Mathf.Abs(Mathf.Sin(animationTime / hopPeriod * Mathf.PI)) * hopHeight * Mathf.Min(progress * 8f, (1f - progress) * 8f, 1f);
                transform.position = Vector3.Lerp(from, to, progress) + Vector3.up * hop;
                if (progress >= 1f)
                {
                    var wasArriving = direction > 0;
                    // Cleared before the events fire, so a handler that starts a new walk is not
                    // overwritten.
                    direction = 0;
                    if (wasArriving)
                    {
                        Arrived?.Invoke();
                    }
                    else
                    {
                        // Hidden before Departed fires, so listeners already see the client gone.
                        visual.enabled = false;
                        Departed?.Invoke();
                    }
                }
            }
            else if (attackTime < 0.45f)
            {
                attackTime += Time.deltaTime;
                // Pushes the client 0.1 units forward along world Z and back again over 0.45
                // seconds, peaking at 0.225 seconds; the clamp makes the last frame land back on
                // windowStop.
                transform.position = windowStop.position + Vector3.forward * Mathf.Sin(Mathf.Clamp01(attackTime / 0.45f) * Mathf.PI) * 0.1f;
            }
        }

        private void LateUpdate()
        {
            // Ticked before the visibility check, so the emitter also receives false while the
            // client is hidden.
            if (footsteps)
            {
                footsteps.Tick(direction != 0 && visual.enabled);
            }

            if (!visual.enabled)
            {
                return;
            }

            // Idle motion runs whenever the client is visible, including while it walks.
            idleTime += Time.deltaTime;
            var sway = Mathf.Sin(idleTime * 1.8f + idlePhase);
            // The mechanical twitch raises a slow sine to the 14th power, so it is nonzero only in
            // short bursts near each peak, and then shakes it with a fast sine of 43 radians per
            // second.
            var twitch = MechanicalIdle ? Mathf.Pow(Mathf.Max(0f, Mathf.Sin(idleTime * 2.1f + idlePhase)), 14f) * Mathf.Sin(idleTime * 43f) : sway;
            var breathing = MechanicalIdle ? twitch * 0.006f : sway * 0.012f;
            // Height is stretched by the breathing amount and width narrowed by 35% of it. The
            // upward shift of half the stretch keeps the bottom edge in place for a centred pivot.
            visual.transform.localScale = Vector3.Scale(restScale, new Vector3(1f - breathing * 0.35f, 1f + breathing, 1f));
            visual.transform.localPosition = restLocalPosition + new Vector3(MechanicalIdle ? twitch * 0.003f : 0f, breathing * placeholderSize.y * 0.5f, 0f);
            // Tilt in degrees, at most 0.65 for the twitch and 0.22 for the sway.
            visual.transform.localRotation = restRotation * Quaternion.Euler(0f, 0f, MechanicalIdle ? twitch * 0.65f : sway * 0.22f);
        }

        private void OnDestroy()
        {
            if (fallbackSprite != null)
            {
                // Only the sprite is destroyed, since its texture is Unity's shared white texture.
                Destroy(fallbackSprite);
            }
        }
    }
}
