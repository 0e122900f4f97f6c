namespace Assets.Resources.Scripts.GameObjects.Enums
{
    /// <summary>
    /// Keys of the string parameters passed between the main scene and the quest scene.
    /// </summary>
    public enum QuestParametersEnum
    {
        questName,
        questNumber,
        questResult
    }
}
