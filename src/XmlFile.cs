/*
 * Reads or writes a whole XML file as one object of type T with XmlSerializer, closing the stream
 * on both success and failure. Reading forbids DTDs and uses no resolver; writing creates or
 * truncates the file and lets others read it meanwhile.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

public static class XmlFile
{
	public static T ReadXmlFile<T>(string inputFilePath)
	{
		T result = default(T);
		XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
		StreamReader streamReader = new StreamReader(File.Open(inputFilePath, FileMode.Open, FileAccess.Read));
		try
		{
			XmlReaderSettings settings = new XmlReaderSettings
			{
				DtdProcessing = DtdProcessing.Prohibit,
				XmlResolver = null
			};
			using (XmlReader xmlReader = XmlReader.Create(streamReader, settings))
			{
				result = (T)xmlSerializer.Deserialize(xmlReader);
			}
		}
		finally
		{
			streamReader.Dispose();
		}
		return result;
	}

	public static void WriteXmlFile<T>(string filePath, T value)
	{
		XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
		StreamWriter streamWriter = new StreamWriter(File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.Read));
		try
		{
			xmlSerializer.Serialize(streamWriter, value);
		}
		finally
		{
			streamWriter.Dispose();
		}
	}
}
