/*
 * Values take default numbering in declaration order, so defaultValue is 0 and mad is 13;
 * reordering changes each number.
 */
namespace Resources.Scripts.Controls.Learning {
    /// <summary>
    /// Faces of the tutorial's helper.
    /// </summary>
    public enum SmileEnum {
        defaultValue,
        wide_smile,
        smile,
        smile_blink,
        pokerFace,
        shock,
        upset,
        dontKnow,
        disgusting,
        boring,
        bigEyes,
        full_smile,
        teethSmile,
        mad
    }
}
