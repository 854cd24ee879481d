// The scenes the host builds, in place of the engine's scene files: a plain list per scene. Art is blank.
// One object a line: two spaces of indent per level of the hierarchy; "prefab " before the name makes an
// asset that only Instantiate brings into the scene; "-" before the name leaves the object inactive;
// "[Tag]" after the name tags it. After the colon come its components, each with its inspector fields in
// parentheses: field=value, where a value is "text", a number, true/false, @Prefab, the name of an object in
// the scene (the object, or its component of the field's type), $Asset (a blank asset from the list in
// SceneContents.cs) or [a; b] for an array.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

static partial class Scenes
{
	class Node
	{
		public string name, tag;
		public bool prefab, inactive;
		public int depth;
		public Node parent;
		public GameObject go;
		public List<KeyValuePair<Type, string>> components = new List<KeyValuePair<Type, string>>();
	}

	static readonly Dictionary<string, string[]> contents = new Dictionary<string, string[]>();
	static readonly Dictionary<string, Func<object>> assets = new Dictionary<string, Func<object>>();

	public static void Build(string scene)
	{
		string[] lines;
		if (!contents.TryGetValue(scene, out lines)) { Debug.LogError("host: no scene named " + scene); return; }
		List<Node> nodes = Parse(lines);
		Dictionary<string, Node> byName = new Dictionary<string, Node>();
		foreach (Node n in nodes)
		{
			n.go = n.prefab || (n.parent != null && n.parent.prefab) ? GameObject.CreatePrefab(n.name) : new GameObject(n.name);
			n.prefab |= n.parent != null && n.parent.prefab;
			n.go.SetActive(false);
			if (n.tag != null) n.go.tag = n.tag;
			if (n.parent != null) n.go.transform.parent = n.parent.go.transform;
			if (!byName.ContainsKey(n.name)) byName[n.name] = n;
			foreach (KeyValuePair<Type, string> c in n.components) n.go.AddComponent(c.Key);
		}
		foreach (Node n in nodes)
			foreach (KeyValuePair<Type, string> c in n.components)
				if (c.Value != null) Assign(n.go.GetComponent(c.Key), c.Value, byName);
		foreach (Node n in nodes.OrderByDescending(x => x.depth)) if (!n.inactive) n.go.SetActive(true);
	}

	static List<Node> Parse(string[] lines)
	{
		List<Node> nodes = new List<Node>();
		List<Node> stack = new List<Node>();
		foreach (string raw in Expand(lines))
		{
			int depth = (raw.Length - raw.TrimStart(' ').Length) / 2;
			string line = raw.Trim();
			int colon = line.IndexOf(':');
			string head = colon < 0 ? line : line.Substring(0, colon).Trim();
			Node n = new Node { depth = depth };
			if (head.StartsWith("prefab ")) { n.prefab = true; head = head.Substring(7).Trim(); }
			if (head.StartsWith("-")) { n.inactive = true; head = head.Substring(1); }
			Match tag = Regex.Match(head, @"\s*\[(\w+)\]$");
			if (tag.Success) { n.tag = tag.Groups[1].Value; head = head.Substring(0, tag.Index); }
			n.name = head;
			while (stack.Count > depth) stack.RemoveAt(stack.Count - 1);
			n.parent = stack.Count > 0 ? stack[stack.Count - 1] : null;
			stack.Add(n);
			if (colon >= 0)
				foreach (Match m in Regex.Matches(line.Substring(colon + 1), @"(\w+)(?:\(((?:[^()""]|""[^""]*"")*)\))?"))
					n.components.Add(new KeyValuePair<Type, string>(FindType(m.Groups[1].Value), m.Groups[2].Success ? m.Groups[2].Value : null));
			nodes.Add(n);
		}
		return nodes;
	}

	/// <summary>A line with "{1-3}" stands for three copies of itself and of the lines indented under it,
	/// with 1, 2 and 3 in place of every "{1-3}" in them; inside [ ] it stands for the three items.</summary>
	static IEnumerable<string> Expand(string[] lines)
	{
		for (int i = 0; i < lines.Length; i++)
		{
			Match m = Range(lines[i]);
			if (!m.Success) { yield return lines[i]; continue; }
			int indent = Indent(lines[i]), end = i + 1;
			while (end < lines.Length && Indent(lines[end]) > indent) end++;
			for (int k = int.Parse(m.Groups[1].Value); k <= int.Parse(m.Groups[2].Value); k++)
				foreach (string e in Expand(lines.Skip(i).Take(end - i).Select(l => l.Replace(m.Value, k.ToString())).ToArray()))
					yield return e;
			i = end - 1;
		}
	}

	static int Indent(string line) { return line.Length - line.TrimStart(' ').Length; }

	static Match Range(string text)
	{
		foreach (Match m in Regex.Matches(text, @"\{(\d+)-(\d+)\}"))
			if (text.Substring(0, m.Index).Count(c => c == '[') == text.Substring(0, m.Index).Count(c => c == ']')) return m;
		return Match.Empty;
	}

	static Type FindType(string name)
	{
		foreach (Assembly a in new[] { typeof(BootStrap).Assembly, typeof(Engine).Assembly })
		{
			Type t = a.GetType(name) ?? a.GetTypes().FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x));
			if (t != null) return t;
		}
		throw new ArgumentException("host: no component type " + name);
	}

	static void Assign(Component target, string fields, Dictionary<string, Node> byName)
	{
		foreach (Match m in Regex.Matches(fields, @"(\w+)\s*=\s*(""[^""]*""|\[[^\]]*\]|[^,]+)"))
		{
			string field = m.Groups[1].Value;
			MemberInfo member = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				?? (MemberInfo)target.GetType().GetProperty(field);
			if (member == null) throw new ArgumentException("host: " + target.GetType().Name + " has no field " + field);
			Type type = member is FieldInfo ? ((FieldInfo)member).FieldType : ((PropertyInfo)member).PropertyType;
			object value = Value(m.Groups[2].Value.Trim(), type, byName);
			if (member is FieldInfo) ((FieldInfo)member).SetValue(target, value);
			else ((PropertyInfo)member).SetValue(target, value);
		}
	}

	static object Value(string text, Type type, Dictionary<string, Node> byName)
	{
		if (text.StartsWith("\"")) return text.Trim('"');
		if (text.StartsWith("["))
		{
			string[] items = text.Trim('[', ']').Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
				.SelectMany(item => { Match r = Regex.Match(item, @"\{(\d+)-(\d+)\}"); return !r.Success ? new[] { item }
					: Enumerable.Range(int.Parse(r.Groups[1].Value), int.Parse(r.Groups[2].Value) - int.Parse(r.Groups[1].Value) + 1).Select(k => item.Replace(r.Value, k.ToString())); }).ToArray();
			Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
			Array array = Array.CreateInstance(element, items.Length);
			for (int i = 0; i < items.Length; i++) array.SetValue(Value(items[i].Trim(), element, byName), i);
			if (type.IsArray) return array;
			IList list = (IList)Activator.CreateInstance(type);
			foreach (object o in array) list.Add(o);
			return list;
		}
		if (type == typeof(bool)) return bool.Parse(text);
		if (type.IsEnum) return Enum.Parse(type, text);
		if (type.IsPrimitive) return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		if (text.StartsWith("$")) return assets[text.Substring(1)]();
		Node n;
		if (!byName.TryGetValue(text.TrimStart('@'), out n)) throw new ArgumentException("host: no object " + text);
		if (type == typeof(GameObject)) return n.go;
		Component c = n.go.GetComponent(type);
		if (c == null) throw new ArgumentException("host: " + text + " has no " + type.Name);
		return c;
	}
}
