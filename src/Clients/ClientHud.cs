/*
 * Draws the client conversation from ClientSession state. Refresh pulls that state into the
 * panels, buttons and labels. BeginReply starts a typewriter reveal that LateUpdate advances after
 * an optional delay, feeding each new range of letters to the voice and calling
 * session.ReplyFinished when the last letter shows. LateUpdate also fades the attack flash, blinks
 * the question prompt's cursor and pins key labels over the 3D dialogue buttons. Reveal timing
 * uses unscaled time, so it keeps running when the time scale is zero.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxriNo.Prototype.Clients
{
    /// <summary>Экранные слои: диалог клиента, плашки рук и окно целостности стекла.</summary>
    public sealed class ClientHud : MonoBehaviour
    {
        [SerializeField] private ClientSession session;
        /// <summary>
        /// Letters per second. AccelerateReply switches to the faster rate, so 160 letters take 5
        /// seconds normally and 0.8 seconds when accelerated.
        /// </summary>
        [SerializeField, Min(1f)] private float lettersPerSecond = 32f;
        [SerializeField, Min(1f)] private float acceleratedLettersPerSecond = 200f;
        [SerializeField] private DialogueVoice voice;
        [SerializeField] private Camera dialogueCamera;
        [SerializeField] private RectTransform canvasRect;
        [SerializeField] private GameObject dialogueElements;
        [SerializeField] private RectTransform replyPanel;
        [SerializeField] private TMP_Text replyLabel;
        [SerializeField] private TMP_Text questionLabel;
        [SerializeField] private TMP_Text statusLabel;
        [SerializeField] private TMP_Text inventoryLabel;
        [SerializeField] private TMP_Text integrityLabel;
        [SerializeField] private TMP_Text hintLabel;
        [SerializeField] private TMP_Text continueHint;
        [SerializeField] private Button closeButton;
        [SerializeField] private Button restartButton;
        [SerializeField] private Image attackFlash;
        [SerializeField] private ClientDialogueButton[] keys;
        [SerializeField] private RectTransform[] keyLabels;
        private float flashRemaining;
        /// <summary>
        /// Seconds left before a started reply becomes visible and begins revealing.
        /// </summary>
        private float replyDelay;
        /// <summary>
        /// Fractional letter counter; the label shows its floor.
        /// </summary>
        private float revealedLetters;
        /// <summary>
        /// Number of letters from the text layout, measured in Refresh once the panel is active.
        /// </summary>
        private int letterCount;
        private bool accelerated;
        private bool hasReply;
        private bool needsTextLayout;
        private bool cursorVisible;
        public bool IsPresenting { get; private set; }
        public bool IsRevealing => IsPresenting && replyDelay <= 0f;
        public bool IsReplyVisible => hasReply && replyDelay <= 0f;
        public int VisibleLetters => replyLabel.maxVisibleCharacters;

        private void OnEnable()
        {
            // Paired with the removals in OnDisable, so each enable adds the listeners only once.
            closeButton.onClick.AddListener(session.CloseDialogue);
            restartButton.onClick.AddListener(session.RestartShift);
        }

        private void OnDisable()
        {
            SilenceVoice();
            closeButton.onClick.RemoveListener(session.CloseDialogue);
            restartButton.onClick.RemoveListener(session.RestartShift);
        }

        public void ClearReply()
        {
            SilenceVoice();
            // Resetting IsPresenting stops LateUpdate from revealing the old line and calling
            // ReplyFinished for it.
            IsPresenting = accelerated = hasReply = false;
            replyDelay = revealedLetters = 0f;
            letterCount = 0;
            replyLabel.text = string.Empty;
            replyLabel.maxVisibleCharacters = 0;
        }
        public void BeginReply(string text, float delay)
        {
            if (voice) voice.BeginLine();
            replyLabel.text = DisplaySymbols(text);
            replyLabel.maxVisibleCharacters = 0;
            revealedLetters = 0f;
            accelerated = false;
            replyDelay = delay;
            hasReply = IsPresenting = true;
            // The letter count can only be read after TMP lays out the text on an active panel, so
            // Refresh measures it later.
            needsTextLayout = true;
            ResizeReply();
        }
        public void ShowImmediateReply(string text)
        {
            SilenceVoice();
            replyLabel.text = DisplaySymbols(text);
            // Every letter shows at once, and since IsPresenting is false, no reveal runs and
            // ReplyFinished is not called for this text.
            replyLabel.maxVisibleCharacters = int.MaxValue;
            hasReply = true;
            IsPresenting = false;
            replyDelay = 0f;
            ResizeReply();
        }
        public void AccelerateReply()
        {
            if (IsRevealing)
            {
                accelerated = true;
            }
        }
        public void SetVoice(AudioClip[] clips) { if (voice) voice.SetVoice(clips); }
        public void SilenceVoice() { if (voice) voice.Silence(); }

        /// <summary>
        /// Replaces two symbol glyphs with a delta and an upside-down delta drawn with TMP's rotate
        /// tag.
        /// </summary>
        private static string DisplaySymbols(string text) => text
            .Replace("🜂", "∆")
            .Replace("🜄", "<rotate=180>∆</rotate>");

        private void ResizeReply()
        {
            // Text wraps at 84% of the panel width, never below 100 units.
            var width = Mathf.Max(100f, replyPanel.rect.width * 0.84f);
            var preferred = replyLabel.GetPreferredValues(replyLabel.text, width, float.PositiveInfinity).y;
            var endsConversation = session.State == ClientState.Complete || session.State == ClientState.GameOver;
            // The text fills 48% of the panel height, with a 250-unit minimum: a preferred height
            // of 112 gives (112 + 8) / 0.48 = 250, and 200 gives about 433. Complete and GameOver,
            // the states in which Refresh shows the restart button, add 52 units.
            replyPanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(250f, (preferred + 8f) / 0.48f) + (endsConversation ? 52f : 0f));
        }

        public void Refresh(ClientSession current)
        {
            dialogueElements.SetActive(current.IsDialogueOpen);
            closeButton.gameObject.SetActive(current.IsDialogueOpen);
            continueHint.gameObject.SetActive(current.NeedsAdvance);
            var finished = current.State == ClientState.Complete || current.State == ClientState.GameOver;
            restartButton.gameObject.SetActive(finished);
            var visible = current.IsDialogueOpen || current.State == ClientState.Angry || current.State == ClientState.Helped
                || current.State == ClientState.Leaving || finished;
            // The reply panel appears only after the reply delay has run out.
            replyPanel.gameObject.SetActive(visible && IsReplyVisible);
            ResizeReply();
            // ForceMeshUpdate brings textInfo up to date, so characterCount gives the number of
            // letters to reveal.
            if (replyPanel.gameObject.activeInHierarchy && needsTextLayout)
            {
                replyLabel.ForceMeshUpdate();
                letterCount = replyLabel.textInfo.characterCount;
                needsTextLayout = false;
            }
            RefreshQuestion();
            inventoryLabel.text = current.HeldItem == null ? "В руках: ничего" : "В руках: " + current.HeldItem.DisplayName;
            integrityLabel.text = "Стекло: " + current.Integrity + " / 2";
            // The hint and status panels are always hidden here.
            hintLabel.gameObject.SetActive(false);
            statusLabel.transform.parent.gameObject.SetActive(false);
        }

        private void RefreshQuestion()
        {
            // The question line stays blank while a reply is being revealed.
            if (IsPresenting)
            {
                questionLabel.text = string.Empty;
                return;
            }
            var question = session.QuestionDisplay;
            // An empty question shows a prompt with a blinking bar, but only when the session
            // accepts a question.
            questionLabel.text = string.IsNullOrEmpty(question) && session.CanAsk
                ? "Введите вопрос" + (cursorVisible ? " |" : string.Empty)
                : question;
        }

        public void FlashAttack() => flashRemaining = 0.4f;

        private void LateUpdate()
        {
            if (flashRemaining > 0f)
            {
                flashRemaining = Mathf.Max(0f, flashRemaining - Time.deltaTime);
                // Alpha is min(0.48, remaining × 2.2). It holds at 0.48 until about 0.22 seconds
                // remain and then fades linearly; 0.1 seconds left gives 0.22, and it ends at 0.
                attackFlash.color = new Color(0.8f, 0.015f, 0.01f, Mathf.Min(0.48f, flashRemaining * 2.2f));
            }

            var watchingResult = session.State == ClientState.Helped || session.State == ClientState.Angry
                || session.State == ClientState.Leaving;
            // Outside the dialogue and the result states the reveal pauses, and only the flash
            // keeps running.
            if (!session.IsDialogueOpen && !watchingResult)
            {
                return;
            }

            if (IsPresenting)
            {
                if (replyDelay > 0f)
                {
                    replyDelay = Mathf.Max(0f, replyDelay - Time.unscaledDeltaTime);
                    // Max clamps the delay to exactly zero, so this runs once, making the panel
                    // visible and measuring the letters.
                    if (replyDelay == 0f) Refresh(session);
                }
                else
                {
                    var previousLetters = replyLabel.maxVisibleCharacters;
                    revealedLetters += Time.unscaledDeltaTime * (accelerated ? acceleratedLettersPerSecond : lettersPerSecond);
                    // Capped at letterCount so the end test below fires; an empty text finishes on
                    // the first frame.
                    replyLabel.maxVisibleCharacters = Mathf.Min(letterCount, Mathf.FloorToInt(revealedLetters));
                    if (voice) voice.Reveal(replyLabel, previousLetters, replyLabel.maxVisibleCharacters);
                    if (replyLabel.maxVisibleCharacters >= letterCount)
                    {
                        SilenceVoice();
                        IsPresenting = false;
                        // The session is told only when a reveal completes, not when a reply is
                        // cleared or shown immediately.
                        session.ReplyFinished();
                    }
                }
            }

            // The reveal continues while a result is being watched, but the cursor and key labels
            // update only while the dialogue is open.
            if (!session.IsDialogueOpen)
            {
                return;
            }

            // Toggles every half second of unscaled time, and the prompt is rebuilt only when it
            // changes.
            var nextCursorVisible = (int)(Time.unscaledTime * 2f) % 2 == 0;
            if (nextCursorVisible != cursorVisible)
            {
                cursorVisible = nextCursorVisible;
                RefreshQuestion();
            }

            for (int i = 0; i < keys.Length; i++)
            {
                if (keys[i] && i < keyLabels.Length && keyLabels[i])
                {
                    // Uses the moving part, so the label follows the key as it is pressed, lifted
                    // 0.012 units above it.
                    var world = keys[i].MovingPart.position + Vector3.up * 0.012f;
                    var screen = dialogueCamera.WorldToScreenPoint(world);
                    // A null camera argument suits a screen-space overlay canvas.
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, screen, null, out var local);
                    keyLabels[i].anchoredPosition = local;
                }
            }
        }
    }
}
