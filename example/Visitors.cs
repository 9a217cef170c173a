// The client assets of the shift, as the game's ClientDefinition assets would hold them: short
// placeholder lines in the game's language.
using IxriNo.Prototype.Clients;
using IxriNo.Prototype.Crafting;
using UnityEngine;

namespace IxriNo.Prototype.Example
{
    public static class Visitors
    {
        static readonly AudioClip[] Voice =
        {
            AudioClip.Create("Robot voice 1", 3528, 1, 44100, false), AudioClip.Create("Robot voice 2", 3528, 1, 44100, false)
        };

        /// <summary>The first client of every shift: the standard model with a jammed neck button.</summary>
        public static ClientDefinition First() => Define(null, null,
            "Кнопка залипла: нужна механическая кнопка. Пластик, сталь, пружина и медь.",
            "Замыкание: нужна силиконовая кнопка. Пластик, силикон, резина и медь.",
            Answer(QuestionTopics.Button, "Кнопка на шее искрит.", "Кнопка на шее не отжимается."),
            Answer(QuestionTopics.Water | QuestionTopics.Robot, "Робот попал под дождь.", "Робот сухой. Вода ни при чём."),
            Answer(QuestionTopics.Electricity, "Ток бьёт через кнопку.", "Питание в норме."));

        public static ClientDefinition Gardener() => Define("Садовник",
            "Я поливал цветы и себя. Теперь моя кнопка трещит и бьётся током.",
            "Пружина не возвращается: нужна механическая кнопка.",
            "Вода и ток: нужна силиконовая кнопка. Пластик, силикон, резина и медь.",
            Answer(QuestionTopics.Water, "Вода попала под кнопку.", "Вода тут ни при чём."),
            Answer(QuestionTopics.Button | QuestionTopics.Electricity, "Кнопка искрит от тока.", "Кнопка застряла внизу."));

        public static ClientDefinition Courier() => Define("Курьер",
            "Моя кнопка шага утонула в корпусе. Я хожу только по кругу.",
            "Кнопка застряла: нужна механическая кнопка. Пластик, сталь, пружина и медь.",
            "Замыкание: нужна силиконовая кнопка.",
            Answer(QuestionTopics.Button, "Кнопка горячая.", "Кнопка не пружинит."),
            Answer(QuestionTopics.Robot, "Робот искрит.", "Робот исправен, кроме кнопки."));

        static ClientDefinition Define(string model, string complaint, string jammedHint, string shortCircuitHint, params ClientAnswer[] answers)
        {
            var client = ScriptableObject.CreateInstance<ClientDefinition>();
            client.name = model ?? "Стандартный";
            if (model != null) Workshop.Set(client, "modelName", model);
            if (complaint != null) Workshop.Set(client, "complaint", complaint);
            Workshop.Set(client, "jammedHint", jammedHint);
            Workshop.Set(client, "shortCircuitHint", shortCircuitHint);
            Workshop.Set(client, "answers", answers);
            Workshop.Set(client, "voiceClips", Voice);
            return client;
        }

        static ClientAnswer Answer(QuestionTopics topics, string shortCircuit, string jammed) =>
            new ClientAnswer { topics = topics, shortCircuit = shortCircuit, jammed = jammed };
    }
}
