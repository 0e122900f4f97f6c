namespace Assets.Resources.Scripts.GameObjects.Enums
{
    /// <summary>
    /// Essence packs sold for money; a value's name is the store's product name.
    /// </summary>
    public enum PurchaseItems
    {
        money1,
        money2,
        money3,
        money4,
        money5,
        money6
    }
}
