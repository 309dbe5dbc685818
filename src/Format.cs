/*
 * Formatting helpers: ShowPrecision returns one fixed format string, and ToJson serializes any
 * object with JavaScriptSerializer.
 */
using System.Web.Script.Serialization;

namespace GALBERIX.Monitoring.Utility
{
    public class Format
    {
        public static string ShowPrecision(string precision)
        {
            return "{0:0f}";
        }

        public static string ToJson(object obj)
        {
            var serializer = new JavaScriptSerializer();
            return serializer.Serialize(obj);
        }
    }
}
