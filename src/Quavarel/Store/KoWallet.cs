using System.Collections.Generic;
using JSON = Quavarel.Newtonsoft.Json;

namespace Quavarel.Store
{
    /// <summary>
    /// Basic wallet class that is designed around readily persisting onto the disk using Newtonsoft.JSON.
    /// Designed for NON-MONETARY purposes (i.e. Coins, gems, and other non paid currencies)
    /// </summary>
    /// <typeparam name="TLookup">Object used to look up currency. Int32 and HashedString are likely the most effective.</typeparam>
    [JSON.JsonObject( JSON.MemberSerialization.OptIn )]
    public class KoWallet<TLookup> : IWallet<TLookup>, System.Collections.IEnumerable, IEnumerable<KeyValuePair<TLookup, double>>
    {
        public const string CURRENCY_CHANGE_IMPOSE_FAILED = "currencyChangeImposeFailed";

        /// <summary>
        /// Each wallet gets a fresh random __v3j; every stored amount is the 64-bit pattern of the
        /// double XORed with it.
        /// </summary>
        public KoWallet()
        {
            __currencies = new Dictionary<TLookup,KoDataUnion64>();
            __v3j = KoRandomizer.NextLong();
        }

        /// <summary>
        /// Copies decoded values and re-encodes them under this wallet's own __v3j.
        /// </summary>
        public KoWallet( KoWallet<TLookup> otherWallet ) :
            this()
        {
            foreach ( KeyValuePair<TLookup, double> column in otherWallet )
            {
                this[ column.Key ] = column.Value;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            foreach ( TLookup key in __currencies.Keys )
            {
                yield return new KeyValuePair<TLookup, double>( key, this[ key ] );
            }
        }

        public IEnumerator<KeyValuePair<TLookup, double>> GetEnumerator()
        {
            foreach ( TLookup key in __currencies.Keys )
            {
                yield return new KeyValuePair<TLookup, double>( key, this[ key ] );
            }
        }


        /// <summary>
        /// Persisted next to __currencies; a loaded wallet needs the __v3j it was saved with to
        /// decode its amounts.
        /// </summary>
        [JSON.JsonProperty]
        long __v3j;
        
        [JSON.JsonProperty]
        Dictionary<TLookup, KoDataUnion64> __currencies;

        /// <summary>
        /// Indexer type by which wallet size can be modified or queried
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        [JSON.JsonIgnore]
        public double this[TLookup key]
        {
            get
            {
                double value = 0;

                KoDataUnion64 unionValue;
                // A currency that was never set reads as 0.
                if ( __currencies.TryGetValue( key, out unionValue ) )
                {
                    unionValue.sint64 ^= __v3j;
                    value = unionValue.float64;
                }

                return value;
            }

            set
            {
                KoDataUnion64 unionValue = new KoDataUnion64();

                unionValue.float64 = value;
                unionValue.sint64 ^= __v3j;

                __currencies[ key ] = unionValue;
            }
        }

        public bool ContainsCurrency( TLookup key )
        {
            return __currencies.ContainsKey( key );
        }

        /// <summary>
        /// Only allows positively adding of currency
        /// </summary>
        /// <param name="amount"></param>
        /// <returns></returns>
        public bool ImposeAddPositiveCurrency( TLookup key, double amount )
        {
            bool result = false;

            // Zero is accepted and creates an entry; a negative amount changes nothing and
            // dispatches CURRENCY_CHANGE_IMPOSE_FAILED instead of throwing.
            if ( amount >= 0 )
            {
                this[ key ] = this[ key ] + amount;
                result = true;
            }
            else
            {
                KoEvents.DispatchEvent( CURRENCY_CHANGE_IMPOSE_FAILED, amount, "Can not add negative currency during impose event" );
            }

            return result;
        }

        /// <summary>
        /// Only allows adding of negative currency
        /// </summary>
        /// <param name="amount"></param>
        /// <returns></returns>
        public bool ImposeAddNegativeCurrency( TLookup key, double amount )
        {
            bool result = false;

            // No floor is applied, so a balance can go below zero; PurchaseItem checks
            // affordability before deducting.
            if ( amount <= 0 )
            {
                this[ key ] = this[ key ] + amount;
                result = true;
            }
            else
            {
                KoEvents.DispatchEvent( CURRENCY_CHANGE_IMPOSE_FAILED, amount, "Can not add negative currency during impose event" );
            }

            return result;
        }
    }

}
