/// <summary>
/// One render or export request for the product creator. Stored in PlayerPrefs as
/// "requestID&amp;designID&amp;frame&amp;isCover".
/// </summary>
public class ProductObject
{
	public string requestID;
	public string designID;
	public int frame;
	public bool isCover;
}
