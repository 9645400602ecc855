/*
 * Stand-in for the LocalizeExtension WPF library, which no package registry serves: the Loc markup
 * extension ({localize:Loc Key, IgnoreCase=True, Default=Text}) as the program's XAML uses it. It
 * looks the key up in the program's own string resources (the .resources of the entry assembly,
 * not its compiled XAML) for the current UI culture, and gives Default when none holds the key.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Windows.Markup;

namespace LocalizeExtension
{
    [MarkupExtensionReturnType(typeof(string))]
    public class LocExtension : MarkupExtension
    {
        public LocExtension()
        {
        }

        public LocExtension(string key)
        {
            Key = key;
        }

        [ConstructorArgument("key")]
        public string Key { get; set; }

        public bool IgnoreCase { get; set; }

        public string Default { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            Assembly program = Assembly.GetEntryAssembly();
            if (program != null && !string.IsNullOrEmpty(Key))
            {
                foreach (string name in program.GetManifestResourceNames())
                {
                    if (!name.EndsWith(".resources") || name.EndsWith(".g.resources"))
                    {
                        continue;
                    }
                    ResourceManager manager = new ResourceManager(name.Substring(0, name.Length - ".resources".Length), program);
                    manager.IgnoreCase = IgnoreCase;
                    string text = manager.GetString(Key, CultureInfo.CurrentUICulture);
                    if (text != null)
                    {
                        return text;
                    }
                }
            }
            return Default;
        }
    }
}
