namespace Selmenex
{
    /// <summary>
    /// Indexes an NPC's emotion sets and dialogue sprites.
    /// </summary>
    public enum NPCEmotion
    {
        Neutral,
        Sad
    }
}
