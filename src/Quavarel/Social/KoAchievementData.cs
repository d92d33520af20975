namespace Quavarel.Social
{
	using System;
	using System.Collections.Generic;
	using Managers;
	using UnityEngine;

	/// <summary>
	///     Represents an achievement, which is a simple [Stat] [Goal] [Session] combination that
	///     produces some type of reward.
	///     a) The `id` is the unique id used for this achievement.
	///     b) The `stat` is the type of stat to look for in the session to determine if the achievement criteria has been met
	///     c) The `session` is the session variable this achievement monitors
	///     d) The `goals` contains the details on what is being awarded for meeting the conditions
	///     e) The `desc` is a description of the achievement
	///     f) The `iconId` is the icon image to use when displaying this achievement
	/// </summary>
	public class KoAchievementData
	{
		/// <summary>
		///     This is a goal.  A single goal will mean that simply completing the session will complete the goal
		/// </summary>
		[Serializable]
		public class AchievementGoal
		{
			/// <summary>
			/// Separate store IDs per platform for the same goal.
			/// </summary>
			public string androidId;
			public string iosId;

			/// <summary>
			/// A localization key, checked by the ValidatableLocalizationID validation.
			/// </summary>
			[ValidatableLocalizationID] public string name;
			public double value;
			public string rewardCategory;
			public string rewardItem;
			public int rewardValue;
			public bool shortenNumbers;
		}

		/// <summary>
		///     The ID for this achievement
		/// </summary>
		public string id;

		/// <summary>
		///     A description of the achievement
		/// </summary>
		[ValidatableLocalizationID] public string desc;

		/// <summary>
		///     The ID of the icon for this achievement
		/// </summary>
		public string iconId;

		/// <summary>
		///     The type of stat to look for when calculating this session's achievements
		/// </summary>
		public string stat;

		/// <summary>
		///     The ID of the session variable to use for this achievement
		/// </summary>
		public string session;

		/// <summary>
		///     The operation to apply to the session statistic value
		/// </summary>
		public KoStatManager.Operators _operator;

		[SerializeField] public List<AchievementGoal> goals;

		public int statGoalGUID;
	}
}
