/*
 * Builds a player's question from dialogue keys as at most two distinct nouns joined by And, and
 * exposes it both as Russian text and as a topic bitmask. Question only reports readiness and
 * never adds a token.
 */
using System.Collections.Generic;

namespace IxriNo.Prototype.Clients
{
    /// <summary>Bounded sequence of up to three tokens: nouns with optional single And separators.</summary>
    public sealed class QuestionComposer
    {
        private readonly List<DialogueKey> tokens = new(3);
        public int Count => tokens.Count;
        /// <summary>
        /// False when empty or when the last token is And, so a dangling connector cannot be
        /// submitted.
        /// </summary>
        public bool CanSubmit => tokens.Count > 0 && tokens[^1] != DialogueKey.And;
        public string Text => string.Join(" и ", Nouns());
        public string DisplayText
        {
            get
            {
                string text = Text;
                // Text omits And tokens, so a trailing connector is re-added here: Water, And
                // shows "Вода и".
                return tokens.Count > 0 && tokens[^1] == DialogueKey.And ? text + " и" : text;
            }
        }
        public QuestionTopics Topics
        {
            get
            {
                QuestionTopics value = QuestionTopics.None;
                foreach (DialogueKey token in tokens)
                {
                    // Only nouns (Button through Robot) set bits; Water and Robot give 2 | 16 =
                    // 18.
                    if (token <= DialogueKey.Robot) value |= (QuestionTopics)(1 << (int)token);
                }
                return value;
            }
        }

        public bool TryAppend(DialogueKey key)
        {
            // Plant is always refused, so it never enters the sequence.
            if (key == DialogueKey.Plant || key < DialogueKey.Button || key > DialogueKey.Delete) return false;
            if (key == DialogueKey.Delete)
            {
                if (tokens.Count == 0) return false;
                tokens.RemoveAt(tokens.Count - 1);
                return true;
            }
            if (key == DialogueKey.Question) return CanSubmit;
            // And needs a preceding noun and fewer than three tokens; a noun needs an empty list
            // or a preceding And and must not repeat, so Button, And, Water is the longest
            // sequence.
            if (key == DialogueKey.And
                ? !CanSubmit || tokens.Count >= 3
                : (tokens.Count > 0 && tokens[^1] != DialogueKey.And || tokens.Contains(key))) return false;
            tokens.Add(key);
            return true;
        }
        public void Clear() => tokens.Clear();
        private IEnumerable<string> Nouns()
        {
            foreach (DialogueKey token in tokens)
                if (token != DialogueKey.And) yield return Label(token);
        }
        public static string Label(DialogueKey key) => key switch
        {
            DialogueKey.Button => "Кнопка",
            DialogueKey.Water => "Вода",
            DialogueKey.Electricity => "Электричество",
            DialogueKey.Robot => "Робот",
            DialogueKey.And => "и",
            DialogueKey.Question => "?",
            _ => "Удалить"
        };
    }
}
