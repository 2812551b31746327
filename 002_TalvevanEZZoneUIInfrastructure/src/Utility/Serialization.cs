using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using System.Xml.Serialization;

using Talvevan.EZZone.UI.Infrastructure.Services;

namespace Talvevan.EZZone.UI.Infrastructure.Utility
{
    /// <summary>
    /// Provides common methods for serializing and deserializing objects
    /// in the application to persist information to the file system.
    /// </summary>
    public static class Serialization
    {
        /// <summary>
        /// Serializes the specified binary serializable object to the specified file name.
        /// </summary>
        /// <param name="obj">The binary serializable.</param>
        /// <param name="fileName">Name of the file.</param>
        public static void BinarySerialize(object obj, string fileName)
        {
            FileService.CreatePath(Path.GetDirectoryName(fileName));

            using (var stream = File.Open(fileName, FileMode.Create))
            {
                var binaryFormatter = new BinaryFormatter();
                binaryFormatter.Serialize(stream, obj);
            }
        }

        /// <summary>
        /// Deserializes the object from the specified file name.
        /// </summary>
        /// <typeparam name="T">Data type of the object you expect to deserialize.</typeparam>
        /// <param name="fileName">Name of the file.</param>
        public static T BinaryDeserialize<T>(string fileName)
        {
            using (var stream = File.Open(fileName, FileMode.Open))
            {
                var binaryFormatter = new BinaryFormatter();
                return (T)binaryFormatter.Deserialize(stream);
            }
        }

        /// <summary>
        /// Serializes the specified XML serializable object to the specified file name.
        /// </summary>
        /// <param name="obj">The XML serializable.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <exception cref="System.ArgumentNullException">obj</exception>
        public static void XMLSerialize(object obj, string fileName)
        {
            if (obj == null)
            {
                throw new System.ArgumentNullException("obj");
            }

            FileService.CreatePath(Path.GetDirectoryName(fileName));

            using (Stream stream = File.Open(fileName, FileMode.Create))
            {
                var xmlSerializer = new XmlSerializer(obj.GetType());
                xmlSerializer.Serialize(stream, obj);
            }
        }

        /// <summary>
        /// Deserializes the object from the specified file name.
        /// </summary>
        /// <typeparam name="T">Data type of the object expected when deserializing.</typeparam>
        /// <param name="fileName">Name of the file.</param>
        public static T XmlDeserialize<T>(string fileName)
        {
            using (Stream stream = File.Open(fileName, FileMode.Open))
            {
                return XmlDeserialize<T>(stream);
            }
        }

        /// <summary>
        /// Deserializes the object from the specified stream.
        /// </summary>
        /// <typeparam name="T">Data type of the object expected when deserializing.</typeparam>
        /// <param name="stream">The stream.</param>
        public static T XmlDeserialize<T>(Stream stream)
        {
            var xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (var reader = XmlReader.Create(stream, settings))
            {
                return (T)xmlSerializer.Deserialize(reader);
            }
        }
    }
}
