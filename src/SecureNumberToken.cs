using System;
using System.Diagnostics;
using System.Collections.Concurrent;

namespace GameKernel
{
    // 보안 숫자 변수에 대한 Get/Set 을 인터셉트 한다.
    [DebuggerStepThrough]
    [DebuggerNonUserCode]
    internal sealed class SecureNumberToken
    {        
        // 해쉬값
        int hash;

        // 대상 객체
        object target;

        public SecureNumberToken(object targetObject)
        {
            target = targetObject;
            // The hash is captured at construction, which only happens after the target's fields
            // are filled by the first set.
            hash = targetObject.GetHashCode();
        }

        /// <summary>
        /// 토큰을 갱신한다.
        /// </summary>
        /// <param name="hashValue"></param>
        public void Update( int hashValue)
        {
            hash = hashValue;
        }

        // 토큰을 검사한다.
        public void Check()
        {
            int targetHash = target.GetHashCode();
            // A mismatch does not throw. It only hands an exception to the monitor, so the
            // caller's read still completes.
            if (hash != targetHash)
            {
                 SecureNumberMonitor.SetException(new SecureNumberException("hack " + targetHash + " " + hash));
            }
        }
    } // SecureNumberToken
    
    // 보안 숫자 Exception
    public sealed class SecureNumberException : Exception
    {
        public SecureNumberException(string text)
            : base(text)
        { }
    }
} // namespace GameKernel
