/*
 * Fills a TableBase from a byte buffer. It reads the record count through XmlBinary, then a
 * 16-byte IV, passes the key and IV to the table, and inserts each record under the index value
 * that XmlBinary reports for it. Load decodes records with XmlBinary.ReadFrom and then calls
 * OnLoadFinished on the ILoadOnDemand records it visits. LoadBuffers first gives the table the
 * index field name and the reader, then reads records with ReadBufferFrom.
 */
using System;
using System.IO;
using System.Reflection;

namespace GameKernel
{
    internal class BinaryTableLoader
    {
        /// <summary>
        /// The target table, the record type and the name of the key field are all fixed at
        /// construction and used by both load methods.
        /// </summary>
        private TableBase table;
        private Type recordType;
        private string indexName;

        public BinaryTableLoader( TableBase table, Type recordType, string indexName = "Index" )
        {
            this.table = table;
            this.recordType = recordType;
            this.indexName = indexName;
        }

        public bool Load( byte[] buffer )
        {
            // The record type's public fields are fetched once and passed to every per-record
            // read.
            FieldInfo[] fields = recordType.GetFields();

            BinaryReader reader = new BinaryReader( new MemoryStream( buffer ) );

            int recordCount = XmlBinary.GetRecordCount( reader, recordType );

            // The IV sits directly after the header that GetRecordCount consumes, so this read
            // must come after that call.
            byte[] securityIV = reader.ReadBytes( 16 );

            byte[] key = XmlBinary.KeyBuffer;
            
            // The table gets the same key and IV that are passed to each record read.
            table.SetKeyIV( key , securityIV );

            for ( int ii = 0; ii < recordCount; ++ii )
            {
                object index;
                object record = XmlBinary.ReadFrom( reader
                                                  , fields
                                                  , recordType
                                                  , out  index
                                                  , indexName
                                                  , key
                                                  , securityIV
                                                  );

                // A record with no value for indexName stops the whole load with an exception that
                // gives the record's position. Records inserted before it stay in the table.
                if ( index == null )
                {
                    throw new Exception( "not found Index field " + ii + " record" );
                }

                table.Insert( index, record );
            }

            foreach ( IRecord record in table.Values )
            {
                ILoadOnDemand onDemand = record as ILoadOnDemand;
                if ( onDemand == null )
                    return true;

                onDemand.OnLoadFinished();
            }

            return true;
        }

        public bool LoadBuffers( byte[] buffer )
        {
            FieldInfo[] fields = recordType.GetFields();

            BinaryReader reader = new BinaryReader( new MemoryStream( buffer ) );
            // The table keeps this reader, and it is set before any header or record bytes are
            // read. The stream is therefore left open here.
            table.SetIndexField(indexName);
            table.SetBuffer(reader);

            int recordCount = XmlBinary.GetRecordCount( reader, recordType );

            byte[] securityIV = reader.ReadBytes( 16 );

            byte[] key = XmlBinary.KeyBuffer;

            table.SetKeyIV( key, securityIV );

            for ( int ii = 0; ii < recordCount; ++ii )
            {
                object index;
                object record = XmlBinary.ReadBufferFrom( reader
                                                  , fields
                                                  , recordType
                                                  , out index
                                                  , indexName
                                                  , key
                                                  , securityIV
                                                  );

                if ( index == null )
                {
                    throw new Exception( "not found Index field " + ii + " record" );
                }

                table.Insert( index, record );
            }
            

            return true;
        }
    }
}
