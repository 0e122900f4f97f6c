namespace Assets.Resources.Scripts.Sources
{
    /// <summary>
    /// The intro lines shown one by one before the prequel quest starts.
    /// </summary>
    public static class StartQuestTextSource
    {
        private static readonly string[] TEXTS =
        {
            "Тьма.",
            "Тишина и холод. Вы не помните, как здесь оказались.",
            "Где-то далеко звучит чей-то голос. Он зовет вас.",
            "Вы открываете глаза."
        };

        private static int nextTextIdx;

        /// <summary>
        /// The next line, or an empty string once all lines have been given.
        /// </summary>
        public static string getNextText()
        {
            return nextTextIdx < TEXTS.Length ? TEXTS[nextTextIdx++] : string.Empty;
        }

        public static void reset()
        {
            nextTextIdx = 0;
        }
    }
}
