/*
 * Runs the game's opening and the companion's hint dialogue as one state machine over EntryStage:
 * main menu, a lamp-flicker blackout, a guided tour, a return of control, then the shift, with
 * CompanionDialogue entered from the shift and left back into it. Update polls mouse and keyboard
 * according to the current stage, while coroutines handle the timed transitions and set Stage when
 * each step completes. The cat's resting point lives in catBase; flights move catBase, and
 * FloatCat adds a small bob on top of it. Dialogue text is revealed by raising TMP's
 * maxVisibleCharacters, and IsRevealing drives how Space and clicks behave.
 */
using System.Collections;
using IxriNo.Prototype.Clients;
using IxriNo.Prototype.Crafting;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace IxriNo.Prototype.Intro
{
    // Owns the presentation from the moment the player presses Start: the dark menu room, the fixed camera,
    // the polite companion, and the handoff to the shift.
    public sealed class EntryFlow : MonoBehaviour
    {
        /// <summary>
        /// Set only inside this class; outside code can read it but cannot change it.
        /// </summary>
        public EntryStage Stage { get; private set; }
        public int LineIndex => line;
        /// <summary>
        /// Stays true until RevealLetters raises the visible count to the total that ShowLine
        /// measured. Because the count is clamped to totalLetters, this turns false exactly when
        /// the line is fully shown.
        /// </summary>
        public bool IsRevealing => reply.maxVisibleCharacters < totalLetters;
        public bool IsFlying => flying;
        public bool Skipped => skipped;
        public const string HintOffer = "Если Вы хотите получить подсказку о том, какая кнопка нужна этому роботу, нажмите зеленую кнопку на моем корпусе";
        /// <summary>
        /// A hint can only be offered during the shift, while a client is at the window and the
        /// player is not already in a modal view.
        /// </summary>
        public bool CanOfferHint => Stage == EntryStage.Shift && clients.ClientAtWindow && !player.IsInModalView;

        [SerializeField] private FirstPersonController player;
        [SerializeField] private ClientSession clients;
        [SerializeField] private Workbench bench;

        [SerializeField] private GameObject menuRoom;
        [SerializeField] private GameObject menuUI;
        [SerializeField] private GameObject gameHud;
        [SerializeField] private GameObject visualHud;
        [SerializeField] private GameObject crosshair;
        [SerializeField] private Camera menuCamera;
        [SerializeField] private Camera tourCamera;
        [SerializeField] private Light menuLamp;
        [SerializeField] private Renderer menuLampLens;
        [SerializeField] private Collider startButton;
        [SerializeField] private Collider quitButton;
        [SerializeField] private Collider skipButton;
        [SerializeField] private InteractionHighlight startHighlight;
        [SerializeField] private InteractionHighlight quitHighlight;
        [SerializeField] private InteractionHighlight skipHighlight;

        [SerializeField] private Transform cat;
        [SerializeField] private Renderer face;
        [SerializeField] private Texture2D happy;
        [SerializeField] private Texture2D neutral;
        [SerializeField] private Texture2D bored;
        [SerializeField] private Texture2D angry;
        [SerializeField] private Texture2D shocked;
        [SerializeField] private GameObject dialoguePanel;
        [SerializeField] private TMP_Text reply;
        [SerializeField] private TMP_Text nextLabel;
        [SerializeField] private WorkshopAudio soundEffects;
        [SerializeField] private DialogueVoice voice;
        [SerializeField] private AudioClip[] voiceClips;
        [SerializeField] private Collider hintButton;
        [SerializeField] private InteractionHighlight hintHighlight;
        [SerializeField] private Image fade;

        [SerializeField] private Vector3 spawn = new Vector3(-6.2f, 0.68f, -2.35f);
        [SerializeField] private Vector3 deskStop = new Vector3(-7.65f, 0.9f, -3.12f);
        [SerializeField] private Vector3 computerStop = new Vector3(-5.05f, 0.82f, -2.87f);

        private FloatingCharacter bob;
        /// <summary>
        /// The cat's position when the scene starts. The tour flies back here, and the cat is
        /// snapped here at the end.
        /// </summary>
        private Vector3 home;
        /// <summary>
        /// The cat's un-bobbed position. Flights and placement write this value, and FloatCat
        /// derives the real position from it every frame.
        /// </summary>
        private Vector3 catBase;
        private Vector3 from;
        private Vector3 to;
        private Quaternion homeRotation;
        private float flightTime;
        private float flightDuration;
        /// <summary>
        /// A fractional count of revealed characters, so reveal speeds below one character per
        /// frame still build up across frames.
        /// </summary>
        private float letters;
        private int totalLetters;
        private int line;
        private bool flying;
        private bool accelerated;
        private bool skipped;
        private MaterialPropertyBlock faceProperties;
        private bool hintShown;
        /// <summary>
        /// The client visit that was current when the hint opened. If the visit number changes,
        /// UpdateHint closes the dialogue.
        /// </summary>
        private int hintVisit;
        /// <summary>
        /// A reusable raycast buffer. Hits beyond 32 are dropped without notice.
        /// </summary>
        private readonly RaycastHit[] hits = new RaycastHit[32];

        /// <summary>
        /// The ten lines are picked by index. Advance ties flights and faces to indices 2, 4, 5, 6
        /// and 9, so inserting or reordering lines shifts those effects.
        /// </summary>
        private static readonly string[] Lines =
        {
            "Доброй ночи. Меня зовут К. О. Т. - компьютерная обслуживающая технология. Я помогу Вам освоиться на новом рабочем месте \"Специалиста по кнопкам\"",
            "Если вы уже знакомы с базовой инструкцией, пожалуйста, нажмите красную кнопку с правой стороны моего переднего корпуса",
            "Здесь находится ваше рабочее место. На нем контейнеры с материалами и ресурсами. Просим вас поддерживать на нём чистоту и порядок",
            "Чтобы начать работу, подойдите к столу и нажмите клавишу E на клавиатуре. Ознакомившись с инструкцией воспользуйтесь материалами для изготовления одной из базовых 4-х кнопок",
            "Здесь компьютер для заказа. Воспользуйтесь им чтобы заказать недостающую резину",
            "Здесь — окно приёма клиентов. Около окна наша невероятная новая разработка — переводчик с языка роботов",
            "Старые модели роботов нуждаются в обслуживании, но к сожалению не приспособлены к работе с человеческой речью. Также и вы не способны понимать нули и единицы",
            "Нажимая на окно клиента, переводчик автоматически начнет передавать реплики робота напротив. Вам остается задавать ему вопросы",
            "Чтобы задать вопрос следуйте несложно тактике — выбираете существительное из левой части, при необходимости связываете два через букву “и”, а в конце нажимаете знак вопроса!",
            "Благодарим за прослушанный инструктаж и предлагаем немедленно приступить к выполнению обязанностей \"Специалиста по кнопкам\"!",
        };

        private void Start()
        {
            // The home pose must be captured here, before any placement code moves the cat.
            home = cat.position;
            homeRotation = cat.rotation;
            catBase = home;
            bob = cat.GetComponent<FloatingCharacter>();
            // The bob and speech-bubble components are turned off so they do not fight the direct
            // positioning done here. FinishTour turns the bob back on.
            if (bob) bob.enabled = false;
            var bubble = cat.GetComponent<SpeechBubble>();
            if (bubble) bubble.enabled = false;
            faceProperties = new MaterialPropertyBlock();
            if (voice) voice.SetVoice(voiceClips);
            player.SetModalView(true);
            player.ViewCamera.enabled = false;
            menuCamera.enabled = true;
            tourCamera.enabled = false;
            gameHud.SetActive(false);
            visualHud.SetActive(false);
            dialoguePanel.SetActive(false);
            fade.gameObject.SetActive(false);
            SetEmotion(neutral);
            if (soundEffects) soundEffects.BeginMenu();
        }

        private void Update()
        {
            // Blackout, ReturningControl and Shift fall through to the early return below, so
            // input is ignored while coroutines run and during the shift.
            if (Stage == EntryStage.MainMenu)
            {
                var pointedButton = Pointed(menuCamera);
                startHighlight.SetHighlighted(pointedButton == startButton);
                quitHighlight.SetHighlighted(pointedButton == quitButton);

                if (Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame)
                {
                    if (pointedButton == startButton)
                        StartGame();
                    else if (pointedButton == quitButton)
                        Quit();
                }
                return;
            }

            if (Stage == EntryStage.CompanionDialogue)
            {
                UpdateHint();
                return;
            }

            if (Stage != EntryStage.Introduction && Stage != EntryStage.Finishing)
                return;

            if (flying)
            {
                flightTime += Time.deltaTime;
                var t = Mathf.Clamp01(flightTime / flightDuration);
                // Smoothstep easing: t = 0.25 gives 0.15625, and t = 0.5 gives 0.5. The cat
                // therefore starts and stops gently.
                var smoothed = t * t * (3f - 2f * t);
                catBase = Vector3.Lerp(from, to, smoothed);
                FaceDirection(to - from, false);
                if (t >= 1f)
                    flying = false;
            }
            else
            {
                // When the cat is not flying, it keeps turning toward the camera.
                FaceDirection(tourCamera.transform.position - catBase, false);
            }

            FloatCat();

            // The camera aims 0.22 units above catBase rather than at the bobbing cat, so it does
            // not wobble. The factor 1 − e^(−4·dt) is frame-rate independent; at 60 fps it is
            // about 0.065 per frame.
            var target = catBase + Vector3.up * 0.22f - tourCamera.transform.position;
            tourCamera.transform.rotation = Quaternion.Slerp(tourCamera.transform.rotation, Quaternion.LookRotation(target), 1f - Mathf.Exp(-Time.deltaTime * 4f));

            // During Finishing, the camera still tracks the flight home, but no text is revealed
            // and no input is read.
            if (Stage != EntryStage.Introduction)
                return;

            RevealLetters();
            // The prompt is hidden while the cat flies, which matches Advance ignoring input
            // during flight.
            nextLabel.gameObject.SetActive(!flying);

            var pointed = Pointed(tourCamera);
            skipHighlight.SetHighlighted(!skipped && pointed == skipButton);

            // A click on the skip button takes priority over a Space press in the same frame.
            if (!skipped && pointed == skipButton && Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame)
                SkipIntroduction();
            else if (Keyboard.current != null && Keyboard.current.spaceKey.wasPressedThisFrame)
                Advance();
        }

        /// <summary>
        /// Returns the nearest collider under the mouse, or null when there is no mouse or nothing
        /// is hit. The results from RaycastNonAlloc are not sorted, hence the manual nearest
        /// search. Colliders on the player's own hierarchy are skipped so they cannot block the
        /// pointer.
        /// </summary>
        private Collider Pointed(Camera camera)
        {
            if (Mouse.current == null) return null;
            var ray = camera.ScreenPointToRay(Mouse.current.position.ReadValue());
            // The default layers leave out Unity's built-in Ignore Raycast layer (2); the range is
            // 8 units and trigger colliders are ignored.
            var count = Physics.RaycastNonAlloc(ray, hits, 8f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
            var nearest = float.PositiveInfinity;
            Collider result = null;
            for (var i = 0; i < count; i++)
            {
                var collider = hits[i].collider;
                if (collider.transform.IsChildOf(player.transform)) continue;
                if (hits[i].distance >= nearest) continue;
                nearest = hits[i].distance;
                result = collider;
            }
            return result;
        }

        public void StartGame()
        {
            // The guard and the switch to Blackout stop a second click from starting the sequence
            // twice.
            if (Stage != EntryStage.MainMenu) return;
            Stage = EntryStage.Blackout;
            startHighlight.SetHighlighted(false);
            quitHighlight.SetHighlighted(false);
            if (soundEffects)
            {
                soundEffects.PlayButton();
                soundEffects.BeginBlackout();
            }
            StartCoroutine(EnterRoom());
        }

        private IEnumerator EnterRoom()
        {
            menuUI.SetActive(false);
            // The lamp flickers from its current intensity: with 2, it goes 0.4, 2, 0, 1, 0 over
            // about 0.58 s, then the screen holds black for 0.9 s.
            var power = menuLamp.intensity;
            SetMenuLamp(power * 0.2f, power);
            yield return new WaitForSeconds(0.12f);
            SetMenuLamp(power, power);
            yield return new WaitForSeconds(0.18f);
            SetMenuLamp(0f, power);
            yield return new WaitForSeconds(0.18f);
            SetMenuLamp(power * 0.5f, power);
            yield return new WaitForSeconds(0.1f);
            SetMenuLamp(0f, power);
            fade.gameObject.SetActive(true);
            fade.color = Color.black;
            yield return new WaitForSeconds(0.9f);

            menuCamera.enabled = false;
            menuRoom.SetActive(false);
            player.PlaceAt(spawn, 180f, 0f);
            player.SetModalView(true);
            // The tour camera starts exactly at the player's eye pose, so the later handoff back
            // to the player lines up.
            tourCamera.transform.SetPositionAndRotation(player.ViewCamera.transform.position, player.ViewCamera.transform.rotation);
            tourCamera.enabled = true;
            if (soundEffects) soundEffects.BeginRoom();

            // The cat appears 0.72 units toward world −Z from the camera and 0.22 units lower,
            // which is the offset the camera aim in Update compensates for.
            catBase = tourCamera.transform.position + Vector3.back * 0.72f - Vector3.up * 0.22f;
            cat.position = catBase;
            FaceDirection(tourCamera.transform.position - catBase, true);

            var elapsed = 0f;
            while (elapsed < 1.6f)
            {
                elapsed += Time.deltaTime;
                FloatCat();
                // The fade runs from opaque to clear over 1.6 s; at 0.4 s its alpha is 0.75.
                fade.color = new Color(0f, 0f, 0f, 1f - Mathf.Clamp01(elapsed / 1.6f));
                yield return null;
            }
            fade.gameObject.SetActive(false);

            // Stage becomes Introduction only after the fade, so Space and skip are ignored until
            // then.
            Stage = EntryStage.Introduction;
            line = 0;
            ShowLine(Lines[0], happy);
        }

        /// <summary>
        /// In both dialogue modes, the first press during a reveal only speeds it up. Once the line
        /// is complete, the next press either closes the hint or moves the tour on.
        /// </summary>
        public void Advance()
        {
            if (Stage == EntryStage.CompanionDialogue)
            {
                if (soundEffects) soundEffects.PlayUI();
                if (IsRevealing)
                    accelerated = true;
                else
                    CloseHint();
                return;
            }

            if (Stage != EntryStage.Introduction || flying) return;
            if (soundEffects) soundEffects.PlayUI();

            if (IsRevealing)
            {
                accelerated = true;
                return;
            }

            // After a skip, or on the last line, the next press ends the tour instead of moving to
            // a new line.
            if (skipped || line == Lines.Length - 1)
            {
                StartCoroutine(FinishTour());
                return;
            }

            line++;
            if (line == 2) FlyTo(deskStop);
            else if (line == 4) FlyTo(computerStop);
            else if (line == 5) FlyTo(home);

            ShowLine(Lines[line], line == 4 ? bored : line == 6 || line == 9 ? happy : neutral);
        }

        public void SkipIntroduction()
        {
            // A skip stops any flight where it is, leaving catBase mid-path. FinishTour then flies
            // the cat home from that point.
            if (Stage != EntryStage.Introduction || skipped) return;
            skipped = true;
            flying = false;
            skipHighlight.SetHighlighted(false);
            if (soundEffects) soundEffects.PlayButton();
            ShowLine("Команда «Пропуск вступительного ознакомления» выполнена. Вы можете приступать к рабочей смене немедленно!", happy);
        }

        private void ShowLine(string text, Texture2D emotion)
        {
            dialoguePanel.SetActive(true);
            reply.text = text;
            var panel = (RectTransform)dialoguePanel.transform;
            // The text is measured at 84% of the panel width (at least 100). The panel height is
            // (height + 8) / 0.48, with a minimum of 290: for example, 160 gives 350.
            var textHeight = reply.GetPreferredValues(text, Mathf.Max(100f, panel.rect.width * 0.84f), float.PositiveInfinity).y;
            panel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(290f, (textHeight + 8f) / 0.48f));
            // TMP must lay out the whole string with every character visible for characterCount to
            // be correct. Only then is the count hidden back to 0 so the reveal can start.
            reply.maxVisibleCharacters = int.MaxValue;
            reply.ForceMeshUpdate();
            totalLetters = reply.textInfo.characterCount;
            reply.maxVisibleCharacters = 0;
            letters = 0f;
            accelerated = false;
            SetEmotion(emotion);
            if (voice) voice.BeginLine();
        }

        private void RevealLetters()
        {
            if (!IsRevealing) return;
            var before = reply.maxVisibleCharacters;
            // The reveal runs at 38 characters per second, or 260 when sped up. At 60 fps the
            // normal rate is about 0.63 per frame, so a new character appears roughly every other
            // frame.
            letters += Time.deltaTime * (accelerated ? 260 : 38);
            reply.maxVisibleCharacters = Mathf.Min(totalLetters, (int)letters);
            if (voice)
            {
                // The voice receives the range of characters revealed this frame and is silenced
                // as soon as the line is complete.
                voice.Reveal(reply, before, reply.maxVisibleCharacters);
                if (!IsRevealing) voice.Silence();
            }
        }

        public bool OpenHint()
        {
            if (!CanOfferHint) return false;
            Stage = EntryStage.CompanionDialogue;
            hintVisit = clients.VisitNumber;
            hintShown = false;
            if (crosshair) crosshair.SetActive(false);
            player.SetModalView(true);
            player.ViewCamera.enabled = false;
            var focus = cat.position + Vector3.up * 0.17f;
            // The camera sits 0.72 units from a point just above the cat, on the line toward the
            // player's eye, so it looks at the cat from the player's side.
            tourCamera.transform.position = focus + (player.ViewCamera.transform.position - focus).normalized * 0.72f;
            tourCamera.transform.LookAt(focus);
            tourCamera.enabled = true;
            // The cat turns to face the camera at once, instead of easing as it does during the
            // tour.
            FaceDirection(tourCamera.transform.position - cat.position, true);
            nextLabel.gameObject.SetActive(true);
            ShowLine(HintOffer, neutral);
            return true;
        }

        public void ChooseHint()
        {
            // The hint can be chosen only once per opening, and only while the client is still at
            // the window. Its text comes from the client's definition for the current problem.
            if (Stage != EntryStage.CompanionDialogue || hintShown || !clients.ClientAtWindow) return;
            hintShown = true;
            hintHighlight.SetHighlighted(false);
            if (soundEffects) soundEffects.PlayButton();
            ShowLine(clients.Definition.Hint(clients.Problem), happy);
        }

        public void CloseHint()
        {
            if (Stage != EntryStage.CompanionDialogue) return;
            if (voice) voice.Silence();
            dialoguePanel.SetActive(false);
            skipHighlight.SetHighlighted(false);
            hintHighlight.SetHighlighted(false);
            // The cat snaps back to its scene rotation.
            cat.rotation = homeRotation;
            tourCamera.enabled = false;
            player.ViewCamera.enabled = true;
            Stage = EntryStage.Shift;
            // The view stays modal, with the crosshair hidden, if the shift has already ended
            // while the dialogue was open.
            player.SetModalView(clients.State == ClientState.GameOver || clients.State == ClientState.Complete);
            if (crosshair) crosshair.SetActive(!player.IsInModalView);
        }

        private void UpdateHint()
        {
            // The dialogue closes by itself if the client leaves or a different visit begins.
            if (!clients.ClientAtWindow || clients.VisitNumber != hintVisit)
            {
                CloseHint();
                return;
            }
            RevealLetters();
            var pointed = Pointed(tourCamera);
            skipHighlight.SetHighlighted(pointed == skipButton);
            hintHighlight.SetHighlighted(!hintShown && pointed == hintButton);

            // Until the player reports modal input as ready, the reveal and highlights keep
            // updating but keys and clicks are ignored.
            if (!player.ModalInputReady) return;
            if (Keyboard.current != null && (Keyboard.current.eKey.wasPressedThisFrame || Keyboard.current.escapeKey.wasPressedThisFrame))
            {
                CloseHint();
                return;
            }
            if (Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame)
            {
                if (pointed == skipButton)
                {
                    if (soundEffects) soundEffects.PlayButton();
                    CloseHint();
                }
                else if (pointed == hintButton)
                    ChooseHint();
            }
            else if (Keyboard.current != null && Keyboard.current.spaceKey.wasPressedThisFrame)
                Advance();
        }

        private void FloatCat()
        {
            // A bob of ±0.025 units at 2.1 rad/s, which is a period of about 3 s.
            cat.position = catBase + Vector3.up * (Mathf.Sin(Time.time * 2.1f) * 0.025f);
        }

        private void SetEmotion(Texture2D texture)
        {
            // The existing block is read first so that other overrides on the face survive.
            face.GetPropertyBlock(faceProperties);
            // The same texture is written under all three property names, so it shows whichever of
            // these maps the face shader samples. The property block changes this renderer only
            // and leaves the shared material as it is.
            faceProperties.SetTexture("_BaseColorMap", texture);
            faceProperties.SetTexture("_UnlitColorMap", texture);
            faceProperties.SetTexture("_EmissiveColorMap", texture);
            face.SetPropertyBlock(faceProperties);
        }

        private void FlyTo(Vector3 destination)
        {
            from = catBase;
            to = destination;
            flightTime = 0f;
            // The cat flies at 1.15 units per second with a minimum of 0.65 s. A 2.3-unit flight
            // takes 2 s; a 0.5-unit flight would take 0.43 s and is raised to 0.65 s.
            flightDuration = Mathf.Max(0.65f, Vector3.Distance(from, to) / 1.15f);
            flying = true;
        }

        private void SetMenuLamp(float power, float normalPower)
        {
            menuLamp.intensity = power;
            if (!menuLampLens) return;
            var block = new MaterialPropertyBlock();
            // The lens emission scales by the ratio of current to normal intensity. The Max keeps
            // a zero normal power from dividing by zero. A new block is made on each call, so it
            // replaces any earlier override.
            block.SetColor("_EmissiveColor", menuLampLens.sharedMaterial.GetColor("_EmissiveColor") * (power / Mathf.Max(0.001f, normalPower)));
            menuLampLens.SetPropertyBlock(block);
        }

        private void FaceDirection(Vector3 direction, bool immediate = false)
        {
            // The direction is flattened to the horizontal plane, so the cat only turns around the
            // vertical axis. Near-zero directions are ignored because LookRotation cannot use
            // them. The negated direction is used as the cat's forward.
            direction.y = 0f;
            if (direction.sqrMagnitude < 0.0001f) return;
            var target = Quaternion.LookRotation(-direction.normalized, Vector3.up);
            cat.rotation = immediate ? target : Quaternion.Slerp(cat.rotation, target, 1f - Mathf.Exp(-Time.deltaTime * 7f));
        }

        private IEnumerator FinishTour()
        {
            // Finishing keeps Update running the flight and camera tracking, and this coroutine
            // waits until the flight ends.
            Stage = EntryStage.Finishing;
            dialoguePanel.SetActive(false);
            skipHighlight.SetHighlighted(false);
            if (voice) voice.Silence();
            FlyTo(home);
            while (flying) yield return null;

            // In ReturningControl, Update does nothing, so the cat's pose is driven directly here.
            // The current pose is captured as the start because FloatCat no longer runs.
            Stage = EntryStage.ReturningControl;
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            var catPosition = cat.position;
            var catRotation = cat.rotation;
            var cameraRotation = tourCamera.transform.rotation;
            var settledView = Quaternion.LookRotation(home + Vector3.up * 0.22f - tourCamera.transform.position);
            var elapsed = 0f;
            while (elapsed < 0.4f)
            {
                elapsed += Time.deltaTime;
                var t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / 0.4f));
                // Over 0.4 s the cat lands exactly on home with no bob offset, and the camera
                // settles on the view of it.
                cat.position = Vector3.Lerp(catPosition, home, t);
                cat.rotation = Quaternion.Slerp(catRotation, homeRotation, t);
                tourCamera.transform.rotation = Quaternion.Slerp(cameraRotation, settledView, t);
                yield return null;
            }
            SetEmotion(neutral);
            if (bob) bob.enabled = true;
            player.ResumeFromCamera(tourCamera);
            tourCamera.enabled = false;
            gameHud.SetActive(true);
            visualHud.SetActive(true);
            Stage = EntryStage.Shift;
            // The shift logic starts 2.5 s after control returns. Stage is already Shift at this
            // point, so CanOfferHint depends only on the client and view checks.
            yield return new WaitForSeconds(2.50f);
            clients.StartShift();
        }

        private void Quit()
        {
            // This uses the same guard and Blackout stage as StartGame, so no further menu clicks
            // are handled.
            if (Stage != EntryStage.MainMenu) return;
            Stage = EntryStage.Blackout;
            startHighlight.SetHighlighted(false);
            quitHighlight.SetHighlighted(false);
            if (soundEffects) soundEffects.PlayButton();
            StartCoroutine(QuitAfterClick());
        }

        private IEnumerator QuitAfterClick()
        {
            // An unscaled wait, so a zero timeScale cannot stall the quit.
            yield return new WaitForSecondsRealtime(0.30f);
            Application.Quit();
        }
    }
}
