using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Galtarix.GALNEREL.DataLayer
{
    /// <summary>
    /// Defines json util functions
    /// </summary>
    public static class JsonWriter
    {        
        /// <summary>
        /// Serialize the given object to the file.
        /// The object is serialized according to DataContract that must exists and must not prevent the object from being serialized.
        /// </summary>
        /// <typeparam name="T">type of the object to serialized/</typeparam>
        /// <param name="filename">name of the file where to write the serialized version of the object.</param>
        /// <param name="dataObject">The object to serialize.</param>
        public static void ToFile<T>(string filename, T dataObject)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(ms, dataObject);
                // GetBuffer returns the whole internal buffer, so only the first Length bytes are
                // decoded to skip unused capacity.
                string jsonString = Encoding.UTF8.GetString(ms.GetBuffer(), 0, System.Convert.ToInt32(ms.Length));
                // The existing file is deleted first because CreateNew throws when the file
                // exists.
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
                // The StreamWriter uses UTF-8 without a byte order mark.
                using (System.IO.StreamWriter file = new System.IO.StreamWriter(new System.IO.FileStream(filename, System.IO.FileMode.CreateNew)))
                {                    
                    file.Write(jsonString);
                }
            }
        }
    }
}
