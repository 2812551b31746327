using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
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
        /// Deserializes the object from the specified file name. Only the types that object can
        /// hold are read; a file naming any other type is refused.
        /// </summary>
        /// <typeparam name="T">Data type of the object you expect to deserialize.</typeparam>
        /// <param name="fileName">Name of the file.</param>
        /// <exception cref="SerializationException">The file names a type the object cannot hold.</exception>
        public static T BinaryDeserialize<T>(string fileName)
        {
            using (var stream = File.Open(fileName, FileMode.Open))
            {
                var binaryFormatter = new BinaryFormatter { Binder = new ExpectedTypesBinder(typeof(T)) };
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

        /// <summary>
        /// Binds the expected type and the types it can hold: those of its own assemblies (other
        /// than the framework's), primitives, strings, enums, decimals, dates, time spans and
        /// GUIDs, and arrays, nullables and generic collections of these.
        /// </summary>
        private sealed class ExpectedTypesBinder : SerializationBinder
        {
            private readonly Type expected;

            public ExpectedTypesBinder(Type expected)
            {
                this.expected = expected;
            }

            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !this.IsExpected(type))
                {
                    throw new SerializationException(string.Format("Type {0} is not expected in {1}", typeName, this.expected));
                }

                return type;
            }

            private bool IsExpected(Type type)
            {
                if (type.IsArray)
                {
                    return this.IsExpected(type.GetElementType());
                }

                if (type.IsGenericType)
                {
                    Type definition = type.GetGenericTypeDefinition();
                    return (definition == typeof(Nullable<>) || definition.Namespace == "System.Collections.Generic" || this.IsOwn(definition)) &&
                        type.GetGenericArguments().All(this.IsExpected);
                }

                return type == this.expected || this.IsOwn(type) || type.IsPrimitive || type.IsEnum || type == typeof(string) ||
                    type == typeof(decimal) || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid);
            }

            private bool IsOwn(Type type)
            {
                return type.Assembly != typeof(object).Assembly && type.Assembly != typeof(Uri).Assembly &&
                    (type.Assembly == this.expected.Assembly || (this.expected.IsGenericType && this.expected.GetGenericArguments().Any(a => a.Assembly == type.Assembly)));
            }
        }
    }
}
