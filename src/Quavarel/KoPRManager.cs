using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using System.Collections;
using Quavarel.Dashboard;
using Quavarel.Managers;
using Quavarel.Utils;
using Quavarel.PlayFab;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using Quavarel.Profiles;
using Quavarel.Notifications;
using System.Text;

namespace Quavarel {
	/// <summary>
	/// Quavarel's PlayFab Manager features common PlayFab game-use-cases to be used in-game. 
	/// <para>It is dependent on the Quavarel.PlayFab framework</para>
	/// Features:	
	/// <para> --- Checking and consuming compensations </para>
	/// <para> --- Checking and claiming redeem codes </para>
	/// </summary>
	[AutoImport(typeof(KoSerializationManager))]
	public class KoPRManager : KoLoadableManager<KoPRManager>, ILoadable, ISavableSystem {

        #region Helper functions

        /// <summary>
        /// When the game is dependent on playfab to handle this, 
        /// starting this query in the Awake or Start methods waste 
        /// the time when nothing needs to be done.
        /// </summary>
        /// <value><c>true</c> if finished downloading compensations; otherwise, <c>false</c>.</value>
        public bool FinishedDownloadingCompensations { get; protected set; }

        /// <summary>
        /// Defaults to the reward manager singleton and can be overridden. With a null awarder,
        /// ClaimRewardCode never succeeds and returns Unknown.
        /// </summary>
        public virtual IAwarder Awarder { get { return KoRewardManager.GetAsIs; } }
        /// <summary>
        /// When set, BeginLoad waits for the download and then starts GiveCompensations. Otherwise
        /// compensations are only fetched.
        /// </summary>
        public bool autoGiveCompensations;

        /// <summary>
        /// Gets the claimed compensations in this run.
        /// <para>
        /// This defined what compensations were given in this run. It does not track 
        /// compensations from previous runs.
        /// </para>
        /// </summary>
        /// <value>The claimed compensations this run.</value>
        public IList<KoCompensation> ClaimedCompensationsThisRun{
            // Read-only wrapper over the live list, so claims made later in this run still show
            // through it.
            get { return claimedCompensationsThisRun.AsReadOnly (); }
        }

		#endregion

		/// <summary>
		/// Save keys. Renaming either one loses the claims already stored, because Load falls back
		/// to empty lists and everything becomes claimable again.
		/// </summary>
		protected const string CLAIMED_COMPENSATIONS = "claimedCompensations";
		protected const string CLAIMED_REDEEM_CODES = "claimedRedeemCodes";


		protected Dictionary<uint, KoRedeemCodeData> redeemCodes = new Dictionary<uint,KoRedeemCodeData> ();
		protected List<uint> claimedCompensations = new List<uint> ();
		protected List<uint> claimedRedeemCodes = new List<uint> ();

		protected KoCompensation[] compensations;

		protected List<KoCompensation> claimedCompensationsThisRun = new List<KoCompensation>();
		private LoadResponse loadResponse;


		public override int LoadPrority {
			get {
				return 10;
			}
		}


		/// <summary>
		/// The download starts only when logged in. Without autoGiveCompensations, the load is
		/// reported complete at once while the download carries on in the background.
		/// </summary>
		public virtual IEnumerator BeginLoad() {
			if (KoSingletonManager<KoPlayFabManager>.Exists) {
				if (KoSingletonManager<KoPlayFabManager>.Get.ClientAPI.IsLoggedIn) {
					yield return StartCoroutine(KoSingletonManager<KoPlayFabManager>.Get.ClientAPI.GetRedeemCodes(
						(KoRedeemCodeData[] result) => { foreach (KoRedeemCodeData code in result) { redeemCodes[code.codeHash] = code; } }));
					Coroutine coroutine = StartCoroutine(KoSingletonManager<KoPlayFabManager>.Get.ClientAPI.GetCompensations(
					                                                                    (KoCompensation[] result) => {
						compensations = result;
						FinishedDownloadingCompensations = true;
					}));

					if (autoGiveCompensations) {
						// Waiting here means GiveCompensations sees the downloaded array instead
						// of the initial null.
						yield return coroutine;
					}
				}
			}

			if(autoGiveCompensations){
				// This also starts when not logged in. With compensations still null,
				// GetCompensations yields nothing and no rewards are given.
				StartCoroutine (GiveCompensations ());
			}

            SetLoadResponse(true);
        }


        /// <summary>
        /// Resets the savable data.
        /// <para>
        /// This should only be used in a debug environment 
        /// when testing is required
        /// </para>
        /// </summary>
        public virtual void ResetData() {
			// Clearing the claim lists lets compensations and codes be claimed again once they are
			// downloaded.
			compensations = null;
			claimedCompensations = new List<uint>();
			redeemCodes = new Dictionary<uint, KoRedeemCodeData>();
            claimedRedeemCodes = new List<uint>();
		}


        public LoadResponse GetLoadResponse() {
            return loadResponse;
        }

        public void SetLoadResponse(bool loadComplete, bool success = true, string message = "") {
            loadResponse.loadComplete = loadComplete;
            loadResponse.success = success;
            loadResponse.message = message;
        }

		#region Serialization Methods

		/// <summary>
		/// Save the custom data according to the save key.
		/// <para>This is auto-called by KoSerializationManager.</para>
		/// </summary>
		/// <param name="context">Context.</param>
		public virtual void Save(KoSavingContext context) {
			context.SaveObject(CLAIMED_COMPENSATIONS, claimedCompensations);
			context.SaveObject(CLAIMED_REDEEM_CODES, claimedRedeemCodes);
        }

		/// <summary>
		/// Load the custom data according to the save key
		/// <para> This is auto-called by KoSerializationManager </para>
		/// </summary>
		/// <param name="context">Context.</param>
		public virtual void Load(KoLoadingContext context) {
			// Missing keys fall back to empty lists, so a fresh save starts with nothing claimed.
			claimedCompensations = context.LoadObject<List<uint>> (CLAIMED_COMPENSATIONS, new List<uint>());
			claimedRedeemCodes = context.LoadObject<List<uint>> (CLAIMED_REDEEM_CODES, new List<uint>());
		}

		#endregion

		/// <summary>
		/// Redeem codes are formatted by removing spaces, tabs, new lines, and converting all letters to uppercase
		/// </summary>
		/// <returns>The code.</returns>
		/// <param name="originalCode">Original code</param>
		public string FormatCode(string originalCode) {
            // Only spaces, tabs and line feeds are stripped, and carriage returns remain. For
            // example, " ab c\t1\n" becomes "ABC1". A null code throws.
            string formattedCode = originalCode.ToUpper().Replace(" ", string.Empty).Replace("\t", string.Empty).Replace("\n", string.Empty);
			return formattedCode;
		}


		public virtual KoRedeemCodeData GetRedeemCodeData(string code) {
			KoRedeemCodeData result = null;

            // The lookup uses the hash of the formatted code, so inputs that differ only in
            // spacing or case find the same entry. Unknown codes return null.
            redeemCodes.TryGetValue (HashedString.StringToUInt (FormatCode (code)), out result);
            return result;
		}

		/// <summary>
		/// Simple function to try and "Redeem" a code.
		/// 
		/// You can create and check custom "gift"-like codes to give to users
		/// </summary>
		/// <returns>The result of the claim (e.g. AlreadyClaimed if the redeem code was already used by the user, Successful if it was successful)</returns>
		/// <param name="code">Code.</param>
		public virtual KoRedeemCodeResult ClaimRewardCode(string code) {
			KoRedeemCodeResult result = KoRedeemCodeResult.Unknown;
            code = FormatCode(code);

            // The hash, not the code text, is what claimedRedeemCodes stores and saves.
            uint formattedCodeHash = HashedString.StringToUInt (code);
            // GetRedeemCodeData formats the code again, which leaves an already formatted code
            // unchanged.
            KoRedeemCodeData codeData = GetRedeemCodeData(code);

            if (codeData != null) {
                if(!claimedRedeemCodes.Contains(formattedCodeHash)){
                    KoTimeWindow timeWindow = null;

                    if (timeWindow == null || timeWindow.IsActive (KoTimeManager.CachedNow)) {
                        if (Awarder != null) {
                            bool awardSuccessful = true;

                            // Awarding stops at the first reward that fails. The code is then not
                            // marked claimed and the result stays Unknown, although earlier
                            // rewards in the list were already awarded.
                            for (int i = 0; i < codeData.rewards.Count && awardSuccessful; ++i) {
                                awardSuccessful = Awarder.Award(codeData.rewards[i]);
                            }

                            if (awardSuccessful) {
                                result = KoRedeemCodeResult.Successful;
                                claimedRedeemCodes.Add(formattedCodeHash);
                            }
                        }
                    } else {
                        if (timeWindow.requiresInternet == true) {
                            //requires an internet connection to ensure time since epoch is correct
                            if(timeWindow.TimeRemaining(KoTimeManager.CachedNow).Ticks > 0){
                                result = KoRedeemCodeResult.RequiresInternet;
                            }else{
                                result = KoRedeemCodeResult.Expired;
                            }
                        } else {
                            result = KoRedeemCodeResult.Expired;
                        }
                    }

                } else {
                    result = KoRedeemCodeResult.AlreadyClaimed;
                }
            } else {
                result = KoRedeemCodeResult.CouldNotFind;
            }

			return result;
		}

        /// <summary>
        /// Gets the downloaded compensations that are active and have not been claimed yet.
        /// 
        /// Returns nothing until the compensations have been downloaded
        /// </summary>
        /// <returns>The compensation datas.</returns>
        public virtual IEnumerable<KoCompensation> GetCompensations(){
			// Until the download finishes, compensations is null and nothing is yielded.
			if (compensations != null) {
				for (int i = 0; i < compensations.Length; ++i) {
                    KoCompensation data = compensations[i];
                    KoTimeWindow timeWindow = null;

                    bool shouldCheck = true;

					if(timeWindow != null){
                        if(timeWindow.IsActive(KoTimeManager.CachedNow) == false){
							shouldCheck = false;
						}
					}

					if (shouldCheck) {
						// The filter uses claims from all runs as loaded from the save, not only
						// this run.
						if (claimedCompensations.Contains (data.guid) == false) {
							yield return data;
						}
					}
				}
			}
		}


        public virtual IEnumerator GiveCompensations() {
            yield return new WaitForFixedUpdate();

            //fetch all compensations available 
            IEnumerator<KoCompensation> it = GetCompensations().GetEnumerator();

            // Each item is checked against claimedCompensations only when MoveNext reaches it.
            while (it.MoveNext()) {
                KoCompensation compensationData = it.Current;
                bool successfullyConsumed = false;

                // Rewards can only be granted through an awarder, so wait for one before claiming.
                while (Awarder == null) {
                    yield return null;
                }

                // The backend must confirm the claim before anything is granted. A failed claim
                // skips this compensation without recording it, so it is offered again on a later
                // run.
                yield return StartCoroutine(KoSingletonManager<KoPlayFabManager>.Get.ClientAPI.ClaimCompensation(compensationData, (bool successful) => {
                    successfullyConsumed = successful;
                }));

                if (successfullyConsumed) {

                    yield return StartCoroutine(PresentCompensation(compensationData));

                    for (int j = 0; j < compensationData.rewards.Count; ++j) {
                        KoReward reward = compensationData.rewards[j];
                        // A failed reward is only logged. The compensation is still recorded as
                        // claimed below, so that reward is never retried.
                        if (Awarder.Award(reward) == false) {
                            KoLogger.LogWarning(string.Format("Unable to award item [{0}, {1}, {2}]", reward.Category, reward.Item, reward.Value));
                        }
                    }

                    // Saving after each compensation keeps the stored claims current even if the
                    // loop is interrupted later.
                    claimedCompensations.Add(compensationData.guid);
                    claimedCompensationsThisRun.Add(compensationData);

                    KoSingletonManager<KoSerializationManager>.Get.Save();


                    //push a wait in. Not sure if it's needed
                    yield return new WaitForFixedUpdate();
                }
            }
        }

        /// <summary>
        /// Only logs the compensation; override this to show it to the player. GiveCompensations
        /// waits for it to finish before awarding.
        /// </summary>
        protected virtual IEnumerator PresentCompensation(KoCompensation compensationData){
			StringBuilder sb = new StringBuilder();

			sb.AppendLine("[KoPRManager] Presenting new compensation");
			sb.AppendLine(string.Format("- GUID: {0}", compensationData.guid));
            compensationData.rewards.ForEach(
                (KoReward reward) => {
                sb.AppendLine(string.Format("--- Category: {0}", reward.Category));
                sb.AppendLine(string.Format("--- Item: {0}", reward.Item));
                sb.AppendLine(string.Format("--- Value: {0}", reward.Value));
                sb.AppendLine();
            }
            );


            KoLogger.Log(sb.ToString());

			yield break;
		}

        /// <summary>
        /// Explicit interface implementation that forwards to the inherited IsLoaded.
        /// </summary>
        bool ILoadable.IsLoaded {
            get {
                return IsLoaded;
            }

            set {
                IsLoaded = value;
            }
        }
    }
}
