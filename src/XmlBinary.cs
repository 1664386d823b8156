using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace GameKernel
{
    /// <summary>
    /// The binary table format: a type header (record type full name, public field count, then each
    /// field's name and type name), the record count, a 16-byte IV, then each record as an int32
    /// length and that many bytes of AES-128-CBC (PKCS7) over its fields written by BinaryConverter.
    /// </summary>
    public static class XmlBinary
    {
        public static readonly byte[] KeyBuffer = Encoding.ASCII.GetBytes( "GameKernel.Table" );

        /// <summary>
        /// Reads the type header and throws when it names another layout than recordType.
        /// </summary>
        public static int GetRecordCount( BinaryReader reader, Type recordType )
        {
            string name = reader.ReadString();
            if ( name != recordType.FullName )
                throw new Exception( "Type mismatch " + name );

            FieldInfo[] fields = recordType.GetFields();
            if ( reader.ReadInt32() != fields.Length )
                throw new Exception( "Type mismatch " + name );

            foreach ( FieldInfo field in fields )
            {
                if ( reader.ReadString() != field.Name )
                    throw new Exception( "Type mismatch " + name );

                if ( reader.ReadString() != field.FieldType.Name )
                    throw new Exception( "Type mismatch " + name );
            }

            return reader.ReadInt32();
        }

        public static object ReadFrom( BinaryReader reader, FieldInfo[] fields, Type recordType, out object index, string indexName, byte[] key, byte[] iv )
        {
            int length = reader.ReadInt32();
            BinaryReader body = decrypt( reader.ReadBytes( length ), key, iv );

            object record = Activator.CreateInstance( recordType );
            index = null;
            foreach ( FieldInfo field in fields )
            {
                object value = BinaryConverter.ReadFrom( body, field.FieldType );
                field.SetValue( record, value );
                if ( field.Name == indexName )
                    index = value;
            }

            return record;
        }

        /// <summary>
        /// Sets only the index field and keeps where the record's bytes lie, for ParseBuffer.
        /// </summary>
        public static object ReadBufferFrom( BinaryReader reader, FieldInfo[] fields, Type recordType, out object index, string indexName, byte[] key, byte[] iv )
        {
            int length = reader.ReadInt32();
            int position = (int)reader.BaseStream.Position;
            BinaryReader body = decrypt( reader.ReadBytes( length ), key, iv );

            object record = Activator.CreateInstance( recordType );
            index = null;
            foreach ( FieldInfo field in fields )
            {
                object value = BinaryConverter.ReadFrom( body, field.FieldType );
                if ( field.Name == indexName )
                {
                    field.SetValue( record, value );
                    index = value;
                    break;
                }
            }

            ( (ILoadOnDemand)record ).BufferInfo = new BufferInfo() { position = position, length = length };
            return record;
        }

        /// <summary>
        /// Fills target from the record bytes at position. Returns false when the buffer is short
        /// or the stored index is not target's.
        /// </summary>
        public static bool ParseBuffer<T>( BinaryReader reader, int position, int length, FieldInfo[] fields, T target, string indexName, byte[] key, byte[] iv )
        {
            reader.BaseStream.Position = position;
            byte[] encrypted = reader.ReadBytes( length );
            if ( encrypted.Length < length )
                return false;

            BinaryReader body = decrypt( encrypted, key, iv );
            foreach ( FieldInfo field in fields )
            {
                object value = BinaryConverter.ReadFrom( body, field.FieldType );
                if ( field.Name != indexName )
                    field.SetValue( target, value );
                else if ( !object.Equals( value, field.GetValue( target ) ) )
                    return false;
            }

            return true;
        }

        private static BinaryReader decrypt( byte[] encrypted, byte[] key, byte[] iv )
        {
            using ( Aes aes = Aes.Create() )
            {
                aes.Key = key;
                return new BinaryReader( new MemoryStream( aes.DecryptCbc( encrypted, iv, PaddingMode.PKCS7 ) ) );
            }
        }
    }
}
