/*
 * Shared base for the number types: subclasses store T in their own way behind the abstract Value
 * and call updateSecure after each store. The first updateSecure creates a SecureNumberToken, and
 * later calls update its recorded hash. The IConvertible members, CompareTo and the comparison
 * operators all work on Value, so each of them reads through the getter and its token check. The
 * debugger attributes make the debugger step over this code.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace GameKernel
{
    // 보안형 숫자
    [DebuggerStepThrough]
    [DebuggerNonUserCode]
    public abstract class SecureNumberBase<T> : IComparable<SecureNumberBase<T>>, IConvertible
        where T : 
            IComparable<T>, IConvertible, IEquatable<T>
    {
        /// <summary>
        /// Static in a generic class, so each closed type such as SecureNumberBase&lt;int&gt; gets
        /// its own Random, seeded from the hash of the current time.
        /// </summary>
        protected static System.Random random = new System.Random(DateTime.Now.GetHashCode());
        /// <summary>
        /// Null until the first updateSecure, so a subclass must store a value before anything
        /// reads Value.
        /// </summary>
        internal SecureNumberToken token = null;

        // 값
        public abstract T Value { get; set; }

        public abstract TypeCode GetTypeCode();

        public abstract override bool Equals(object obj);
        public abstract override int GetHashCode();

        /// <summary>
        /// 토큰을 갱신한다.
        /// </summary>
        protected void updateSecure()
        {
            if (token == null)
            {
                // The new token records the current GetHashCode of this object.
                token = new SecureNumberToken(this);
            }
            else
            {
                token.Update(GetHashCode());
            }

        }

        public int CompareTo(SecureNumberBase<T> other)
        {
            return Value.CompareTo(other.Value);
        }

        public bool ToBoolean(IFormatProvider provider)
        {
            return Convert.ToBoolean(Value);
        }

        public byte ToByte(IFormatProvider provider)
        {
            return Convert.ToByte(Value);
        }

        public char ToChar(IFormatProvider provider)
        {
            return Convert.ToChar(Value);
        }

        public DateTime ToDateTime(IFormatProvider provider)
        {
            // For int, short, long and float values, Convert.ToDateTime throws
            // InvalidCastException.
            return Convert.ToDateTime(Value);
        }

        public decimal ToDecimal(IFormatProvider provider)
        {
            return Convert.ToDecimal(Value);
        }

        public double ToDouble(IFormatProvider provider)
        {
            return Convert.ToDouble(Value);
        }

        public short ToInt16(IFormatProvider provider)
        {
            return Convert.ToInt16(Value);
        }

        public int ToInt32(IFormatProvider provider)
        {
            return Convert.ToInt32(Value);
        }

        public long ToInt64(IFormatProvider provider)
        {
            return Convert.ToInt64(Value);
        }

        public sbyte ToSByte(IFormatProvider provider)
        {
            return Convert.ToSByte(Value);
        }

        public float ToSingle(IFormatProvider provider)
        {
            return Convert.ToSingle(Value);
        }

        public string ToString(IFormatProvider provider)
        {
            return Convert.ToString(Value);
        }

        public object ToType(Type conversionType, IFormatProvider provider)
        {
            // Unlike the other conversions, this one passes the provider on.
            return Convert.ChangeType(Value, conversionType, provider);
        }

        public ushort ToUInt16(IFormatProvider provider)
        {
            return Convert.ToUInt16(Value);
        }

        public uint ToUInt32(IFormatProvider provider)
        {
            return Convert.ToUInt32(Value);
        }

        public ulong ToUInt64(IFormatProvider provider)
        {
            return Convert.ToUInt64(Value);
        }

        // comarison opreators
        public static bool operator ==(SecureNumberBase<T> left, SecureNumberBase<T> right)
        {
            // Uses T's Equals, so for float NaN == NaN is true here, while the ordering operators
            // go through CompareTo.
            return EqualityComparer<T>.Default.Equals(left.Value, right.Value);
        }

        public static bool operator !=(SecureNumberBase<T> left, SecureNumberBase<T> right)
        {
            return EqualityComparer<T>.Default.Equals(left.Value, right.Value) == false;
        }

        public static bool operator <(SecureNumberBase<T> left, SecureNumberBase<T> right)
        {
            return left.Value.CompareTo(right.Value) < 0;
        }

        public static bool operator >(SecureNumberBase<T> left, SecureNumberBase<T> right)
        {
            return left.Value.CompareTo(right.Value) > 0;
        }

        public static bool operator <=(SecureNumberBase<T> left, SecureNumberBase<T> right)
        {
            return left.Value.CompareTo(right.Value) <= 0;
        }

        public static bool operator >=(SecureNumberBase<T> left, SecureNumberBase<T> right)
        {
            return left.Value.CompareTo(right.Value) >= 0;
        }

        /// <summary>
        /// object.Equals compares references; self == null would call the overloaded operator,
        /// which reads Value from both operands.
        /// </summary>
        public static bool IsNull(SecureNumberBase<T> self)
        {
            return object.Equals(self, null);
        }
    } // SecureNumberBase
} // namespace GameKernel
