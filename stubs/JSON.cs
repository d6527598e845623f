// Stand-in for the scripts' JSON helper: one JSON object, handed on to System.Text.Json.
using System.Text.Json;
using System.Text.Json.Nodes;

public class JSON
{
	private JsonObject fields = new JsonObject();
	
	public object this[string name]
	{
		set { fields[name] = JsonSerializer.SerializeToNode(value); }
	}
	
	public string serialized
	{
		get { return fields.ToJsonString(); }
		set { fields = JsonNode.Parse(value).AsObject(); }
	}
	
	public string ToString(string name)
	{
		return fields[name]?.ToString();
	}
	
	public float ToFloat(string name)
	{
		return fields[name].GetValue<float>();
	}
}
