/*
 * Keeps one process-wide salt, null until Configure copies it from a configuration, and the
 * addresses of the WordNet and translation services, the public ones unless a configuration
 * names others.
 */
namespace RenreNor.Core
{
    public static class CoreConfigurationManager
    {
        internal const string DefaultWordNetServiceUrl = "http://wordnetweb.princeton.edu/perl/webwn?s=";
        internal const string DefaultTranslationServiceUrl = "http://ajax.googleapis.com/ajax/services/language/translate";

        internal static string Salt { get; private set; }
        internal static string WordNetServiceUrl { get; private set; } = DefaultWordNetServiceUrl;
        internal static string TranslationServiceUrl { get; private set; } = DefaultTranslationServiceUrl;

        public static void Configure(IConfiguration config)
        {
            Salt = config.Salt;
            WordNetServiceUrl = string.IsNullOrEmpty(config.WordNetServiceUrl) ? DefaultWordNetServiceUrl : config.WordNetServiceUrl;
            TranslationServiceUrl = string.IsNullOrEmpty(config.TranslationServiceUrl) ? DefaultTranslationServiceUrl : config.TranslationServiceUrl;
        }
    }
}
