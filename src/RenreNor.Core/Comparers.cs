/*
 * Supplies comparers that sort or match strings and dictionary entries without regard to case. The
 * language comparers turn each culture code into its English name through
 * CultureInfo.GetCultureInfo and then compare the names case-insensitively, so codes sort by the
 * language a reader sees. When the lookup throws, they compare the code itself instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;      
using System.Globalization;      
                       

namespace RenreNor.Core
{
  namespace Comparers
  {
    /// <summary>
    /// Orders entries by Value alone, so two entries with equal values compare as 0 whatever their
    /// keys.
    /// </summary>
    public class DictionaryValueComparer : IComparer<DictionaryEntry>
    {
      private CaseInsensitiveComparer comp = new CaseInsensitiveComparer();

      public int Compare(DictionaryEntry x, DictionaryEntry y)
      {
        return comp.Compare(x.Value, y.Value);
      }
    }

    public class LanguageNameComparer : IComparer<string>
    {
      private CaseInsensitiveComparer comp = new CaseInsensitiveComparer();

      /// <summary>
      /// Example: "fr" becomes "French" and "de" becomes "German", so "fr" sorts before "de"
      /// although the codes order the other way.
      /// </summary>
      public int Compare(string language, string otherLanguage)
      {
        string englishName = null;
        string otherEnglishName = null;

        try
        {
          englishName = System.Globalization.CultureInfo.GetCultureInfo(language).EnglishName;
        }
        catch
        {
          // Any failed lookup, such as an unknown code or null, keeps the raw string so the
          // comparison still runs. CaseInsensitiveComparer sorts a null before any string.
          englishName = language;
        }

        try
        {
          otherEnglishName = System.Globalization.CultureInfo.GetCultureInfo(otherLanguage).EnglishName;
        }
        catch
        {
          otherEnglishName = otherLanguage;
        }


        return comp.Compare(englishName, otherEnglishName);
      }
    }

    public class LanguageNameDictionaryComparer : IComparer<DictionaryEntry>
    {
      public enum CompareMode
      {
        Keys,
        Values
      }

      private CaseInsensitiveComparer comp = new CaseInsensitiveComparer();
      private CompareMode mode;

      public LanguageNameDictionaryComparer(CompareMode mode)
      {
        this.mode = mode;
      }

      public int Compare(DictionaryEntry entry1, DictionaryEntry entry2)
      {
        string language = null;
        string englishName = null;
        string otherLanguage = null;
        string otherEnglishName = null;

        // Both entries are read from the same side, chosen once in the constructor. ToString lets
        // non-string keys or values serve as codes.
        if (mode == CompareMode.Keys)
        {
          language = entry1.Key.ToString();
          otherLanguage = entry2.Key.ToString();
        }
        else
        {
          language = entry1.Value.ToString();
          otherLanguage = entry2.Value.ToString();
        }

        try
        {
          englishName = System.Globalization.CultureInfo.GetCultureInfo(language).EnglishName;
        }
        catch
        {
          englishName = language;
        }

        try
        {
          otherEnglishName = System.Globalization.CultureInfo.GetCultureInfo(otherLanguage).EnglishName;
        }
        catch
        {
          otherEnglishName = otherLanguage;
        }

        return comp.Compare(englishName, otherEnglishName);
      }
    }

    public class CultureInfoEnglshNameComparer : IComparer<DictionaryEntry>
    {
      private CaseInsensitiveComparer comp = new CaseInsensitiveComparer();

      public int Compare(DictionaryEntry x, DictionaryEntry y)
      {
        // Values that are not CultureInfo, null included, are compared under the invariant
        // culture's English name.
        return comp.Compare((x.Value as CultureInfo ?? CultureInfo.InvariantCulture).EnglishName, (y.Value as CultureInfo ?? CultureInfo.InvariantCulture).EnglishName);
      }
    }

    /// <summary>
    /// Equality and hashing both use invariant, case-ignoring rules, so "EN-gb" and "en-GB" are
    /// equal and hash alike, as dictionaries and sets require.
    /// </summary>
    public class StringEqualityComparer : IEqualityComparer<string>
    {
      public bool Equals(string x, string y)
      {
        return x.Equals(y, StringComparison.InvariantCultureIgnoreCase);
      }

      public int GetHashCode(string obj)
      {
        return StringComparer.InvariantCultureIgnoreCase.GetHashCode(obj);
      }
    }
  }
}
