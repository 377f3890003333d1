/*
 * Wraps a list of collections; ToString joins the text of each one with commas.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ClientNetworking.Models.Inventory
{
	public class CollectionDetailsResponse
	{
		public List<GetCollectionResponse> collections;

		public override string ToString()
		{
			return string.Join(",", collections);
		}
	}
}
