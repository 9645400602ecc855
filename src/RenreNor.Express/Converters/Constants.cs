/*
 * The formats that FormatToImageConverter shows with an icon of their own. They are not
 * generated, so they stay apart from RenreNor.Core.Constants.ResourceType, which the generation
 * list holds; inside this namespace Constants.ResourceType names this enum.
 */
namespace RenreNor.Express.Converters {
	public static class Constants {
		public enum ResourceType {
			CSHARP,
			PHP,
			REScript,
			JAVA,
			JSON
		}
	}
}
