using System;
using System.IO;
using ProtoBuf.Meta;

/// <summary>
/// The protobuf model of the DataModel types ([ProtoContract] classes). Deserialize merges the
/// stream into the given instance, which callers then read.
/// </summary>
public sealed class DataModelSerializer
{
	public void Serialize(Stream dest, object value)
	{
		RuntimeTypeModel.Default.Serialize(dest, value);
	}

	public object Deserialize(Stream source, object value, Type type)
	{
		return RuntimeTypeModel.Default.Deserialize(source, value, type);
	}
}
