namespace ElvaVio.OfficeConnect.Planning.Sheets
{
	using ElvaVio.Common;
	using ElvaVio.Planning.Client;

	/// <summary>
	/// Represents a collection of versions keyed by id and by name.
	/// </summary>
	public class VersionsCollection : DualKeyedCollection<int, string, Version>
	{
		#region methods
		/// <summary>
		/// Overrides DualKeyedCollection&lt;TKey1, TKey2, TItem&gt;.GetKeyForItem(TItem)
		/// </summary>
		/// <param name="item">The item to get key for.</param>
		/// <returns>Key related to the item.</returns>
		protected override int GetKeyForItem(Version item)
		{
			// The integer key comes from parsing Id, and the string key is Name; both lookups
			// depend on these values staying fixed while the item is in the collection.
			if (item == null)
			{
				throw new System.ArgumentNullException("item");
			}

			return item.Id.ParseAsInt();
		}

		/// <summary>
		/// Overrides DualKeyedCollection&lt;TKey1, TKey2, TItem&gt;.GetSecondKeyForItem(TItem)
		/// </summary>
		/// <param name="item">The item to get second key for.</param>
		/// <returns>Second key related to the item.</returns>
		protected override string GetSecondKeyForItem(Version item)
		{
			if (item == null)
			{
				throw new System.ArgumentNullException("item");
			}

			// Name serves as the second key, so two versions sharing a name conflict on that key.
			return item.Name;
		}
		#endregion
	}
}
