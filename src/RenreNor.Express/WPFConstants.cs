namespace RenreNor.Express {
    public static class WPFConstants {
        /// <summary>
        /// The languages the program's own text comes in, offered in the options.
        /// </summary>
        public static readonly string[] Languages = { "English" };
    }
}
