/*
 * Converts objects to and from JSON text with DataContractJsonSerializer, using a fresh in-memory
 * stream for each call. Types must be ones that serializer can handle, and its exceptions pass to
 * the caller.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Melvevan.WeatherRadar.Utils
{
    public class JsonSerializerHelper
    {
        /// <summary>
        /// 对指定对象进行json序列化
        /// </summary>
        /// <param name="obj">要序列化的对象</param>
        /// <typeparam name="T">要序列化的对象类型</typeparam>
        /// <returns>序列化之后的Json字符串</returns>
        public static string Serialize<T>(T obj)
        {
            string jsonString;

            using (var ms = new MemoryStream())
            {
                var serializer = new DataContractJsonSerializer(typeof(T));
                serializer.WriteObject(ms, obj);
                // Rewinds so the reader starts at the first written byte instead of at the end.
                ms.Position = 0;

                // protecting the stream by releasing the unmanaged resources 
                using (var sr = new StreamReader(ms))
                {
                    jsonString = sr.ReadToEnd();
                }
            }

            return jsonString;
        }

        /// <summary>
        /// 对指定的Json字符串反序序列化
        /// </summary>
        /// <param name="json">Json字符串</param>
        /// <typeparam name="T">序列化后的对象类型</typeparam>
        /// <returns>返回目标对象</returns>
        public static T Deserialize<T>(string json)
        {
            T deserializedObj;

            // The string is encoded as UTF-16 bytes before reading, and the serializer detects
            // that encoding from the bytes.
            using (var ms = new MemoryStream(Encoding.Unicode.GetBytes(json)))
            {
                var serializer = new DataContractJsonSerializer(typeof(T));
                // If the JSON does not fit T, ReadObject throws and the exception reaches the
                // caller.
                deserializedObj = (T)serializer.ReadObject(ms);

                ms.Close();
            }

            return deserializedObj;
        }
    }
}
