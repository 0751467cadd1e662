// Stand-in for the Unity engine: shader holder; Find answers one shared holder per name.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

		Shader() { }

		public static Shader Find(string name)
		{
			lock (s_Shaders)
			{
				Shader s;
				if (!s_Shaders.TryGetValue(name, out s))
				{
					s = new Shader();
					s.name = name;
					s_Shaders[name] = s;
				}
				return s;
			}
		}
	}
}
