/*
 * Holds the shapes of a design or group as one protobuf-net message, and the list starts empty
 * rather than null.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace DataModel
{
	[ProtoContract]
	public class DataModelShapeBaseList
	{

		[ProtoMember(1)]
		public List<DataModelShapeBase> serializedShapes = new List<DataModelShapeBase>();
	}
}
