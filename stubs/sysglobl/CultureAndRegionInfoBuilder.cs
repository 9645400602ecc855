/*
 * Stand-in for .NET Framework's sysglobl assembly, which Mono does not ship. It holds only the
 * members Utils.GetCultureInfo calls, so that method can run under Mono for the cultures that
 * exist. Mono cannot register a new culture, so Register refuses, as it does for a user without
 * the right to register one. On Windows the real assembly in the GAC is used instead.
 */
namespace System.Globalization
{
    [Flags]
    public enum CultureAndRegionModifiers
    {
        None = 0,
        Neutral = 1,
        Replacement = 2
    }

    public sealed class CultureAndRegionInfoBuilder
    {
        public string CultureName { get; private set; }
        public CultureAndRegionModifiers Modifiers { get; private set; }
        public string TwoLetterISOLanguageName { get; set; }
        public string TwoLetterISORegionName { get; set; }
        public string CultureNativeName { get; set; }
        public string CultureEnglishName { get; set; }

        public CultureAndRegionInfoBuilder(string cultureName, CultureAndRegionModifiers flags)
        {
            if (cultureName == null)
            {
                throw new ArgumentNullException("cultureName");
            }
            this.CultureName = cultureName;
            this.Modifiers = flags;
        }

        public void LoadDataFromCultureInfo(CultureInfo templateCulture)
        {
            this.TwoLetterISOLanguageName = templateCulture.TwoLetterISOLanguageName;
            this.CultureNativeName = templateCulture.NativeName;
            this.CultureEnglishName = templateCulture.EnglishName;
        }

        public void LoadDataFromRegionInfo(RegionInfo templateRegion)
        {
            this.TwoLetterISORegionName = templateRegion.TwoLetterISORegionName;
        }

        public void Register()
        {
            throw new UnauthorizedAccessException("The culture '" + this.CultureName + "' cannot be registered on this runtime.");
        }
    }
}
