// Stand-in for the Crosstales BadWord Filter: the scene object holding the bad-word providers.
using System.Collections.Generic;
using UnityEngine;

namespace Crosstales.BadWord
{
	public class BadWordManager : MonoBehaviour
	{
		public static BadWordManager Instance;

		public BaseProvider[] BadWordProviders = new BaseProvider[0];
		public char ReplaceChars = '*';

		bool loaded;

		void Awake()
		{
			Instance = this;
		}

		internal List<string> Words()
		{
			List<string> words = new List<string>();
			foreach (BaseProvider provider in BadWordProviders)
			{
				if (provider == null)
					continue;
				if (!loaded)
					provider.Load();
				words.AddRange(provider.Words);
			}
			loaded = true;
			return words;
		}
	}
}
