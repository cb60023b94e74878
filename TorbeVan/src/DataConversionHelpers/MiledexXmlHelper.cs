using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace TorbeVan.DataConversionHelpers
{
    /// <summary>
    /// XML helpers built on XmlSerializer: objects to XML text, and XML from a path, bytes or a
    /// string back into objects.
    /// </summary>
    public static class MiledexXmlHelper
    {
        /// <summary>
        /// Serializes specified object to XML and saves it to file (of specified location exists)
        /// </summary>
        /// <typeparam name="T">Object class</typeparam>
        /// <param name="toSerialize">Object to serialize</param>
        /// <param name="filePath">File path to XML file</param>
        /// <param name="omitNamespaces">Should namespaces be omitted</param>
        /// <param name="omitXmlDeclaration">Should XML with Declaration start</param>
        /// <param name="encoding">XML encoding</param>
        /// <returns></returns>
        public static string SerializeObjectToXmlString<T>(this T toSerialize, string filePath = null, bool omitNamespaces = false, bool omitXmlDeclaration = false, Encoding encoding = null)
        {
            encoding = encoding ?? Encoding.UTF8;
            // An empty qualified name stops the serializer from adding the default xsi and xsd
            // namespace declarations.
            var xmlns = omitNamespaces ? new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty }) : null;

            // Uses the run-time type, so a derived object is written with its own members rather
            // than only those of T.
            var xmlSerializer = new XmlSerializer(toSerialize.GetType());
            var xmlWriterSettings = new XmlWriterSettings
            {
                Indent = true,
                OmitXmlDeclaration = omitXmlDeclaration,
                Encoding = encoding
            };

            // A StringWriter reports UTF-16, so the declaration says utf-16 regardless of the
            // encoding setting; a file with the declaration is written in UTF-16 to match it.
            using (var stringWriter = new StringWriter())
            using (var xml = XmlWriter.Create(stringWriter, xmlWriterSettings))
            {
                xmlSerializer.Serialize(xml, toSerialize, xmlns);
                // Flushed first, so the text read here holds the whole document.
                xml.Flush();
                var output = stringWriter.ToString();
                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    // When the folder does not exist the file is silently not written and only the
                    // string is returned. A bare file name is in the current folder.
                    if (Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(filePath))))
                    {
                        File.WriteAllText(filePath, output, omitXmlDeclaration ? new UTF8Encoding(false) : stringWriter.Encoding);
                    }
                }
                return output;
            }
        }

        /// <summary>
        /// Serializes input to specific class and returns as string
        /// </summary>
        /// <typeparam name="T">Output type</typeparam>
        /// <param name="input">Input object to serialize</param>
        /// <param name="omitNamespaces">Remove namespaces from xml attributes</param>
        /// <param name="omitXmlDeclaration">Remove XML declaration for root</param>
        /// <returns>Input converted to specific class serialized as XML</returns>
        public static string SerializeToXml<T>(object input, bool omitNamespaces = false, bool omitXmlDeclaration = false) where T : class
        {
            using (MemoryStream memStm = new MemoryStream())
            {
                var settings = new XmlWriterSettings
                {
                    CloseOutput = false,
                    Encoding = new UTF8Encoding(false),
                    OmitXmlDeclaration = omitXmlDeclaration,
                    Indent = true
                };

                XmlSerializerNamespaces ns = null;
                if (omitNamespaces)
                {
                    ns = new XmlSerializerNamespaces();
                    ns.Add("", "");
                }

                using (var xtw = XmlWriter.Create(memStm, settings))
                {
                    var serializer = new XmlSerializer(typeof(T));
                    serializer.Serialize(xtw, input, ns);
                }

                // The bytes are UTF-8 without a byte order mark, so they are decoded with UTF-8.
                return Encoding.UTF8.GetString(memStm.ToArray());
            }
        }

        /// <summary>
        /// Reads XML from a file path or URI; "as T" gives null when the root is a type other than
        /// T.
        /// </summary>
        public static T DeserializeXmlFromPatch<T>(string uri) where T : class
        {
            object obj;

            var xs = new XmlSerializer(typeof(T));
            using (var reader = XmlReader.Create(uri))
            {
                obj = xs.Deserialize(reader);
            }

            return obj as T;
        }

        public static T DeserializeXmlFromMemory<T>(byte[] input) where T : class
        {
            object obj;

            var xs = new XmlSerializer(typeof(T));
            using (var reader = XmlReader.Create(new MemoryStream(input)))
            {
                obj = xs.Deserialize(reader);
            }

            return obj as T;
        }

        public static T DeserializeXmlStringToObject<T>(string xml) where T : class
        {
            // The string is read as text, so the encoding that its declaration names is not used.
            var text = new StringReader(xml);
            object obj;

            var xs = new XmlSerializer(typeof(T));
            using (var reader = XmlReader.Create(text))
            {
                obj = xs.Deserialize(reader);
            }

            return obj as T;
        }
    }
}
