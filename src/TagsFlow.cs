using System.Collections.Generic;
using DataModel;
using SmartLocalization;
using UnityEngine;

/// <summary>
/// A cloud of tag labels, laid out left to right in lines as wide as this object's widget. The tag
/// input of the same popup adds to it: OnSubmit (sent by the "add tag" button) adds the typed tags,
/// separated by commas, to the shown item and to the server.
/// </summary>
public class TagsFlow : MonoBehaviour
{
	private const float Spacing = 12f;
	private const float DefaultLineWidth = 400f;

	private List<DataModelTag> _tags;
	private EnuItemType _itemType;
	private readonly List<GameObject> _tagLabels = new List<GameObject>();

	public void PopulateWithTags(List<DataModelTag> tags, EnuItemType itemType)
	{
		_tags = tags;
		_itemType = itemType;

		foreach (GameObject tagLabel in _tagLabels)
		{
			Destroy(tagLabel);
		}
		_tagLabels.Clear();

		UIWidget area = GetComponent<UIWidget>();
		float lineWidth = area != null && area.width > 0 ? area.width : DefaultLineWidth;
		float x = 0f;
		float y = 0f;
		List<string> shown = new List<string>();

		foreach (DataModelTag tag in tags)
		{
			// The same word tagged by several users is shown once.
			if (string.IsNullOrEmpty(tag.text) || shown.Contains(tag.text.ToLower()))
			{
				continue;
			}
			shown.Add(tag.text.ToLower());

			UILabel label = NGUITools.AddChild<UILabel>(gameObject);
			label.name = "Tag " + tag.text;
			label.text = tag.text;

			if (x > 0f && x + label.width > lineWidth)
			{
				x = 0f;
				y -= label.height + Spacing;
			}
			label.transform.localPosition = new Vector3(x, y, 0f);
			x += label.width + Spacing;

			_tagLabels.Add(label.gameObject);
		}
	}

	void OnSubmit()
	{
		UIInput input = transform.parent != null ? transform.parent.GetComponentInChildren<UIInput>() : GetComponentInChildren<UIInput>();
		if (input == null || _tags == null || _itemType != EnuItemType.Design || DesignManager.Instance.selectedDesign == null)
		{
			return;
		}

		List<string> added = new List<string>();
		foreach (string part in input.value.Split(','))
		{
			string text = part.Trim();
			if (text == string.Empty || _tags.Exists(t => t.text == text && t.userID == SocialManager.Instance.m_nUserID))
			{
				continue;
			}

			DataModelTag tag = new DataModelTag();
			tag.text = text;
			tag.userID = SocialManager.Instance.m_nUserID;
			tag.languageCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
			_tags.Add(tag);
			added.Add(text);
		}

		input.value = string.Empty;
		if (added.Count > 0)
		{
			HandleSocialEvents.Instance.AddOrRemoveTags(true, DesignManager.Instance.selectedDesign, added.ToArray());
			PopulateWithTags(_tags, _itemType);
		}
	}
}
