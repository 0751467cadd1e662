// Stand-in for the SmartLocalization plugin: description of one language the app offers.
namespace SmartLocalization
{
	public class SmartCultureInfo
	{
		public string languageCode;
		public string englishName;
		public string nativeName;

		public SmartCultureInfo(string languageCode, string englishName, string nativeName)
		{
			this.languageCode = languageCode;
			this.englishName = englishName;
			this.nativeName = nativeName;
		}

		public override string ToString()
		{
			return englishName;
		}
	}
}
