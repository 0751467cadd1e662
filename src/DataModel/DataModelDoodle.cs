/*
 * A scene string plus an array of DataModelCurve3 curves.
 */
using ProtoBuf;

namespace DataModel
{
	[ProtoContract]
	public class DataModelDoodle
	{
		
		[ProtoMember(1)]
		public string         	  scene;
		
		[ProtoMember(2)]
		public DataModelCurve3[]  curves;
	}
}
