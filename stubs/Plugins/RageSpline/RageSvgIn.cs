// Stand-in for the RageTools SVG importer: reads <path>, <polygon>, <polyline> and <rect> outlines into child RageSpline objects.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

public class RageSvgIn : MonoBehaviour
{
	public float AntialiasWidth;
	// Depth given to the imported shapes' meshes.
	public float ExtrudeDepth = 0.02f;

	private int _count;

	// Makes one child RageSpline per closed sub-path (y flipped so the drawing is upright); false when
	// the text is not SVG or holds no outline.
	public bool ImportData(ref string svgText)
	{
		XmlDocument doc = new XmlDocument();
		try
		{
			XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
			using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(svgText ?? string.Empty), settings))
			{
				doc.Load(reader);
			}
		}
		catch (XmlException)
		{
			return false;
		}
		_count = 0;
		foreach (XmlNode node in doc.GetElementsByTagName("*"))
		{
			if (!(node is XmlElement element))
			{
				continue;
			}
			try
			{
				ReadElement(element);
			}
			catch (FormatException)
			{
				// A malformed outline is skipped.
			}
		}
		return _count > 0;
	}

	private void ReadElement(XmlElement element)
	{
		switch (element.LocalName)
		{
			case "path":
				ReadPath(element, element.GetAttribute("d"));
				break;
			case "polygon":
			case "polyline":
				ReadPath(element, "M" + element.GetAttribute("points") + "Z");
				break;
			case "rect":
				float x = Number(element.GetAttribute("x")), y = Number(element.GetAttribute("y"));
				float w = Number(element.GetAttribute("width")), h = Number(element.GetAttribute("height"));
				ReadPath(element, string.Format(CultureInfo.InvariantCulture, "M{0},{1}h{2}v{3}h{4}Z", x, y, w, h, -w));
				break;
		}
	}

	private static float Number(string text)
	{
		float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value);
		return value;
	}

	private void ReadPath(XmlElement element, string data)
	{
		List<RageSplinePoint> points = new List<RageSplinePoint>();
		Vector2 current = Vector2.zero, start = Vector2.zero, lastCtrl = Vector2.zero;
		char command = 'M', previous = ' ';
		int i = 0;
		while (true)
		{
			SkipSeparators(data, ref i);
			if (i >= data.Length)
			{
				break;
			}
			if (char.IsLetter(data[i]))
			{
				command = data[i++];
				if (command == 'Z' || command == 'z')
				{
					Close(element, points);
					points = new List<RageSplinePoint>();
					current = start;
					previous = command;
					continue;
				}
			}
			bool relative = char.IsLower(command);
			Vector2 origin = relative ? current : Vector2.zero;
			switch (char.ToUpperInvariant(command))
			{
				case 'M':
					if (points.Count > 1)
					{
						Close(element, points);
					}
					points = new List<RageSplinePoint>();
					current = start = origin + ReadPoint(data, ref i);
					Add(points, current);
					// Further pairs after a moveto are linetos.
					command = relative ? 'l' : 'L';
					break;
				case 'L':
					current = origin + ReadPoint(data, ref i);
					Add(points, current);
					break;
				case 'H':
					current = new Vector2((relative ? current.x : 0f) + ReadNumber(data, ref i), current.y);
					Add(points, current);
					break;
				case 'V':
					current = new Vector2(current.x, (relative ? current.y : 0f) + ReadNumber(data, ref i));
					Add(points, current);
					break;
				case 'C':
				case 'S':
				{
					Vector2 c1 = char.ToUpperInvariant(command) == 'C' ? origin + ReadPoint(data, ref i)
						: ("CcSs".IndexOf(previous) >= 0 ? 2f * current - lastCtrl : current);
					Vector2 c2 = origin + ReadPoint(data, ref i);
					Vector2 end = origin + ReadPoint(data, ref i);
					Curve(points, current, c1, c2, end);
					lastCtrl = c2;
					current = end;
					break;
				}
				case 'Q':
				case 'T':
				{
					Vector2 q = char.ToUpperInvariant(command) == 'Q' ? origin + ReadPoint(data, ref i)
						: ("QqTt".IndexOf(previous) >= 0 ? 2f * current - lastCtrl : current);
					Vector2 end = origin + ReadPoint(data, ref i);
					Curve(points, current, current + (q - current) * (2f / 3f), end + (q - end) * (2f / 3f), end);
					lastCtrl = q;
					current = end;
					break;
				}
				case 'A':
					// Arcs are approximated by a straight line to their end point.
					for (int k = 0; k < 5; k++)
					{
						ReadNumber(data, ref i);
					}
					current = origin + ReadPoint(data, ref i);
					Add(points, current);
					break;
				default:
					i++;
					break;
			}
			previous = command;
		}
		if (points.Count > 2)
		{
			Close(element, points);
		}
	}

	private static void SkipSeparators(string data, ref int i)
	{
		while (i < data.Length && (char.IsWhiteSpace(data[i]) || data[i] == ','))
		{
			i++;
		}
	}

	private static float ReadNumber(string data, ref int i)
	{
		SkipSeparators(data, ref i);
		int begin = i;
		if (i < data.Length && (data[i] == '-' || data[i] == '+'))
		{
			i++;
		}
		bool dot = false;
		while (i < data.Length && (char.IsDigit(data[i]) || (data[i] == '.' && !dot)))
		{
			dot |= data[i] == '.';
			i++;
		}
		if (i < data.Length && (data[i] == 'e' || data[i] == 'E'))
		{
			i++;
			if (i < data.Length && (data[i] == '-' || data[i] == '+'))
			{
				i++;
			}
			while (i < data.Length && char.IsDigit(data[i]))
			{
				i++;
			}
		}
		if (i == begin)
		{
			throw new FormatException("SVG path: number expected at " + begin);
		}
		return float.Parse(data.Substring(begin, i - begin), NumberStyles.Float, CultureInfo.InvariantCulture);
	}

	private static Vector2 ReadPoint(string data, ref int i)
	{
		float x = ReadNumber(data, ref i);
		return new Vector2(x, ReadNumber(data, ref i));
	}

	private static Vector3 Flip(Vector2 p)
	{
		return new Vector3(p.x, -p.y, 0f);
	}

	private static void Add(List<RageSplinePoint> points, Vector2 p)
	{
		points.Add(new RageSplinePoint(Flip(p), Vector3.zero, Vector3.zero, 1f, false));
	}

	private static void Curve(List<RageSplinePoint> points, Vector2 from, Vector2 c1, Vector2 c2, Vector2 end)
	{
		if (points.Count == 0)
		{
			Add(points, from);
		}
		RageSplinePoint last = points[points.Count - 1];
		last.outCtrl = Flip(c1) - last.point;
		points.Add(new RageSplinePoint(Flip(end), Flip(c2) - Flip(end), Vector3.zero, 1f, false));
	}

	private void Close(XmlElement element, List<RageSplinePoint> points)
	{
		if (points.Count > 1 && (points[points.Count - 1].point - points[0].point).sqrMagnitude < 1e-10f)
		{
			points[0].inCtrl = points[points.Count - 1].inCtrl;
			points.RemoveAt(points.Count - 1);
		}
		if (points.Count < 3)
		{
			return;
		}
		bool curved = false;
		foreach (RageSplinePoint p in points)
		{
			curved |= p.inCtrl != Vector3.zero || p.outCtrl != Vector3.zero;
		}
		Color? fillColor = ParseColor(Style(element, "fill") ?? "black");
		Color? strokeColor = ParseColor(Style(element, "stroke") ?? "none");

		GameObject child = new GameObject("path" + _count);
		child.transform.SetParent(transform, false);
		child.transform.localPosition = new Vector3(0f, 0f, -0.01f * _count);
		RageSpline rage = child.AddComponent<RageSpline>();
		rage.spline = new RageCurve { points = points.ToArray() };
		rage.SetFill(fillColor.HasValue ? RageSpline.Fill.solid : RageSpline.Fill.none);
		rage.SetOutline(strokeColor.HasValue ? RageSpline.Outline.ALL_LOOPS : RageSpline.Outline.None);
		rage.fillColor1 = fillColor ?? Color.black;
		rage.outlineColor1 = strokeColor ?? Color.black;
		rage.SetVertexCount(curved ? points.Count * 8 : points.Count);
		rage.SetExtrustionDepth(ExtrudeDepth);
		rage.RefreshMesh();
		_count++;
	}

	// The value of a presentation attribute or of the same property in the style attribute (which wins).
	private static string Style(XmlElement element, string name)
	{
		for (XmlNode node = element; node is XmlElement e; node = node.ParentNode)
		{
			foreach (string part in e.GetAttribute("style").Split(';'))
			{
				int colon = part.IndexOf(':');
				if (colon > 0 && part.Substring(0, colon).Trim() == name)
				{
					return part.Substring(colon + 1).Trim();
				}
			}
			if (e.HasAttribute(name))
			{
				return e.GetAttribute(name).Trim();
			}
		}
		return null;
	}

	private static Color? ParseColor(string text)
	{
		text = text.Trim().ToLowerInvariant();
		if (text == "none" || text == "transparent")
		{
			return null;
		}
		if (text.StartsWith("#"))
		{
			string hex = text.Substring(1);
			if (hex.Length == 3)
			{
				hex = new string(new[] { hex[0], hex[0], hex[1], hex[1], hex[2], hex[2] });
			}
			if (hex.Length == 6 && int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int rgb))
			{
				return new Color(((rgb >> 16) & 255) / 255f, ((rgb >> 8) & 255) / 255f, (rgb & 255) / 255f);
			}
			return Color.black;
		}
		if (text.StartsWith("rgb("))
		{
			string[] parts = text.Substring(4).TrimEnd(')').Split(',');
			if (parts.Length == 3)
			{
				return new Color(Number(parts[0]) / 255f, Number(parts[1]) / 255f, Number(parts[2]) / 255f);
			}
		}
		switch (text)
		{
			case "white": return Color.white;
			case "red": return Color.red;
			case "green": return new Color(0f, 0.5f, 0f);
			case "lime": return Color.green;
			case "blue": return Color.blue;
			case "yellow": return Color.yellow;
			case "gray": case "grey": return Color.gray;
			case "orange": return new Color(1f, 0.647f, 0f);
			case "purple": return new Color(0.5f, 0f, 0.5f);
			default: return Color.black;
		}
	}
}
