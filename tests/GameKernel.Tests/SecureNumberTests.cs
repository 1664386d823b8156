/*
 * Checks the Secure number wrappers: each must return what it was given and convert and compare
 * like its plain type. A change made behind the Value setter must be reported through the static
 * SecureNumberMonitor when the value is next read. The monitor keeps the latest report in
 * Exception, and Check answers true before any report and false after.
 */
using System;
using Xunit;

namespace GameKernel.Tests
{
    public class SecureNumberTests
    {
        [Theory]
        [InlineData( -30000 )]
        [InlineData( -3 )]
        [InlineData( 0 )]
        [InlineData( 1 )]
        [InlineData( 6 )]
        [InlineData( 32767 )]
        public void EachTypeHoldsItsValue( int value )
        {
            // Each wrapper is built twenty times per value, and every pass must read back exactly
            // what was stored.
            for ( int ii = 0; ii < 20; ++ii )
            {
                Assert.Equal( value, new SecureInt( value ).Value );
                // For 32767, value * 65536 is 2147418112, and for -30000 it is -1966080000; both
                // fit in int, so the high bytes carry data.
                Assert.Equal( value * 65536, new SecureInt( value * 65536 ).Value );
                Assert.Equal( (short)value, new SecureShort( (short)value ).Value );
                // 32767 * 4000000000 is 131068000000000, well past int range but inside long.
                Assert.Equal( value * 4000000000L, new SecureLong( value * 4000000000L ).Value );
                // Eighths such as -3/8 = -0.375 are exact in float, so exact equality holds.
                Assert.Equal( value / 8f, new SecureFloat( value / 8f ).Value );
                Assert.Equal( value == 1, new SecureBool( value == 1 ).Value );
            }

            SecureInt changed = new SecureInt( 5 );
            // Setting Value after construction, then copying through the SecureInt constructor,
            // must keep the new value.
            changed.Value = value;
            Assert.Equal( value, changed.Value );
            Assert.Equal( value, new SecureInt( changed ).Value );
        }

        [Fact]
        public void ValuesCompareAndConvert()
        {
            // Implicit conversions work both ways between each wrapper and its plain type.
            SecureInt three = 3;
            int plain = new SecureInt( 4 );
            Assert.Equal( 4, plain );
            Assert.True( three < new SecureInt( 4 ) );
            Assert.True( three >= new SecureInt( 3 ) );
            Assert.True( three == new SecureInt( 3 ) );
            Assert.True( three != new SecureInt( -3 ) );
            Assert.Equal( -1, three.CompareTo( new SecureInt( 10 ) ) );
            // Equals compares by value against other numeric types (3L) and answers false for
            // unrelated objects; SecureBool also matches its string form "False", and SecureFloat
            // matches the double 0.5.
            Assert.True( three.Equals( 3L ) );
            Assert.False( three.Equals( new object() ) );
            Assert.Equal( 3.0, Convert.ToDouble( three ) );
            Assert.Equal( "3", three.ToString() );
            Assert.True( SecureInt.IsNull( null ) );

            short small = new SecureShort( (short)-2 );
            Assert.Equal( -2, small );
            bool flag = new SecureBool( true );
            Assert.True( flag );
            Assert.True( new SecureBool( false ).Equals( "False" ) );
            float half = new SecureFloat( 0.5f );
            Assert.Equal( 0.5f, half );
            Assert.True( new SecureFloat( 0.5f ).Equals( 0.5 ) );
            long big = new SecureLong( long.MinValue );
            Assert.Equal( long.MinValue, big );
            // Convert.ChangeType and Convert.GetTypeCode work because the wrapper implements
            // IConvertible and reports Int64.
            Assert.Equal( 7L, Convert.ChangeType( new SecureLong( 7 ), typeof( long ) ) );
            Assert.Equal( TypeCode.Int64, Convert.GetTypeCode( new SecureLong( 7 ) ) );
        }

        [Fact]
        public void ChangeBehindTheSetterIsReported()
        {
            // With nothing changed, Check answers true on repeated calls and no exception is
            // recorded.
            Assert.True( SecureNumberMonitor.Check() );
            Assert.True( SecureNumberMonitor.Check() );
            Assert.Null( SecureNumberMonitor.Exception );

            SecureInt gold = new SecureInt( 10 );
            // setTest alters stored state without going through Value; the next read of Value
            // records a SecureNumberException.
            gold.setTest( 0, 99 );
            int read = gold.Value;
            Exception reported = SecureNumberMonitor.Exception;
            Assert.IsType<SecureNumberException>( reported );

            SecureShort slot = new SecureShort( (short)10 );
            slot.setTest( 0, 99 );
            read = slot.Value;
            // Arguments are evaluated left to right, so the old report is compared with the new
            // one and reported is left holding the new one for the next check.
            Assert.NotSame( reported, reported = SecureNumberMonitor.Exception );

            SecureBool locked = new SecureBool( true );
            locked.setTest( 0, 99 );
            read = locked.Value ? 1 : 0;
            Assert.NotSame( reported, reported = SecureNumberMonitor.Exception );

            // One of two different bytes differs from the stored one.
            SecureFloat speed = new SecureFloat( 1.5f );
            speed.setTest( 0, 1 );
            read = (int)speed.Value;
            speed.setTest( 0, 2 );
            read = (int)speed.Value;
            Assert.NotSame( reported, reported = SecureNumberMonitor.Exception );

            SecureLong score = new SecureLong( 15 );
            score.setTest( 7, 1 );
            read = (int)score.Value;
            score.setTest( 7, 2 );
            read = (int)score.Value;
            Assert.NotSame( reported, SecureNumberMonitor.Exception );

            // Once changes have been reported, Check answers false.
            Assert.False( SecureNumberMonitor.Check() );
        }
    }
}
