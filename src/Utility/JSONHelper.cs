/*
 * A thin wrapper over Json.NET for whole lists. Serialize writes a list as a JSON array, and
 * Deserializes reads one back into List<T>. A null list becomes "null", and the text "null" comes
 * back as a null list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Utility
{
    /// <summary>
    /// JSON序列化帮助类
    /// </summary>
    public static class JSONHelper
    {
        /// <summary>
        /// 将列表序列化为JSON字符串
        /// </summary>
        public static string Serialize<T>(List<T> list)
        {
            return JsonConvert.SerializeObject(list);
        }

        /// <summary>
        /// 将JSON字符串反序列化为列表
        /// </summary>
        public static List<T> Deserializes<T>(string json)
        {
            return JsonConvert.DeserializeObject<List<T>>(json);
        }
    }
}
