using UnityEngine;

namespace IxriNo.Prototype
{
    /// <summary>The companion's speech bubble; EntryFlow keeps it off while the dialogue panel speaks.</summary>
    public sealed class SpeechBubble : MonoBehaviour
    {
    }
}
