// Stand-in for the Unity engine: HTML form data for WWW posts (URL-encoded, or multipart when a file part is added).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class WWWForm
	{
		readonly List<string> m_Names = new List<string>();
		readonly List<byte[]> m_Data = new List<byte[]>();
		readonly List<string> m_FileNames = new List<string>();
		readonly List<string> m_Types = new List<string>();
		readonly string m_Boundary;
		bool m_Multipart;

		public WWWForm()
		{
			byte[] b = new byte[20];
			System.Security.Cryptography.RandomNumberGenerator.Fill(b);
			m_Boundary = Convert.ToBase64String(b).Replace('+', 'A').Replace('/', 'B').TrimEnd('=');
		}

		public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }

		public void AddField(string fieldName, string value, Encoding e)
		{
			m_Names.Add(fieldName);
			m_Data.Add(e.GetBytes(value));
			m_FileNames.Add(null);
			m_Types.Add("text/plain; charset=\"" + e.WebName + "\"");
		}

		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

		public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, null, null); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, null); }

		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			m_Multipart = true;
			m_Names.Add(fieldName);
			m_Data.Add(contents);
			m_FileNames.Add(fileName ?? fieldName + ".dat");
			m_Types.Add(mimeType ?? "application/octet-stream");
		}

		public Dictionary<string, string> headers
		{
			get
			{
				Dictionary<string, string> h = new Dictionary<string, string>();
				h["Content-Type"] = m_Multipart ? "multipart/form-data; boundary=\"" + m_Boundary + "\"" : "application/x-www-form-urlencoded";
				return h;
			}
		}

		public byte[] data
		{
			get
			{
				using (MemoryStream ms = new MemoryStream())
				{
					if (m_Multipart)
					{
						for (int i = 0; i < m_Names.Count; i++)
						{
							StringBuilder sb = new StringBuilder();
							sb.Append("--").Append(m_Boundary).Append("\r\n");
							sb.Append("Content-Type: ").Append(m_Types[i]).Append("\r\n");
							sb.Append("Content-disposition: form-data; name=\"").Append(m_Names[i]).Append('"');
							if (m_FileNames[i] != null) sb.Append("; filename=\"").Append(m_FileNames[i]).Append('"');
							sb.Append("\r\n\r\n");
							Write(ms, sb.ToString());
							ms.Write(m_Data[i], 0, m_Data[i].Length);
							Write(ms, "\r\n");
						}
						Write(ms, "--" + m_Boundary + "--\r\n");
					}
					else
					{
						for (int i = 0; i < m_Names.Count; i++)
						{
							if (i > 0) Write(ms, "&");
							// Each value's bytes are read back as UTF-8 before escaping, whatever
							// encoding AddField was given, so bytes in another encoding can come
							// out altered; Unity escapes the stored bytes as they are.
							Write(ms, Uri.EscapeDataString(m_Names[i]) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(m_Data[i])));
						}
					}
					return ms.ToArray();
				}
			}
		}

		static void Write(Stream s, string text)
		{
			byte[] b = Encoding.UTF8.GetBytes(text);
			s.Write(b, 0, b.Length);
		}
	}
}
