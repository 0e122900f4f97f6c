/*
 * Lists the five game value kinds; MONEY, listed first, is the default zero value.
 */
namespace Resources.Scripts.GameObjects.Enums
{
    public enum ValueTypeEnum
    {
        MONEY,
        INK,
        SCORE,
        BOOKMARKS,
        EYES
    }
}
