/*
 * Checks the static Utils helpers on fixed inputs: culture lookup, Java-style Unicode escaping,
 * template tag filling, joining a list, and salting a password. The salting test first hands
 * CoreConfigurationManager a configuration whose salt it knows, so the expected hash can be
 * computed in the test itself.
 */
using System;
using System.Globalization;
using RenreNor.Core;
using Xunit;

namespace RenreNor.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Holds the three settings as plain properties, so a test can set only the one it needs;
        /// the salting test sets Salt and leaves the other two null.
        /// </summary>
        internal class TestConfiguration : IConfiguration
        {
            public string Salt { get; set; }
            public string WordNetServiceUrl { get; set; }
            public string TranslationServiceUrl { get; set; }
        }

        [Fact]
        public void CultureLookUpFindsARealCodeAndRefusesAMalformedOne()
        {
            Assert.Equal("en-GB", Utils.GetCultureInfo("en-GB").Name);
            // A code too short to be a culture name gives null rather than an exception, unlike
            // the well-formed but unknown code below.
            Assert.Null(Utils.GetCultureInfo("x"));
            // An unknown code is registered as a new culture, which needs rights the tests lack.
            Assert.ThrowsAny<Exception>(() => Utils.GetCultureInfo("qq-QQQ"));
        }

        [Fact]
        public void JavaEscapingWritesNonAsciiAndAstralCharactersAsUnicodeEscapes()
        {
            // ü and ß are outside ASCII and come out as their UTF-16 code units 00FC and 00DF. The
            // exclamation mark is kept as it is.
            Assert.Equal("Gr\\u00fc\\u00dfe!", Utils.UnicodeEscape("Grüße!"));
            // The emoji lies beyond the Basic Multilingual Plane, so it is two UTF-16 chars, the
            // surrogate pair D83D DE00, and each gets its own escape.
            Assert.Equal("a\\ud83d\\ude00", Utils.UnicodeEscape("a\U0001F600"));
        }

        [Fact]
        public void TemplateTagsAreReplacedOnlyInATemplate()
        {
            string[] tags = { "{=Element}", "{=Translation}" };
            string[] values = { "title", "Hello" };
            Assert.Equal("$lang['title'] = 'Hello';", Utils.FormatTemplateTags("$lang['{=Element}'] = '{=Translation}';", tags, values));
            Assert.Equal("no tags", Utils.FormatTemplateTags("no tags", tags, values));
            // Two tags with only one value is refused with ArgumentException, even though the text
            // uses only the first tag.
            Assert.Throws<ArgumentException>(() => Utils.FormatTemplateTags("{=Element}", tags, new[] { "x" }));
        }

        [Fact]
        public void ImplodeUsesTheLastSeparatorBeforeTheLastItem()
        {
            // With true passed, the padded items " en" and "fr " come out trimmed. Only the join
            // before the last item uses " and ".
            Assert.Equal("en, fr and de", Utils.Implode(new[] { " en", "fr ", "de" }, ", ", true, " and "));
        }

        [Fact]
        public void PasswordsAreSaltedWithTheConfiguredSalt()
        {
            CoreConfigurationManager.Configure(new TestConfiguration { Salt = "pepper" });
            // The expected value is the MD5 of the salt put in front of the password, "pepper" +
            // "secret".
            Assert.Equal(Utils.MD5("peppersecret"), Utils.SaltPassword("secret"));
            Assert.NotEqual(Utils.MD5("secret"), Utils.SaltPassword("secret"));
        }
    }
}
