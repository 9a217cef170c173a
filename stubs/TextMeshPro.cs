// Stand-in for Unity's TextMeshPro package (TMPro): a text with its visible-character cut, the
// character info that a mesh update fills in with rich-text tags taken out, and a rough measure of
// the wrapped size. Nothing is drawn. Not the package's code.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public struct TMP_CharacterInfo
    {
        public char character;
    }

    public sealed class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = Array.Empty<TMP_CharacterInfo>();
    }

    public abstract class TMP_Text : Graphic
    {
        static readonly Regex Tags = new("<[^<>]*>");
        string content = "";
        public string text { get => content; set => content = value ?? ""; }
        public int maxVisibleCharacters { get; set; } = 99999;
        public float fontSize { get; set; } = 36f;
        public TMP_TextInfo textInfo { get; } = new();

        /// <summary>Lays the text out again: the characters without their rich-text tags.</summary>
        public void ForceMeshUpdate()
        {
            var shown = Tags.Replace(content, "");
            textInfo.characterCount = shown.Length;
            textInfo.characterInfo = new TMP_CharacterInfo[shown.Length];
            for (var i = 0; i < shown.Length; i++) textInfo.characterInfo[i].character = shown[i];
        }

        /// <summary>An estimate: half an em a character, lines of 1.2 em wrapped at the width.</summary>
        public Vector2 GetPreferredValues(string value, float width, float height)
        {
            var length = Tags.Replace(value ?? "", "").Length * fontSize * 0.5f;
            var lines = float.IsInfinity(width) || width <= 0f ? 1f : MathF.Max(1f, MathF.Ceiling(length / width));
            return new Vector2(MathF.Min(length, width), lines * fontSize * 1.2f);
        }
    }

    public sealed class TextMeshProUGUI : TMP_Text { }
}
