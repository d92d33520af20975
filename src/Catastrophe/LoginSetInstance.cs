using Quavarel.Managers;
using JSON = Quavarel.Newtonsoft.Json;

namespace Catastrophe
{
    /// <summary>
    /// The player's progress through one login set, saved with the player. Only the set's id is
    /// saved; the set itself is looked up again after loading.
    /// </summary>
    public class LoginSetInstance
    {
        public string loginSetID;
        public int collectedRewards;

        private LoginSetData mData;

        [JSON.JsonIgnore]
        public LoginSetData Data
        {
            get
            {
                if (mData == null && loginSetID != null && KoSingletonManager<DailyLoginManager>.Exists)
                {
                    mData = KoSingletonManager<DailyLoginManager>.Get.GetLoginSetData(loginSetID);
                }
                return mData;
            }
            set
            {
                mData = value;
                loginSetID = value != null ? value.id : null;
            }
        }
    }
}
