namespace Assets.Resources.Scripts.GameObjects.Enums
{
    /// <summary>
    /// How a quest run ended; passed back to the main scene by name.
    /// </summary>
    public enum QuestEndState
    {
        PASSED,
        FAILED,
        PAUSED,
        ERROR
    }
}
