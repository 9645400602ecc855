/*
 * The program's own routed commands, named by the windows' XAML and code. A window binds the ones
 * it handles; a command that reaches no binding does nothing. Commands gives TranslationInput's
 * buttons three of them under shorter names: the same instances, so WinAddElement's bindings of
 * RenreNorCommands also handle TranslationInput's buttons.
 */
using System.Windows.Input;

namespace RenreNor.Express
{
    /// <summary>
    /// Each field is readonly and set once when the class is first used, so every window and button
    /// that names a command gets the same instance, which is what lets one binding serve them all.
    /// </summary>
    public static class RenreNorCommands
    {
        /// <summary>
        /// The first argument becomes the command's Text, which an ImageButton given no content
        /// shows as its label; the second is its Name.
        /// </summary>
        public static readonly RoutedUICommand AutoTranslate = Create("Auto Translate", "AutoTranslate");
        public static readonly RoutedUICommand BrowseForFile = Create("Browse", "BrowseForFile");
        public static readonly RoutedUICommand BulkAddElements = Create("Bulk Add Elements", "BulkAddElements");
        public static readonly RoutedUICommand CreateVariant = Create("Create Variant", "CreateVariant");
        public static readonly RoutedUICommand DuplicateElement = Create("Duplicate Element", "DuplicateElement");
        public static readonly RoutedUICommand Edit = Create("Edit", "Edit");
        public static readonly RoutedUICommand EditPOComments = Create("Edit PO Comments", "EditPOComments");
        public static readonly RoutedUICommand ExpandAll = Create("Expand All", "ExpandAll");
        public static readonly RoutedUICommand FilterGrid = Create("Filter", "FilterGrid");
        public static readonly RoutedUICommand FindResources = Create("Find Resources", "FindResources");
        public static readonly RoutedUICommand FindSimilarResource = Create("Find Similar", "FindSimilarResource");
        public static readonly RoutedUICommand GenerateResources = Create("Generate", "GenerateResources");
        public static readonly RoutedUICommand ShowDuplicateDetails = Create("Duplicate Details", "ShowDuplicateDetails");
        public static readonly RoutedUICommand ShowDuplicates = Create("Duplicate Resources", "ShowDuplicates");
        public static readonly RoutedUICommand ShowFullEditor = Create("Full Editor", "ShowFullEditor");
        public static readonly RoutedUICommand ShowShortcuts = Create("Shortcut Keys", "ShowShortcuts");
        public static readonly RoutedUICommand ShowSummary = Create("Resource Summary", "ShowSummary");
        public static readonly RoutedUICommand ShowUnused = Create("Unused Resources", "ShowUnused");
        public static readonly RoutedUICommand UpdateFilename = Create("Update File Name", "UpdateFilename");
        public static readonly RoutedUICommand WordNetLookup = Create("WordNet", "WordNetLookup");

        /// <summary>
        /// Every command gets RenreNorCommands as its owner type, so the commands reached through
        /// Commands report the same owner.
        /// </summary>
        private static RoutedUICommand Create(string text, string name)
        {
            return new RoutedUICommand(text, name, typeof(RenreNorCommands));
        }
    }

    /// <summary>
    /// Each property returns a RenreNorCommands field rather than making a new command. A property
    /// added or changed here must keep pointing at an existing field, or its buttons would carry a
    /// command that no window binds.
    /// </summary>
    public static class Commands
    {
        public static RoutedUICommand ShowFullEditor
        {
            get { return RenreNorCommands.ShowFullEditor; }
        }

        /// <summary>
        /// The shorter name maps to FindSimilarResource, so search for both names when tracing
        /// where this command is handled.
        /// </summary>
        public static RoutedUICommand FindSimilar
        {
            get { return RenreNorCommands.FindSimilarResource; }
        }

        public static RoutedUICommand AutoTranslate
        {
            get { return RenreNorCommands.AutoTranslate; }
        }
    }
}
