namespace Assets.Resources.Scripts.Utils
{
    /// <summary>
    /// Categories of the game's log; SimpleLogger prints a category only while it is active.
    /// </summary>
    public enum LogType
    {
        DEBUG,
        ERRORS,
        EVENTS,
        QUESTS,
        SAVE_LOAD,
        TRACE_DEBUG,
        UI_DEBUG
    }
}
