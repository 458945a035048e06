/*
 * Turns objects into binary-formatter bytes or files and reads them back. A binder rebinds every
 * stored type name to the running assembly, so data written by one build can load in another. File
 * reads return null rather than throwing when the file is absent or cannot be decoded.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class EasySerializer
{

	/// <summary>
	/// Serializes into an in-memory stream and returns its bytes; the whole object graph must be
	/// serializable or Serialize throws.
	/// </summary>
	public static byte[] SerializeObjectToByteArray(object serializableObject)
	{
		byte[] retVal =  null;
		BinaryFormatter bf = new BinaryFormatter();
		using (MemoryStream ms = new MemoryStream()) {
			bf.Serialize(ms, serializableObject);
			retVal = ms.ToArray();
		}
		return retVal;
	}
	
	public static void SerializeObjectToFile(object serializableObject, string dirPath, string fileName = "Data.svd")
	{
		// The directory and name are joined with no separator, so dirPath must end with one, or be
		// empty to use the working directory.
		string path = dirPath + fileName;
		Stream stream = null;
	
		if (dirPath != "" && !new DirectoryInfo(dirPath).Exists)
			Directory.CreateDirectory(dirPath);
		
		BinaryFormatter serializer = new BinaryFormatter();
		
		stream = File.Open(path, FileMode.Create);
		((BinaryFormatter)serializer).Binder = new VersionDeserializationBinder(); 
		serializer.Serialize(stream, serializableObject);
		stream.Close();
	}

	public static object DeserializeObjectFromFile(string dirPath, string fileName = "Data.svd")
	{
		string path = dirPath + fileName;
		if (!File.Exists(path)) return null;
		
		Stream stream = null;
		try
		{
			stream = File.Open(path, FileMode.Open);
		}
		catch (FileNotFoundException)
		{
			return null;
		}
			
		BinaryFormatter deserializer = new BinaryFormatter();
		deserializer.Binder = new VersionDeserializationBinder();
		object newData = null;
		try
		{
			// Any decode failure is logged and leaves newData null, so callers see the same null
			// as for a missing file.
			newData = deserializer.Deserialize(stream);
		}
		catch (Exception ex)
		{
			Debug.Log(ex.ToString());
		}
		stream.Close();
		
		return newData;
	}
}
 
public sealed class VersionDeserializationBinder : SerializationBinder 
{ 
    public override Type BindToType(string assemblyName, string typeName)
    {
        if (!string.IsNullOrEmpty(assemblyName) && !string.IsNullOrEmpty(typeName)) 
        { 
			// The stored assembly name is discarded, so the type is looked up only in the
			// executing assembly.
			assemblyName = System.Reflection.Assembly.GetExecutingAssembly().FullName; 
			
			// The following line of code returns the type. 
			return Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
        }

        return null;
    } 
} 
