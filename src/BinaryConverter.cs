/*
 * Converts single values to and from a BinaryWriter or BinaryReader stream by type. WriteTo and
 * ReadFrom look up a handler in one of two static tables of delegates keyed by type, which
 * initTypeWriters and initTypeReaders fill on first use; enums and enum arrays are handled before
 * any lookup. Each writer has a matching reader that consumes exactly the bytes it produced, so
 * the two tables must stay in step type by type. A null input is written as the type's default (0,
 * false, an empty string or a zero-length array), so it reads back as that default and never as
 * null.
 */
using System;
using System.IO;
using System.Collections.Generic;
namespace GameKernel
{    
    public class BinaryConverter
    {
        /// <summary>
        /// Writer handlers receive the value boxed as object, which may be null. Each handler casts
        /// it back to its own type.
        /// </summary>
        private delegate void ObjectWriter( BinaryWriter writer, object value );
        private delegate object ObjectReader( BinaryReader reader );

        /// <summary>
        /// These tables are shared by every caller and start empty. The init methods fill each one
        /// once, and their Count &gt; 0 test is what marks a table as ready. Keys are exact Type
        /// objects, so a type that is not listed, such as double or int?, finds no entry and makes
        /// WriteTo or ReadFrom throw "unknown type".
        /// </summary>
        static Dictionary< Type, ObjectWriter > typeWriters = new Dictionary< Type, ObjectWriter >();
        static Dictionary< Type, ObjectReader > typeReaders = new Dictionary< Type, ObjectReader >();

        /// <summary>
        /// valueType is the declared type the caller passes, not value.GetType(), so the caller
        /// decides which handler runs. Enums and enum arrays are checked first because they have no
        /// table entry. For example, an int field holding 7 goes to writeInt32 and becomes 4 bytes.
        /// </summary>
        public static void WriteTo( BinaryWriter writer, object value, Type valueType )
        {
            if ( valueType.IsEnum )
            {
                writeEnum( writer, value );
                return;
            }

            if ( valueType.HasElementType &&
                 valueType.GetElementType().IsEnum )
            {
                writeEnumArray( writer, value );
                return;
            }

            // The table has to be built before the lookup below, so the first call of any public
            // method triggers it.
            initTypeWriters();

            ObjectWriter writerFunction;
            if ( ! typeWriters.TryGetValue( valueType, out writerFunction ) )
                throw new Exception("unknown type " + valueType);

            writerFunction( writer, value );
        }

        public static T ReadFrom<T>( BinaryReader reader )
        {
            return (T)ReadFrom( reader, typeof(T) );
        }

        /// <summary>
        /// Mirrors WriteTo branch for branch. The stream carries no type tags, so valueType must be
        /// the same type that was passed to WriteTo; a different handler would read the wrong
        /// number of bytes and shift every later value.
        /// </summary>
        public static object ReadFrom( BinaryReader reader, Type valueType )
        {
            if ( valueType.IsEnum )
            {
                return readEnum( reader );
            }

            if ( valueType.HasElementType && valueType.GetElementType().IsEnum )
            {
                // The element type is needed both to create the typed array and to parse the
                // stored names.
                return readEnumArray( valueType.GetElementType(), reader );
            }

            initTypeReaders();

            ObjectReader readerFunction;
            if ( ! typeReaders.TryGetValue( valueType, out readerFunction ) )
                throw new Exception( "unknown type " + valueType );

            return readerFunction( reader );
        }

        /// <summary>
        /// Returns true for a type with a table entry or for any array of enums, and false for a
        /// plain enum. The class serializers only ask about class or interface types; plain enums
        /// reach WriteTo through the value-type branch instead.
        /// </summary>
        public static bool ContainsWriterType( Type type )
        {
            initTypeWriters();

            return typeWriters.ContainsKey( type ) || ( type.HasElementType && type.GetElementType().IsEnum );
        }

        public static bool ContainsReaderType( Type type )
        {
            initTypeReaders();

            return typeReaders.ContainsKey( type ) || ( type.HasElementType && type.GetElementType().IsEnum );
        }

        /// <summary>
        /// After the first call the table is non-empty and this returns at once. Any type added
        /// here needs an entry in initTypeReaders with the same byte layout.
        /// </summary>
        private static void initTypeWriters()
        {
            if ( typeWriters.Count > 0 )
                return;

            typeWriters.Add( typeof(Int16  ) , writeInt16 );
            typeWriters.Add( typeof(int  ) , writeInt32 );
            typeWriters.Add( typeof(Int64  ) , writeInt64 );
            typeWriters.Add( typeof(uint ) , writeUInt32 );
            typeWriters.Add( typeof(float) , writeFloat );
            typeWriters.Add( typeof(string) , writeString );
            typeWriters.Add( typeof(bool) , writeBool );
            typeWriters.Add( typeof(sbyte) , writeSByte );
            
            typeWriters.Add( typeof( SecureBool ), writeSecureBool );
            typeWriters.Add( typeof( SecureShort ), writeSecureShort );
            typeWriters.Add( typeof( SecureInt ), writeSecureInt );
            typeWriters.Add( typeof( SecureFloat ), writeSecureFloat );

            // These two wrapper arrays are the only array types with entries. Any other array,
            // except an enum array, is an unknown type.
            typeWriters.Add( typeof( SecureInt[] ), writeSecureIntArray );
            typeWriters.Add( typeof( SecureFloat[] ), writeSecureFloatArray );
        }

        /// <summary>
        /// Enums are stored as a 4-byte Int32, so the cast needs an int-backed enum. Null is
        /// written as 0.
        /// </summary>
        private static void writeEnum( BinaryWriter writer, object value )
        {
            if ( value == null )
            {
                writer.Write( 0 );
                return;
            }
            
            writer.Write( (int)value );
        }

        /// <summary>
        /// The layout is an Int32 length followed by each element's name as a length-prefixed
        /// string, not its number. For example, a two-element array {Red, Blue} becomes 2, "Red",
        /// "Blue". A null array writes only length 0 and reads back as an empty array.
        /// </summary>
        private static void writeEnumArray( BinaryWriter writer, object value )
        {
            if ( value == null )
            {
                writer.Write( 0 );
                return;
            }

            Array values = (Array)value;

            writer.Write( values.Length );
            for ( int ii = 0; ii < values.Length; ++ii )
            {
                // ToString gives the member name, and readEnumArray parses it back with
                // Enum.Parse. Renaming an enum member therefore breaks reading of data already
                // written, while changing the numeric values does not.
                writer.Write( values.GetValue( ii ).ToString() );
            }
        }

        private static void writeInt16( BinaryWriter writer, object value )
        {
            if ( value == null )
            {
                // The (Int16) cast forces the 2-byte overload. A plain 0 would pick the Int32
                // overload and write 4 bytes, which readInt16 would misread.
                writer.Write( (Int16)0 );
                return;
            }

            writer.Write( (Int16)value );
        }

        private static void writeInt32( BinaryWriter writer, object value )
        {
            if ( value == null )
            {
                writer.Write( 0 );
                return;
            }

            writer.Write( (int)value );
        }

        private static void writeInt64( BinaryWriter writer, object value )
        {
            if ( value == null )
            {
                // The L suffix keeps the null case at 8 bytes, matching ReadInt64.
                writer.Write( 0L );
                return;
            }

            writer.Write( (Int64)value );
        }

        private static void writeUInt32( BinaryWriter writer, object value )
        {
            if ( value == null )
            {
                // The u suffix selects the UInt32 overload, so the null case still writes 4 bytes
                // in the layout that ReadUInt32 expects.
                writer.Write( 0u );
                return;
            }

            writer.Write( (uint)value );
        }

        private static void writeFloat( BinaryWriter writer, object value )
        {
            if ( value == null )
            {
                // The f suffix selects the 4-byte float overload, matching ReadSingle.
                writer.Write( 0f );
                return;
            }

            writer.Write( (float)value );
        }

        private static void writeString( BinaryWriter writer, object value )
        {
            if ( value == null )
            {
                // Null is stored as an empty string and so reads back as an empty string rather
                // than null.
                writer.Write( "" );
                return;
            }

            writer.Write( (string)value );
        }

        private static void writeBool( BinaryWriter writer, object value )
        {
            if ( value == null )
            {
                writer.Write( false );
                return;
            }

            writer.Write( (bool)value );
        }

        private static void writeSByte( BinaryWriter writer, object value )
        {
            if ( value == null )
            {
                // The cast keeps the null case at one byte, matching ReadSByte.
                writer.Write( (sbyte)0 );
                return;
            }

            writer.Write( (sbyte)value );
        }

        /// <summary>
        /// Wrappers are written as their bare Value in the same layout as the plain type, so a
        /// SecureBool member and a bool member produce identical bytes. The matching reader wraps
        /// the read value in a new instance.
        /// </summary>
        private static void writeSecureBool( BinaryWriter writer, object value )
        {
            if( value == null )
            {
                writer.Write( false );
                return;
            }

            writer.Write( ((SecureBool)value).Value );
        }

        private static void writeSecureShort( BinaryWriter writer, object value )
        {
            if( value == null )
            {
                // The short cast keeps the null case at 2 bytes, matching readSecureShort's
                // ReadInt16.
                writer.Write( (short)0 );
                return;
            }

            writer.Write( ((SecureShort)value).Value );
        }

        private static void writeSecureInt( BinaryWriter writer, object value )
        {
            if( value == null )
            {
                writer.Write( 0 );
                return;
            }

            writer.Write( ((SecureInt)value).Value );
        }

        private static void writeSecureFloat( BinaryWriter writer, object value )
        {
            if( value == null )
            {
                // The cast selects the 4-byte float overload rather than the Int32 one. Both are 4
                // bytes, but only this one stores a float.
                writer.Write( (float)0 );
                return;
            }

            writer.Write( ((SecureFloat)value).Value );
        }
        /// <summary>
        /// Writes an Int32 count and then each element's Value as 4 bytes. For example, [5, 9]
        /// becomes 12 bytes: 2, 5, 9. A null element inside the array makes the Value access throw
        /// a NullReferenceException.
        /// </summary>
        private static void writeSecureIntArray( BinaryWriter writer, object value )
        {
            if ( value == null )
            {
                writer.Write( 0 );
                return;
            }

            SecureInt[] values = (SecureInt[])value;

            writer.Write( values.Length );
            for ( int ii = 0; ii < values.Length; ++ii )
            {
                writer.Write( values[ ii ].Value );
            }
        }
        /// <summary>
        /// Same layout as the SecureInt array, with each element written as a 4-byte float.
        /// </summary>
        private static void writeSecureFloatArray( BinaryWriter writer, object value )
        {
            if ( value == null )
            {
                writer.Write( 0 );
                return;
            }

            SecureFloat[] values = (SecureFloat[])value;

            writer.Write( values.Length );
            for ( int ii = 0; ii < values.Length; ++ii )
            {
                writer.Write( values[ ii ].Value );
            }
        }
        /// <summary>
        /// Must list exactly the types in initTypeWriters. ContainsReaderType depends on this
        /// table, so a type found only in the writer table would be written inline by ClassToBinary
        /// but treated as a nested object by BinaryToClass.
        /// </summary>
        private static void initTypeReaders()
        {
            if ( typeReaders.Count > 0 )
                return;

            typeReaders.Add( typeof(Int16  ) , readInt16 );
            typeReaders.Add( typeof(int  ) , readInt32 );
            typeReaders.Add( typeof(Int64  ) , readInt64 );
            typeReaders.Add( typeof(uint ) , readUInt32 );
            typeReaders.Add( typeof(float) , readFloat );
            typeReaders.Add( typeof(string) , readString );
            typeReaders.Add( typeof(bool) , readBool );
            typeReaders.Add( typeof(sbyte) , readSByte );

            typeReaders.Add( typeof( SecureBool ), readSecureBool );
            typeReaders.Add( typeof( SecureShort ), readSecureShort );
            typeReaders.Add( typeof( SecureInt ), readSecureInt );
            typeReaders.Add( typeof( SecureFloat ), readSecureFloat );

            typeReaders.Add( typeof( SecureInt[] ), readSecureIntArray );
            typeReaders.Add( typeof( SecureFloat[] ), readSecureFloatArray );
        }

        /// <summary>
        /// Returns the boxed Int32 as read, not a value of the enum type.
        /// </summary>
        private static object readEnum( BinaryReader reader )
        {
            return reader.ReadInt32();
        }

        /// <summary>
        /// Creates a typed array of the element type and parses each stored name back into it. A
        /// name that the enum does not define makes Enum.Parse throw.
        /// </summary>
        private static object readEnumArray( Type type, BinaryReader reader )
        {
            int length = reader.ReadInt32();
            Array enumArray = Array.CreateInstance( type, length );
            for ( int ii = 0; ii < length; ++ii )
            {
                object enumValue = Enum.Parse( type, reader.ReadString() );
                enumArray.SetValue( enumValue, ii );
            }
            return enumArray;
        }

        private static object readInt16( BinaryReader reader )
        {
            return reader.ReadInt16();
        }

        private static object readInt32( BinaryReader reader )
        {
            return reader.ReadInt32();
        }

        private static object readInt64( BinaryReader reader )
        {
            return reader.ReadInt64();
        }

        private static object readUInt32( BinaryReader reader )
        {
            return reader.ReadUInt32();
        }

        private static object readFloat( BinaryReader reader )
        {
            return reader.ReadSingle();
        }

        private static object readString( BinaryReader reader )
        {
            return reader.ReadString();
        }

        private static object readBool( BinaryReader reader )
        {
            return reader.ReadBoolean();
        }

        private static object readSByte( BinaryReader reader )
        {
            return reader.ReadSByte();
        }

        /// <summary>
        /// Each read returns a new wrapper instance, so records never share wrapper objects.
        /// </summary>
        private static object readSecureBool( BinaryReader reader )
        {
            return new SecureBool( reader.ReadBoolean() );
        }

        private static object readSecureShort( BinaryReader reader )
        {
            return new SecureShort( reader.ReadInt16() );
        }

        private static object readSecureInt( BinaryReader reader )
        {
            return new SecureInt( reader.ReadInt32() );
        }

        private static object readSecureFloat( BinaryReader reader )
        {
            return new SecureFloat( reader.ReadSingle() );
        }
        /// <summary>
        /// The length comes from the stream. A count of 0, including one written for a null array,
        /// gives an empty array rather than null; a negative count makes the allocation throw.
        /// </summary>
        private static object readSecureIntArray( BinaryReader reader )
        {
            int length = reader.ReadInt32();
            SecureInt[] values = new SecureInt[length];
            for ( int ii = 0; ii < length; ++ii )
            {
                values[ ii ] = new SecureInt( reader.ReadInt32() );
            }
            return values;
        }
        private static object readSecureFloatArray( BinaryReader reader )
        {
            int length = reader.ReadInt32();
            SecureFloat[] values = new SecureFloat[length];
            for ( int ii = 0; ii < length; ++ii )
            {
                values[ ii ] = new SecureFloat( reader.ReadSingle() );
            }
            return values;
        }
    }
}
