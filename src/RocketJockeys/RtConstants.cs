/*
 * Shared constants: the character names with a matching enum and count, a set of name strings, and
 * the identifier strings for events, achievements, callbacks and gameplay.
 */
using UnityEngine;

namespace RocketJockeys
{
    public static class RtConstants
    {
        /// <summary>
        /// Returns the backing array itself, so a caller that writes into it changes the names for
        /// every other caller.
        /// </summary>
        public static string[] CHARACTER_NAMES
        {
            get
            {
                return _character_names;
            }
        }

        /// <summary>
        /// Order matches charEnum, so (int)charEnum.Character2, which is 1, indexes "Character2";
        /// NUM_CHARACTERS states the same count of 2.
        /// </summary>
        private static string[] _character_names = {
			"Character1",
			"Character2"
		};

		public enum charEnum : int
		{
			Character1,
			Character2
		}
		
		public const string MAIN_MENU = "Main Menu";

		public const string FLOATING_DESERT = "Floating Desert";

		public const string CHARACTER = "Character";

		public const string PLAYER = "Player";

		public const string AI = "AI";

		public const string COIN_SPLITTER = "Coin_Splitter";

        /// <summary>
        /// Kept equal to the number of names and enum members by hand; adding a character means
        /// updating all three together.
        /// </summary>
        public const int NUM_CHARACTERS = 2;

		public const string NO_PARAMETER = "";

		#region EVENT

		//Events
		public const string LEVEL_START = "LEVEL_START";
		public const string TRACK_MISSION = "TRACK_MISSION";
		public const string LEVEL_END = "LEVEL_END";

		//Achievements
		public const string GENERAL_MISSION_UPDATE = "GENERAL_MISSION_UPDATE";
		public const string GENERAL_MISSION_COMPLETED = "GENERAL_MISSION_COMPLETED";
		public const string GENERAL_MISSION_SATISFIED = "GENERAL_MISSION_SATISFIED";
		public const string GENERAL_MISSION_SET_COMPLETE = "GENERAL_MISSION_SET_COMPLETE";
		public const string ACHIEVEMENT_CLAIMABLE = "ACHIEVEMENT_CLAIMABLE";

		public const string COLLECT_CREDIT = "COLLECT_CREDIT";

		//Callbacks
		public const string STAT_CHANGED = "STAT_CHANGED_"; //Needs to then have the type appended

		public const string LOAD_LEVEL_AUDIO = "LOAD_LEVEL_AUDIO";
		public const string ADD_BUTTON_AUDIO = "ADD_BUTTON_AUDIO";
		
		//Gameplay Event
		public const string PLAYER_CRASHED = "PLAYER_CRASHED";
		public const string SCORE_AWARDED = "SCORE_AWARDED";
		public const string ENEMY_DAMAGED = "ENEMY_DAMAGED";
		
		public const string VOCAL_EVENT = "VOCAL_EVENT";
		#endregion
    }


}
