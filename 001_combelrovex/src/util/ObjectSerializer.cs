using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace com.belrovex.util
{
	/// <summary>
	/// Turns serializable objects into bytes and back with the BinaryFormatter. Failures come out
	/// as IOException, which is what callers catch to fall back to plain text.
	/// </summary>
	public class ObjectSerializer
	{
		public static sbyte[] serialize(object o)
		{
			MemoryStream stream = new MemoryStream();
			try
			{
				new BinaryFormatter().Serialize(stream, o);
			}
			catch (SerializationException e)
			{
				throw new IOException("Cannot serialize " + o, e);
			}
			// A real sbyte[], since Array.Copy refuses to copy between byte[] and sbyte[].
			byte[] b = stream.ToArray();
			sbyte[] s = new sbyte[b.Length];
			Buffer.BlockCopy(b, 0, s, 0, b.Length);
			return s;
		}
		
		public static object unserialize(sbyte[] data)
		{
			try
			{
				return new BinaryFormatter().Deserialize(new MemoryStream(StringTools.ToByteArray(data)));
			}
			catch (SerializationException e)
			{
				throw new IOException("Not a serialized object", e);
			}
		}
	}
}
