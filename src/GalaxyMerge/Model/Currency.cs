/*
 * Holds arbitrary-size currency amounts as BigInteger and stores them as decimal strings so Unity
 * and JSON serializers can persist them. SerializedBigInteger keeps the string as the stored form
 * and a lazily parsed BigInteger cache. SerializedCurrency pairs it with a currency type and
 * rebuilds a Currency value.
 */
using System.Numerics;
using UnityEngine;

namespace GalaxyMerge.Model
{
    public struct Currency
    {
        public BigInteger Amount;
        public CurrencyType Type;

        public Currency(BigInteger amount, CurrencyType type)
        {
            Amount = amount;
            Type = type;
        }

        /// <summary>
        /// Currency is a struct, so this scales a copy: currency * 3 returns a new value and leaves
        /// the operand unchanged.
        /// </summary>
        public static Currency operator *(Currency currency, BigInteger m)
        {
            currency.Amount *= m;
            return currency;
        }
    }

    [System.Serializable]
    public class SerializedCurrency
    {
        public SerializedBigInteger Amount;
        public CurrencyType Type;

        public Currency GetCurrency()
        {
            return new Currency(GetAmount(), Type);
        }

        public BigInteger GetAmount()
        {
            return Amount.GetValue();
        }

        public SerializedCurrency(BigInteger amount, CurrencyType type)
        {
            Type = type;
            Amount = new SerializedBigInteger(amount);
        }
    }

    [System.Serializable]
    public class SerializedBigInteger
    {
        public string Value;
        /// <summary>
        /// Not serialized; it is rebuilt from Value on first GetValue after loading.
        /// </summary>
        [System.NonSerialized] private BigInteger? _value;

        public SerializedBigInteger(string txt)
        {
            Value = txt;
            BigInteger value = new BigInteger();
            // On a parse failure _value stays null, so each GetValue call retries the parse and
            // logs again.
            if (!BigInteger.TryParse(Value, out value))
            {
                Debug.LogError("Can't parse BigInteger: " + txt);
                return;
            }
            _value = value;
        }

        public SerializedBigInteger()
        {
        }

        public SerializedBigInteger(BigInteger value)
        {
            Value = value.ToString();
            _value = value;
        }

        public void Set(BigInteger amount)
        {
            Value = amount.ToString();
            _value = amount;
        }

        /// <summary>
        /// Reads through GetValue so a still-unparsed Value is parsed first, then keeps both forms
        /// in step.
        /// </summary>
        public void Increment(BigInteger amount)
        {
            _value = GetValue() + amount;
            Value = _value.ToString();
        }

        public BigInteger GetValue()
        {
            if (_value == null)
            {
                BigInteger amount = new BigInteger();
                // TryParse sets the result to zero on failure, so bad or null text is cached as 0
                // after one logged error.
                if (!BigInteger.TryParse(Value, out amount))
                {
                    Debug.LogError("Can't parse BigInteger " + Value);
                }

                _value = amount;
            }
            
            return (BigInteger)_value;
        }
    }
}
