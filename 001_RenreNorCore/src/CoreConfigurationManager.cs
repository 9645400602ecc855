/*
 * Keeps one process-wide salt, null until Configure copies it from a configuration.
 */
namespace RenreNor.Core
{
    public static class CoreConfigurationManager
    {
        internal static string Salt { get; private set; }

        public static void Configure(IConfiguration config)
        {
            Salt = config.Salt;
        }
    }
}
