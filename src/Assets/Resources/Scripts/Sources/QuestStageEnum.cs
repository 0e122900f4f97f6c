namespace Assets.Resources.Scripts.Sources
{
    /// <summary>
    /// Whether a quest is out or still being written; a quest in preparation is not listed.
    /// </summary>
    public enum QuestStageEnum
    {
        RELEASED,
        IN_PREPARATION
    }
}
