/*
 * A tag's text with its user ID and language code.
 */
using ProtoBuf;

namespace DataModel
{
	[ProtoContract]
	public class DataModelTag
	{
		[ProtoMember(1)]
		public string text;

		[ProtoMember(2)]
		public int userID;

		[ProtoMember(3)]
		public string languageCode;
	}
}
