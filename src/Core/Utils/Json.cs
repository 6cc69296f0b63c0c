/*
 * Builds the JSON text returned to ajax callers, always wrapped in parentheses. An instance
 * collects name and value pairs into one object, while the static helpers serialize whole objects
 * or make the standard success and failure replies.
 */
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace VALRELIO.Services.ESignature.Core.Utils
{
    /// <summary>
    /// ashx接口返回的JSON文本，外加一对圆括号
    /// </summary>
    public class Json
    {
        private readonly List<string> members = new List<string>();

        // 添加成员，value为JSON字面量
        public void Add(string name, string value)
        {
            // Only the name is escaped; value goes in as given, so it must already be JSON, such
            // as true or a serialized string.
            members.Add(new JavaScriptSerializer().Serialize(name) + ":" + value);
        }

        public override string ToString()
        {
            return "({" + string.Join(",", members) + "})";
        }

        // 序列化对象或列表
        public static string Serialize(object value)
        {
            return "(" + new JavaScriptSerializer().Serialize(value) + ")";
        }

        public static string MakeSuccessJsonString()
        {
            Json jo = new Json();
            jo.Add("Success", "true");
            return jo.ToString();
        }

        public static string MakeFailJsonString(string message)
        {
            Json jo = new Json();
            jo.Add("Success", "false");
            jo.Add("ErrorMessage", new JavaScriptSerializer().Serialize(message));
            return jo.ToString();
        }
    }
}
