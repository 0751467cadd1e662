// Stand-in for the Crosstales BadWord Filter: a source of words (bad words or domains) for a manager.
using System.Collections.Generic;
using UnityEngine;

namespace Crosstales.BadWord
{
	public abstract class BaseProvider : MonoBehaviour
	{
		// The words this provider has loaded; Load fills it.
		public List<string> Words = new List<string>();

		public virtual void Load()
		{
		}

		public virtual void Save()
		{
		}
	}

	public abstract class DomainProvider : BaseProvider
	{
	}

	[System.Serializable]
	public class DomainFile
	{
		public string Url = string.Empty;
		public TextAsset Resource;
	}
}
