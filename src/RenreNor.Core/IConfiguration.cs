/*
 * The settings the core library reads from its host program.
 */
namespace RenreNor.Core
{
    public interface IConfiguration
    {
        string Salt { get; }
        string WordNetServiceUrl { get; }
        string TranslationServiceUrl { get; }
    }
}
