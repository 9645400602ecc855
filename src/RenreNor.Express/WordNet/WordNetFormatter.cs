using System.Windows;
using System.Windows.Documents;
using RenreNor.Core;

namespace RenreNor.Express
{
    /// <summary>
    /// Lays a WordNet look-up out for WinFlowDocument.
    /// </summary>
    public static class WordNetFormatter
    {
        /// <summary>
        /// The looked-up word as a heading, then each kind of definition (noun, verb...) in bold
        /// with its meanings as a numbered list, and last the address the definitions came from.
        /// </summary>
        public static FlowDocument FormatResults(DefinitionCollection results)
        {
            FlowDocument document = new FlowDocument();
            document.Blocks.Add(new Paragraph(new Bold(new Run(results.DefinedWord))) { FontSize = 18 });
            foreach (WordDefinition definition in results.Definitions)
            {
                document.Blocks.Add(new Paragraph(new Bold(new Run(definition.DefinitionType))));
                List meanings = new List { MarkerStyle = TextMarkerStyle.Decimal };
                foreach (string meaning in definition.Meanings)
                {
                    meanings.ListItems.Add(new ListItem(new Paragraph(new Run(meaning))));
                }
                document.Blocks.Add(meanings);
            }
            document.Blocks.Add(new Paragraph(new Italic(new Run("Source: " + results.ServiceUrl))) { FontSize = 10 });
            return document;
        }
    }
}
