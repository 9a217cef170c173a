/*
 * Runs one shift of client visits at the service window. It builds a visit order, takes each visit
 * through arrival, dialogue, delivery and departure, and ends the shift when no visits remain or
 * the glass breaks. State changes go through SetState, which resets the timer that Update uses to
 * move Angry and Helped clients on and to start the next visit after a delay. The actor's Arrived
 * and Departed events move a client from Arriving to Waiting and finish Leaving. While the
 * dialogue is open, Update also reads keyboard and mouse and raycasts through the dialogue camera
 * to hover and press dialogue buttons or hand over the held item.
 */
using System;
using System.Collections.Generic;
using IxriNo.Prototype.Delivery;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace IxriNo.Prototype.Clients
{
    public sealed class ClientSession : MonoBehaviour
    {
        /// <summary>
        /// Client of the first visit of every shift, always paired with the Jammed problem;
        /// Definition also falls back to it when no visit is active.
        /// </summary>
        [SerializeField] private ClientDefinition definition;
        /// <summary>
        /// Further visits. StartShift drops entries that are null or have no client and shuffles
        /// the rest behind the first visit.
        /// </summary>
        [SerializeField] private ClientVisit[] remainingVisits = Array.Empty<ClientVisit>();
        /// <summary>
        /// Seconds spent in BetweenClients before Update begins the next visit.
        /// </summary>
        [SerializeField, Min(0f)] private float nextClientDelay = 2.5f;
        /// <summary>
        /// Order of the current shift, rebuilt by StartShift and indexed by visitIndex.
        /// </summary>
        private readonly List<ClientVisit> visitOrder = new();
        [SerializeField] private bool autoStartVisit = true;
        /// <summary>
        /// Maximum distance from the player to givePoint for CanUseGivePoint.
        /// </summary>
        [SerializeField, Min(.1f)] private float useDistance = 1.8f;
        /// <summary>
        /// Delay handed to the HUD before the opening complaint is shown.
        /// </summary>
        [SerializeField, Min(0)] private float initialReplyDelay = .55f;
        [SerializeField] private CreditWallet wallet;
        [SerializeField] private ProblemSelection problemSelection;
        [SerializeField] private FirstPersonController player;
        [SerializeField] private Camera dialogueCamera;
        [SerializeField] private Transform givePoint;
        [SerializeField] private ClientActor actor;
        [SerializeField] private ClientWindow clientWindow;
        [SerializeField] private ClientHud hud;
        [SerializeField] private WorkshopAudio soundEffects;
        [SerializeField] private GameObject crosshair;
        [SerializeField] private RepairItem[] repairItems;
        private readonly QuestionComposer composer = new();
        /// <summary>
        /// Reused buffer for dialogue raycasts; when it fills up, RaycastDialogue falls back to an
        /// allocating query.
        /// </summary>
        private readonly RaycastHit[] dialogueHits = new RaycastHit[32];
        private readonly List<RaycastResult> uiHits = new();
        /// <summary>
        /// Cached pointer data for UI raycasts, recreated only when the current EventSystem differs
        /// from pointerEvents.
        /// </summary>
        private PointerEventData pointerData;
        private EventSystem pointerEvents;
        private ClientDialogueButton hovered;
        /// <summary>
        /// Seconds since the last SetState; the timed branches of Update measure this.
        /// </summary>
        private float stateTime;
        /// <summary>
        /// 0 before the first talk, 1 while the complaint plays, 2 once ReplyFinished ran. Asking
        /// and delivery need stage 2, and BeginVisit resets it to 0.
        /// </summary>
        private int dialogueStage;
        private string reply;
        /// <summary>
        /// Last sent question with its question mark; typing a new key clears it so QuestionDisplay
        /// switches back to the composed keys.
        /// </summary>
        private string lastQuestion;

        public ClientState State { get; private set; }
        public ClientProblem Problem { get; private set; }
        public ClientDefinition Definition => activeDefinition != null ? activeDefinition : definition;
        public int VisitNumber => visitIndex + 1;
        public int VisitCount => visitOrder.Count;
        private ClientDefinition activeDefinition;
        private int visitIndex;
        public RepairItem HeldItem { get; private set; }
        public bool IsDialogueOpen { get; private set; }
        /// <summary>
        /// False until the first BeginVisit, so Update does nothing before a shift exists.
        /// </summary>
        private bool shiftRunning;
        /// <summary>
        /// Set by OnDeparted when the actor finishes leaving; if the HUD is still presenting,
        /// Update completes the departure later.
        /// </summary>
        private bool departureFinished;
        /// <summary>
        /// Questions are allowed only at stage 2, with the dialogue open, no reply being presented
        /// and the client waiting at the window.
        /// </summary>
        public bool CanAsk => IsDialogueOpen && dialogueStage >= 2 && !hud.IsPresenting && ClientAtWindow;
        public bool ClientAtWindow => State == ClientState.Waiting;
        /// <summary>
        /// Carrying is blocked during dialogue and in the Helped, Angry, GameOver and Complete
        /// states.
        /// </summary>
        public bool CanCarry => !IsDialogueOpen && (State == ClientState.Arriving || State == ClientState.Leaving || State == ClientState.BetweenClients || ClientAtWindow);
        /// <summary>
        /// The player must be within useDistance of givePoint and on the side with the larger z.
        /// </summary>
        public bool CanUseGivePoint => ClientAtWindow && Vector3.Distance(player.transform.position, givePoint.position) <= useDistance
            && player.transform.position.z > givePoint.position.z;
        /// <summary>
        /// While the client waits, the hint offers delivery only once the order has been heard
        /// (stage 2) and an item is held; otherwise it offers to talk.
        /// </summary>
        public string GiveHint => State == ClientState.Arriving ? "Дождись, пока клиент подойдёт к окну"
            : ClientAtWindow ? (HeldItem != null && dialogueStage >= 2 ? "E — передать: " + HeldItem.DisplayName : "E — поговорить с клиентом")
            : "Обслуживание этого клиента завершено";
        public string EnteredText => composer.DisplayText;
        public string CurrentReply => reply;
        public int Integrity => clientWindow.Integrity;

        /// <summary>
        /// Subscribing here, before Start runs, lets the first arrival started by StartShift reach
        /// OnArrived.
        /// </summary>
        void OnEnable()
        {
            actor.Arrived += OnArrived;
            actor.Departed += OnDeparted;
        }

        void Start()
        {
            // With autoStartVisit off, the actor stays hidden until StartShift or RestartShift is
            // called.
            if (autoStartVisit) StartShift();
            else actor.HideUntilShift();
        }

        void OnDisable()
        {
            // Mirrors CloseDialogue but checks each reference for null, since this also runs while
            // the scene is torn down.
            if (actor != null)
            {
                actor.Arrived -= OnArrived;
                actor.Departed -= OnDeparted;
            }
            // Only an open dialogue switched cameras and hid the crosshair, so with it closed
            // there is nothing more to restore.
            if (!IsDialogueOpen) return;
            IsDialogueOpen = false;
            if (hovered != null) hovered.SetHover(false);
            hovered = null;
            if (dialogueCamera != null) dialogueCamera.enabled = false;
            if (player != null)
            {
                if (player.ViewCamera != null) player.ViewCamera.enabled = true;
                player.SetModalView(false);
            }
            if (crosshair != null) crosshair.SetActive(true);
        }

        public void RestartShift() => StartShift();

        /// <summary>Сброс смены со сводным порядком: специальный эпизод первым, затем
        /// остальные в случайном порядке (каждая роль по одному разу).</summary>
        public void StartShift()
        {
            // A held item from the previous shift is destroyed before the new order is built.
            ClearHeldItem();
            visitOrder.Clear();
            visitOrder.Add(new ClientVisit { client = definition, problem = ClientProblem.Jammed });
            foreach (var visit in remainingVisits)
                if (visit != null && visit.client) visitOrder.Add(visit);
            // Порядок остальных — каждый сеанс свой (специальный всегда первый).
            for (int i = visitOrder.Count - 1; i > 1; i--)
            {
                // Fisher–Yates over indices 1..Count-1 only. Range's upper bound is exclusive, so
                // j falls in [1, i] and index 0 never moves. With four visits, i=3 picks j from
                // 1–3, then i=2 picks from 1–2; i=1 could only swap with itself, hence the loop
                // stops at i > 1.
                int j = UnityEngine.Random.Range(1, i + 1);
                var temp = visitOrder[i];
                visitOrder[i] = visitOrder[j];
                visitOrder[j] = temp;
            }
            visitIndex = 0;
            // Only the shift start resets the glass; later visits pass false, so window damage
            // carries over between clients.
            BeginVisit(visitOrder[0], true);
        }

        private void ClearHeldItem()
        {
            if (HeldItem) Destroy(HeldItem.gameObject);
            HeldItem = null;
        }

        private void BeginVisit(ClientVisit visit, bool resetGlass)
        {
            // Marks the shift as active and clears any pending departure from the previous visit.
            shiftRunning = true;
            departureFinished = false;
            // Closing first restores the player camera before the new client's state is set up.
            if (IsDialogueOpen) CloseDialogue();
            activeDefinition = visit.client;
            Problem = visit.problem;
            foreach (var item in repairItems)
                if (item) item.gameObject.SetActive(false);
            dialogueStage = 0;
            composer.Clear();
            lastQuestion = string.Empty;
            reply = string.Empty;
            hud.ClearReply();
            hud.SetVoice(Definition.VoiceClips);
            // Damage persists from earlier clients unless resetGlass is true.
            if (resetGlass) clientWindow.ResetWindow();
            SetState(ClientState.Arriving);
            actor.BeginArrival(Definition);
            // Only a fresh shift clears modal view and shows the crosshair, which GameOver or
            // Complete may have left set.
            if (resetGlass)
            {
                player.SetModalView(false);
                crosshair.SetActive(true);
            }
            hud.Refresh(this);
        }

        /// <summary>Сначала разговор с клиентом, затем, когда заказ выслушан и деталь
        /// в руках, — её передача.</summary>
        public bool UseGivePoint()
        {
            // Holding an item after the order was heard means delivery. With no item or a stage
            // below 2, the dialogue opens instead.
            if (!CanUseGivePoint) return false;
            if (HeldItem != null && dialogueStage >= 2) return DeliverHeldItem();
            OpenDialogue();
            return true;
        }

        private void OpenDialogue()
        {
            if (IsDialogueOpen) return;
            IsDialogueOpen = true;
            player.SetModalView(true);
            player.ViewCamera.enabled = false;
            dialogueCamera.enabled = true;
            crosshair.SetActive(false);
            // The complaint plays only on the first opening of a visit; reopening keeps the
            // current stage and reply.
            if (dialogueStage == 0)
            {
                dialogueStage = 1;
                reply = Definition.Complaint;
                hud.BeginReply(reply, initialReplyDelay);
            }
            EventSystem.current?.SetSelectedGameObject(null);
            hud.Refresh(this);
        }

        public void CloseDialogue()
        {
            IsDialogueOpen = false;
            hud.SilenceVoice();
            if (hovered != null) hovered.SetHover(false);
            hovered = null;
            dialogueCamera.enabled = false;
            player.ViewCamera.enabled = true;
            crosshair.SetActive(true);
            player.SetModalView(false);
            hud.Refresh(this);
        }

        public void AdvanceDialogue()
        {
            // Space only speeds up a reply that is still revealing; otherwise it does nothing.
            if (IsDialogueOpen && hud.IsRevealing)
            {
                hud.AccelerateReply();
                if (soundEffects) soundEffects.PlayUI();
            }
        }

        public void ReplyFinished()
        {
            // Stage 2 unlocks asking through CanAsk and delivery through UseGivePoint.
            dialogueStage = 2;
            hud.Refresh(this);
        }

        public bool NeedsAdvance => IsDialogueOpen && hud.IsRevealing;

        public string ModelName => Definition.ModelName;

        /// <summary>What the screen shows as the phrase being assembled: the key
        /// sequence while composing, otherwise the last question asked.</summary>
        public string QuestionDisplay
        {
            get
            {
                // Typed keys take priority. After a question is sent the composer is empty, so the
                // sent question shows instead.
                if (composer.Count > 0) return composer.DisplayText;
                return string.IsNullOrEmpty(lastQuestion) ? string.Empty : lastQuestion;
            }
        }

        /// <summary>Forwards one key press while the dialogue is open. The question
        /// key sends the composed phrase and starts the client's answer.</summary>
        public bool TryKey(DialogueKey key)
        {
            // Returns false with no change when asking is not allowed or the composer rejects the
            // key.
            if (!CanAsk) return false;
            if (!composer.TryAppend(key)) return false;
            if (key == DialogueKey.Question)
            {
                // The question mark is added here. The answer is computed from the composed topics
                // and this visit's Problem before Clear, which empties the composer.
                lastQuestion = composer.DisplayText + "?";
                reply = Definition.Answer(composer.Topics, Problem);
                composer.Clear();
                hud.BeginReply(reply, 0f);
            }
            else
            {
                lastQuestion = string.Empty;
            }
            hud.Refresh(this);
            return true;
        }

        /// <summary>Hand a crafted button to the player.</summary>
        public bool Carry(RepairItem item)
        {
            // Only one item can be held at a time, and only a crafted one.
            if (!CanCarry || HeldItem || !item || !item.IsCrafted) return false;
            HeldItem = item;
            item.PlaceInHand(player.ViewCamera);
            hud.Refresh(this);
            return true;
        }

        void LateUpdate()
        {
            // The held item is hidden while the player is in modal view and shown again
            // afterwards.
            if (HeldItem) HeldItem.gameObject.SetActive(!player.IsInModalView);
        }

        private bool DeliverHeldItem()
        {
            // Repeats the UseGivePoint checks because Update can also call this directly from a
            // click on the give point.
            if (!CanUseGivePoint || HeldItem == null || dialogueStage < 2) return false;
            // Correct means crafted and of the kind the definition requires for this Problem. The
            // reaction text is read before the item is destroyed.
            bool correct = HeldItem.IsCrafted && HeldItem.CraftedKind == Definition.RequiredButton(Problem);
            string response = Definition.Reaction(HeldItem.CraftedKind, Problem);
            Destroy(HeldItem.gameObject);
            HeldItem = null;
            if (IsDialogueOpen) CloseDialogue();
            if (correct)
            {
                if (wallet) wallet.RewardService();
                actor.SetRepaired(Definition);
                reply = response;
                SetState(ClientState.Helped);
                hud.BeginReply(reply, 0f);
            }
            else
            {
                actor.SetAngry(Definition);
                reply = response;
                SetState(ClientState.Angry);
                hud.BeginReply(reply, 0f);
                // A wrong item also damages the window. The glass is reset only at shift start
                // with Integrity 2, so the second wrong delivery in a shift breaks it, and
                // AttackWindow replaces Angry with GameOver.
                AttackWindow();
            }
            hud.Refresh(this);
            return true;
        }

        void Update()
        {
            // Nothing advances before the first visit begins.
            if (!shiftRunning) return;
            stateTime += Time.deltaTime;
            if (State == ClientState.Angry)
            {
                // Angry clients leave after 0.6 s without waiting for the HUD.
                if (stateTime >= .6f)
                {
                    SetState(ClientState.Leaving);
                    actor.BeginDeparture();
                    hud.Refresh(this);
                }
            }
            else if (State == ClientState.Helped && stateTime > 2.2f && !(hud.IsPresenting && hud.isActiveAndEnabled))
            {
                // Reached after more than 2.2 s in Helped, once the HUD is not presenting; an
                // inactive HUD does not hold the client.
                SetState(ClientState.Leaving);
                actor.BeginDeparture();
                hud.Refresh(this);
            }
            else if (State == ClientState.Leaving && departureFinished
                && !(hud.IsPresenting && hud.isActiveAndEnabled))
            {
                // Finishes a departure that OnDeparted postponed because the HUD was presenting.
                CompleteDeparture();
            }
            else if (State == ClientState.BetweenClients && stateTime >= nextClientDelay)
            {
                // CompleteDeparture enters BetweenClients only when another visit exists, so the
                // incremented index stays in range.
                visitIndex++;
                BeginVisit(visitOrder[visitIndex], false);
            }
            if (!IsDialogueOpen)
                return;
            // Escape or E closes the dialogue only when the player reports modal input ready; the
            // return skips hover and clicks for this frame.
            if (Keyboard.current != null && player.ModalInputReady && (Keyboard.current.escapeKey.wasPressedThisFrame || Keyboard.current.eKey.wasPressedThisFrame)) { CloseDialogue(); return; }
            if (Keyboard.current != null && Keyboard.current.spaceKey.wasPressedThisFrame) AdvanceDialogue();
            // A pointer over a graphic UI element blocks both the world raycast and clicks.
            bool overUI = Mouse.current != null && PointerOverUI(Mouse.current.position.ReadValue());
            ClientDialogueButton button = null;
            RaycastHit closest = default;
            bool hasTarget = !overUI && Mouse.current != null && RaycastDialogue(Mouse.current.position.ReadValue(), out closest);
            // Buttons are looked up only while asking is allowed, so hover and presses stay off
            // before stage 2 and while a reply is presented.
            if (hasTarget && CanAsk) button = closest.collider.GetComponentInParent<ClientDialogueButton>();
            // Hover changes only when the target changes, switching the old button off before
            // lighting the new one.
            if (button != hovered)
            {
                if (hovered != null) hovered.SetHover(false);
                hovered = button;
                if (hovered != null) hovered.SetHover(true);
            }
            if (Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame && !overUI)
            {
                if (button != null)
                {
                    button.TryPress();
                }
                else if (hasTarget && closest.collider.GetComponent<ClientGivePoint>() != null && HeldItem != null)
                {
                    // A click on the give point while holding an item delivers from inside the
                    // dialogue; DeliverHeldItem checks the stage again.
                    DeliverHeldItem();
                }
            }
        }

        private bool PointerOverUI(Vector2 position)
        {
            EventSystem current = EventSystem.current;
            if (current == null) return false;
            // Reuses the pointer data unless the EventSystem changed, and Reset clears the
            // previous query.
            if (pointerData == null || pointerEvents != current)
            {
                pointerEvents = current;
                pointerData = new PointerEventData(current);
            }
            pointerData.Reset();
            pointerData.position = position;
            uiHits.Clear();
            current.RaycastAll(pointerData, uiHits);
            // Only hits from a GraphicRaycaster count, so objects found by physics raycasters do
            // not block the world raycast.
            foreach (var candidate in uiHits)
                if (candidate.module is GraphicRaycaster) return true;
            return false;
        }

        private bool RaycastDialogue(Vector2 position, out RaycastHit closest)
        {
            // Casts up to 4 units from the dialogue camera and ignores triggers.
            Ray ray = dialogueCamera.ScreenPointToRay(position);
            int count = Physics.RaycastNonAlloc(ray, dialogueHits, 4f, Physics.DefaultRaycastLayers,
                QueryTriggerInteraction.Ignore);
            // A full buffer may have dropped hits, so the query is repeated with RaycastAll and
            // count comes from its length.
            RaycastHit[] hits = count == dialogueHits.Length ? Physics.RaycastAll(ray, 4f,
                Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore) : dialogueHits;
            if (!ReferenceEquals(hits, dialogueHits)) count = hits.Length;
            closest = default;
            float closestDistance = float.PositiveInfinity;
            for (int i = 0; i < count; i++)
            {
                // Keeps the nearest hit that is not part of the player. Returns false when nothing
                // was hit or every hit belonged to the player.
                if (hits[i].collider.transform.IsChildOf(player.transform)
                    || hits[i].distance >= closestDistance) continue;
                closest = hits[i];
                closestDistance = hits[i].distance;
            }
            return closestDistance < float.PositiveInfinity;
        }

        private void AttackWindow()
        {
            actor.Attack();
            clientWindow.TakeHit();
            hud.FlashAttack();
            // Breaking the glass ends the shift: the dialogue closes, the view stays modal, the
            // crosshair hides and a final reply shows at once.
            if (clientWindow.Integrity == 0)
            {
                if (IsDialogueOpen) CloseDialogue();
                SetState(ClientState.GameOver);
                player.SetModalView(true);
                crosshair.SetActive(false);
                reply = "Стекло разбито. Смена окончена.";
                hud.ShowImmediateReply(reply);
            }
            hud.Refresh(this);
        }

        private void OnArrived()
        {
            // Arrival events outside Arriving are ignored.
            if (State != ClientState.Arriving) return;
            SetState(ClientState.Waiting);
            hud.Refresh(this);
        }

        private void OnDeparted()
        {
            if (State != ClientState.Leaving) return;
            departureFinished = true;
            // While the HUD is presenting, Update finishes the departure later through
            // departureFinished.
            if (hud.IsPresenting) return;
            CompleteDeparture();
        }

        private void CompleteDeparture()
        {
            // With three visits, indices 0 and 1 lead to BetweenClients, and index 2 ends the
            // shift as Complete.
            if (visitIndex + 1 < visitOrder.Count)
            {
                SetState(ClientState.BetweenClients);
                hud.ClearReply();
            }
            else
            {
                SetState(ClientState.Complete);
                player.SetModalView(true);
                crosshair.SetActive(false);
                reply = "Смена окончена. Клиентов больше нет.";
                hud.ShowImmediateReply(reply);
            }
            hud.Refresh(this);
        }

        private void SetState(ClientState state)
        {
            State = state;
            // Every state change restarts the timer that the timed branches of Update measure.
            stateTime = 0f;
        }
    }
}
