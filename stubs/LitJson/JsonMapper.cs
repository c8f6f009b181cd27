// Stand-in for LitJson (not LitJson's code): the members the scripts call, handed on to Newtonsoft.Json.
// Public fields are written and read, members the target type lacks are skipped, empty text reads as null.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LitJson
{
	public static class JsonMapper
	{
		public static string ToJson(object obj)
		{
			return JsonConvert.SerializeObject(obj);
		}

		public static T ToObject<T>(string json)
		{
			// Newtonsoft matches JSON names to members without regard to case. LitJson matches
			// them exactly.
			return JsonConvert.DeserializeObject<T>(json);
		}

		public static JsonData ToObject(string json)
		{
			return new JsonData(JToken.Parse(json));
		}
	}

	public class JsonData
	{
		readonly JToken token;

		public JsonData(JToken token)
		{
			this.token = token;
		}

		public int Count { get { return ((JContainer)token).Count; } }

		public JsonData this[int index] { get { return new JsonData(token[index]); } }

		// A string element's text without quotes; any other value as JSON.
		public override string ToString()
		{
			return token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
		}
	}
}
