/*
 * Purchase result codes grouped by thousands: 0 is success, 1xxx are pre-purchase failures, 2xxx
 * IAP failures and 3xxx post-purchase failures. GetResultCodeName turns a code back into its
 * constant's name for logging, and AreSameResultFamily compares two codes by family.
 */
using System.Reflection;

namespace Quavarel.Store
{
    public static class PurchaseResultConstants
    {
        public const int RESULT_SUCCESSFUL = 0;

        public const int RESULT_PREPURCHASE_FAILED = 1000;
        public const int RESULT_NOT_ENOUGH_CURRENCY = 1001;
        public const int RESULT_PURCHASE_IN_PROGRESS = 1002;
        public const int RESULT_UNKNOWN_PURCHASE_ITEM = 1003;
        public const int RESULT_UNKNOWN_REWARD_BEHAVIOUR = 1004;
        public const int RESULT_STORE_NOT_CONNECTED = 1101;
        public const int RESULT_PLAYFAB_NOT_CONNECTED = 1102;

        public const int RESULT_IAP_FAILED = 2000;
        public const int RESULT_IAP_NOT_INITIALIZED = 2001;
        public const int RESULT_IAP_TIMEDOUT = 2002;
        public const int RESULT_IAP_FAILED_DUPE_TRANSACTION = 2003;
        public const int RESULT_IAP_FAILED_UNAVAILABLE = 2004;
        public const int RESULT_IAP_FAILED_EXISTING_PURCHASE_PENDING = 2005;
        public const int RESULT_IAP_FAILED_PRODUCT_UNAVAILABLE = 2006;
        public const int RESULT_IAP_FAILED_SIGNATURE_INVALID = 2007;
        public const int RESULT_IAP_FAILED_USER_CANCELLED = 2008;
        public const int RESULT_IAP_FAILED_PAYMENT_DECLINED = 2009;

        public const int RESULT_POSTPURCHASE_FAILED = 3000;
        public const int RESULT_RECIEPT_INVALID = 3001;
        public const int RESULT_PLAYFAB_POST_FAILED = 3002;
        
        /// <summary>
        /// Reads the public fields once by reflection and caches them, then returns the name of the
        /// first constant whose value equals the code. For example, 2002 gives RESULT_IAP_TIMEDOUT,
        /// and an unlisted 1234 gives RESULT_UNKNOWN. The cache field is private, so it is not
        /// among the scanned fields.
        /// </summary>
        public static string GetResultCodeName( int resultCode )
        {
            string result = "RESULT_UNKNOWN";

            if( fields == null )
            {
                fields = typeof( PurchaseResultConstants ).GetFields();
            }

            for( int i = 0; i < fields.Length; i++ )
            {
                FieldInfo info = fields[i];
                if ( info != null && info.GetValue( null ).Equals( resultCode ) )
                {
                    result = info.Name;
                    break;
                }
            }

            return result;
        }

        public static bool AreSameResultFamily( int lhs, int rhs )
        {
            // Integer division by 1000 sorts codes into families. 2001 and 2008 both give 2 and
            // match, while 1101 gives 1, the same family as 1001.
            return lhs / RESULT_PREPURCHASE_FAILED == rhs / RESULT_PREPURCHASE_FAILED;
        }

        static FieldInfo[] fields = null;
    }

}
