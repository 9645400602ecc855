/*
 * Commands of the completion summary's list of extra HTML export columns.
 */
using System.Windows.Input;

namespace RenreNor.Express.Extensions
{
    public static class CustomRoutedUICommands
    {
        public static readonly RoutedUICommand AddSummaryColumn = new RoutedUICommand("Add Column", "AddSummaryColumn", typeof(CustomRoutedUICommands));
        public static readonly RoutedUICommand DeleteSummaryColumn = new RoutedUICommand("Delete Column", "DeleteSummaryColumn", typeof(CustomRoutedUICommands));
    }
}
