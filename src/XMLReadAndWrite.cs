/*
 * Serializes an object of type T to an XML file and reads it back with XmlSerializer. Writing
 * first creates the parent directory if needed and omits the xsi/xsd namespace declarations.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace EMVideoMonitor
{
    public class XMLReadAndWrite<T>
    {
        /// <summary>
        /// 写出XML
        /// </summary>
        public static void WriteXMLFile(string filePath, T xmlObject)
        {
            DirectoryInfo fatherDirectory = Directory.GetParent(filePath);
            if (!Directory.Exists(fatherDirectory.FullName))
            {
                Directory.CreateDirectory(fatherDirectory.FullName);
            }

            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            //设置命名空间和对应的URL(内容)为空 
            ns.Add("", "");//表示去除xmlns:xsi，xsd      
            XmlSerializer xs = new XmlSerializer(typeof(T));

            // FileMode.Create replaces any existing file.
            using (FileStream stream = new FileStream(filePath, FileMode.Create))
            {
                xs.Serialize(stream, xmlObject, ns);
                stream.Flush(true);
                stream.Close();
            }
        }

        /// <summary>
        /// 读取XML
        /// </summary>
        public static T ReadXMLFile(string filePath)
        {
            T t;
            XmlSerializer xs = new XmlSerializer(typeof(T));
            using (FileStream fileStream = new FileStream(filePath, FileMode.Open))
            {
                using (StreamReader streamReader = new StreamReader(fileStream, Encoding.Unicode))
                {
                    // The serializer reads the underlying stream, so the encoding comes from the
                    // XML itself rather than from the reader's Unicode setting.
                    t = (T)xs.Deserialize(streamReader.BaseStream);
                }
            }
            return t;
        }
    }
}
