namespace Assets.Resources.Scripts.Controls
{
    /// <summary>
    /// The stats that StatModifier checks and changes by name.
    /// </summary>
    public enum TStats
    {
    }
}
