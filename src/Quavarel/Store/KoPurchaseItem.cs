/*
 * Describes a purchasable item: its ID, purchase type, analytics context, the rewards it grants,
 * its base cost and how those rewards are delivered. Two descriptions with the same ID can be
 * merged, with the values set on the second overriding the first. FirstItem and FirstQuantity read
 * only the first reward.
 */
namespace Quavarel.Store
{
	using Quavarel.Utils;
    using System.Collections.Generic;

	public class KoPurchaseItem : IMergable<KoPurchaseItem> 
	{
		public KoPurchaseItem()
		{
			UnmodifiedCost = new Cost();
			Rewards = new List<KoReward>();
			RewardBehaviour = KoPurchaseRewardBehaviour.Regular;
		}

		/// <summary>
		/// Copies value by value; the Rewards list itself is shared with the source item, not
		/// duplicated.
		/// </summary>
		public KoPurchaseItem(KoPurchaseItem other)
		{
			ID = other.ID;
			PurchaseType = other.PurchaseType;
			AnalyticsContext = other.AnalyticsContext;

			Rewards = other.Rewards;
			UnmodifiedCost = other.UnmodifiedCost;

			RewardBehaviour = other.RewardBehaviour;
		}

		public virtual string ID
		{
			get;
            set;
		}

		public KoPurchaseRewardBehaviour RewardBehaviour
		{
			get;
            set;
		}

		public double Scope
		{
			get; set;
		}


		public virtual string PurchaseType
		{
			get;
            set;
		}

		public virtual string AnalyticsContext
		{
			get;
			set;
		}

		public virtual List<KoReward> Rewards
		{
			get;
            set;
		}

		public virtual Cost UnmodifiedCost
		{
			get;
            set;
		}

		public bool IsMergableWith( KoPurchaseItem rhs )
		{
			return rhs != null && rhs.ID == ID;
		}

		/// <summary>
		/// Returns null for a null argument, and logs an error and returns null when the IDs
		/// differ. Otherwise each rhs value wins unless it is empty, None, free or an empty list.
		/// For example, merging a Regular item with an rhs whose RewardBehaviour is None keeps
		/// Regular.
		/// </summary>
		public KoPurchaseItem MergeWith( KoPurchaseItem rhs )
		{
			KoPurchaseItem result = null;
			if (rhs != null)
			{
				if (rhs.ID == ID)
				{
					result = new KoPurchaseItem();
					result.ID = string.IsNullOrEmpty( rhs.ID ) ? ID : rhs.ID;
					result.PurchaseType = string.IsNullOrEmpty( rhs.PurchaseType ) ? PurchaseType : rhs.PurchaseType;
					result.AnalyticsContext = string.IsNullOrEmpty( rhs.AnalyticsContext ) ? AnalyticsContext : rhs.AnalyticsContext;

					result.RewardBehaviour = rhs.RewardBehaviour != KoPurchaseRewardBehaviour.None ? rhs.RewardBehaviour : RewardBehaviour;

					result.UnmodifiedCost = rhs.UnmodifiedCost != null && !rhs.UnmodifiedCost.IsFree() ? rhs.UnmodifiedCost : UnmodifiedCost;
					result.Rewards = rhs.Rewards != null && rhs.Rewards.Count > 0 ? rhs.Rewards : Rewards;
				}
				else KoLogger.LogError( string.Format( "Unable to merge purchase items because the ID \"{0}\" does not match \"{1}\"", rhs.ID, ID ) );
			}

			return result;
		}


		// This currently returns only the first item. In the future it could return all of them, or something else
		public virtual string FirstItem
		{
			get
			{
				// With no rewards this gives null, and FirstQuantity likewise gives 0.
				if( Rewards.Count > 0 )
					return ( Rewards[0].Item );

				return null;
			}
		}


		// Exactly like FirstItem, but for quantity:
		public virtual int FirstQuantity
		{
			get
			{
				if( Rewards.Count > 0 )
					return ( (int)Rewards[0].Quantity );

				return 0;
			}
		}
	}

}
