// Stand-in for the OpenIAB billing plugin: one purchase of a product.
namespace OnePF
{
	public class Purchase
	{
		public string Sku { get; private set; }
		public string Token { get; private set; }
		public string DeveloperPayload { get; private set; }

		public Purchase(string sku, string token, string developerPayload)
		{
			Sku = sku;
			Token = token;
			DeveloperPayload = developerPayload;
		}
	}
}
