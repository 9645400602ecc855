/*
 * Looks up a localized interface string by dictionary and key, optionally filling up to five
 * format segments, and returns it as a plain string. Both methods run the lookup through
 * Application.Current's dispatcher with Invoke, which blocks until the delegate has run on the UI
 * thread, so they can be called from worker threads and the value written inside the delegate is
 * ready when Invoke returns. The assembly name is fixed, so only that assembly's dictionaries are
 * reached.
 */
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using RootLibrary.WPF.Localization;

namespace RenreNor.Core
{
    /// <summary>
    /// Resolves interface strings from the "RenreNor.Core" assembly's dictionaries through
    /// the localization extension.
    /// </summary>
    public class I18nUtils
    {
        public static string GetString(string bundle, string key)
        {
            // Starts empty and is set through the out parameter inside the delegate; the captured
            // local is how the UI-thread work hands its result back.
            string translated = string.Empty;
            // Invoke is synchronous, which is what makes returning straight after it correct; an
            // asynchronous call would return the empty starting value.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(delegate
                                                                                  {
                                                                                      LocText text = new LocText
                                                                                      {
                                                                                          Assembly = "RenreNor.Core",
                                                                                          Dict = bundle,
                                                                                          Key = key
                                                                                      };

                                                                                      text.ResolveLocalizedValue(out translated);
                                                                                  }));

            return translated;
        }

        /// <summary>
        /// Only the first five arguments reach the lookup and any beyond that are ignored; no
        /// arguments leaves every segment unset, while an explicit null array makes Count() throw
        /// ArgumentNullException.
        /// </summary>
        public static string GetString(string bundle, string key, params string[] formatArguments)
        {
            string translated = string.Empty;
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(delegate
                                                                                  {
                                                                                      LocText text = new LocText
                                                                                      {
                                                                                          Assembly = "RenreNor.Core",
                                                                                          Dict = bundle,
                                                                                          Key = key
                                                                                      };

                                                                                      // The nested checks fill segments in order, so three
                                                                                      // arguments set segments 1 to 3 and leave 4 and 5
                                                                                      // unset; segment positions always match argument
                                                                                      // positions.
                                                                                      int count = formatArguments.Count();
                                                                                      if (count > 0)
                                                                                      {
                                                                                          text.FormatSegment1 = formatArguments[0];
                                                                                          if (count > 1)
                                                                                          {
                                                                                              text.FormatSegment2 = formatArguments[1];
                                                                                              if (count > 2)
                                                                                              {
                                                                                                  text.FormatSegment3 = formatArguments[2];
                                                                                                  if (count > 3)
                                                                                                  {
                                                                                                      text.FormatSegment4 = formatArguments[3];
                                                                                                      if (count > 4)
                                                                                                      {
                                                                                                          text.FormatSegment5 = formatArguments[4];
                                                                                                      }
                                                                                                  }
                                                                                              }
                                                                                          }
                                                                                      }

                                                                                      text.ResolveLocalizedValue(out translated);
                                                                                  }));

            return translated;
        }
    }
}
