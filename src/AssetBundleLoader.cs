using System.Collections;
using System.Collections.Generic;
using DataModel;
using UnityEngine;

/// <summary>
/// Loads hero parts. A part is the asset partName of the bundle assetKey (the slot, e.g. "hair"),
/// looked up as "assetKey/partName". Each load ends by removing that "assetKey/partName" entry from
/// HeroEditor.loadingParts, whether or not the asset was found.
/// </summary>
public class AssetBundleLoader : MonoBehaviour
{
	/// <summary>
	/// Puts a copy of the part under parent, records it in displayedParts[slot] and colours it from
	/// the saved setup (existingPart) or, for a newly picked part, from the presets and adds it to the
	/// hero's data model.
	/// </summary>
	public IEnumerator InstantiateGameObjectAsync(string assetKey, string partName, Transform parent, int slot, DataHeroPartSetup existingPart)
	{
		yield return null;

		HeroEditor heroEditor = HeroEditor.Instance;
		GameObject prefab = Resources.Load<GameObject>(assetKey + "/" + partName);

		if (prefab == null || parent == null)
		{
			Debug.LogWarning("Hero part " + assetKey + "/" + partName + " could not be loaded");
		}
		else
		{
			MeshType meshType = (MeshType)(slot + 100);
			if (existingPart == null)
			{
				heroEditor.AddToDataModel(meshType, partName);
			}

			GameObject part = (GameObject)Instantiate(prefab);
			part.name = partName;
			part.transform.parent = parent;
			part.transform.localPosition = Vector3.zero;
			part.transform.localRotation = Quaternion.identity;
			part.transform.localScale = Vector3.one;
			heroEditor.displayedParts[slot] = part;

			// The key colours and presets are the part asset's (they are not copied with the part).
			HeroPart heroPart = part.GetComponentInChildren<HeroPart>();
			HeroPart asset = prefab.GetComponentInChildren<HeroPart>(true);
			if (heroPart != null)
			{
				heroPart.meshUid = heroEditor.GetPartMeshUID(meshType, partName);
				heroPart.UpdateTexture(KeyColours(asset), asset.presets, assetKey, existingPart);
			}
		}

		heroEditor.loadingParts.Remove(assetKey + "/" + partName);
	}

	/// <summary>
	/// Puts the texture partName of the bundle assetKey on the hero body (the background slot).
	/// </summary>
	public IEnumerator LoadTextureAsync(string assetKey, string partName, Renderer target, DataHeroPartSetup existingPart)
	{
		yield return null;

		HeroEditor heroEditor = HeroEditor.Instance;
		Texture2D texture = Resources.Load<Texture2D>(assetKey + "/" + partName);

		if (texture == null || target == null)
		{
			Debug.LogWarning("Hero texture " + assetKey + "/" + partName + " could not be loaded");
		}
		else
		{
			if (existingPart == null)
			{
				heroEditor.AddToDataModel(MeshType.HeroBackground, partName);
			}

			target.material.mainTexture = texture;
			// The undo entry strips this suffix to get the part name back.
			target.gameObject.name = partName + "_tex";

			HeroPart heroPart = target.gameObject.GetComponent<HeroPart>();
			if (heroPart == null)
			{
				heroPart = target.gameObject.AddComponent<HeroPart>();
			}
			heroPart.meshUid = heroEditor.GetPartMeshUID(MeshType.HeroBackground, partName);
			heroPart.UpdateTexture(KeyColours(heroPart), heroPart.presets, assetKey, existingPart);
		}

		heroEditor.loadingParts.Remove(assetKey + "/" + partName);
	}

	// The key colours of a part are those its authored adjustments replace.
	private static List<Color> KeyColours(HeroPart heroPart)
	{
		List<Color> colours = new List<Color>();
		if (heroPart.crep != null)
		{
			foreach (var replace in heroPart.crep)
			{
				colours.Add(replace.keyColor);
			}
		}
		if (heroPart.hue != null)
		{
			foreach (var adjust in heroPart.hue)
			{
				colours.Add(adjust.keyColor);
			}
		}
		return colours;
	}
}
