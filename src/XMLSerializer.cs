/*
 * Converts objects to and from XML strings with XmlSerializer, encoding as ISO-8859-1 and mapping
 * bytes to chars one to one in both directions. Any exception is written to the console and
 * becomes null or default(T). Deserialization prohibits DTDs and disables external resolution.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;


public class XMLSerializer
{

    public static string SerializeObject(object obj)
    {
        try
        {
            var memoryStream = new MemoryStream();
            var xmlSerializer = new XmlSerializer(obj.GetType());
            // Latin-1 keeps each byte within 0–255, which ByteArrayToString maps straight to a
            // char.
            var xmlTextWriter = new System.Xml.XmlTextWriter(memoryStream, Encoding.GetEncoding("ISO-8859-1"));

            xmlSerializer.Serialize(xmlTextWriter, obj);
            return ByteArrayToString(((MemoryStream)xmlTextWriter.BaseStream).ToArray());

        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
        }

        return null;
    }

    public static T DeserializeObject<T>(string xml)
    {
        try
        {
            var xmlSerializer = new XmlSerializer(typeof(T));
            var memoryStream = new MemoryStream(StringToByteArray(xml));
            var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };

            return (T)xmlSerializer.Deserialize(XmlReader.Create(memoryStream, readerSettings));

        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
        }
        // After any failure, callers get null for reference types.
        return default(T);

    }

    public static byte[] StringToByteArray(string s)
    {
        byte[] B = new byte[s.Length];
        for (int i = 0; i < s.Length; i++)
        {
            // Only chars 0–255 round-trip; higher chars keep just their low byte.
            B[i] = (byte)(s[i]);
        }
        return B;
    }

    public static string ByteArrayToString(byte[] b)
    {
        string s = "";
        for (int i = 0; i < b.Length; i++)
        {
            s += ((char)(b[i])).ToString();
        }
        return s;
    }
}
