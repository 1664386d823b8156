using System;
using System.IO;
using System.Reflection;
using System.Xml;

namespace GameKernel
{
    /// <summary>
    /// Fills a table from XML such as &lt;Items&gt;&lt;Item Index="1" Name="Sword"/&gt;&lt;/Items&gt;.
    /// Each child of the root named recordFieldName becomes one record; its attributes that name a
    /// public field of the record type are converted with TextConverter, and the others are skipped.
    /// </summary>
    public class XMLTableLoader : ILoader
    {
        private TableBase table;
        private string recordFieldName;
        private Type recordType;
        private string keyFieldName;

        public XMLTableLoader( TableBase table, string recordFieldName, Type recordType, string keyFieldName )
        {
            this.table = table;
            this.recordFieldName = recordFieldName;
            this.recordType = recordType;
            this.keyFieldName = keyFieldName;
        }

        /// <summary>
        /// Stops at the first bad element and returns false; records inserted before it stay.
        /// </summary>
        public bool LoadBuffer( byte[] buffer )
        {
            try
            {
                XmlTextReader reader = new XmlTextReader( new MemoryStream( buffer ) );
                reader.XmlResolver = null;
                XmlDocument dataDoc = new XmlDocument();
                dataDoc.Load( reader );

                FieldInfo keyField = recordType.GetField( keyFieldName );

                foreach ( XmlNode recordNode in dataDoc.DocumentElement.ChildNodes )
                {
                    if ( recordNode.Name != recordFieldName )
                        continue;

                    if ( keyField == null || recordNode.Attributes[ keyFieldName ] == null )
                        throw new Exception( "no key field " + keyFieldName );

                    object record = Activator.CreateInstance( recordType );
                    foreach ( XmlAttribute attrib in recordNode.Attributes )
                    {
                        FieldInfo field = recordType.GetField( attrib.Name );
                        if ( field == null )
                            continue;

                        field.SetValue( record, TextConverter.Convert( attrib.Value, field.FieldType ) );
                    }

                    // A duplicate key keeps the first record.
                    table.Insert( keyField.GetValue( record ), record );
                }
            }
            catch ( Exception ex )
            {
                if ( GameDatabase.SHOWLOG )
                    Console.WriteLine( "Table Load Failed {0} : {1}", GameDatabase.LastLoadingTableName, ex.ToString() );

                return false;
            }

            return true;
        }
    }
}
