/*
 * Converts JSON text to plain collections through Newtonsoft's token tree: deserialise reads one
 * token, checks that the whole text was used and that the token is an object, and then convert
 * walks it recursively.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace library.data
{
	/* JSON text to and from dictionaries: objects become Dictionary<string, object>, arrays List<object> */
	public class JsonSerialiser
	{
		public string serialise(Dictionary<string, object> data)
		{
			return JsonConvert.SerializeObject(data);
		}

		public byte[] serialiseToBytes(Dictionary<string, object> data)
		{
			return Encoding.UTF8.GetBytes(serialise(data));
		}

		/* malformed text, trailing text or a top level that is not an object throws */
		public Dictionary<string, object> deserialise(string text)
		{
			using (JsonTextReader reader = new JsonTextReader(new StringReader(text)))
			{
				// Keeps date-like strings as strings instead of turning them into DateTime values.
				reader.DateParseHandling = DateParseHandling.None;
				JToken token = JToken.ReadFrom(reader);
				// A second successful Read means more tokens follow the first value, as in {} {}.
				if (reader.Read())
				{
					throw new JsonReaderException("trailing text after JSON");
				}
				if (token.Type != JTokenType.Object)
				{
					throw new JsonReaderException("JSON is not an object");
				}
				return (Dictionary<string, object>)convert(token);
			}
		}

		private object convert(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JProperty p in ((JObject)token).Properties())
					{
						dict[p.Name] = convert(p.Value);
					}
					return dict;
				case JTokenType.Array:
					List<object> list = new List<object>();
					foreach (JToken item in (JArray)token)
					{
						list.Add(convert(item));
					}
					return list;
				case JTokenType.Null:
					// JSON null becomes a C# null rather than a JValue.
					return null;
				default:
					// Other scalars come back as the value their JValue holds: integers as long
					// (BigInteger when too large), floats as double and strings as string.
					return ((JValue)token).Value;
			}
		}
	}
}
