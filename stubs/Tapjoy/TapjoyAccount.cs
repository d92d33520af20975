// Stand-in for the user's Tapjoy offerwall account on Tapjoy's servers (Tapjoy Unity plugin):
// the currency balance, kept in persistentDataPath/services/tapjoy.json. The host or a test sets
// it there or with SetBalance (as completing offers would); the game credits whatever
// balance it finds and spends it back to zero.
using HeadlessServices;

namespace TapjoyUnity
{
	public class TapjoyAccount
	{
		public const string FILE_NAME = "tapjoy";

		public string CurrencyName = "Diamonds";
		public int Balance;
		/// <summary>The balance last reported to the app; a rise since then is reported as earned.</summary>
		public int LastReportedBalance;

		public static TapjoyAccount Load()
		{
			return ServiceFiles.Load<TapjoyAccount>(FILE_NAME);
		}

		public void Save()
		{
			ServiceFiles.Save(FILE_NAME, this);
		}

		public static void SetBalance(int balance)
		{
			TapjoyAccount account = Load();
			account.Balance = balance;
			account.Save();
		}
	}
}
