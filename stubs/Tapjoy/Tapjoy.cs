// Stand-in for TapjoyUnity.Tapjoy (Tapjoy Unity plugin): the currency calls and their events,
// answered from the local offerwall account (TapjoyAccount).
namespace TapjoyUnity
{
	public static class Tapjoy
	{
		public delegate void OnAwardCurrencyResponseHandler(string currencyName, int balance);
		public delegate void OnAwardCurrencyResponseFailureHandler(string errorMessage);
		public delegate void OnGetCurrencyBalanceResponseHandler(string currencyName, int balance);
		public delegate void OnGetCurrencyBalanceResponseFailureHandler(string errorMessage);
		public delegate void OnEarnedCurrencyHandler(string currencyName, int amount);
		public delegate void OnSpendCurrencyResponseHandler(string currencyName, int balance);
		public delegate void OnSpendCurrencyResponseFailureHandler(string errorMessage);

		public static event OnAwardCurrencyResponseHandler OnAwardCurrencyResponse;
		public static event OnAwardCurrencyResponseFailureHandler OnAwardCurrencyResponseFailure;
		public static event OnGetCurrencyBalanceResponseHandler OnGetCurrencyBalanceResponse;
		public static event OnGetCurrencyBalanceResponseFailureHandler OnGetCurrencyBalanceResponseFailure;
		public static event OnEarnedCurrencyHandler OnEarnedCurrency;
		public static event OnSpendCurrencyResponseHandler OnSpendCurrencyResponse;
		public static event OnSpendCurrencyResponseFailureHandler OnSpendCurrencyResponseFailure;

		/// <summary>
		/// Answers the balance; a rise since the last answer is first reported as earned currency.
		/// </summary>
		public static void GetCurrencyBalance()
		{
			TapjoyAccount account = TapjoyAccount.Load();
			int earned = account.Balance - account.LastReportedBalance;
			account.LastReportedBalance = account.Balance;
			account.Save();

			if (earned > 0 && OnEarnedCurrency != null)
			{
				OnEarnedCurrency(account.CurrencyName, earned);
			}
			if (OnGetCurrencyBalanceResponse != null)
			{
				OnGetCurrencyBalanceResponse(account.CurrencyName, account.Balance);
			}
		}

		/// <summary>Takes the amount off the balance when the balance covers it, and answers either way.</summary>
		public static void SpendCurrency(int amount)
		{
			TapjoyAccount account = TapjoyAccount.Load();
			if (amount <= account.Balance)
			{
				account.Balance -= amount;
				account.LastReportedBalance = account.Balance;
				account.Save();
				OnSpendCurrencyResponse?.Invoke(account.CurrencyName, account.Balance);
			}
			else
			{
				UnityEngine.Debug.LogWarning(string.Format("[Tapjoy] Cannot spend {0}: balance is {1}", amount, account.Balance));
				OnSpendCurrencyResponseFailure?.Invoke(string.Format("Cannot spend {0}: balance is {1}", amount, account.Balance));
			}
		}
	}
}
