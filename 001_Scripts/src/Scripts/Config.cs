using System.Globalization;

namespace Lorderen.DateTimePicker
{
	// The pickers' settings: the culture whose day and month names and date formats the views show.
	public class Config {
		private static Config s_instance;



		public static Config Instance {
			get {
				if (s_instance == null) {
					s_instance = new Config();
				}

				return s_instance;
			}
		}

		public CultureInfo CultureInfo { get; } = CultureInfo.CurrentCulture;

		public DateTimeFormatInfo DateTimeFormat => CultureInfo.DateTimeFormat;
	}
}
