// Stand-in for LitJson (the JSON reader NetManager uses; NuGet serves no LitJson): JsonMapper.ToObject and
// JsonData's indexer, Keys and int conversion, handed on to System.Text.Json.
using System.Collections.Generic;
using System.Text.Json;

namespace LitJson
{
	public class JsonData
	{
		readonly JsonElement m_Element;
		JsonData(JsonElement element) { m_Element = element; }
		internal static JsonData Parse(string json) { using (JsonDocument doc = JsonDocument.Parse(json)) return new JsonData(doc.RootElement.Clone()); }

		public JsonData this[string key] { get { return new JsonData(m_Element.GetProperty(key)); } }
		public ICollection<string> Keys
		{
			get
			{
				List<string> keys = new List<string>();
				foreach (JsonProperty p in m_Element.EnumerateObject()) keys.Add(p.Name);
				return keys;
			}
		}
		public static explicit operator int(JsonData data) { return data.m_Element.ValueKind == JsonValueKind.String ? int.Parse(data.m_Element.GetString()) : data.m_Element.GetInt32(); }
		public override string ToString() { return m_Element.ValueKind == JsonValueKind.String ? m_Element.GetString() : m_Element.GetRawText(); }
	}

	public static class JsonMapper
	{
		public static JsonData ToObject(string json) { return JsonData.Parse(json); }
	}
}
