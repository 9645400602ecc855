/*
 * Looks up English word definitions from a web page and turns them into sortable objects for
 * display. Lookup appends the escaped word to the configured service address, downloads the HTML
 * and turns known no-result messages into RenreNorException. It then splits the page into
 * categories, each becoming a WordDefinition whose meanings are its list items without tags. The
 * definitions are sorted through WordDefinition.CompareTo and wrapped in a DefinitionCollection,
 * whose setters raise PropertyChanged. GetDummyData builds a fixed collection the same way without
 * any network call.
 */
namespace RenreNor.Core
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Net;

  /// <summary>
  /// http://wordnetweb.princeton.edu/perl/webwn
  /// </summary>
  public class WordNet
  {
    /// <summary>
    /// Lookups the specified phrase.
    /// </summary>
    /// <param name="phrase"> The phrase.</param>
    public static DefinitionCollection Lookup(string phrase)
    {
      // The space check runs before the blank check, so a phrase of spaces throws here. Only an
      // empty phrase, or a blank one without spaces such as a tab, reaches the null return.
      if (phrase.Contains(" "))
      {
        throw new RenreNorException("Only one-word definitions are supported");
      }

      if (phrase.Trim().Length==0)
      {
        return null;
      }

      string serviceUrl = null;

      bool goViaGoogle = false;

      if (goViaGoogle)
      {
        serviceUrl = "http://www.google.com/search?q=cache:wordnetweb.princeton.edu/perl/webwn?s=" + Uri.EscapeDataString(phrase);
      }
      else
      {
        // The escaped word is appended directly, so the configured address must end where the word
        // belongs, e.g. with a query parameter and '='.
        serviceUrl = CoreConfigurationManager.WordNetServiceUrl + Uri.EscapeDataString(phrase);
      }

      

      HttpWebRequest request = WebRequest.Create(serviceUrl) as HttpWebRequest;
      request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1;.NET CLR 2.0.50727)";
      request.KeepAlive = true;
      request.Method = "GET";

      string result;
      // The response and its reader are disposed even if reading throws. A failed request surfaces
      // as a WebException from GetResponse and reaches the caller.
      using (WebResponse response = request.GetResponse())
      using (StreamReader sr = new StreamReader(response.GetResponseStream()))
      {
        result = sr.ReadToEnd();
      }

      // These pages report no match as ordinary HTML, so text checks turn them into exceptions
      // before any parsing.
      if (result.Contains("<h3>Your search did not return any results.</h3>"))
      {
        throw new RenreNorException("No definitions found");
      }

      if (result.Contains("<h3>Sorry(?) your search can only contain letters(?)"))
      {
        throw new RenreNorException("Search can only contain letters");
      }

      List<WordDefinition> definitions = new List<WordDefinition>();

      // Each piece returned for the "<h3>" and "</ul>" markers is treated as one category: a
      // heading followed by its list of meanings.
      IEnumerable<string> categories = StringParser.ParseItemsList("<h3>", "</ul>", result);
      foreach (string category in categories)
      {
        WordDefinition wordDefinition = new WordDefinition();

      
        // The text left of "</h3>" becomes the category name, such as "Noun". The definition is
        // added before its meanings, so a category with no list items still appears.
        string categoryName = StringParser.ExtractLeft("</h3>", category);
        wordDefinition.DefinitionType = categoryName;
        definitions.Add(wordDefinition);

        IEnumerable<string> lines = StringParser.ParseItemsList("<li>", "</li>", category);
        foreach (string line in lines)
        {
          // Tags are removed first and ExtractRight on ")" is applied to the plain text. The
          // result is stored as one meaning.
          string lineWithOutTags = StringParser.RemoveAll("<", ">", line);
          lineWithOutTags = StringParser.ExtractRight(")", lineWithOutTags);
          wordDefinition.Meanings.Add(lineWithOutTags);

        }



      }

      // Sorts by WordDefinition.CompareTo: a Noun with 1 meaning comes before a Verb with 11.
      definitions.Sort();

      return new DefinitionCollection()
      {
        DefinedWord = phrase,
        ServiceUrl =serviceUrl,
        Definitions = definitions
      };
    }

    /// <summary>
    /// Determines whether [is language supported] [the specified language code].
    /// </summary>
    /// <param name="languageCode"> The language code.</param>
    /// <returns>
    /// 	<c>true</c> if [is language supported] [the specified language code]; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsLanguageSupported(string languageCode)
    {
      // Any code starting with "en", such as "en" or "en-GB", counts as supported, and null gives
      // false. The check is case-sensitive, so "EN-GB" is rejected.
      return languageCode != null && languageCode.StartsWith("en");
    }

    /// <summary>
    /// Gets the dummy data.
    /// </summary>
    public static DefinitionCollection GetDummyData()
    {
      DefinitionCollection d = new DefinitionCollection()
      {
        DefinedWord = "Save",
        ServiceUrl = "woot.com"
      };

      WordDefinition wd = new WordDefinition()
      {
        DefinitionType = "Noun"
      };
      wd.Meanings.Add("save ((sports) the act of preventing the opposition from scoring) \"the goalie made a brilliant save\"; \"the relief pitcher got credit for a save\"");
      d.Definitions.Add(wd);

      WordDefinition wdverb = new WordDefinition()
      {
        DefinitionType = "Verb"
      };
      wdverb.Meanings.AddRange(new List<string>()
      {
        "salvage, salve, relieve, save (save from ruin, destruction, or harm)",
"save, preserve (to keep up and reserve for personal or special use) She saved the old family photographs in a drawer",
"save, carry through, pull through, bring through (bring into safety) We pulled through most of the victims of the bomb attack",
"save (spend less; buy at a reduced price)",
"save, lay aside, save up (accumulate money for future use) He saves half his salary",
"save, make unnecessary (make unnecessary an expenditure or effort) This will save money; I\'ll save you the trouble; This will save you a lot of time",
"deliver, redeem, save (save from sins)",
"spare, save (refrain from harming)",
"save, economize, economise (spend sparingly, avoid the waste of) This move will save money; The less fortunate will have to economize now",
"keep open, hold open, keep, save (retain rights to) keep my job for me while I give birth; keep my seat, please; keep open the possibility of a merger",
"write, save (record data on a computer) boot-up instructions are written on the hard disk"

      });
      d.Definitions.Add(wdverb);

      WordDefinition wd2 = new WordDefinition()
      {
        DefinitionType = "Noun"
      };
      wd2.Meanings.Add("save ((sports) the act of preventing the opposition from scoring) the goalie made a brilliant save; the relief pitcher got credit for a save");
      d.Definitions.Add(wd2);

      WordDefinition wdverb2 = new WordDefinition()
      {
        DefinitionType = "Verb"
      };
      wdverb2.Meanings.AddRange(new List<string>()
      {
        "salvage, salve, relieve, save (save from ruin, destruction, or harm)",
"save, preserve (to keep up and reserve for personal or special use) She saved the old family photographs in a drawer",
"save, carry through, pull through, bring through (bring into safety) We pulled through most of the victims of the bomb attack",
"save (spend less; buy at a reduced price)",
"save, lay aside, save up (accumulate money for future use) He saves half his salary",
"save, make unnecessary (make unnecessary an expenditure or effort) This will save money; I\'ll save you the trouble; This will save you a lot of time",
"deliver, redeem, save (save from sins)",
"spare, save (refrain from harming)",
"save, economize, economise (spend sparingly, avoid the waste of) This move will save money; The less fortunate will have to economize now",
"keep open, hold open, keep, save (retain rights to) keep my job for me while I give birth; keep my seat, please; keep open the possibility of a merger",
"write, save (record data on a computer) boot-up instructions are written on the hard disk"

      });
      d.Definitions.Add(wdverb2);

      // Sorted as Lookup sorts, so both Noun entries, with one meaning each, come before both Verb
      // entries with eleven each.
      d.Definitions.Sort();

      return d;
    }
  }

  /// <summary>
  /// WordNet search result object
  /// </summary>
  public class WordDefinition : IComparable<WordDefinition>
  {
    /// <summary>
    /// Gets or sets the type of the definition.
    /// </summary>
    /// <value>The type of the definition.</value>
    public string DefinitionType { get; set; }

    /// <summary>
    /// Gets or sets the meanings.
    /// </summary>
    /// <value>The meanings.</value>
    public List<string> Meanings { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="WordDefinition"/> class.
    /// </summary>
    public WordDefinition()
    {
      DefinitionType = string.Empty;
      // Meanings starts empty rather than null, so callers can Add without checking.
      Meanings = new List<string>();
    }

    #region IComparable<WordDefinition>

    /// <summary>
    /// Compares to.
    /// </summary>
    /// <param name="other"> The other.</param>
    public int CompareTo(WordDefinition other)
    {
      // A null other sorts first, because this instance reports itself as greater.
      if (other == null)
      {
        return 1;
      }
        // Meaning counts decide first: 1 against 11 gives a negative result, so shorter
        // definitions sort earlier.
        int countComparison = Meanings.Count.CompareTo(other.Meanings.Count);
        if (countComparison != 0)
      {
        return countComparison;
      }

        // Equal counts fall back to the category name, ignoring case under the invariant culture,
        // so "noun" and "Noun" compare as 0.
        return String.Compare(DefinitionType, other.DefinitionType, true, System.Globalization.CultureInfo.InvariantCulture);

      
    }

    #endregion
  }

  /// <summary>
  /// Holds one lookup's word, request address and definitions. Each setter raises PropertyChanged
  /// with the property's name so bound views refresh.
  /// </summary>
  public class DefinitionCollection :System.ComponentModel.INotifyPropertyChanged
  {
    private string definedWord;
    public string DefinedWord
    {
      get { return definedWord; }
      set { 
        definedWord = value;
	    OnPropertyChanged("DefinedWord");        
      }
    }

    private string serviceUrl;
    public string ServiceUrl
    {
      get { return serviceUrl; }
      set { 
        serviceUrl = value;
	    OnPropertyChanged("ServiceUrl");        
      }
    }

    private List<WordDefinition> defs;
    public List<WordDefinition> Definitions
    {
      get { return defs; }
      set { 
        defs = value;
	    // Only replacing the whole list raises the event; adding to or sorting the existing list
	    // raises nothing.
	    OnPropertyChanged("Definitions");        
      }
    }

    
    /// <summary>
    /// Initializes a new instance of the <see cref="DefinitionCollection"/> class.
    /// </summary>
    public DefinitionCollection()
    {
      // The field is set directly so callers can add to Definitions right after construction, and
      // no event fires here.
      defs = new List<WordDefinition>();
    }

    #region INotifyPropertyChanged Members

    /// <summary>
    /// Called when [property changed].
    /// </summary>
    /// <param name="strPropertyName"> Name of the STR property.</param>
    protected virtual void OnPropertyChanged(string strPropertyName)
    {
      // Reads the delegate field that the custom add and remove accessors maintain; null means no
      // subscribers.
      if (this.PropertyChangedEvent != null) {
        this.PropertyChangedEvent(this, new System.ComponentModel.PropertyChangedEventArgs(strPropertyName));
      }
    }

    private System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent;
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
    {
      // Synchronized makes add and remove lock the instance, so concurrent subscriptions can't
      // lose each other's handlers.
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add
      {
        PropertyChangedEvent += value;
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove
      {
        PropertyChangedEvent -= value;
      }
    }
    #endregion
  }
}
