/*
 * Holds one client's texts, sprites, voice clips and correct repair buttons as an asset, and
 * answers lookups that pick text according to the current problem. Each lookup checks for
 * ShortCircuit and treats every other problem value as jammed. Reaction and Answer scan their
 * arrays for the first exact match and otherwise return a default.
 */
using System;
using IxriNo.Prototype.Crafting;
using UnityEngine;

namespace IxriNo.Prototype.Clients
{
    /// <summary>Полный текст ответа на тему, указанный в вопросе игрока.</summary>
    [Serializable]
    public sealed class ClientAnswer
    {
        /// <summary>
        /// Compared with == against the asked topics as a whole value, so each topics value needs
        /// its own entry.
        /// </summary>
        public QuestionTopics topics;
        [TextArea(2, 6)] public string shortCircuit;
        [TextArea(2, 6)] public string jammed;
    }

    /// <summary>Один клиент смены и конкретная неисправность из его пула.</summary>
    [Serializable]
    public sealed class ClientVisit
    {
        public ClientDefinition client;
        public ClientProblem problem;
    }

    /// <summary>Фиксированная реакция на конкретную кнопку, которую клиент уже получил.</summary>
    [Serializable]
    public sealed class ButtonReaction
    {
        /// <summary>
        /// Checked before the success and failure replies, so an entry here overrides them even for
        /// the correct button.
        /// </summary>
        public WorkshopItem button;
        [TextArea(1, 5)] public string shortCircuit;
        [TextArea(1, 5)] public string jammed;
    }

    /// <summary>Вся роль на клиенте живёт в данных, так что новых клиентов создают ассетами.</summary>
    [CreateAssetMenu(menuName = "IxriNo/Client Definition")]
    public sealed class ClientDefinition : ScriptableObject
    {
        [SerializeField] private string modelName = "Стандартный";
        [SerializeField, TextArea(2, 6)] private string greeting = "Здравствуйте. Я робот модели «Стандартный». Мне нужна помощь специалиста по кнопкам.";
        [SerializeField, TextArea(2, 6)] private string complaint = "Раньше одного нажатия хватало, чтобы моя шея вернулась на место. Теперь я смотрю на мир свысока и никак не могу опустить голову.";
        [SerializeField] private ClientAnswer[] answers = Array.Empty<ClientAnswer>();
        [SerializeField] private AudioClip[] voiceClips = Array.Empty<AudioClip>();
        /// <summary>
        /// By default a membrane button fixes a short circuit and a mechanical one fixes a jam.
        /// </summary>
        [SerializeField] private WorkshopItem shortCircuitRepair = WorkshopItem.Membrane;
        [SerializeField] private WorkshopItem jammedRepair = WorkshopItem.Mechanical;
        [SerializeField] private Sprite neutralSprite;
        [SerializeField] private Sprite repairedSprite;
        [SerializeField] private Sprite angrySprite;
        [SerializeField, TextArea(2, 6)] private string shortCircuitHint;
        [SerializeField, TextArea(2, 6)] private string jammedHint;
        [SerializeField, TextArea(1, 4)] private string successReply = "Благодарю";
        [SerializeField, TextArea(1, 4)] private string failureReply = "Вне оговоренный бюджет!";
        [SerializeField] private ButtonReaction[] reactions = Array.Empty<ButtonReaction>();

        public string ModelName => modelName;
        public string Greeting => greeting;
        public string Complaint => complaint;
        public Sprite NeutralSprite => neutralSprite;
        public Sprite RepairedSprite => repairedSprite;
        public Sprite AngrySprite => angrySprite;
        public AudioClip[] VoiceClips => voiceClips;
        public string SuccessReply => successReply;
        public string FailureReply => failureReply;
        /// <summary>Кнопка, которая чинит текущую неисправность.</summary>
        public WorkshopItem RequiredButton(ClientProblem problem) => problem == ClientProblem.ShortCircuit ? shortCircuitRepair : jammedRepair;
        /// <summary>
        /// Returns whatever the matching hint field holds, which may be null or empty if it was
        /// never filled in.
        /// </summary>
        public string Hint(ClientProblem problem) => problem == ClientProblem.ShortCircuit ? shortCircuitHint : jammedHint;

        public string Reaction(WorkshopItem button, ClientProblem problem)
        {
            // The first matching entry wins, and later entries for the same button are never read.
            foreach (var reaction in reactions)
            {
                if (reaction.button == button)
                {
                    // The entry's text is returned as it is, even when empty.
                    return problem == ClientProblem.ShortCircuit ? reaction.shortCircuit : reaction.jammed;
                }
            }
            // With the defaults, a short-circuit client handed the membrane button with no
            // reaction entry gets successReply, and any other button gets failureReply.
            return button == RequiredButton(problem) ? successReply : failureReply;
        }

        public string Answer(QuestionTopics topics, ClientProblem problem)
        {
            foreach (var answer in answers)
            {
                if (answer.topics == topics)
                {
                    return problem == ClientProblem.ShortCircuit ? answer.shortCircuit : answer.jammed;
                }
            }
            // Fallback for topics that have no entry, whatever the problem.
            return "Не понимаю";
        }
    }
}
