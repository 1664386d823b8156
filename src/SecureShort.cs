/*
 * Holds a short as five to seven short parts whose sum is the value, the same way SecureInt does.
 * The setter spreads the magnitude into random parts plus a remainder and then refreshes the
 * token. The getter checks the token before summing. Arithmetic on the parts runs in int and is
 * cast back to short.
 */
using System;
using System.Diagnostics;
using System.Collections.Concurrent;

namespace GameKernel
{
    // 보안형 2바이트 숫자
    [DebuggerStepThrough]
    [DebuggerNonUserCode]
    public sealed class SecureShort : SecureNumberBase<short>
    {
        private short[] numbers = null;
        private int hashSeed;

        // 값
        public override short Value
        {
            get
            {
                // 토큰을 검사한다.
                token.Check();

                // The compound += narrows back to short after each addition.
                short V = 0;
                for (int i = 0, iend = numbers.Length; i < iend; ++i)
                {
                    V += numbers[i];
                }

                return V;
            }
            set
            {
                bool Minus = false;
                short orgValue = value;
                if (value < 0)
                {
                    // Only the magnitude is spread; Minus negates each part afterwards.
                    orgValue = (short)-value;
                    Minus = true;
                }

                if (value == 0)
                {
                    // Zero draws parts from [-20, 20), and the last part cancels their sum.
                    distributeNumber(0, -20, 20, false);

                    // 토큰을 갱신한다.
                    updateSecure();

                    return;
                }

                int max = numbers.Length;
                if (orgValue < max)
                {
                    // For a magnitude under the part count, parts are 0 or 1 and the last takes
                    // what is left; 2 with six parts might give 0, 1, 0, 0, 1 and a last part of
                    // 0.
                    distributeNumber(orgValue, 0, 2, Minus);

                    // 토큰을 갱신한다.
                    updateSecure();

                    return;
                }

                // 분배한다
                distributeNumber(orgValue, 0, (short)((orgValue / numbers.Length) * 2), Minus);

                // 토큰을 갱신한다.
                updateSecure();
            }
        }

        public static implicit operator short(SecureShort self)
        {
            return self.Value;
        }

        public static implicit operator SecureShort(short value)
        {
            return new SecureShort(value);
        }
        
        public SecureShort()
        {
            var size = random.Next(5, 8);            
            numbers = new short[size];
            hashSeed = random.Next(1, int.MaxValue);
            Value = 0;
        }

        public SecureShort(short value)
            : this()
        {
            Value = value;
        }

        /// <summary>
        /// Goes through other.Value, so other's token is checked before the copy is spread over new
        /// parts.
        /// </summary>
        public SecureShort(SecureShort other)
            : this(other.Value)
        { }

        public override int GetHashCode()
        {
            int V = hashSeed;
            for (int i = 0, iend = numbers.Length; i < iend; ++i)
            {
                // Each part is widened to int before the multiply, so the hash is computed in int.
                V += numbers[i] * 104729;
            }

            return V;
        }
        public override string ToString()
        {
            return Value.ToString();
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Int16;
        }

        public override bool Equals(object obj)
        {
            if (obj is IConvertible == false) { return false; }

            // The operand is compared through an Int32 conversion, so any int-convertible value
            // can match; a value that cannot be converted is not equal.
            try
            {
                return Value == Convert.ToInt32(obj);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Changes a part without updateSecure, leaving the token's hash stale, so the next read
        /// reports through SecureNumberMonitor.SetException.
        /// </summary>
        public void setTest(short index, short value)
        {
            //  #debug
            numbers[index] = value;
        }

        // 주어진 수를 분배한다.
        private void distributeNumber(short value, short tokenMin, short tokenMax, bool negative)
        {
            short DistValue = value;

            int length = numbers.Length;
            for (int i = 0; i < length - 1; ++i)
            {
                short r = (short)random.Next(tokenMin, tokenMax);

                if (negative)
                    numbers[i] = (short)-r;
                else
                    numbers[i] = r;

                DistValue -= r;
            }

            // 마지막 숫자는 나머지다.
            if (negative)
                numbers[length - 1] = (short)-DistValue;
            else
                numbers[length - 1] = DistValue;
        }
    }
}
