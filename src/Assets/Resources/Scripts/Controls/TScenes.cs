namespace Assets.Resources.Scripts.Controls
{
    /// <summary>
    /// The game's scenes; a value's name is the Unity scene name that is loaded.
    /// </summary>
    public enum TScenes
    {
        ScenarioScene,
        QuestScene,
        ShopScene,
        RatingScene,
        StartQuestScene
    }
}
