/*
 * Each frame, checks whether export is unlocked for this object's design type. If it is, toHide is
 * hidden and this object's collider disabled; otherwise both are turned back on. Design types
 * missing from the list always count as locked.
 */
using UnityEngine;

public class HideIfUnlocked : MonoBehaviour
{
	public GameObject toHide;
	public EnuDesignType type;

	void Update()
	{
		if ((type == EnuDesignType.Shaper && SocialManager.Instance.m_bCanExportKeychain) ||
			(type == EnuDesignType.Avatar && SocialManager.Instance.m_bCanExportAvatar) ||
			(type == EnuDesignType.Voxel && SocialManager.Instance.m_bCanExportBlocker) ||
			(type == EnuDesignType.Doodler && SocialManager.Instance.m_bCanExportDoodler) ||
			(type == EnuDesignType.ToyDesigner && SocialManager.Instance.m_bCanExportToyDesigner) ||
			(type == EnuDesignType.Gears && SocialManager.Instance.m_bCanExportGears))
		{
			if (toHide)
			{
				toHide.SetActive(false);
			}

			if (GetComponent<Collider>())
			{
				GetComponent<Collider>().enabled = false;
			}
		}
		else
		{
			if (toHide)
			{
				toHide.SetActive(true);
			}

			if (GetComponent<Collider>())
			{
				GetComponent<Collider>().enabled = true;
			}
		}
	}
}
