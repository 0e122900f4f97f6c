namespace Assets.Resources.Scripts.Sources
{
    /// <summary>
    /// Which stories are given: those of the game, or those that only beta testers see.
    /// </summary>
    public enum ScenarioStageEnum
    {
        PRODUCTION,
        TESTING
    }
}
