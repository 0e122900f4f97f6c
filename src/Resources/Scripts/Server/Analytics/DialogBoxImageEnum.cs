/*
 * Lists the images a dialog box can show; EMPTY, listed first, is the default zero value.
 */
namespace Resources.Scripts.Server.Analytics
{
    public enum DialogBoxImageEnum
    {
        EMPTY,
        INK,
        TIME,
        MONEY,
        BOOKMARK,
        EYE,
        AD,
        COLLECTIBLE
    }
}
