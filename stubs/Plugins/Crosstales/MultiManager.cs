// Stand-in for the Crosstales BadWord Filter: one entry point over the managers selected by a ManagerMask.
using System.Collections.Generic;
using Crosstales.BadWord.Util;
using UnityEngine;

namespace Crosstales.BadWord
{
	public static class MultiManager
	{
		// The filter for the managers in mask. Bad words come from the BadWordManager's providers;
		// domains from every DomainProvider in the scene.
		public static BadWordFilter Filter(ManagerMask mask)
		{
			List<string> words = new List<string>();
			char replace = '*';
			bool all = (mask & ManagerMask.All) != 0;
			if ((all || (mask & ManagerMask.BadWord) != 0) && BadWordManager.Instance != null)
			{
				words.AddRange(BadWordManager.Instance.Words());
				replace = BadWordManager.Instance.ReplaceChars;
			}
			if (all || (mask & ManagerMask.Domain) != 0)
			{
				foreach (DomainProvider provider in Object.FindObjectsOfType<DomainProvider>())
				{
					provider.Load();
					words.AddRange(provider.Words);
				}
			}
			return new BadWordFilter(words, replace);
		}

		public static List<string> GetAll(string text, ManagerMask mask = ManagerMask.All, params string[] sources)
		{
			return Filter(mask).GetAll(text);
		}

		public static string ReplaceAll(string text, ManagerMask mask = ManagerMask.All, params string[] sources)
		{
			return Filter(mask).ReplaceAll(text);
		}
	}
}
