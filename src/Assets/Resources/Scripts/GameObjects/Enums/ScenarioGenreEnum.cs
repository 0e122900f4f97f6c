namespace Assets.Resources.Scripts.GameObjects.Enums
{
    /// <summary>
    /// Genres of the stories; the story picker has a region for each.
    /// </summary>
    public enum ScenarioGenreEnum
    {
        ADVENTURE,
        FANTASY,
        HISTORY,
        HORROR
    }
}
