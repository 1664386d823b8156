/*
 * Four wrapper classes each hold a single bool, short, int or float behind a Value property, and
 * SecureBufferAllocator hands out byte buffers of a requested size. Each wrapper draws mSeed from
 * its class's static Random on construction and stores the value through SetValue, and the Value
 * getter returns that value unchanged. The allocator builds one shared instance on first use,
 * holding 500 four-byte and 500 eight-byte buffers. GetBuffer returns a randomly picked pooled
 * buffer for those two sizes and a new buffer for any other size.
 */
using System;
using System.Security.Cryptography;

public class SecureBool
{	
	int     mSeed;	
	bool    mValue;
    /// <summary>
    /// There is one Random per wrapper class, seeded from the tick count when the class is first
    /// used and shared by all of its instances.
    /// </summary>
    static  Random  mRandom = new Random(Environment.TickCount);
	
	public SecureBool( bool value )
	{
        mSeed = mRandom.Next();
		SetValue( value );
	}
	
	/// <summary>
	/// Both the constructor and the Value setter go through this method, so a change to how the
	/// value is stored belongs here.
	/// </summary>
	private void SetValue( bool value )
	{
		mValue = value;
	}
	
	public bool Value
	{
		get
		{
			return mValue;
		}
		set
		{
			SetValue( value );
		}
	}
}

public class SecureShort
{	    
	int     mSeed;
    short mValue;
    static Random mRandom = new Random(Environment.TickCount);

    public SecureShort( short value )
	{
        mSeed = mRandom.Next();
		SetValue( value );
	}
	
	private void SetValue( short value )
	{
		mValue = value;
	}
	
	public short Value
	{
		get
		{
			return mValue;
		}
		set
		{
			SetValue( value );
		}
	}
}

public class SecureInt
{
	int     mSeed;
	int     mValue;
    static  Random  mRandom = new Random(Environment.TickCount);

    public SecureInt( int value )
	{
        mSeed = mRandom.Next();
		SetValue( value );
	}
	
	private void SetValue( int value )
	{
		mValue = value;
	}
	
	public int Value
	{
		get
		{
			return mValue;
		}
		set
		{
			SetValue( value );
		}
	}
}

public class SecureFloat
{	
	int     mSeed;
	float   mValue;
    static  Random  mRandom = new Random(Environment.TickCount);

    public SecureFloat( float value )
	{
        mSeed = mRandom.Next();
        SetValue( value );
	}
	
	private void SetValue( float value )
	{
		mValue = value;
	}

    public float Value
	{
		get
		{
            return mValue;
        }
		set
		{
			SetValue( value );
		}
	}
}

public class SecureBufferAllocator
{
    /// <summary>
    /// Dispose sets every byte to 0 and keeps the same array, so the object can still be used
    /// afterwards.
    /// </summary>
    public abstract class Buffer : IDisposable
    {
        public abstract byte[] GetBytes();
        public abstract void Dispose();
    }

    private class buffer4 : Buffer
    {
        private byte[] buffer = new byte[4];
        public override byte[] GetBytes()
        {
            return buffer;
        }
        public override void Dispose()
        {
            for (int ii = 0; ii < buffer.Length; ++ii)
                buffer[ii] = 0;
        }
    }

    private class buffer8 : Buffer
    {
        public byte[] buffer = new byte[8];
        public override byte[] GetBytes()
        {
            return buffer;
        }
        public override void Dispose()
        {
            for (int ii = 0; ii < buffer.Length; ++ii)
                buffer[ii] = 0;
        }
    }

    private class bufferCustom : Buffer
    {
        private byte[] buffer;
        public bufferCustom(int size)
        {
            buffer = new byte[size];
        }
        public override byte[] GetBytes()
        {
            return buffer;
        }

        public override void Dispose()
        {
            for (int ii = 0; ii < buffer.Length; ++ii)
                buffer[ii] = 0;
        }
    }

    /// <summary>
    /// The pools are filled by initialize, and both sizes are fixed at 500 entries.
    /// </summary>
    buffer4[] poolBuffer4 = new buffer4[500];
    buffer8[] poolBuffer8 = new buffer8[500];
    private static SecureBufferAllocator instance = null;

    private Random random;
    /// <summary>
    /// Creates the single instance and fills both pools on the first call; later calls return at
    /// the null check.
    /// </summary>
    private static void initialize()
    {
        if (instance != null)
            return;
        instance = new SecureBufferAllocator();
        instance.random = new Random(Environment.TickCount);
            
        for (int ii = 0; ii < instance.poolBuffer4.Length; ++ii)
        {
            instance.poolBuffer4[ii] = new buffer4();
        }
        for (int ii = 0; ii < instance.poolBuffer8.Length; ++ii)
        {
            instance.poolBuffer8[ii] = new buffer8();
        }
    }

    public static Buffer GetBuffer(int size)
    {
        initialize();

        switch(size)
        {
            case 4:
                // Random.Next(500) gives an index from 0 to 499. Picks are not recorded, so two
                // calls can return the same pooled buffer and see each other's bytes, and
                // disposing it clears it for both holders.
                return instance.poolBuffer4[instance.random.Next(instance.poolBuffer4.Length)];
            case 8:
                return instance.poolBuffer8[instance.random.Next(instance.poolBuffer8.Length)];
            default:
                // Any size other than 4 or 8 gets a new buffer outside the pools. A negative size
                // makes the array allocation throw.
                return new bufferCustom(size);
        }
    }
}
