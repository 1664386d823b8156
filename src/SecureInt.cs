/*
 * Holds an int as five to seven parts whose sum is the value: every part but the last is random,
 * and the last is the remainder. Every write redistributes the parts and calls updateSecure, and
 * every read checks the token before summing. The hash, built from a per-instance seed and the
 * parts, is what the token compares.
 */
using System;
using System.Diagnostics;
using System.Collections.Concurrent;

namespace GameKernel
{
    // 보안형 4바이트 숫자
    [DebuggerStepThrough]
    [DebuggerNonUserCode]
    public sealed class SecureInt : SecureNumberBase<int>
    {
        private int[] numbers = null;
        private int hashSeed;

        // 값
        public override int Value
        {
            get
            {
                // 토큰을 검사한다.
                token.Check();

                int V = 0;
                for (int i = 0, iend = numbers.Length; i < iend; ++i)
                {
                    V += numbers[i];
                }

                return V;
            }
            set
            {
                bool Minus = false;
                int orgValue = value;
                // Only the magnitude is distributed; Minus makes distributeNumber negate every
                // part.
                if (value < 0)
                {
                    orgValue = -value;
                    Minus = true;
                }

                if (value == 0)
                {
                    // Zero uses parts in [-20, 20). With five parts, drawing 3, -7, 12, -1 leaves
                    // -7 for the last, which sums to 0.
                    distributeNumber(0, -20, 20, false);

                    // 토큰을 갱신한다.
                    updateSecure();

                    return;
                }

                int max = numbers.Length;
                // A magnitude smaller than the part count draws parts of 0 or 1; for 3 with five
                // parts, 1, 0, 1, 1 leave 0 for the last.
                if (orgValue < max)
                {
                    distributeNumber(orgValue, 0, 2, Minus);

                    // 토큰을 갱신한다.
                    updateSecure();

                    return;
                }

                // 분배한다
                distributeNumber(orgValue, 0, (orgValue / numbers.Length) * 2, Minus);

                // 토큰을 갱신한다.
                updateSecure();
            }
        }

        public static implicit operator int(SecureInt self)
        {
            return self.Value;
        }

        public static implicit operator SecureInt(int value)
        {
            return new SecureInt(value);
        }
        
        public SecureInt()
        {
            // Next(5, 8) gives 5, 6 or 7 parts.
            var size = random.Next(5, 8);
            numbers = new int[size];
            hashSeed = random.Next(1, int.MaxValue);
            Value = 0;
        }

        public SecureInt(int value)
            : this()
        {
            Value = value;
        }

        /// <summary>
        /// Reads other's value, so other's token is checked, then spreads it over fresh parts of
        /// its own.
        /// </summary>
        public SecureInt(SecureInt other)
            : this(other.Value)
        { }

        /// <summary>
        /// Depends on the parts, not the value, so it changes on each write even when the value
        /// stays the same.
        /// </summary>
        public override int GetHashCode()
        {
            int V = hashSeed;
            for (int i = 0, iend = numbers.Length; i < iend; ++i)
            {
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
            return TypeCode.Int32;
        }

        public override bool Equals(object obj)
        {
            if (obj is IConvertible == false) { return false; }

            // A value that cannot be converted is not equal.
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
        /// Writes a part without updateSecure, so the next read finds the hash changed and
        /// token.Check reports it through SecureNumberMonitor.SetException.
        /// </summary>
        public void setTest(int index, int value)
        {
            //  #debug
            numbers[index] = value;
        }
        // 주어진 수를 분배한다.
        private void distributeNumber(int value, int tokenMin, int tokenMax, bool negative)
        {
            int DistValue = value;

            int length = numbers.Length;
            for (int i = 0; i < length - 1; ++i)
            {
                int r = random.Next(tokenMin, tokenMax);

                if (negative)
                    numbers[i] = -r;
                else
                    numbers[i] = r;

                DistValue -= r;
            }

            // 마지막 숫자는 나머지다.
            if (negative)
                numbers[length - 1] = -DistValue;
            else
                numbers[length - 1] = DistValue;
        }
    }
}
