/*
 * Loads XML and binary tables through GameDatabase's static registry and checks lookups by key,
 * reloads, failure logging and on-demand parsing. Every test shares that registry, so the tests
 * remove tables or use their own table names to keep earlier runs from changing counts and
 * lookups. Binary buffers come from TableBuffer.Write in the layout XmlBinary reads. The record
 * types here supply the public fields that both loaders fill by reflection.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace GameKernel.Tests
{
    public class Item : IRecord
    {
        public int Index;
        public string Name;
        public float Power;
    }

    public class NamedItem : IRecord
    {
        public string Index;
        public int Level;
    }

    /// <summary>
    /// Fields come before the properties because GetFields returns only public fields, and these
    /// three make up the binary layout. Index is the key that is read eagerly.
    /// </summary>
    public class LazyItem : IRecord, ILoadOnDemand
    {
        public int Index;
        public string Name;
        public SecureInt[] Costs;

        public ICustomLoader CustomLoader { get; set; }
        public BufferInfo BufferInfo { get; set; }
        /// <summary>
        /// Counts OnLoadFinished calls, so the tests can check that a record finishes loading only
        /// once.
        /// </summary>
        public int FinishCount { get; private set; }

        public void OnLoadFinished()
        {
            FinishCount++;
        }
    }

    class CountingLoader : ICustomLoader
    {
        public int LoadCount;
        public bool isLoaded { get { return LoadCount > 0; } }

        public void Load()
        {
            LoadCount++;
        }
    }

    public class DatabaseTests
    {
        static byte[] Xml( string text )
        {
            return Encoding.UTF8.GetBytes( text );
        }

        /// <summary>
        /// Record 1 has a Color attribute that matches no field, so the loader skips it. The
        /// comment node and the Other element are skipped because their names are not Item, so
        /// index 3 is never inserted.
        /// </summary>
        static byte[] items = Xml( "<Items><Item Index=\"1\" Name=\"Sword\" Power=\"10.5\" Color=\"red\"/><!-- note --><Item Index=\"2\" Name=\"Shield\"/><Other Index=\"3\"/></Items>" );

        [Fact]
        public void XmlTableLoadsAndIsFoundByIndex()
        {
            Assert.True( GameDatabase.LoadSimpleXml( "Items", "Item", typeof( Item ), items ) );
            Assert.Equal( "Items", GameDatabase.LastLoadingTableName );

            Item sword = (Item)GameDatabase.FindRecord( "items", 1 );
            Assert.Equal( "Sword", sword.Name );
            Assert.Equal( 10.5f, sword.Power );
            // The int-keyed table is found with a name in another case and a string key.
            Assert.Equal( "Shield", ( (Item)GameDatabase.FindRecord( "ITEMS", "2" ) ).Name );
            Assert.Null( GameDatabase.FindRecord( "items", 3 ) );

            // The registered loader fills the same table again; duplicate keys keep the first record.
            Assert.True( GameDatabase.ExecuteLoader( "items", Xml( "<Items><Item Index=\"1\" Name=\"Axe\"/><Item Index=\"4\" Name=\"Bow\"/></Items>" ) ) );
            // Same instance: Axe under index 1 was dropped as a duplicate, while Bow under the new
            // index 4 was added.
            Assert.Same( sword, GameDatabase.FindRecord( "items", 1 ) );
            Assert.Equal( "Bow", ( (Item)GameDatabase.FindRecord( "items", 4 ) ).Name );
            Assert.False( GameDatabase.ExecuteLoader( "no such loader", items ) );
        }

        [Fact]
        public void XmlTablesWithOtherKeysAndAdditiveLoads()
        {
            // Level is the key here, so the string Index field is plain data.
            Assert.True( GameDatabase.LoadSimpleXmlWithKeyField( "byLevel", "Item", "Level", typeof( NamedItem ), Xml( "<Items><Item Index=\"a\" Level=\"5\"/></Items>" ) ) );
            Assert.Equal( "a", ( (NamedItem)GameDatabase.FindRecord( "byLevel", 5 ) ).Index );

            Assert.True( GameDatabase.LoadSimpleXmlStringKeyTable( "names", "Item", typeof( NamedItem ), Xml( "<Items><Item Index=\"a\" Level=\"1\"/></Items>" ) ) );
            // The additive load keeps a from the first load and adds b to the same table.
            Assert.True( GameDatabase.AdditiveLoadSimpleXmlStringKeyTable( "names", "Item", typeof( NamedItem ), Xml( "<Items><Item Index=\"b\" Level=\"2\"/></Items>" ) ) );
            Assert.Equal( 1, ( (NamedItem)GameDatabase.FindRecord( "names", "a" ) ).Level );
            Assert.Equal( 2, ( (NamedItem)GameDatabase.FindRecord( "names", "b" ) ).Level );

            // Removes any table left by an earlier run, so the count of 2 comes only from these
            // two loads.
            GameDatabase.RemoveTable( "additive" );
            Assert.True( GameDatabase.AdditiveLoadSimpleXml( "additive", "Item", typeof( Item ), Xml( "<Items><Item Index=\"1\" Name=\"A\"/></Items>" ) ) );
            Assert.True( GameDatabase.AdditiveLoadSimpleXml( "additive", "Item", typeof( Item ), Xml( "<Items><Item Index=\"2\" Name=\"B\"/></Items>" ) ) );
            Assert.Equal( 2, GameDatabase.FindTable( "additive" ).Values.Count );
        }

        [Theory]
        [InlineData( "<Items><Item Index=\"1\"/>" )]
        [InlineData( "<Items><Item Index=\"1\"/><Item Index=\"x\"/></Items>" )]
        [InlineData( "<Items><Item Index=\"1\"/><Item Name=\"nokey\"/></Items>" )]
        public void FailedXmlLoadReturnsFalseAndLogs( string xml )
        {
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            // Captures console output so the single failure line can be checked.
            Console.SetOut( log );
            try
            {
                GameDatabase.SetShowLog( true );
                Assert.False( GameDatabase.LoadSimpleXml( "Broken", "Item", typeof( Item ), Xml( xml ) ) );
                // Logging is off for the second, lower-case call, so only the LoadSimpleXml
                // failure is printed.
                GameDatabase.SetShowLog( false );
                Assert.False( GameDatabase.ExecuteLoader( "broken", Xml( xml ) ) );
            }
            finally
            {
                Console.SetOut( console );
            }
            Assert.StartsWith( "Table Load Failed Broken : ", log.ToString() );
            Assert.Single( log.ToString().Split( '\n' ), line => line.Contains( "Load Failed" ) );
            // Records inserted before the bad element stay.
            Assert.Equal( xml.Contains( "</Items>" ), GameDatabase.FindRecord( "broken", 1 ) != null );
        }

        [Fact]
        public void BinaryTableLoadsAndIsFound()
        {
            // The SecureInt arrays are built from int literals, and Costs goes into the encrypted
            // record bytes like any other field.
            byte[] buffer = TableBuffer.Write( typeof( LazyItem ),
                new LazyItem() { Index = 7, Name = "Ring", Costs = new SecureInt[] { 3, -4 } },
                new LazyItem() { Index = 9, Name = "Gem", Costs = new SecureInt[ 0 ] } );
            Assert.True( GameDatabase.LoadSimpleBinary( "binary", typeof( LazyItem ), buffer ) );

            LazyItem ring = (LazyItem)GameDatabase.FindRecord( "binary", 7 );
            Assert.Equal( "Ring", ring.Name );
            Assert.Equal( new int[] { 3, -4 }, Array.ConvertAll( ring.Costs, c => c.Value ) );
            // Finds on a binary table call OnLoadFinished once; the second find returns the same
            // object without calling it again.
            Assert.Equal( 1, ring.FinishCount );
            Assert.Same( ring, GameDatabase.FindRecord( "binary", 7 ) );
            Assert.Equal( 1, ring.FinishCount );

            byte[] named = TableBuffer.Write( typeof( NamedItem ), new NamedItem() { Index = "key", Level = 3 } );
            Assert.True( GameDatabase.LoadSimpleBinaryStringIndex( "binaryNames", typeof( NamedItem ), named ) );
            Assert.Equal( 3, ( (NamedItem)GameDatabase.FindRecord( "binaryNames", "key" ) ).Level );

            // Item's type name and fields differ from the header written for LazyItem, so the
            // header check throws.
            Exception mismatch = Assert.Throws<Exception>( () => GameDatabase.LoadSimpleBinary( "binary", typeof( Item ), buffer ) );
            Assert.StartsWith( "Type mismatch", mismatch.Message );
            // The extra argument names an index field the record type lacks; the message points at
            // record 0.
            Exception noIndex = Assert.Throws<Exception>( () => GameDatabase.LoadSimpleBinary( "binary", typeof( LazyItem ), buffer, "Missing" ) );
            Assert.Equal( "not found Index field 0 record", noIndex.Message );
        }

        [Fact]
        public void BufferedRecordsParseOnFirstFind()
        {
            byte[] buffer = TableBuffer.Write( typeof( LazyItem ),
                new LazyItem() { Index = 1, Name = "Ring", Costs = new SecureInt[] { 5 } },
                new LazyItem() { Index = 2, Name = "Gem" } );
            // Each record keeps only its Index and a BufferInfo with the offset and length of its
            // encrypted bytes; Name stays null until a full find.
            Assert.True( GameDatabase.LoadBinaryBuffers<LazyItem>( "lazy", buffer ) );

            LazyItem ring = (LazyItem)GameDatabase.FindRecordReference( "lazy", 1 );
            Assert.Equal( 1, ring.Index );
            Assert.Null( ring.Name );
            Assert.NotNull( ring.BufferInfo );

            // FindRecordReference returns the record without parsing it, so the gem's BufferInfo
            // is still set here.
            BufferInfo gemBytes = ( (LazyItem)GameDatabase.FindRecordReference( "lazy", 2 ) ).BufferInfo;
            // Parsing the second record moves the shared reader; the first still parses from its offset.
            Assert.Equal( "Gem", ( (LazyItem)GameDatabase.FindRecord( "lazy", 2 ) ).Name );
            Assert.Same( ring, GameDatabase.FindRecord( "lazy", 1 ) );
            Assert.Equal( "Ring", ring.Name );
            Assert.Equal( 5, ring.Costs[ 0 ].Value );
            // A parsed record drops its BufferInfo, so later finds do not parse again or raise
            // FinishCount.
            Assert.Null( ring.BufferInfo );
            GameDatabase.FindRecord( "lazy", 1 );
            Assert.Equal( 1, ring.FinishCount );

            // A record with its own loader is loaded through it once and never parsed.
            CountingLoader loader = new CountingLoader();
            // Borrows the gem's bytes to show that a custom loader is preferred over parsing them.
            LazyItem custom = new LazyItem() { Index = 3, CustomLoader = loader, BufferInfo = gemBytes };
            GameDatabase.FindTable( "lazy" ).Insert( 3, custom );
            GameDatabase.FindRecord( "lazy", 3 );
            GameDatabase.FindRecord( "lazy", 3 );
            Assert.Equal( 1, loader.LoadCount );
            // Name stays null because the gem's bytes were not parsed.
            Assert.Null( custom.Name );

            // Bytes stored for another index fail the parse.
            GameDatabase.FindTable( "lazy" ).Insert( 4, new LazyItem() { Index = 4, BufferInfo = gemBytes } );
            // The gem's bytes hold index 2, which is not this record's 4, so ParseBuffer returns
            // false.
            Assert.Equal( "parse failed", Assert.Throws<Exception>( () => GameDatabase.FindRecord( "lazy", 4 ) ).Message );
        }

        [Fact]
        public void RegistryFindsRemovesAndAnswersDefault()
        {
            IntTable table = new IntTable();
            XMLTableLoader loader = new XMLTableLoader( table, "Item", typeof( Item ), "Index" );
            Assert.True( GameDatabase.RegisterTable( "Registry", table ) );
            Assert.True( GameDatabase.RegisterLoader( "Registry", loader ) );
            Assert.Same( table, GameDatabase.FindTable( "REGISTRY" ) );
            Assert.Same( loader, GameDatabase.FindLoader( "registry" ) );

            Item fallback = new Item();
            GameDatabase.SetDefaultRecord( "registry", fallback );
            // With a default record set, a find for a key that is not there returns the default.
            Assert.Same( fallback, GameDatabase.FindRecord( "registry", 42 ) );

            GameDatabase.RemoveTable( "registry" );
            GameDatabase.RemoveLoader( "registry" );
            Assert.Null( GameDatabase.FindTable( "registry" ) );
            Assert.Null( GameDatabase.FindLoader( "registry" ) );
            // After removal, lookups by table name return null and no default answers.
            Assert.Null( GameDatabase.FindRecord( "registry", 42 ) );
        }
    }
}
