namespace UI_CustomTag
{
    /// <summary>
    /// Hands every caller the same tag pool window, which hides instead of closing.
    /// </summary>
    public static class UI_EditTagFactory
    {
        private static UI_EditTag tagPool;

        public static UI_EditTag GetTagPool()
        {
            if (tagPool == null)
            {
                tagPool = new UI_EditTag();
            }

            return tagPool;
        }
    }
}
