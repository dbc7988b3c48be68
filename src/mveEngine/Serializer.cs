/*
 * Writes any object graph to a file with BinaryFormatter, and reads it back as a plain object that
 * the caller must cast.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace mveEngine
{
    public static class Serializer
    {
        public static void Serialization(string path, object obj)
        {
            // File.Create replaces any existing file at the path.
            using (var stream = File.Create(path))
            {
                new BinaryFormatter().Serialize(stream, obj);
            }
        }

        public static object Deserialization(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return new BinaryFormatter().Deserialize(stream);
            }
        }
    }
}
