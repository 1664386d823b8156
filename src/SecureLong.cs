/*
 * Same scheme as SecureFloat, for a long. Each write stores the eight bytes from BitConverter
 * through setBytes and then refreshes the token. Each read checks the token before rebuilding the
 * value from a lease that is disposed after use.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Collections.Concurrent;

namespace GameKernel
{
    // 보안형 8바이트 숫자
    [DebuggerStepThrough]
    [DebuggerNonUserCode]
    public sealed class SecureLong : SecureNumberEncrypted<long>
    {
        // 값
        public override long Value
        {
            get
            {
                // 토큰을 검사한다.
                token.Check();

                // 버퍼를 얻어온다.
                using (var lease = getBuffer())
                {
                    return BitConverter.ToInt64(lease.GetBytes(), 0);
                }
            }
            set
            {
                // 버퍼를 만든다. 
                var buffer = BitConverter.GetBytes(value);

                // 바이트를 넣는다.
                setBytes(buffer);

                // 토큰을 갱신한다.
                updateSecure();
            }
        }

        public static implicit operator long(SecureLong self)
        {
            return self.Value;
        }

        public static implicit operator SecureLong(long value)
        {
            // Each conversion builds a new object, so it gets its own key and token rather than
            // sharing one.
            return new SecureLong(value);
        }
        
        public SecureLong()
        {
            // Setting Value in the constructor creates the token; until then the getter would have
            // none to check.
            Value = 0;
        }

        public SecureLong( long value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Int64;
        }

        public override int GetHashCode()
        {
            // Built from the key array and the encrypted bytes, so it changes whenever a write
            // re-encrypts the bytes.
            return getHashCode();
        }
        public override bool Equals(object obj)
        {
            if (obj is IConvertible == false) { return false; }

            // The other operand is converted to long first. A value that cannot be converted is
            // not equal.
            try
            {
                // Convert.ToInt64 rounds a fractional input to the nearest integer, so 5.5 becomes
                // 6 and can equal a SecureLong holding 6.
                return Value == Convert.ToInt64(obj);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
