// Stand-in for the SmartFox client API (Sfs2X): the readable dump of SFSObject/SFSArray (GetDump).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Sfs2X.Entities.Data
{
	static class SFSDump
	{
		// format: one "(type) key: value" a line, nested values indented; otherwise one line in braces.
		public static string Dump(IEnumerable<KeyValuePair<string, SFSDataWrapper>> items, bool format, int depth, bool isArray)
		{
			var parts = new List<string>();
			foreach (var item in items)
			{
				SFSDataType type = (SFSDataType)item.Value.Type;
				object v = item.Value.Data;
				string head = "(" + type.ToString().ToLowerInvariant() + ") " + (isArray ? "" : item.Key + ": ");
				string body;
				if (v is ISFSObject o)
				{
					body = o.Size() == 0 ? "{}" : format ? "\n" + Dump(o.GetKeys().Select(k => new KeyValuePair<string, SFSDataWrapper>(k, o.GetData(k))), true, depth + 1, false) : o.GetDump(false);
				}
				else if (v is ISFSArray a)
				{
					body = a.Size() == 0 ? "[]" : format ? "\n" + Dump(Enumerable.Range(0, a.Size()).Select(i => new KeyValuePair<string, SFSDataWrapper>(null, a.GetWrappedElementAt(i))), true, depth + 1, true) : a.GetDump(false);
				}
				else if (v is string s)
				{
					body = s;
				}
				else if (v is IEnumerable e)
				{
					body = "[" + string.Join(", ", e.Cast<object>()) + "]";
				}
				else
				{
					body = v == null ? "null" : v.ToString();
				}
				parts.Add((format ? new string('\t', depth) : "") + head + body);
			}
			if (format)
			{
				return string.Join("\n", parts);
			}
			return (isArray ? "[" : "{") + string.Join("; ", parts) + (isArray ? "]" : "}");
		}
	}
}
