/*
 * Reads a stream written by ClassToBinary back as a sequence of T. When Values is enumerated,
 * checkFieldInfo first checks the type header against types in T's assembly. The record count is
 * read next, and each record is built with Activator.CreateInstance and the recursive read, which
 * walks public fields and then DirectFromBinary properties in the order ClassToBinary.write uses.
 * All steps share one BinaryReader positioned by the step before, and it is never rewound, so
 * Values can be walked only once per instance.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;

namespace GameKernel
{
    public class BinaryToClass<T>
    {
        Type recordType;
        FieldInfo[] fields;
        /// <summary>
        /// Type names in the stream are resolved only in T's assembly, so a nested type from
        /// another assembly is rejected.
        /// </summary>
        Assembly currentAssembly;
        MemoryStream memory;
        BinaryReader reader;

        public BinaryToClass( byte[] buffer  )
        {
            recordType = typeof( T );
            fields = recordType.GetFields();

            currentAssembly = recordType.Assembly;
            memory = new MemoryStream( buffer );
            reader = new BinaryReader( memory );
        }

        public IEnumerable<T> Values
        {
            get
            {
                // This runs when enumeration starts, not at construction, so header errors surface
                // on the first MoveNext.
                int recordCount = getRecordCount();
                for ( int ii = 0; ii < recordCount; ++ii )
                {
                    yield return (T)readNext();
                }
            }
        }

        private int getRecordCount()
        {
            checkFieldInfo();            
            return reader.ReadInt32();            
        }

        private object readNext()
        {
            object target = Activator.CreateInstance( recordType );
            read( recordType, target );
            return target;
        }
        bool checkAttribute<T2>( PropertyInfo property ) where T2 : Attribute
        {
            return property.GetCustomAttributes( typeof( T2 ), false ).Length > 0;
        }
        /// <summary>
        /// For each stored type, the full name must resolve and the stored member count must match.
        /// Each member that ClassToBinary listed must then match by name and by short type name.
        /// Class or interface members with no converter, and properties without DirectFromBinary,
        /// have no name pair in the stream and are skipped here exactly as writeFieldInfo skips
        /// them.
        /// </summary>
        private void checkFieldInfo()
        {
            int typeCount = reader.ReadInt32();
            for ( int ii = 0; ii < typeCount; ++ii )
            {
                string typeFullName = reader.ReadString();
                Type type = currentAssembly.GetType( typeFullName );
                if ( type == null || type.FullName != typeFullName )
                {
                    throw new Exception( "Unknown Type " + typeFullName );
                }

                int fieldCount = reader.ReadInt32();

                FieldInfo[] writeFields = type.GetFields();
                PropertyInfo[] writeProperties = type.GetProperties();
                // The count includes every public property, marked or not, so adding any public
                // field or property changes it, and data already written fails here with "Type
                // mismatch".
                if ( fieldCount != writeFields.Length + writeProperties.Length )
                {
                    throw new Exception( "Type mismatch " + typeFullName );
                }

                for ( int jj = 0; jj < writeFields.Length; ++jj )
                {
                    FieldInfo field = writeFields[ jj ];
                    Type fieldType = field.FieldType;
                    if ( fieldType.IsClass || fieldType.IsInterface )
                    {
                        if ( ! BinaryConverter.ContainsReaderType( fieldType ) )
                            continue;
                    }

                    if ( reader.ReadString() != field.Name )
                    {
                        throw new Exception( "Type mismatch " + typeFullName );
                    }

                    // Only the short type name is compared, such as Int32 or SecureInt[], so a
                    // same-named type from another namespace passes this check.
                    if ( reader.ReadString() != fieldType.Name )
                    {
                        throw new Exception( "Type mismatch " + typeFullName );
                    }
                }

                for ( int jj = 0; jj < writeProperties.Length; ++jj )
                {
                    PropertyInfo prop = writeProperties[ jj ];
                    if ( !checkAttribute<DirectFromBinary>( prop ) )
                        continue;

                    Type propType = prop.PropertyType;

                    if ( propType.IsClass || propType.IsInterface )
                    {
                        if ( !BinaryConverter.ContainsReaderType( propType ) )
                            continue;
                    }

                    if ( reader.ReadString() != prop.Name )
                    {
                        throw new Exception( "Type mismatch " + typeFullName );
                    }

                    if ( reader.ReadString() != propType.Name )
                    {
                        throw new Exception( "Type mismatch " + typeFullName );
                    }
                }
            }
        }

        /// <summary>
        /// Value types and types with a converter are read directly. Any other member is stored as
        /// a bool flag, then the runtime type's full name, then that object's own members. A false
        /// flag leaves the member as the new instance's constructor set it.
        /// </summary>
        private void read( Type recordType, object target )
        {
            foreach ( FieldInfo field in recordType.GetFields() )
            {
                Type fieldType = field.FieldType;
                if ( !fieldType.IsClass && !fieldType.IsInterface )
                {
                    field.SetValue( target, BinaryConverter.ReadFrom( reader, fieldType ) );
                    continue;
                }

                if ( BinaryConverter.ContainsReaderType( fieldType ) )
                {
                    field.SetValue( target, BinaryConverter.ReadFrom( reader, fieldType ) );
                    continue;
                }

                // Only class or interface members that BinaryConverter cannot read reach this
                // point.
                if ( reader.ReadBoolean() )
                {
                    string typeInfo = reader.ReadString();
                    Type type = resolveSubType( typeInfo, fieldType );
                    object subObject = Activator.CreateInstance( type );
                    read( type, subObject );
                    field.SetValue( target, subObject );
                }
            }

            foreach ( PropertyInfo property in recordType.GetProperties() )
            {
                if ( !checkAttribute<DirectFromBinary>( property ) )
                    continue;

                Type propType = property.PropertyType;
                if ( !propType.IsClass && !propType.IsInterface )
                {
                    property.SetValue( target, BinaryConverter.ReadFrom( reader, propType ), null );
                    continue;
                }

                if ( BinaryConverter.ContainsReaderType( propType ) )
                {
                    property.SetValue( target, BinaryConverter.ReadFrom( reader, propType ), null );
                    continue;
                }

                if ( reader.ReadBoolean() )
                {
                    string typeInfo = reader.ReadString();
                    Type type = resolveSubType( typeInfo, propType );
                    object subObject = Activator.CreateInstance( type );
                    read( type, subObject );
                    property.SetValue( target, subObject, null );
                }
            }
        }

        /// <summary>
        /// The stored type must exist in T's assembly and be assignable to the declared member
        /// type. For example, a field declared as a base class may hold a stored derived type, but
        /// not an unrelated one.
        /// </summary>
        private Type resolveSubType( string typeInfo, Type declaredType )
        {
            Type type = currentAssembly.GetType( typeInfo );
            if ( type == null || type.FullName != typeInfo || !declaredType.IsAssignableFrom( type ) )
            {
                throw new Exception( "Type mismatch " + typeInfo );
            }
            return type;
        }
    }

    /// <summary>
    /// This marker opts a public property into the format. Both ClassToBinary and BinaryToClass
    /// skip public properties that do not carry it.
    /// </summary>
    public sealed class DirectFromBinary : Attribute {
    }
}
