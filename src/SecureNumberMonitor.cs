using System;

namespace GameKernel
{
    // 보안형 숫자 변수 시스템
    // 인스턴스는 하나다.
    public sealed class SecureNumberMonitor
    {
        // 보안 상태를 확인할 프레임을 체크하는 변수
        SecureInt frame;

        // 보안 상태를 확인할 다음 프레임 체크 변수
        SecureInt next;

        // 보안 상태를 확인할 다음 프레임 계산용 변수
        SecureInt mul;
        /// <summary>
        /// All four monitor values are SecureInt, so they are guarded by their own tokens as well.
        /// </summary>
        SecureInt add;

        // 예외가 발생했는지 확인한다.
        private static Exception exception = null;
        public static Exception Exception
        {
            get
            {
                return exception;
            }
        }
        
        // 보한 상태를 체크하는 함수
        public static bool Check()
        {
            // 현재 프레임을 얻어온다.
            int Current = Instance.next;

            // 기대값을 계산한다.
            int Expected = Instance.frame.Value * Instance.mul.Value + Instance.add.Value;

            // 값을 갱신한다.
            instance.mul = new SecureInt(instance.random.Next(484361) + 484361);
            // The multiplier lies in [484361, 968722) and the addend in [2414231, 4828462). int
            // products wrap on overflow, and both sides of the check wrap the same way.
            instance.add = new SecureInt(instance.random.Next(2414231) + 2414231);

            // 다음 프레임을 계산한다.
            int Next = Instance.next.Value * Instance.mul.Value + Instance.add.Value;

            // 계산값과 다르다면
            if ((int)Instance.next != Expected)
            {
                // On a mismatch the frame is not advanced. The next check then compares against
                // the old frame, so it keeps failing.
                Instance.next = Next;
                return false;
            }

            // The state only advances when next equals frame*mul+add under the old mul and add.
            Instance.frame = Current;
            Instance.next = Next;

            return true;
        }

        /// <summary>
        /// 강제로 예외를 발생시킨다.
        /// </summary>
        public static void SetException(Exception ex)
        {
            // The exception is only stored here, never thrown. Callers have to poll the Exception
            // property.
            exception = ex;

            // 이제부터 Check()가 안 되도록 한다.
            Instance.frame = (Instance.random.Next(484361) + 484361);
        }

        // 인스턴스
        static SecureNumberMonitor instance = null;

        // 인스턴스를 얻어온다.
        static SecureNumberMonitor Instance
        {
            get
            {
                // The instance is created lazily without locking, so the first access must not
                // race between threads.
                if (instance == null)
                {
                    instance = new SecureNumberMonitor();

                    // 인스턴스를 생성한다. 
                    instance.random = new System.Random(System.Environment.TickCount + 95287);

                    // 보안 프레임 숫자를 생성한다.
                    instance.frame = new SecureInt
                    (
                            instance.random.Next(484361) + 484361
                    );

                    // 보안 프레임 승수를 생성한다.
                    instance.mul = new SecureInt
                    (
                            instance.random.Next(484361) + 484361
                    );

                    // 보안 프레임 더하기기를 생성한다.
                    instance.add = new SecureInt
                    (
                            instance.random.Next(2414231) + 2414231
                    );

                    // 보안 프레임 계산된 값을 대입한다.
                    instance.next = (instance.frame.Value * instance.mul.Value + instance.add.Value);
                }

                return instance;
            }
        }
        
        // 난수를 만드는 객체
        System.Random random;

        public SecureNumberMonitor()
        { }

    } // SecureNumberMonitor
} // namespace GameKernel
