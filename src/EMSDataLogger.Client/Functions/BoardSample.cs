namespace EMSDataLogger.Functions
{
    public static class BoardSample
    {
        /// <summary>
        /// Text that starts a board's name in sample Ids ("Board01/…/…")
        /// </summary>
        public const string Prefix = "Board";
    }
}
