namespace RenreNor.Core
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.IO;
  using System.Linq;
  using System.Reflection;
  using System.Security.Cryptography;
  using System.Text;
  using System.Text.RegularExpressions;

  /// <summary>
  /// Summary description for Utils.
  /// </summary>
  public class Utils
  {
    /// <summary>
    /// Implodes a string list
    /// </summary>
    /// <param name="list">String list to implode</param>
    /// <param name="separator">Seperator Character</param>
    /// <param name="trim">True to remove whitespace, false to leave alone</param>
    public static string Implode(IEnumerable<string> list, string separator, bool trim)
    {
      return Implode(list, separator, trim, null);
    }

    /// <summary>
    /// Implodes a string list
    /// </summary>
    /// <param name="list">String list to implode</param>
    /// <param name="separator">Seperator Character</param>
    /// <param name="trim">True to remove whitespace, false to leave alone</param>
    /// <param name="lastSeparator">Separator for last seperated element</param>
    public static string Implode(IEnumerable<string> list, string separator, bool trim, string lastSeparator)
    {
      StringBuilder dataSB = new StringBuilder();
      int len = list.Count();

      int i = 0;
      foreach (string text in list)
      {
        if (trim)
        {
          dataSB.Append(text.Trim());
        }
        else
        {
          dataSB.Append(text);
        }

        if (i + 1 < len)
        {
          if (i == (len - 2) && lastSeparator != null)
          {
            dataSB.Append(lastSeparator);
          }
          else
          {
            dataSB.Append(separator);
          }
        }
        i++;
      }

      return dataSB.ToString();
    }

    static Random random = new Random();

    /// <summary>
    /// Initial character must be alphabetical
    /// </summary>
    /// <returns>A unique seemingly random 6 character string of upper alphanumeric characters</returns>
    public static string GenID(bool HTMLSafe)
    {
      StringBuilder id = new StringBuilder();
      int length = 6;

      if (HTMLSafe)
      {
        // don't change the following without changing the char table in the binder

        string tableLetters = "ABCEDFGHIJKLMNOPQRSTUVWXYZ0123456789~_-";
        string tableLettersAlpha = "ABCEDFGHIJKLMNOPQRSTUVWXYZ";

        id.Append(tableLetters[random.Next(tableLettersAlpha.Length)]);

        for (int i = 1; i < length; i++)
        {
          id.Append(tableLetters[random.Next(tableLetters.Length)]);
        }
      }
      else
      {
        // don't change the following without changing the char table in the binder

        string table = "ABCEDFGHIJKLMNOPQRSTUVWXYZ0123456789%£$!*/#~][{}|=_-^";

        for (int i = 0; i < length; i++)
        {
          id.Append(table[random.Next(table.Length)]);
        }
      }

      return id.ToString();
    }

    public static string MD5(string text)
    {
      MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
      byte[] bs = System.Text.Encoding.UTF8.GetBytes(text);
      bs = md5.ComputeHash(bs);
      return BitConverter.ToString(bs).Replace("-", "").ToLower();
    }

    public static string SaltPassword(string password)
    {
      return SaltPassword(password, CoreConfigurationManager.Salt);
    }

    public static string SaltPassword(string password, string salt)
    {
      return MD5(salt + password);
    }

    /// <summary>
    /// Converts a DotNet Culture to a JavaCulture
    /// </summary>
    /// <param name="dotNetCulture">Culture Name eg en-GB</param>
    /// <returns>Culture Name eg en_GB</returns>
    public static string DotNetCulture2JavaCulture(string dotNetCulture)
    {
      string javaCulture = String.Empty;

      switch (dotNetCulture)
      {
        case "he-IL":
          javaCulture = "iw_IL";
          break;
        case "zh-Hans":
        case "zh-CHS":
          javaCulture = "zh_CN";
          break;
        case "zh-Hant":
        case "zh-CHT":
          javaCulture = "zh_TW";
          break;
        default:
          javaCulture = dotNetCulture.Replace('-', '_'); ;
          break;
      }

      return javaCulture;
    }


    /// <summary>
    /// Converts a JavaCulture to a DotNetCulture
    /// </summary>
    /// <param name="javaCulture">Culture Name eg en_GB</param>
    /// <returns>Culture Name eg en-GB</returns>
    public static string JavaCulture2DotNetCulture(string javaCulture)
    {
      string dotNetCulture = String.Empty;

      switch (javaCulture)
      {
        case "iw_IL":
          dotNetCulture = "he-IL";
          break;

        default:
          dotNetCulture = javaCulture.Replace('_', '-'); ;
          break;
      }

      return dotNetCulture;
    }

    /// <summary>
    /// Invokes the regular expression function preg_replace
    /// </summary>
    /// <param name="stringToReplace">The string to run the replace on</param>
    /// <param name="pattern">The patterns to replace</param>
    /// <param name="replacements">The replacement patterns</param>
    /// <param name="options">RegexOptions to use when replacing</param>
    public static string PregReplace(string stringToReplace, string[] pattern, string[] replacements, RegexOptions options)
    {
      if (replacements.Length != pattern.Length)
      {
        throw new System.ArgumentException("Pattern and replacement arrays must be equal length");
      }
      for (int i = 0; i < pattern.Length; i++)
      {
        stringToReplace = Regex.Replace(stringToReplace, pattern[i], replacements[i], options);
      }
      return stringToReplace;
    }

    /// <summary>
    /// Format tags within a template
    /// </summary>
    /// <param name="template">The template</param>
    /// <param name="pattern">The pattern to look for</param>
    /// <param name="replacements">The text to replace the pattern with</param>
    public static string FormatTemplateTags(string template, string[] pattern, string[] replacements)
    {
      if (replacements.Length != pattern.Length)
      {
        throw new System.ArgumentException("Pattern and replacement arrays must be equal length");
      }

      if (!template.Contains("{="))
      {
        return template;
      }

      StringBuilder dataSB = new StringBuilder(template);
      for (int i = 0; i < pattern.Length; i++)
      {
        dataSB.Replace(pattern[i], replacements[i]);
      }

      return dataSB.ToString();
    }

    /// <summary>
    /// Strips HTML tags from the supplied text and trims it to the length given.
    /// </summary>
    /// <param name="text">The text to trim.</param>
    /// <param name="length">The length to trim the text to.</param>
    /// <returns>The trimmed text.</returns>
    public static string TrimText(string text, int length)
    {
      if (text == null)
      {
        return "";
      }
      string msg = Regex.Replace(text, @"<(.|\n)*?>", string.Empty);

      if (msg.Length > length)
      {
        int textLength = (length - 3);
        if (textLength < 0)
        {
          textLength = 0;
        }
        return msg.Substring(0, textLength).Trim() + "...";
      }
      else
      {
        return msg;
      }
    }

    /// <summary>
    /// Gets the culture info for the passed in culture, if the passed in culture is not supported (it is missing from .net)
    /// a new culture will be created.
    /// </summary>
    /// <param name="cultureCode">The culture for which to get the culture info for.</param>
    /// <returns>The culture info.</returns>
    public static CultureInfo GetCultureInfo(string cultureCode)
    {
      //if the culturecode is less than two characters (language code), then it can never match an existing code
      if (cultureCode.Length < 2)
      {
        return null;
      }

      try
      {
        return CultureInfo.GetCultureInfo(cultureCode);
      }
      catch
      {
        CultureAndRegionInfoBuilder cib = new CultureAndRegionInfoBuilder(cultureCode, CultureAndRegionModifiers.None);

        cib.LoadDataFromCultureInfo(CultureInfo.GetCultureInfo("en-GB"));
        cib.LoadDataFromRegionInfo(new RegionInfo("en-GB"));

        cib.TwoLetterISOLanguageName = cultureCode.Substring(0, 2);
        cib.TwoLetterISORegionName = "unknown";
        cib.CultureNativeName = cultureCode;
        cib.CultureEnglishName = cultureCode;

        cib.Register();

        return CultureInfo.GetCultureInfo(cultureCode);
      }
    }

    /// <summary>
    /// Returns the EnglishName version of the supplied culturecode,
    /// if the culture code does not exist or is invalid then the provided
    /// culture code is returned instead
    /// </summary>
    /// <param name="cultureCode">Culture code to return name for.</param>
    /// <returns>English name for culture, or the provided culture code if not in the framework.</returns>
    public static string GetSafeEnglishName(string cultureCode)
    {
      try
      {
        return CultureInfo.GetCultureInfo(cultureCode).EnglishName;
      }
      catch
      {
        return cultureCode;
      }
    }


    /// <summary>
    /// Gets the ISO 3166 Country/Region code for the selected culture
    /// </summary>
    /// <param name="info">The Culture Info object for the culture</param>
    /// <returns>Two letter ISO 3166 region code as a string</returns>
    public static string GetISO3166(System.Globalization.CultureInfo info)
    {
      if (info.Name.Length == 0)
      {
        return null;
      }
      else if (info.IsNeutralCulture)
      {
        if (info.TwoLetterISOLanguageName == "zh")
        {
          return "cn";
        }
        else
        {
          return new RegionInfo(CultureInfo.CreateSpecificCulture(info.Name).LCID).TwoLetterISORegionName;
        }
      }
      else
      {
        return new RegionInfo(info.Name).TwoLetterISORegionName;
      }
    }


    /// <summary>
    /// Java-style Unicode escaping: \u0000 through \uFFFF.
    /// </summary>
    public static string UnicodeEscape(string text)
    {
      StringBuilder dataSB = new StringBuilder(text.Length * 2);
      int surrogate = 0;
      for (int i = 0; i < text.Length; i++)
      {
        char c = text[i];

        if (Constants.UnicodeEscapeRegex.IsMatch(c.ToString()))
        {
          int cInt = c;
          if (cInt < 0xD800 || 0xDFFF < cInt)
          {
            dataSB.Append("\\u" + Convert.ToString(cInt, 16).PadLeft(4, '0'));
          }
          else if (cInt < 0xDC00)
          {
            surrogate = cInt - 0XD800;
          }
          else
          {
            dataSB.Append("\\u" + Convert.ToString(surrogate + 0xD800, 16) + "\\u" + Convert.ToString(cInt, 16));
          }
        }
        else
        {
          dataSB.Append(c);
        }
      }

      return dataSB.ToString();
    }

    /// <summary>
    /// Sanitizes a file name by removing any invalid characters.
    /// </summary>
    public static string SanitizeFilename(string path)
    {
      if (path == null || path.Length == 0)
      {
        return path;
      }

      string safePath = path;
      Array.ForEach(Path.GetInvalidFileNameChars(), c =>
      {
        safePath = safePath.Replace(c.ToString(), string.Empty);
      });

      return safePath;
    }

    public static string GetNiceFilePath(string fileOrDirectoryName, string backupFileName,params string[] paths) {
      	// try safe paths in order,
			// first one that is OK is what we get back
      		string formattedPath = string.Empty;

			foreach (string path in paths)
			{
				if (path.Length > 0)
				{
					try
					{
						if (Directory.Exists(path))
						{
							formattedPath = path;
						}
						else
						{
							FileInfo info = new FileInfo(path);
							if (info.Extension.Length > 0)
							{
								formattedPath = info.Directory.FullName;
							}
							else
							{
								formattedPath = info.Directory.Parent.FullName;
							}
						}
						// passed
					}
					catch
					{
						// some error - doensn't matter what, we will just keep looking
					}

					if (formattedPath.Length > 0)
					{
						break;
					}
				}
			}	

			// if there are no paths, use the users personal folder
			if (formattedPath.Length == 0)
			{
				formattedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			}

			try
			{
				return Path.Combine(formattedPath, fileOrDirectoryName);
			}
			catch (ArgumentException)
			{
				return Path.Combine(formattedPath, backupFileName);
			}
    }


    /// <summary>
    /// Retrieves the PE header linker timestamp for the calling assembly.  Useful for identifying when (in theory) a build was performed.
    /// </summary>
    /// <returns>DateTime object representing the time linker was called, converting into current timezone due to Win32 TZ confusion</returns>
    public static DateTime RetrieveLinkerTimestamp()
    {
      string filePath = System.Reflection.Assembly.GetCallingAssembly().Location;
      byte[] buffer = new byte[2048];
      Stream stream = null;

      try
      {
        stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
        stream.Read(buffer, 0, 2048);
      }
      finally
      {
        if (stream != null)
          stream.Close();
      }

      int PElfanewOffset = 60;
      int linkerTimestampOffset = 8;
      int peHeaderOffset = BitConverter.ToInt32(buffer, PElfanewOffset);
      int linkTimeOffset = peHeaderOffset + linkerTimestampOffset;
      int secondsSince1970 = BitConverter.ToInt32(buffer, linkTimeOffset);

      DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0);
      dt = dt.AddSeconds(secondsSince1970);

      dt = dt.Add(TimeZone.CurrentTimeZone.GetUtcOffset(dt));

      return dt;
    }
  }
}
