/*
 * Drives TextConverter, Document and Mapping through their public calls and pins the answers each
 * must give. TextConverter turns strings into typed values and throws on text it cannot parse. It
 * can also run a static method given type and method names, converting string arguments to the
 * parameter types. Document is a name-keyed store, filled directly or from config XML, that
 * answers zero-like defaults for absent names. Mapping routes named values into members of
 * registered instances and keeps the names it cannot place.
 */
using System;
using System.Globalization;
using System.Text;
using UnityEngine;
using Xunit;

namespace GameKernel.Tests
{
    /// <summary>
    /// Target for TryMethod: its static Add is found by name and receives arguments converted from
    /// text.
    /// </summary>
    public static class ConvertTarget
    {
        /// <summary>
        /// Running sum that Add increases; the test sets it to 0 before the call so the result
        /// depends only on that call.
        /// </summary>
        public static int total;

        public static void Add( int value, Kind kind )
        {
            // Adds the enum's underlying number too, so 40 with Kind.Blue (2) gives 42, which
            // shows both arguments were converted.
            total += value + (int)kind;
        }
    }

    /// <summary>
    /// LoadSimpleConfigXml fills these members from elements of the same names; the test XML gives
    /// Title no Value attribute and has an Extra element with no member here.
    /// </summary>
    public class AudioConfig
    {
        public float Volume;
        public bool Muted;
        public string Title;
        public Kind Kind;
    }

    /// <summary>
    /// Mixes a field and a property so Mapping is shown writing both kinds of member.
    /// </summary>
    public class Player
    {
        public int Hp;
        public string Name { get; set; }
    }

    public class Enemy
    {
        public float Speed;
    }

    public class ConversionTests
    {
        [Fact]
        public void TextConvertsToEachListedType()
        {
            Assert.Equal( -42, TextConverter.Convert( "-42", typeof( int ) ) );
            // 4000000000 is above int.MaxValue (2147483647) but below uint.MaxValue (4294967295),
            // so only the uint target can hold it.
            Assert.Equal( 4000000000u, TextConverter.Convert( "4000000000", typeof( uint ) ) );
            Assert.Equal( 2.5f, TextConverter.Convert( "2.5", typeof( float ) ) );
            Assert.Equal( "a b", TextConverter.Convert( "a b", typeof( string ) ) );
            Assert.Equal( (short)-300, TextConverter.Convert( "-300", typeof( short ) ) );
            // 1L << 40 is 1099511627776, beyond int range, so this needs the long conversion.
            Assert.Equal( 1L << 40, TextConverter.Convert( "1099511627776", typeof( long ) ) );
            Assert.Equal( (sbyte)-5, TextConverter.Convert( "-5", typeof( sbyte ) ) );
            // Secure targets come back boxed as their own type and are compared through Value.
            Assert.True( ( (SecureBool)TextConverter.Convert( "True", typeof( SecureBool ) ) ).Value );
            Assert.Equal( 7, ( (SecureShort)TextConverter.Convert( "7", typeof( SecureShort ) ) ).Value );
            Assert.Equal( -9, ( (SecureInt)TextConverter.Convert( "-9", typeof( SecureInt ) ) ).Value );
            Assert.Equal( 0.5f, ( (SecureFloat)TextConverter.Convert( "0.5", typeof( SecureFloat ) ) ).Value );
            // Array targets split the text on ';' and convert each part to the element type.
            Assert.Equal( new int[] { 1, -2, 3 }, Array.ConvertAll( (SecureInt[])TextConverter.Convert( "1;-2;3", typeof( SecureInt[] ) ), v => v.Value ) );
            Assert.Equal( new float[] { 1.5f, 2 }, Array.ConvertAll( (SecureFloat[])TextConverter.Convert( "1.5;2", typeof( SecureFloat[] ) ), v => v.Value ) );
            // Enum names match regardless of case: "blue" gives Kind.Blue.
            Assert.Equal( Kind.Blue, TextConverter.Convert( "blue", typeof( Kind ) ) );
            Assert.Equal( new Kind[] { Kind.Red, Kind.Blue }, TextConverter.Convert( "Red;Blue", typeof( Kind[] ) ) );
            // Enum arrays accept ',' as well as ';' between names.
            Assert.Equal( new Kind[] { Kind.Red, Kind.Blue }, TextConverter.Convert( "Red,Blue", typeof( Kind[] ) ) );
            // double is not among the handled types, and the answer is null rather than an
            // exception.
            Assert.Null( TextConverter.Convert( "1", typeof( double ) ) );

            // Float text keeps '.' as its decimal separator where the machine's culture uses ','.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo( "de-DE" );
            try
            {
                // The plain, secure and secure-array float paths are each checked under the German
                // culture.
                Assert.Equal( 2.5f, TextConverter.Convert( "2.5", typeof( float ) ) );
                Assert.Equal( 0.5f, ( (SecureFloat)TextConverter.Convert( "0.5", typeof( SecureFloat ) ) ).Value );
                Assert.Equal( 1.5f, ( (SecureFloat[])TextConverter.Convert( "1.5;2", typeof( SecureFloat[] ) ) )[ 0 ].Value );
            }
            finally
            {
                // The current culture belongs to the whole thread, so it is restored in finally
                // even when an assertion throws.
                CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// Single letters T and f are accepted, but "1" gives false rather than true.
        /// </summary>
        [Theory]
        [InlineData( "true", true )]
        [InlineData( "T", true )]
        [InlineData( "f", false )]
        [InlineData( "1", false )]
        public void BoolWords( string text, bool expected )
        {
            Assert.Equal( expected, TextConverter.Convert( text, typeof( bool ) ) );
        }

        [Fact]
        public void BadTextThrows()
        {
            // Parse failures are wrapped in a plain Exception whose message starts with the text
            // and the target type's short name (Int32).
            Assert.StartsWith( "converting 12x into Int32 FAILED", Assert.Throws<Exception>( () => TextConverter.Convert( "12x", typeof( int ) ) ).Message );
            // For arrays the message names the element type, and an empty part between two ';'
            // fails.
            Assert.StartsWith( "converting 1;;2 into SecureInt FAILED", Assert.Throws<Exception>( () => TextConverter.Convert( "1;;2", typeof( SecureInt[] ) ) ).Message );
            // One unknown enum name inside an array fails the whole conversion.
            Assert.StartsWith( "converting Red;Pink into", Assert.Throws<Exception>( () => TextConverter.Convert( "Red;Pink", typeof( Kind[] ) ) ).Message );
            // SecureBool refuses the single letter t that plain bool accepts.
            Assert.StartsWith( "converting t into", Assert.Throws<Exception>( () => TextConverter.Convert( "t", typeof( SecureBool ) ) ).Message );
            // 40000 is above short.MaxValue (32767); this OverflowException reaches the caller
            // unwrapped, unlike the format failures above.
            Assert.Throws<OverflowException>( () => TextConverter.Convert( "40000", typeof( short ) ) );
        }

        [Fact]
        public void TryMethodRunsStaticMethodByTypeName()
        {
            ConvertTarget.total = 0;
            // The third argument has no parameter to go to and is ignored; Add receives 40 and
            // Blue.
            TextConverter.TryMethod( typeof( ConvertTarget ).AssemblyQualifiedName, "Add", new string[] { "40", "Blue", "extra" } );
            Assert.Equal( 42, ConvertTarget.total );
            // A name that resolves to no type, and a method the type lacks, each throw a plain
            // Exception with a fixed message.
            Assert.Equal( "invalid type name", Assert.Throws<Exception>( () => TextConverter.TryMethod( "GameKernel.Tests.Nothing", "Add", new string[ 0 ] ) ).Message );
            Assert.Equal( "invalid method name", Assert.Throws<Exception>( () => TextConverter.TryMethod( typeof( ConvertTarget ).AssemblyQualifiedName, "Sub", new string[ 0 ] ) ).Message );
        }

        [Fact]
        public void DocumentLoadsConfigXml()
        {
            // Each element name picks an AudioConfig member and its Value attribute holds the
            // text; "t" reads as true and "green" as Kind.Green.
            byte[] xml = Encoding.UTF8.GetBytes( "<Config><Volume Value=\"0.75\"/><Muted Value=\"t\"/><Title/><Kind Value=\"green\"/><Extra Value=\"1\"/></Config>" );
            Document.LoadSimpleConfigXml( "Audio", xml, typeof( AudioConfig ) );
            // Loading the same XML with an empty prefix stores the values under bare member names,
            // read back as "volume" below.
            Document.LoadSimpleConfigXml( "", xml, typeof( AudioConfig ) );

            // Names match regardless of case, with the prefix and member name joined by '.'.
            Assert.Equal( 0.75f, Document.GetFloat( "audio.volume" ) );
            Assert.True( Document.GetBoolean( "Audio.Muted" ) );
            Assert.Equal( Kind.Green, Document.GetEnum<Kind>( "AUDIO.KIND" ) );
            // Title has no Value attribute and Extra matches no member, so neither stores
            // anything.
            Assert.Null( Document.GetRawObject( "audio.title" ) );
            Assert.Null( Document.GetRawObject( "audio.extra" ) );
            // 0.75 is exact in binary floating point, so the stored float reads back through
            // GetDouble as exactly 0.75.
            Assert.Equal( 0.75, Document.GetDouble( "volume" ) );
        }

        [Fact]
        public void DocumentGettersAnswerZeroForMissingNames()
        {
            // Clear removes the entry regardless of case, and clearing a name that was never set
            // does not throw.
            Document.Set( "Gone", 5 );
            Document.Clear( "gone" );
            Document.Clear( "never set" );
            // For a missing name, every getter answers its type's zero or empty value: "" for
            // strings, null for objects and fonts, Kind.Red (0) for enums.
            Assert.False( Document.GetBoolean( "gone" ) );
            Assert.Equal( '\0', Document.GetChar( "gone" ) );
            Assert.Equal( 0, Document.GetByte( "gone" ) );
            Assert.Equal( 0, Document.GetShort( "gone" ) );
            Assert.Equal( 0, Document.GetUShort( "gone" ) );
            Assert.Equal( 0, Document.GetINT( "gone" ) );
            Assert.Equal( 0u, Document.GetUINT( "gone" ) );
            Assert.Equal( 0L, Document.GetInt64( "gone" ) );
            Assert.Equal( 0ul, Document.GetUInt64( "gone" ) );
            Assert.Equal( 0.0, Document.GetDouble( "gone" ) );
            Assert.Equal( "", Document.GetString( "gone" ) );
            Assert.Null( Document.GetObject<Part>( "gone" ) );
            Assert.Equal( Kind.Red, Document.GetEnum<Kind>( "gone" ) );
            Assert.Null( Document.GetFont( "gone" ) );
            Assert.Equal( 0, Document.GetColor32( "gone" ).a );
        }

        [Fact]
        public void DocumentTypedValues()
        {
            // A string value is parsed by GetINT and still returned unchanged by GetString.
            Document.Set( "count", "12" );
            Assert.Equal( 12, Document.GetINT( "COUNT" ) );
            Assert.Equal( "12", Document.GetString( "count" ) );

            HeavyPart heavy = new HeavyPart();
            Document.Set( "part", heavy );
            // GetObject matches the stored object's exact type, so a HeavyPart is not returned
            // when Part is asked for.
            Assert.Null( Document.GetObject<Part>( "part" ) );
            Assert.Same( heavy, Document.GetObject<HeavyPart>( "part" ) );

            Document.Set( "kind", 2 );
            // A stored int is not turned into an enum: 2 would be Kind.Blue, yet the answer is
            // Kind.Red, the default.
            Assert.Equal( Kind.Red, Document.GetEnum<Kind>( "kind" ) );
            // Only enum type arguments are allowed.
            Assert.Throws<NotSupportedException>( () => Document.GetEnum<int>( "kind" ) );

            // SetClass keys the object by its type argument, so it is found under Part and not
            // under its runtime type HeavyPart.
            Document.SetClass<Part>( heavy );
            Assert.Same( heavy, Document.GetClass<Part>() );
            Assert.Null( Document.GetClass<HeavyPart>() );

            Document.Set( "position", new Vector3( 1, 2, 3 ) );
            Assert.Equal( 2, Document.GetVector3( "position" ).y );
            // A Vector3 is not converted to a Vector2; the answer is the default, whose y is 0.
            Assert.Equal( 0, Document.GetVector2( "position" ).y );
            // Bounds takes a center and a size, so size.y is 5.
            Document.Set( "area", new Bounds( new Vector3( 1, 1, 1 ), new Vector3( 4, 5, 6 ) ) );
            Assert.Equal( 5, Document.GetBounds( "area" ).size.y );
            Document.Set( "tint", new Color( 0.5f, 0, 0, 1 ) );
            Assert.Equal( 0.5f, Document.GetColor( "tint" ).r );
        }

        [Fact]
        public void MappingSetsMappedMembersAndKeepsTheRest()
        {
            Player player = new Player();
            Enemy enemy = new Enemy();
            Mapping mapping = new Mapping();
            // Types are registered first; names are then tied to members of a registered type.
            mapping.AddType<Player>();
            mapping.AddType<Enemy>();
            mapping.Add<Player>( "hp", "Hp" );
            // With one argument, the name and the member name are the same.
            mapping.Add<Player>( "Name" );
            mapping.SetInstance( player );
            mapping.SetInstance( enemy );
            // Instances may be bound before every name is added: speed is mapped after the Enemy
            // instance is set.
            mapping.Add<Enemy>( "speed", "Speed" );

            mapping.SetValue( "hp", 30 );
            mapping.SetValue( "Name", "Bob" );
            mapping.SetValue( "speed", 2.5f );
            // gold maps to no member, so it is kept as a remaining value instead of failing.
            mapping.SetValue( "gold", 7 );

            Assert.Equal( 30, player.Hp );
            Assert.Equal( "Bob", player.Name );
            Assert.Equal( 2.5f, enemy.Speed );
            Assert.Same( player, mapping.GetInstance<Player>() );
            Assert.Equal( 1, mapping.GetRemainCount() );
            Assert.Equal( 7, mapping.GetRemainValue<int>( "gold" ) );
            mapping.ClearRemain();
            Assert.Equal( 0, mapping.GetRemainCount() );
        }

        [Fact]
        public void MappingRefusesDuplicatesAndUnknownNames()
        {
            Mapping mapping = new Mapping();
            mapping.AddType<Player>();
            mapping.Add<Player>( "hp", "Hp" );
            // Registering a type twice, reusing a name, naming a member the type lacks and binding
            // an instance of an unregistered type each throw a plain Exception with the message
            // shown.
            Assert.Equal( "Mapping : try to add duplicate type GameKernel.Tests.Player", Assert.Throws<Exception>( () => mapping.AddType<Player>() ).Message );
            Assert.Equal( "Mapping.Add duplicate fieldname hp", Assert.Throws<Exception>( () => mapping.Add<Player>( "hp", "Name" ) ).Message );
            Assert.Equal( "Mapping.Add unknown fieldname GameKernel.Tests.Player.Mana", Assert.Throws<Exception>( () => mapping.Add<Player>( "Mana" ) ).Message );
            Assert.Equal( "Mapping.SetInstance unknown type GameKernel.Tests.Enemy", Assert.Throws<Exception>( () => mapping.SetInstance( new Enemy() ) ).Message );
        }
    }
}
