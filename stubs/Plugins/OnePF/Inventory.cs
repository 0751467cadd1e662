// Stand-in for the OpenIAB billing plugin: the purchases the store reports as owned (always none here).
using System.Collections.Generic;

namespace OnePF
{
	public class Inventory
	{
		public List<Purchase> GetAllPurchases()
		{
			return new List<Purchase>();
		}
	}
}
