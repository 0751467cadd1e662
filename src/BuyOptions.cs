/*
 * Builds a purchase options panel of four dropdowns (deck width, shipment, trucks and wheels) from
 * HandleSocialEvents price tables. Each change handler finds the entry whose "name" matches the
 * selection, stores it and recomputes the summed price. The deck toggle shows or hides the trucks
 * and wheels section and resizes the background by wheelsAndTrucksAreaHeight. Instance is set in
 * Awake and cleared in OnDestroy, and a completed payment shows a popup and destroys the panel.
 */
using UnityEngine;
using System.Collections.Generic;
using ModularFramework.Helpers;
using JsonFx.Json;
using System.Linq;
using SmartLocalization;

public class BuyOptions : MonoBehaviour 
{
	public static BuyOptions Instance;


	public UIPopupList listWidths;
	public UIPopupList listShipment;
	public UIPopupList listTrucks;
	public UIPopupList listWheels;

	public UISprite spriteListWidth;
	public UISprite spriteListShipment;
	public UISprite spriteListTruck;
	public UISprite spriteListWheel;

	public UIToggle basicDeck;
	public UIToggle completeDeck;
	public GameObject additionalOptions;
	public Transform popupBackground;
	public Transform backgroundBorderTransform;
	/// <summary>
	/// The height the background grows or shrinks by when the trucks and wheels section is shown or
	/// hidden.
	/// </summary>
	public int wheelsAndTrucksAreaHeight = 40;
	public UILabel totalPrice;

	/// <summary>
	/// Each current* field holds the matching price-table entry, or null when no name matched; a
	/// null adds 0 to the total.
	/// </summary>
	public Dictionary<string,object> currentWidth;
	public Dictionary<string,object> currentShipmentLocation;
	public Dictionary<string,object> currentTrucks;
	public Dictionary<string,object> currentWheels;

	/// <summary>
	/// Looked up by object name, and only when the shape editor is enabled; it is deselected in
	/// OnDestroy.
	/// </summary>
	private UIButtonSelectable buyButton;

	//---------------------------------------------------------------------------------------------

	void Awake()
	{
		Instance = this;
	}
	
	//---------------------------------------------------------------------------------------------
	
	private void Start()
	{
		RefreshLists();

		// find ourselves
		if(ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled)
		{
			GameObject buyButtonGO = GameObject.Find("Button (Buy)");
			if(buyButtonGO != null ) 
				buyButton = buyButtonGO.GetComponent<UIButtonSelectable>();
		}
	}

	//---------------------------------------------------------------------------------------------
	
	public void RefreshLists()
	{
		AddDropdownListItems(listWidths, HandleSocialEvents.Instance.deckPrices);
		AddDropdownListItems(listShipment, HandleSocialEvents.Instance.shipmentPrices);
		AddDropdownListItems(listTrucks, HandleSocialEvents.Instance.truckPrices);
		AddDropdownListItems(listWheels, HandleSocialEvents.Instance.wheelPrices);
		
		// After the items are rebuilt, the handlers run with the current values so the current*
		// fields and the total match the lists.
		OnDeckWidthChange(listWidths.value);
		OnShipmentLocationChange(listShipment.value);
		OnTrucksChange(listTrucks.value);
		OnWheelsChange(listWheels.value);
	}
	
	void OnDestroy()
	{
		if(buyButton != null)
		{
			buyButton.ChangeSelection(false);
			buyButton = null;
		}

		Instance = null;
	}


	//---------------------------------------------------------------------------------------------
	
	private void OnPaymentCompleted()
	{
		// Maker3D shows localized text; other applications show fixed English text.
		if(SocialManager.Instance.application == EnuApplication.Maker3D)
		{
			LanguageManager langManager = LanguageManager.Instance;
			PopupManager.Instance.ShowInfoPopup(langManager.GetTextValue("PopupTitle59"),
		                                    langManager.GetTextValue("PopupContent45"),
		                                    langManager.GetTextValue("ButtonOk"));
		}
		else
		{
			PopupManager.Instance.ShowInfoPopup("Purchase Info", "Thanks for your purchase. We will email you in the next 24 hours to confirm the details. Please check for email from us at your PayPal email address. If you have any questions, please contact info@store.example", "OK");
		}
		
		
		// Destroying the panel also runs OnDestroy, which clears Instance.
		Destroy(gameObject);
	}
	
	//---------------------------------------------------------------------------------------------
	
	private void OnPaymentCancelled()
	{
	}

	//---------------------------------------------------------------------------------------------
	
	private void AddDropdownListItems(UIPopupList popupList, Dictionary<string,object>[] listItems)
	{
		// A null table leaves the list empty. Each entry's "name" must be a string or the cast
		// throws.
		popupList.items.Clear();
		
		if(listItems != null)
		{
			foreach(Dictionary<string, object> item in listItems)
			{
				popupList.items.Add((string)item["name"]);
			}
		}
	}

	public void OnDropdownClicked()
	{
		UIPopupList popup = null;
		UISprite sprite = null;
		// UIPopupList.current identifies which list raised the event; any other list leaves popup
		// null and nothing changes.
		if(UIPopupList.current != null)
		{
			if(UIPopupList.current == listWidths)
			{
				popup = listWidths;
				sprite = spriteListWidth;
			}
			else if(UIPopupList.current == listShipment)
			{
				popup = listShipment;
				sprite = spriteListShipment;
			}
			else if(UIPopupList.current == listTrucks)
			{
				popup = listTrucks;
				sprite = spriteListTruck;
			}
			else if(UIPopupList.current == listWheels)
			{
				popup = listWheels;
				sprite = spriteListWheel;
			}
		}

		if(popup != null)
		{
			// after we clicked, the list sometimes grows in width, so we need to grow the background to match it (currently we don't store the initial width as popup lists are embedded in the sprite highlights and so wanted to avoid as much messing around as possible).
			if(sprite.transform.localScale.x < (float)popup.backgroundWidth)
			{
				// The highlight only ever widens. The collider width matches it, with the centre
				// at half the width so it spans from the left edge: 180 wide gives center.x 90.
				sprite.transform.localScale = new Vector3((float)popup.backgroundWidth, sprite.transform.localScale.y, sprite.transform.localScale.z);
				
				BoxCollider boxCol = popup.GetComponent<Collider>() as BoxCollider;
				boxCol.size = new Vector3((float)popup.backgroundWidth, boxCol.size.y, boxCol.size.z);
				boxCol.center = new Vector3((float)popup.backgroundWidth/2.0f, boxCol.center.y, boxCol.center.z);
		
			}
		}
	
	}

	//---------------------------------------------------------------------------------------------

	private void OnDeckOptionChanged(bool isChecked)
	{
		// basic deck
		if(isChecked)
		{
			// Only the checked state acts. Moving to basic hides the section and sets trucks and
			// wheels to "none", which adds 0 if no entry has that name. Moving to complete
			// restores the height and picks "standard". With a height of 40, a background of 200
			// becomes 160 and then 200 again.
			if(additionalOptions.activeSelf && !completeDeck.value) // now changed to just deactivate on changing to basic deck from complete deck
			{
				additionalOptions.SetActive(false);
				popupBackground.localScale -= new Vector3(0, (float)wheelsAndTrucksAreaHeight, 0);
				if(backgroundBorderTransform != null) backgroundBorderTransform.localScale -= new Vector3(0, (float)wheelsAndTrucksAreaHeight, 0);
				OnTrucksChange("none");
				OnWheelsChange("none");
			}
			else if(!additionalOptions.activeSelf && completeDeck.value) // i.e go from basic to complete deck
			{
				popupBackground.localScale += new Vector3(0, (float)wheelsAndTrucksAreaHeight, 0);
				if(backgroundBorderTransform != null) backgroundBorderTransform.localScale += new Vector3(0, (float)wheelsAndTrucksAreaHeight, 0);
				additionalOptions.SetActive(true);
				listTrucks.value = "standard";
				listWheels.value = "standard";		
				OnTrucksChange(listTrucks.value);
				OnWheelsChange(listWheels.value);
			}
		}
	}
	
	//---------------------------------------------------------------------------------------------
	
	private void OnDeckWidthChange(string selectedItem)
	{
		// find the type in our listItems
		currentWidth = FindCurrentSelection(selectedItem, HandleSocialEvents.Instance.deckPrices);
		// The total is recomputed right away so the label follows every selection.
		RefreshPrice();
	}
	
	//---------------------------------------------------------------------------------------------
	
	private void OnShipmentLocationChange(string selectedItem)
	{
		// find the type in our listItems
		currentShipmentLocation = FindCurrentSelection(selectedItem, HandleSocialEvents.Instance.shipmentPrices);
		RefreshPrice();
	}

	//---------------------------------------------------------------------------------------------

	private void OnTrucksChange(string selectedItem)
	{
		currentTrucks = FindCurrentSelection(selectedItem, HandleSocialEvents.Instance.truckPrices);
		RefreshPrice();
	}

	//---------------------------------------------------------------------------------------------

	private void OnWheelsChange(string selectedItem)
	{
		currentWheels = FindCurrentSelection(selectedItem, HandleSocialEvents.Instance.wheelPrices);
		RefreshPrice();
	}


	private Dictionary<string,object> FindCurrentSelection(string selectedItem, Dictionary<string,object>[] listItems)
	{
		Dictionary<string, object> currentSelection = null;
		if(listItems != null)
		{
			foreach(Dictionary<string,object> item in listItems)
			{
				// The first entry with a matching name wins; no match returns null.
				if((string)item["name"] == selectedItem)
				{
					currentSelection = item;
					break;
				}
			}
		}

		return currentSelection;
	}

	private void RefreshPrice()
	{
		// Each "price" must be a boxed int for these casts. Width 50, shipment 10, trucks 20 and
		// wheels 15 give "$95".
		int finalPrice = 0;
		if(currentWidth != null) 
			finalPrice += (int)currentWidth["price"];
		
		if(currentShipmentLocation != null) 
			finalPrice += (int)currentShipmentLocation["price"];
		
		if(currentTrucks != null) 
			finalPrice += (int)currentTrucks["price"];
		
		if(currentWheels != null) 
			finalPrice += (int)currentWheels["price"];
	
		totalPrice.text = "$" + finalPrice;
	}
	
}
