/*
 * Writes records in the binary table format: type header, record count, IV, then each record's
 * fields encrypted one by one with the same key and IV. Reading it back depends on the same field
 * order, so the writer and XmlBinary both take field order from GetFields.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace GameKernel.Tests
{
    /// <summary>
    /// Writes records in the binary table format that XmlBinary reads.
    /// </summary>
    static class TableBuffer
    {
        public static byte[] Write( Type recordType, params object[] records )
        {
            MemoryStream memory = new MemoryStream();
            BinaryWriter writer = new BinaryWriter( memory );
            FieldInfo[] fields = recordType.GetFields();
            writer.Write( recordType.FullName );
            writer.Write( fields.Length );
            foreach ( FieldInfo field in fields )
            {
                writer.Write( field.Name );
                writer.Write( field.FieldType.Name );
            }
            writer.Write( records.Length );
            byte[] iv = new byte[ 16 ];
            // A fixed seed gives the same IV, and so the same bytes, on every run.
            new Random( 7 ).NextBytes( iv );
            writer.Write( iv );

            using ( Aes aes = Aes.Create() )
            {
                aes.Key = XmlBinary.KeyBuffer;
                foreach ( object record in records )
                {
                    MemoryStream body = new MemoryStream();
                    BinaryWriter bodyWriter = new BinaryWriter( body );
                    // Writes every field, including the index, because both full and on-demand
                    // reads decrypt a whole record.
                    foreach ( FieldInfo field in fields )
                        BinaryConverter.WriteTo( bodyWriter, field.GetValue( record ), field.FieldType );

                    byte[] encrypted = aes.EncryptCbc( body.ToArray(), iv, PaddingMode.PKCS7 );
                    // The length prefix lets a reader skip or locate each record without
                    // decrypting it.
                    writer.Write( encrypted.Length );
                    writer.Write( encrypted );
                }
            }
            return memory.ToArray();
        }
    }
}
