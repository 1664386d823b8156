/*
 * Keyed record tables: Table<Key, Value> keeps records in a dictionary, and the concrete tables
 * convert an object key to uint, int or string and cast the value before calling insert or find.
 * find returns the default record for a missing key. For a present key whose record implements
 * ILoadOnDemand, find loads the record on first access, through its CustomLoader if it has one.
 * Otherwise it parses the record's span of the binary reader using the index field and the crypto
 * key and IV from TableBase, so those must be set before any lookup that parses.
 */
using System.Collections.Generic;
using System;

namespace GameKernel
{
    /// <summary>
    /// The class constraint lets defaultRecord start as null.
    /// </summary>
    public abstract class Table<Key, Value> : TableBase where Value : class
    {
        /// <summary>
        /// 테이블 아이템
        /// </summary>
        private Dictionary<Key, Value> items = new Dictionary<Key, Value> ();

        abstract public override bool Insert (object index, object value);
        abstract public override object Find (object index, bool skipParsing = false);
        abstract public override void SetDefaultRecord (object value);
        private Value defaultRecord = null;

        /// <summary>
        /// A live view of the dictionary's values, not a copy.
        /// </summary>
        protected Dictionary<Key, Value>.ValueCollection ValueCollection {
            get {
                return items.Values;
            }
        }

        /// <summary>
        /// 데이터를 인서트한다.
        /// </summary>
        protected bool insert (Key index, Value input)
        {
            Value outValue;
            // An existing key is left unchanged and false is returned, so the first insert wins.
            if (items.TryGetValue (index, out outValue) == true) {
                return false;
            }

            // 딕셔너리에 등록한다.
            items [index] = input;

            return true;
        }

        /// <summary>
        /// 데이터를 찾는다.
        /// </summary>
        protected Value find (Key index, bool skipParsing)
        {
            Value outValue;
            if (items.TryGetValue (index, out outValue) == true) {
                // skipParsing returns the stored record whether or not it has been loaded.
                if (skipParsing == true) {
                    return outValue;
                }

                ILoadOnDemand onDemand = outValue as ILoadOnDemand;
                if (onDemand != null) {
                    // A custom loader takes precedence and is called only while isLoaded is false;
                    // BufferInfo is not looked at in that case.
                    if (onDemand.CustomLoader != null) {
                        if (!onDemand.CustomLoader.isLoaded)
                            onDemand.CustomLoader.Load ();

                        return outValue;
                    }
                    if (onDemand.BufferInfo != null) {
                        // On failure the throw comes before BufferInfo is cleared, so the next
                        // find tries the same parse again.
                        if (!XmlBinary.ParseBuffer<Value> (binaryReader, onDemand.BufferInfo.position, onDemand.BufferInfo.length,
                                                           typeof(Value).GetFields (), outValue, indexField, cryptoKey, cryptoIV))
                            throw new Exception ("parse failed");

                        // Clearing BufferInfo makes the parse run once; later finds see null and
                        // return the record as it is.
                        onDemand.BufferInfo = null;
                        onDemand.OnLoadFinished ();
                    }
                }
                return outValue;
            }

            // A missing key gives the default record, which is null until SetDefaultRecord is
            // called.
            return defaultRecord;
        }

        protected void setDefaultRecord (Value record)
        {
            defaultRecord = record;
        }

        /// <summary>
        /// 데이터를 리셋한다.
        /// </summary>
        public void Clear ()
        {
            // Only the records are removed; the default record, reader and crypto key stay set.
            items.Clear ();
        }

        protected Table ()
        {
        }
    }

    // 정수형 인덱스를 사용하는 테이블
    public class UIntTable : Table<uint, IRecord>
    {
        public override bool Insert (object index, object value)
        {
            // Convert.ToUInt32 accepts numeric text such as "7" and throws OverflowException for
            // negative numbers.
            return insert (Convert.ToUInt32 (index), (IRecord)value);
        }

        public override object Find (object index, bool skipParsing = false)
        {
            return find (Convert.ToUInt32 (index), skipParsing);
        }

        public override void SetDefaultRecord(object value) {
            setDefaultRecord((IRecord)value);
        }

        /// <summary>
        /// Builds a new list on each read, so changing the list does not touch the table.
        /// </summary>
        public override List<IRecord> Values {
            get {
                List<IRecord> list = new List<IRecord>();
                foreach(var record in this.ValueCollection) {
                    list.Add(record);
                }
                return list;
            }
        }
    }

    // 정수형 인덱스를 사용하는 테이블
    public class IntTable : Table<int, IRecord>
    {
        public override bool Insert(object index, object value)
        {
            return insert(Convert.ToInt32(index), (IRecord)value);
        }

        public override object Find(object index, bool skipParsing = false)
        {
            return find(Convert.ToInt32(index), skipParsing);
        }

        public override void SetDefaultRecord(object value)
        {
            setDefaultRecord((IRecord)value);
        }
        public override List<IRecord> Values {
            get {
                List<IRecord> list = new List<IRecord>();
                foreach(var record in this.ValueCollection) {
                    list.Add(record);
                }
                return list;
            }
        }
    }

    public class IntTable<T> : Table<int, T> where T:class, IRecord
    {
        public override bool Insert(object index, object value)
        {
            return insert(Convert.ToInt32(index), (T)value);
        }

        public override object Find(object index, bool skipParsing = false)
        {
            return find(Convert.ToInt32(index), skipParsing);
        }

        public override void SetDefaultRecord(object value)
        {
            setDefaultRecord((T)value);
        }

        public override List<IRecord> Values {
            get {
                List<IRecord> list = new List<IRecord>();
                foreach(var record in this.ValueCollection) {
                    list.Add(record);
                }
                return list;
            }
        }

    }


    // 문자열형 인덱스를 사용하는 테이블
    public class StringTable : Table<string, IRecord>
    {
        public override bool Insert(object index, object value)
        {
            // A non-string key throws InvalidCastException, and a null key makes the dictionary
            // throw ArgumentNullException.
            return insert((string)index, (IRecord)value);
        }

        public override object Find(object index, bool skipParsing = false)
        {
            return find((string)index, skipParsing);
        }

        public override void SetDefaultRecord(object value) {
            setDefaultRecord((IRecord)value);
        }
        
        public override List<IRecord> Values {
            get {
                List<IRecord> list = new List<IRecord>();
                foreach(var record in this.ValueCollection) {
                    list.Add(record);
                }
                return list;
            }
        }
    }
}
