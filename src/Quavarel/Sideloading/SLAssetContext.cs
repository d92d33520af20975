namespace Quavarel.Sideloading
{
	using System;
	using Managers;

	/// <summary>
	///     Describes a single request for an asset
	/// </summary>
	public class SLAssetContext : IComparable, IComparable<SLAssetContext>
	{
		public const int HIGH_PRIORITY = 10;
		public const int NORMAL_PRIORITY = 0;
		public const int LOW_PRIORITY = -10;

		public int priority;

		internal SLAssetContext(string id)
		{
			this.id = id;
		}

		internal SLAssetContext(SLAssetMetaData metaData) : this(metaData.id)
		{
			this.metaData = metaData;
		}

		public HashedString id { get; private set; }

		/// <summary>
		///     The meta data of the asset
		/// </summary>
		public SLAssetMetaData metaData { get; internal set; }

		/// <summary>
		///     The current state of the asset
		/// </summary>
		public SLAssetState state { get; internal set; }

		public float progress { get; internal set; }

		/// <summary>
		///     Whether the cache holds meta data for the asset
		/// </summary>
		public bool isInCache
		{
			// Also true for entries found only in the baked catalogue, because baked metadata is
			// allowed here. False whenever the cache singleton does not exist.
			get
			{
				bool result = false;
				if (KoSingletonManager<KoSideloadingCache>.Exists)
				{
					result = KoSingletonManager<KoSideloadingCache>.Get.GetAssetMetaData(id.AsString).HasValue;
				}

				return result;
			}
		}

		#region IComparable Methods


		/// <summary>
		///     Compares this context with another by priority
		/// </summary>
		/// <param name="other">The other context</param>
		/// <returns>
		///     Zero if other is not a context, otherwise the comparison of the priorities
		/// </returns>
		public int CompareTo(object other)
		{
			// A non-context or null compares as equal, so sorting never throws on mixed input.
			if (other is SLAssetContext)
			{
				return CompareTo(other as SLAssetContext);
			}

			return 0;
		}


		/// <summary>
		///     Compares this context with another by priority
		/// </summary>
		/// <param name="other">The other context</param>
		/// <returns>Less than zero if this priority is lower, zero if equal or other is null, greater than zero otherwise</returns>
		public int CompareTo(SLAssetContext other)
		{
			if (other != null)
			{
				return priority.CompareTo(other.priority);
			}

			return 0;
		}

		#endregion
	}
}
