namespace Catastrophe {
	/// <summary>
	/// More specific version of <see cref="CatRarityRestriction"/> that only deals with <see cref="CatData"/>
	/// </summary>
	public class CatDataRarityRestriction : Quavarel.IRestriction<CatData> {
		#region Member Variables
		/// <summary>
		/// <see cref="CatRarity"/> managed by this restriction.
		/// </summary>
		protected CatRarity rarity;
		#endregion

		#region Constructor Methods
		/// <summary>
		/// ctor of <see cref="CatDataRarityRestriction"/>
		/// </summary>
		/// <param name="rarity">Rarity to test against</param>
		public CatDataRarityRestriction(CatRarity rarity) {
			this.rarity = rarity;
		}
		#endregion
		#region IRestriction Interface Methods

		/// <summary>
		/// Test if <see cref="CatData"/> passes a requirement
		/// </summary>
		/// <param name="cat">Data to be tested</param>
		/// <returns>True if passes; otherwise false</returns>
		public bool CanUseItem( CatData cat ) {
			// Compares only the data's defaultRarity, because there is no instance to read a
			// rarity from.
			return cat.defaultRarity == rarity;
		}
		#endregion
	}
}
