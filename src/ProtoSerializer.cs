using System;
using System.IO;
using ProtoBuf.Meta;

/// <summary>
/// Reads and writes the ProtoClasses contracts through protobuf-net's runtime model.
/// </summary>
public class ProtoSerializer
{
	public object Deserialize(Stream source, object value, Type type)
	{
		return RuntimeTypeModel.Default.Deserialize(source, value, type);
	}

	public void Serialize(Stream dest, object value)
	{
		RuntimeTypeModel.Default.Serialize(dest, value);
	}
}
