using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

namespace Ageless
{
    /// <summary>
    /// Writes and reads objects as binary files, with paths relative to Application.persistentDataPath.
    /// </summary>
    public static class DataProcessing
    {
        public static void SerializeBinary(string path, object obj)
        {
            string fullPath = Path.Combine(Application.persistentDataPath, path);
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));

            using (FileStream stream = File.Create(fullPath))
            {
                new BinaryFormatter().Serialize(stream, obj);
            }
        }

        /// <summary>
        /// A missing file reads as the default, null for a class.
        /// </summary>
        public static T DeserializeBinary<T>(string path)
        {
            string fullPath = Path.Combine(Application.persistentDataPath, path);
            if (!File.Exists(fullPath))
            {
                return default(T);
            }

            using (FileStream stream = File.OpenRead(fullPath))
            {
                return (T)new BinaryFormatter().Deserialize(stream);
            }
        }
    }
}
