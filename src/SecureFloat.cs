/*
 * Keeps a float only as key-shifted bytes through SecureNumberEncrypted. The setter stores the
 * four bytes from BitConverter and then refreshes the token. The getter checks the token before
 * rebuilding the float from a decrypted lease. Implicit conversions let it stand in for float in
 * both directions.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Collections.Concurrent;

namespace GameKernel
{
    // 보안형 4바이트 숫자
    [DebuggerStepThrough]
    [DebuggerNonUserCode]
    public sealed class SecureFloat : SecureNumberEncrypted<float>
    {
        // 값
        public override float Value
        {
            get
            {
                // 토큰을 검사한다.
                token.Check();

                // 버퍼를 얻어온다.
                using (var lease = getBuffer())
                {
                    // The lease holds the encrypted bytes minus the key and is disposed as soon as
                    // ToSingle has read it.
                    return BitConverter.ToSingle(lease.GetBytes(), 0);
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

        public static implicit operator float(SecureFloat self)
        {
            return self.Value;
        }

        public static implicit operator SecureFloat(float value)
        {
            return new SecureFloat(value);
        }

        public SecureFloat()
        {
            // Assigning Value here is what calls updateSecure and creates the token that the
            // getter checks.
            Value = 0;
        }

        public SecureFloat( float value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Single;
        }

        public override int GetHashCode()
        {
            return getHashCode();
        }
        public override bool Equals(object obj)
        {
            if (obj is IConvertible == false) { return false; }

            // Any IConvertible is converted to float before comparing. Input that cannot be
            // converted is not equal.
            try
            {
                // Plain float equality, so NaN never equals anything, itself included.
                return Value == Convert.ToSingle(obj);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
