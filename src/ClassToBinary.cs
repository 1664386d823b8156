/*
 * Writes a collection of objects in the format that BinaryToClass<T> reads. ToBinary first walks
 * the records with collectTypes to gather every runtime type reached through the records and their
 * non-null nested objects, then writes a header describing those types, the record count and the
 * records. Members whose type BinaryConverter can write go through it directly; other class or
 * interface members are written recursively behind a presence flag and the runtime type name. The
 * types dictionary is filled only on the first ToBinary call, so later calls on the same instance
 * reuse that header.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;

namespace GameKernel
{
    public class ClassToBinary
    {
        /// <summary>
        /// Keyed by FullName, so each type appears once in the header however many records use it.
        /// </summary>
        Dictionary< string, Type > types = new Dictionary< string, Type >();

        private void collectTypes< T >( IEnumerable< T > collection )
        {
            foreach( T value in collection )
            {
                collectTypes( value );
            }
        }

        /// <summary>
        /// Records target's runtime type, then recurses into non-null nested objects held in fields
        /// and DirectFromBinary properties. A nested type enters the header only if some record
        /// actually holds a non-null instance of it.
        /// </summary>
        private void collectTypes( object target )
        {
            if ( target == null )
                return;

            Type targetType = target.GetType();

            if ( ! types.ContainsKey( targetType.FullName ) )
            {
                types.Add( targetType.FullName, targetType );
            }

            foreach ( FieldInfo field in targetType.GetFields() )
            {
                if ( field.FieldType.IsClass || field.FieldType.IsInterface )
                {
                    // Class types that the converter handles, such as string or SecureInt, are
                    // written inline and get no header entry of their own.
                    if ( BinaryConverter.ContainsWriterType( field.FieldType ) )
                        continue;

                    object subType = field.GetValue( target );

                    if ( subType != null )
                    {
                        collectTypes( subType );
                    }
                }
            }

            foreach ( PropertyInfo prop in targetType.GetProperties() )
            {
                if ( !checkAttribute<DirectFromBinary>( prop ) )
                    continue;

                if ( prop.PropertyType.IsClass || prop.PropertyType.IsInterface )
                {
                    if ( BinaryConverter.ContainsWriterType( prop.PropertyType ) )
                        continue;

                    object subType = prop.GetValue( target, null );

                    if ( subType != null )
                    {
                        collectTypes( subType );
                    }
                }
            }
        }

        bool checkAttribute<T>( PropertyInfo property ) where T : Attribute
        {
            return property.GetCustomAttributes( typeof( T ), false ).Length > 0;
        }

        /// <summary>
        /// The layout is the type header, an Int32 record count, then the records. The collection
        /// is enumerated up to three times (collecting, counting, writing), so it must yield the
        /// same items each time.
        /// </summary>
        public byte[] ToBinary< T >( IEnumerable< T > collection , out int length )
        {
            // This runs only while types is empty, so types reached only through a later
            // collection are not added.
            if( types.Count <= 0 )
                collectTypes( collection );

            MemoryStream memory = new MemoryStream();
            BinaryWriter writer = new BinaryWriter( memory );
            
            writeFieldInfo( writer );

            int recordCount = 0;
            // The count is found in a separate pass because it must be written before the records.
            foreach ( var v in collection ) recordCount++;
            writer.Write( recordCount );

            // Each record is written as T, the type BinaryToClass<T> reads it as; a derived
            // record's own members are not written.
            foreach( T record in collection )
            {                
                write( writer, typeof( T ), record );
            }

            writer.Flush();

            // GetBuffer returns the stream's whole internal array, which can be longer than the
            // data. For example, 100 written bytes may sit in a 256-byte array; length tells the
            // caller how many bytes are valid.
            length = (int)memory.Length;

            return memory.GetBuffer();
        }

        /// <summary>
        /// For each type, writes its full name and a member count covering all public fields plus
        /// all public properties. Name and type-name pairs follow only for value-type members,
        /// converter-handled members and DirectFromBinary properties. A type with int A, string B,
        /// a nested class field C and an unmarked property P writes count 4 but only the pairs
        /// A/Int32 and B/String. checkFieldInfo applies the same rules.
        /// </summary>
        private void writeFieldInfo( BinaryWriter writer )
        {
            writer.Write( types.Count );
            foreach ( Type type in types.Values )
            {
                writer.Write( type.FullName );
                FieldInfo[] writeFields = type.GetFields();
                PropertyInfo[] writeProperties = type.GetProperties();

                writer.Write( writeFields.Length + writeProperties.Length );

                for ( int ii = 0; ii < writeFields.Length; ++ii )
                {
                    FieldInfo field = writeFields[ ii ];

                    if ( !field.FieldType.IsClass && !field.FieldType.IsInterface )
                    {
                        writer.Write( field.Name );
                        writer.Write( field.FieldType.Name );
                        continue;
                    }

                    if ( BinaryConverter.ContainsWriterType( field.FieldType ) )
                    {
                        writer.Write( field.Name );
                        writer.Write( field.FieldType.Name );
                        continue;
                    }
                }

                for ( int ii = 0; ii < writeProperties.Length; ++ii )
                {
                    PropertyInfo prop = writeProperties[ ii ];

                    if ( !checkAttribute<DirectFromBinary>( prop ) )
                        continue;

                    if ( !prop.PropertyType.IsClass && !prop.PropertyType.IsInterface )
                    {
                        writer.Write( prop.Name );
                        writer.Write( prop.PropertyType.Name );
                        continue;
                    }

                    if ( BinaryConverter.ContainsWriterType( prop.PropertyType ) )
                    {
                        writer.Write( prop.Name );
                        writer.Write( prop.PropertyType.Name );
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Must visit members in the same order, with the same three-way split, as
        /// BinaryToClass.read: value types go directly through the converter, class types the
        /// converter knows go directly too, and everything else gets a flag plus nested data.
        /// </summary>
        private void write( BinaryWriter writer,  Type recordType, object target )
        {
            foreach ( FieldInfo field in recordType.GetFields() )
            {
                Type fieldType = field.FieldType;
                
                if ( !fieldType.IsClass && !fieldType.IsInterface )
                {
                    // Value-type members always go to WriteTo, so a struct or other value type
                    // without a table entry throws "unknown type".
                    BinaryConverter.WriteTo( writer, field.GetValue( target ) , fieldType );
                    continue;
                }

                if ( BinaryConverter.ContainsWriterType( fieldType ) )
                {
                    BinaryConverter.WriteTo( writer, field.GetValue( target ), fieldType );
                    continue;
                }

                object fieldValue = field.GetValue( target );
                
                // A null member writes only false, and BinaryToClass.read then skips it.
                if ( fieldValue == null )
                {
                    writer.Write( false );
                    continue;
                }
                                
                writer.Write( true );
                Type fieldValueType = fieldValue.GetType();
                // The runtime type's name is written, not the declared type's. A derived instance
                // is therefore rebuilt as its own type, provided it passes resolveSubType, and the
                // recursion writes its own members as well.
                writer.Write( fieldValueType.FullName );
                write( writer, fieldValueType, fieldValue );
            }
            foreach ( PropertyInfo property in recordType.GetProperties() )
            {
                if ( !checkAttribute<DirectFromBinary>( property ) )
                    continue;

                Type propertyType = property.PropertyType;

                if ( !propertyType.IsClass && !propertyType.IsInterface )
                {
                    BinaryConverter.WriteTo( writer, property.GetValue( target,  null ), property.PropertyType );
                    continue;
                }

                if ( BinaryConverter.ContainsWriterType( propertyType ) )
                {
                    BinaryConverter.WriteTo( writer, property.GetValue( target,  null ), propertyType );
                    continue;
                }

                object value = property.GetValue( target , null );

                if ( value == null )
                {
                    writer.Write( false );
                    continue;
                }

                writer.Write( true );
                Type valueType = value.GetType();
                writer.Write( valueType.FullName );
                write( writer, valueType, value );
            }
        }
    }
}
