/*
 * Round-trips records through ClassToBinary and BinaryToClass: records are written to a byte
 * buffer and read back into new objects. Gear carries one member of each supported kind. Public
 * fields are carried, but properties are carried only when marked DirectFromBinary, and null
 * members come back as empty defaults. The binary holds type and member names as ASCII text, which
 * the last test edits to check that the reader refuses data whose described layout no longer
 * matches the loaded types.
 */
using System;
using System.Linq;
using System.Text;
using Xunit;

namespace GameKernel.Tests
{
    /// <summary>
    /// Underlying values are Red 0, Green 1 and Blue 2; ConvertTarget.Add relies on Blue adding 2,
    /// and Red is the zero default the Document tests expect.
    /// </summary>
    public enum Kind { Red, Green, Blue }

    public class Part
    {
        public int Weight;
    }

    public class HeavyPart : Part
    {
        public string Material;
    }

    /// <summary>
    /// Has the same field as Part but is unrelated to it, so the reader can be given a name that
    /// resolves to a loaded type whose layout differs from HeavyPart's.
    /// </summary>
    public class LightPart
    {
        public int Weight;
    }

    public class Gear
    {
        public int Id;
        public short Small;
        public long Big;
        public uint Count;
        public float Ratio;
        public string Name;
        public bool Flag;
        public sbyte Tiny;
        public Kind Kind;
        public Kind[] Kinds;
        public SecureBool Locked;
        public SecureShort Slot;
        public SecureInt Gold;
        public SecureFloat Speed;
        public SecureInt[] Costs;
        public SecureFloat[] Rates;
        /// <summary>
        /// Declared as Part but set to a HeavyPart, which must read back as HeavyPart with its
        /// Material; Missing stays null.
        /// </summary>
        public Part Part;
        public Part Missing;

        /// <summary>
        /// Only properties with this attribute are carried: Level round-trips while Skipped reads
        /// back 0.
        /// </summary>
        [DirectFromBinary]
        public int Level { get; set; }

        public int Skipped { get; set; }
    }

    public class SerializationTests
    {
        static Gear gear( int id )
        {
            return new Gear()
            {
                Id = id, Small = -7, Big = 1L << 40, Count = 4000000000u, Ratio = 0.25f, Name = "gear " + id, Flag = true, Tiny = -3,
                Kind = Kind.Blue, Kinds = new Kind[] { Kind.Green, Kind.Red }, Locked = true, Slot = (short)12, Gold = -500, Speed = 1.5f,
                Costs = new SecureInt[] { 1, 2 }, Rates = new SecureFloat[] { 0.5f }, Part = new HeavyPart() { Weight = 9, Material = "iron" },
                Level = 3, Skipped = 8,
            };
        }

        static byte[] toBinary( params Gear[] gears )
        {
            // ToBinary can return a buffer larger than the data; length gives the bytes written,
            // and only those are kept.
            int length;
            byte[] buffer = new ClassToBinary().ToBinary( gears, out length );
            return buffer.Take( length ).ToArray();
        }

        [Fact]
        public void RecordsComeBackFromBinary()
        {
            // Two records are written, so the reader must find where the first ends; the second is
            // checked member by member.
            Gear[] read = new BinaryToClass<Gear>( toBinary( gear( 1 ), gear( 2 ) ) ).Values.ToArray();

            Assert.Equal( 2, read.Length );
            Gear g = read[ 1 ];
            Assert.Equal( 2, g.Id );
            Assert.Equal( -7, g.Small );
            Assert.Equal( 1L << 40, g.Big );
            Assert.Equal( 4000000000u, g.Count );
            Assert.Equal( 0.25f, g.Ratio );
            Assert.Equal( "gear 2", g.Name );
            Assert.True( g.Flag );
            Assert.Equal( -3, g.Tiny );
            Assert.Equal( Kind.Blue, g.Kind );
            Assert.Equal( new Kind[] { Kind.Green, Kind.Red }, g.Kinds );
            Assert.True( g.Locked.Value );
            Assert.Equal( 12, g.Slot.Value );
            Assert.Equal( -500, g.Gold.Value );
            Assert.Equal( 1.5f, g.Speed.Value );
            Assert.Equal( new int[] { 1, 2 }, g.Costs.Select( c => c.Value ) );
            Assert.Equal( 0.5f, g.Rates[ 0 ].Value );
            HeavyPart part = Assert.IsType<HeavyPart>( g.Part );
            Assert.Equal( 9, part.Weight );
            Assert.Equal( "iron", part.Material );
            Assert.Null( g.Missing );
            Assert.Equal( 3, g.Level );
            Assert.Equal( 0, g.Skipped );

            // A derived record in a base-typed collection is written as the base type.
            int length;
            byte[] parts = new ClassToBinary().ToBinary( new Part[] { new HeavyPart() { Weight = 1, Material = "iron" }, new Part() { Weight = 2 } }, out length );
            // Only Weight is compared, since the HeavyPart's Material is not part of the base
            // type.
            Assert.Equal( new int[] { 1, 2 }, new BinaryToClass<Part>( parts.Take( length ).ToArray() ).Values.Select( p => p.Weight ) );
        }

        [Fact]
        public void NullValuesReadBackAsDefaults()
        {
            // Members left unset in a fresh Gear read back as "", empty arrays and zero or false
            // secure values, while a null Part stays null.
            Gear g = new BinaryToClass<Gear>( toBinary( new Gear() ) ).Values.Single();
            Assert.Equal( "", g.Name );
            Assert.Empty( g.Kinds );
            Assert.Empty( g.Costs );
            Assert.Equal( 0, g.Gold.Value );
            Assert.False( g.Locked.Value );
            Assert.Null( g.Part );
        }

        static void replaceLast( byte[] buffer, string from, string to )
        {
            byte[] pattern = Encoding.ASCII.GetBytes( from );
            // Scans backwards from the last possible start, so the final occurrence is the one
            // replaced.
            for ( int ii = buffer.Length - pattern.Length; ii >= 0; --ii )
            {
                if ( buffer.AsSpan( ii, pattern.Length ).SequenceEqual( pattern ) )
                {
                    // Writes over the match in place; every caller passes a replacement of the
                    // same length, so the bytes around it keep their offsets.
                    Encoding.ASCII.GetBytes( to ).CopyTo( buffer, ii );
                    return;
                }
            }
            // Throwing when the text is absent keeps a test from passing on an unchanged buffer.
            throw new ArgumentException( from );
        }

        [Fact]
        public void StaleOrForeignDataIsRefused()
        {
            byte[] renamed = toBinary( gear( 1 ) );
            // Renaming a member name makes the stored description disagree with the loaded class,
            // and the reader reports HeavyPart as mismatched.
            replaceLast( renamed, "Weight", "Weighs" );
            Exception stale = Assert.Throws<Exception>( () => new BinaryToClass<Gear>( renamed ).Values.ToArray() );
            Assert.Equal( "Type mismatch GameKernel.Tests.HeavyPart", stale.Message );

            byte[] retyped = toBinary( gear( 1 ) );
            // Changing a type name from Int64 to Int32 makes Gear's stored description disagree,
            // reported under Gear.
            replaceLast( retyped, "Int64", "Int32" );
            Assert.Equal( "Type mismatch GameKernel.Tests.Gear", Assert.Throws<Exception>( () => new BinaryToClass<Gear>( retyped ).Values.ToArray() ).Message );

            byte[] foreign = toBinary( gear( 1 ) );
            // LightPart exists, but its layout differs from the one written for HeavyPart.
            replaceLast( foreign, "HeavyPart", "LightPart" );
            Exception unrelated = Assert.Throws<Exception>( () => new BinaryToClass<Gear>( foreign ).Values.ToArray() );
            Assert.Equal( "Type mismatch GameKernel.Tests.LightPart", unrelated.Message );

            byte[] unknown = toBinary( gear( 1 ) );
            replaceLast( unknown, "HeavyPart", "HeavyPark" );
            // HeavyPart is renamed in its last two places; the reader then fails on HeavyPark, a
            // name that resolves to no type.
            replaceLast( unknown, "HeavyPart", "HeavyPark" );
            Assert.Equal( "Unknown Type GameKernel.Tests.HeavyPark", Assert.Throws<Exception>( () => new BinaryToClass<Gear>( unknown ).Values.ToArray() ).Message );
        }
    }
}
