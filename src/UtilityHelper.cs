/*
 * Static helpers for several jobs: JSON conversion with both DataContractJsonSerializer and
 * Json.NET, and joining the string forms of enumerated items. They also write file bytes under the
 * configured root path and convert dates to and from tick counts since 1900-01-01. The typed
 * DataRow readers read a column with a fallback default, and all of them go through the private
 * GetValue, which chooses between the default and a converter delegate. GetRDSIP looks up an IP
 * address through DatabaseHelper and turns any failure into an empty string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using Newtonsoft.Json;
using GALBERIX.Monitoring.Utility.Configurations;


namespace GALBERIX.Monitoring.Utility
{
    public class UtilityHelper
    {
        /// <summary>
        /// The same base date that GetUpdateDateTicks and GetUpdateDate build for themselves.
        /// </summary>
        public static readonly DateTime BaseTime = new DateTime(1900, 1, 1);

        #region 序列化

        /// <summary>
        /// 对象序列化成Json
        /// </summary>
        /// <param name="obj">需要序列化或反序列化的对象</param>
        /// <returns></returns>
        public static string ToJson(object obj)
        {
            string serializeredScript = String.Empty;
            using (MemoryStream stream0 = new MemoryStream())
            {
                // The serializer is built for the runtime type of obj, so a null obj throws
                // NullReferenceException at GetType.
                DataContractJsonSerializer jsonSerializer0 = new DataContractJsonSerializer(obj.GetType());
                jsonSerializer0.WriteObject(stream0, obj);
                // Rewinds the stream so the reader starts at the JSON just written. StreamReader
                // decodes it as UTF-8, the serializer's default output encoding.
                stream0.Position = 0;

                using (StreamReader reader = new StreamReader(stream0))
                {
                    String temp = reader.ReadToEnd();
                    if (!String.IsNullOrEmpty(temp))
                    {
                        serializeredScript = temp;
                    }
                }
            }

            return serializeredScript;
        }

        /// <summary>
        /// 对象反序列化
        /// </summary>
        /// <param name="type"></param>
        /// <param name="serializeredScript"></param>
        /// <returns></returns>
        public static object FromJson(Type type, string serializeredScript)
        {
            object obj = null;
            // The string is encoded as UTF-8 to match what DataContractJsonSerializer reads by
            // default. The caller casts the returned object to type.
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(serializeredScript)))
            {
                DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(type);
                obj = jsonSerializer.ReadObject(stream);
            }

            return obj;
        }

        /// <summary>
        /// 将对像转换成Json对像
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string ToNewtonJson(object obj)
        {
            string jsonStr = string.Empty;
            // Uses Json.NET's default settings, so the output can differ from ToJson for the same
            // object, for example in how DateTime values are written.
            jsonStr = JsonConvert.SerializeObject(obj);

            return jsonStr;
        }

        /// <summary>
        /// 将对像转换成Json对像，然后解析回对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json"></param>
        /// <returns></returns>
        public static T DeserializeJsonToObject<T>(string json) where T : class
        {
            JsonSerializer serializer = new JsonSerializer();
            System.IO.StringReader sr = new System.IO.StringReader(json);
            Object jsonObject = serializer.Deserialize(new JsonTextReader(sr), typeof(T));
            // The as cast gives null instead of throwing when the result is not a T. Empty json
            // text also deserializes to null.
            T jsonT = jsonObject as T;

            return jsonT;
        }

        /// <summary>
        /// 将JSON字符串反序列化成T类型的List
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json"></param>
        /// <returns></returns>
        public static List<T> DeserializeJsonToList<T>(string json) where T : class
        {
            JsonSerializer serializer = new JsonSerializer();
            StringReader sr = new StringReader(json);
            // Expects a JSON array; empty input gives null.
            Object jsonObject = serializer.Deserialize(new JsonTextReader(sr), typeof(List<T>));
            List<T> jsonT = jsonObject as List<T>;

            return jsonT;
        }

        #endregion 序列化

        /// <summary>
        /// 串连指定枚举器中字符串
        /// </summary>
        /// <param name="enumerator">字串枚举器</param>
        /// <returns></returns>
        public static string JoinString(System.Collections.IEnumerator enumerator)
        {
            return JoinString(enumerator, null, ",");
        }

        /// <summary>
        /// 串连指定枚举器中字符串
        /// </summary>
        /// <param name="enumerator">字串枚举器</param>
        /// <param name="separator">字串分隔符</param>
        /// <returns></returns>
        public static string JoinString(System.Collections.IEnumerator enumerator, string separator)
        {
            return JoinString(enumerator, null, separator);
        }

        /// <summary>
        /// 串连指定枚举器中字符串
        /// </summary>
        /// <param name="enumerator">字串枚举器</param>
        /// <param name="match">匹判条件</param>
        /// <param name="separator">字串分隔符</param>
        /// <returns></returns>
        public static string JoinString(System.Collections.IEnumerator enumerator, Predicate<string> match, string separator)
        {
            if (enumerator == null)
            {
                return string.Empty;
            }

            System.Collections.ArrayList al = new System.Collections.ArrayList();

            while (enumerator.MoveNext())
            {
                string str = string.Empty;
                // Null items are skipped before the predicate runs, and a null match accepts every
                // remaining item. Example: items "a", null and 7 with match null and separator ","
                // give "a,7".
                if (enumerator.Current != null)
                {
                    str = enumerator.Current.ToString();
                    if (match == null)
                    {
                        al.Add(str);
                    }
                    else if (match != null && match(str))
                    {
                        al.Add(str);
                    }
                }
            }

            if (al.Count == 0)
            {
                return string.Empty;
            }

            // ArrayList.ToArray with typeof(string) builds the string[] that string.Join needs.
            string[] strResult = (string[])al.ToArray(typeof(string));
            return string.Join(separator, strResult);
        }

        /// <summary>
        /// 把语音文件存储在Server端指定的目录
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="type">类型（1：语音文件；2：固件文件）</param>
        /// <param name="fileData">文件数据流</param>
        /// <returns>文件路径</returns>
        public static string SaveFile(string fileName, int type, byte[] fileData)
        {
            // The root directory is created when it is missing, and errors from that step are
            // thrown again.
            string rootPath = ApplicationServerConfiguration.Instance.RootPath;
            try
            {
                if (!Directory.Exists(rootPath))
                {
                    Directory.CreateDirectory(rootPath);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // Path.Combine returns fileName alone when it is rooted, so the containment check
            // below also covers absolute names.
            string path = Path.Combine(rootPath, fileName);
            string baseFullPath = Path.GetFullPath(rootPath);
            // A trailing separator is added so the prefix test matches whole directory names. With
            // root C:\data, the path C:\data2\x.bin fails the check instead of passing as a prefix
            // match.
            if (!baseFullPath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !baseFullPath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                baseFullPath += Path.DirectorySeparatorChar;
            }

            // Example: fileName ..\x.bin resolves outside the root and raises ArgumentException
            // before anything is deleted or written. The comparison ignores case.
            if (!Path.GetFullPath(path).StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("The file name must refer to a location inside the root path.", "fileName");
            }

            try
            {
                // An existing file of the same name is deleted first, then recreated and filled
                // with fileData; a null fileData throws at fileData.Length.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                try
                {
                    fs.Write(fileData, 0, fileData.Length);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            // Returns the combined path, not the normalized full path.
            return path;
        }

        /// <summary>
        /// 把指定的UpdateDate值转换为TICKS值
        /// </summary>
        /// <param name="queryTime">指定的UpdateDate值</param>
        /// <returns>UpdateDate对应的TICKS值</returns>
        public static long GetUpdateDateTicks(DateTime queryTime)
        {
            DateTime dtBaseTime = new DateTime(1900, 1, 1);

            // Example: 1900-01-02 gives 864,000,000,000 ticks, one day at ten million ticks per
            // second; dates before 1900-01-01 give negative values.
            return (queryTime - dtBaseTime).Ticks;
        }

        /// <summary>
        /// 把指定的TICKS值转换为UpdateDate值
        /// </summary>
        /// <param name="queryTimeTicks">指定的TICKS值</param>
        /// <returns>TICKS对应的UpdateDate值</returns>
        public static DateTime GetUpdateDate(long queryTimeTicks)
        {
            DateTime dtBaseTime = new DateTime(1900, 1, 1);

            // Inverse of GetUpdateDateTicks: 864000000000 returns 1900-01-02. The result has
            // DateTimeKind.Unspecified, whatever the kind of the original value.
            return dtBaseTime.AddTicks(queryTimeTicks);
        }

        #region 获取DataRow中Value值

        public static bool GetBooleanValue(DataRow drValue, string columnName, bool defaultValue)
        {
            // Convert.ToBoolean turns numbers into true when they are nonzero and accepts the
            // strings True and False in any case; any other string throws FormatException.
            return GetValue<bool>(drValue, columnName, defaultValue, v => Convert.ToBoolean(v));
        }

        public static string GetStringValue(DataRow drValue, string columnName, string defaultValue)
        {
            // A null default is replaced with an empty string, and found values are trimmed.
            return GetValue<string>(drValue, columnName, defaultValue == null ? string.Empty : defaultValue, v => Convert.ToString(v).Trim());
        }

        public static int GetInt32Value(DataRow drValue, string columnName, int defaultValue)
        {
            return GetValue<int>(drValue, columnName, defaultValue, v => Convert.ToInt32(v));
        }

        public static long GetInt64Value(DataRow drValue, string columnName, long defaultValue)
        {
            return GetValue<long>(drValue, columnName, defaultValue, v => Convert.ToInt64(v));
        }

        public static int? GetInt32NullableValue(DataRow drValue, string columnName, int? defaultValue)
        {
            // The int from Convert.ToInt32 converts implicitly to int?, so a stored value never
            // yields null; only a missing column or DBNull returns defaultValue.
            return GetValue<int?>(drValue, columnName, defaultValue, v => Convert.ToInt32(v));
        }

        public static float GetFloatValue(DataRow drValue, string columnName, float defaultValue)
        {
            // Parses the value's ToString output, which follows the current culture; the same
            // holds for the float? and double readers below.
            return GetValue<float>(drValue, columnName, defaultValue, v => float.Parse(v.ToString()));
        }

        public static float? GetFloatNullableValue(DataRow drValue, string columnName, float? defaultValue)
        {
            return GetValue<float?>(drValue, columnName, defaultValue, v => float.Parse(v.ToString()));
        }

        public static double GetDoubleValue(DataRow drValue, string columnName, double defaultValue)
        {
            return GetValue<double>(drValue, columnName, defaultValue, v => double.Parse(v.ToString()));
        }

        public static double? GetDoubleNullableValue(DataRow drValue, string columnName, double? defaultValue)
        {
            return GetValue<double?>(drValue, columnName, defaultValue, v => double.Parse(v.ToString()));
        }

        public static DateTime? GetDateTimeNullableValue(DataRow drValue, string columnName, DateTime? defaultValue)
        {
            return GetValue<DateTime?>(drValue, columnName, defaultValue, v => Convert.ToDateTime(v));
        }

        public static DateTime GetDateTimeValue(DataRow drValue, string columnName, DateTime defaultValue)
        {
            return GetValue<DateTime>(drValue, columnName, defaultValue, v => Convert.ToDateTime(v));
        }

        /// <summary>
        /// 取得RDS机器IP
        /// </summary>
        /// <returns></returns>
        public static string GetRDSIP()
        {
            string ret = "";

            try
            {
                using (DatabaseHelper db = new DatabaseHelper())
                {
                    // The query takes no parameters; the workstation type value is written
                    // directly into the SQL text.
                    String strSQL = String.Format(@"SELECT IPAddress FROM TBL_WorkStation WHERE WorkStationType = {0}", 23);
                    object obj = db.ExecuteScalar(strSQL);
                    // A null result, or any exception from opening or querying the database,
                    // leaves the empty string as the result.
                    if (obj != null)
                    {
                        ret = obj.ToString();
                    }
                }
            }
            catch (Exception)
            {
            }

            return ret;
        }


        private static T GetValue<T>(DataRow drValue, string columnName, T defaultValue, Func<object, T> func)
        {
            // Falls back to defaultValue when the column does not exist or holds DBNull. A
            // conversion error from func is not caught and reaches the caller.
            if (drValue.Table.Columns.Contains(columnName) && drValue[columnName] != null && drValue[columnName] != DBNull.Value)
            {
                return func(drValue[columnName]);
            }

            return defaultValue;
        }

        #endregion 获取DataRow中Value值
    }
}
