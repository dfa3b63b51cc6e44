// Stand-in for MiniJSON: Json.Serialize hands on to System.Text.Json.
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		public static string Serialize(object obj) => JsonSerializer.Serialize(obj);
	}
}
