using System;
using System.Diagnostics;
using System.Text;
using System.Collections.Concurrent;

namespace GameKernel
{
    // 보안형 숫자
    [DebuggerStepThrough]
    [DebuggerNonUserCode]
    public abstract class SecureNumberEncrypted<T> : SecureNumberBase<T>
        where T : IComparable<T>, IConvertible, IEquatable<T>
    {
        // 암호화를 위한 바이트 길이
        private int encryptLength;

        // 암호화된 바이트
        private byte[] encrypted = null;

        // 암호화를 푸는데 사용하는 키다.
        private byte[] key = null;

        //  #debug
        public void setTest(int index, int value)
        {
            encrypted[index] = (byte)value;
        }

        protected int getHashCode()
        {
            // Arrays hash by reference, so this term changes only when the key array is
            // reallocated. The byte contents drive the rest of the hash.
            int V = key.GetHashCode();
            for (int i = 0; i < encrypted.Length; ++i)
            {
                V += encrypted[i] * 104729;
            }

            return V;
        }

        // 원하는 바이트 길이의 버퍼를 만든다.
        protected SecureBufferAllocator.Buffer getBuffer()
        {
            // 버퍼를 준비한다.
            var lease = SecureBufferAllocator.GetBuffer(encryptLength);

            // 버퍼를 얻어온다.
            var buffer = lease.GetBytes();

            // 풀려진 바이트를 넣는다.
            for (int i = 0; i < encryptLength; ++i)
            {
                // Byte subtraction wraps modulo 256 and undoes the addition in setBytes. For
                // example, 200 with key 100 is stored as 44, and 44 - 100 wraps back to 200.
                buffer[i] = (byte)(encrypted[i] - key[i]);
            }

            // The caller owns the lease and must dispose it, as the getters do with using.
            return lease;
        }

        // 바이트를 설정한다.
        protected void setBytes(byte[] bytes)
        {
            // 저장해야 될 바이트 길이를 얻어온다.
            encryptLength = bytes.Length;

            // 키가 없다면..
            int length = bytes.Length;
            // Arrays are reused while the length stays the same, but the key bytes are redrawn on
            // every call.
            if (key == null || key.Length != length)
            {
                // 키 배열을 만든다.
                // NOTE : 바이트가 길면 키도 길어진다.
                key = new byte[length];
            }

            // 키를 생성한다.
            for (int i = 0; i < length; ++i)
            {
                key[i] = (byte)random.Next(256);
            }

            // 암호화 버퍼가 없다면
            if (encrypted == null || encrypted.Length != length)
            {
                // 출력 버퍼를 만든다.
                encrypted = new byte[length];
            }

            // 버퍼에 암호화된 바이트를 넣는다.
            for (int i = 0; i < length; ++i)
            {
                if (i < bytes.Length)
                    encrypted[i] = (byte)(bytes[i] + key[i]);
                else
                    encrypted[i] = key[i];

            }
        }
    } // SecureNumberEncrypted
} // namespace GameKernel
