namespace Assets.Resources.Scripts.GameObjects.Enums
{
    /// <summary>
    /// Items of the shop bought for essence; a value's name is also its image's name.
    /// </summary>
    public enum GameItems
    {
        AdWatch,
        adBlock,
        MegaBundle,
        GoldEye,
        Eyes3,
        GoldBookmark,
        Bookmark2,
        GoldInk,
        Ink3,
        TimeCut1,
        BottleSize1
    }
}
