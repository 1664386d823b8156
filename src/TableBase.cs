/*
 * Non-generic face of the tables. It holds the index field name, binary reader and crypto key and
 * IV that Table.find passes to XmlBinary.ParseBuffer, and it declares the insert, find,
 * default-record and Values members that the concrete tables implement.
 */
using System.Collections.Generic;
using System.IO;

namespace GameKernel
{
    public abstract class TableBase
    {
        // the primary key field
        protected string indexField = "";

        public void SetIndexField(string fieldName)
        {
            indexField = fieldName;
        }

        ///  current binary reader
        public BinaryReader binaryReader {
            get;
            protected set;
        }
        
        public byte[] cryptoKey {
            get;
            protected set;
        }
        
        public byte[] cryptoIV {
            get;
            protected set;
        }
        
        public void SetBuffer(BinaryReader reader) {
            binaryReader = reader;
        }
        
        /// <summary>
        /// Stores the given arrays themselves, so later changes to them reach the next parse.
        /// </summary>
        public void SetKeyIV(byte[] key, byte[] newIV)
        {
            cryptoKey = key;
            cryptoIV = newIV;
        }
        
        // 레코드의 값을 수정 할 수 있다.
        public abstract bool Insert(object index, object value);
        public abstract object Find(object index, bool skipParsing = false);

        public abstract void SetDefaultRecord(object value);
        
        public abstract List<IRecord> Values { get; }

        protected TableBase() { }
  }
}
