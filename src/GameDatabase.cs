/*
 * Keeps one lazily created registry of data tables and their loaders, both under lower-cased
 * names, behind static methods that create it on first use. The Load helpers build a fresh
 * IntTable or StringTable and register it under the given name, replacing any earlier table of
 * that name, then feed the buffer to an XMLTableLoader or BinaryTableLoader. The Additive helpers
 * instead reuse an existing table so records accumulate. XML helpers also register their loader so
 * ExecuteLoader can run it again, while binary helpers load directly. Lookups go through
 * FindTable, FindLoader and FindRecord.
 */
using System;
using System.Collections.Generic;

namespace GameKernel
{
	public class BufferInfo
	{
		public int position;
		public int length;
	}
	
	public class GameDatabase
	{
		public static bool SHOWLOG
		{
		    get;private set;
		}
		
		public static void SetShowLog( bool show )
		{
			SHOWLOG = show;
		}

		/// <summary>
		/// ExecuteLoader and the XML helpers set this, in the caller's original case, just before a
		/// loader runs, so after a failed load it names the table that failed. The binary helpers
		/// leave it unchanged.
		/// </summary>
		public static string LastLoadingTableName
		{
			get
			{
				return lastLoadingTable;
			}
		}	
		private enum TableState
		{
			Initial,
			PartialLoading,
			LoadFail,
			LoadSuccess,
		}

		private static string lastLoadingTable = "";
		private static GameDatabase database = null;
		
		private Dictionary<string,TableBase> tables = new Dictionary<string, TableBase>();
		private Dictionary<string,ILoader> loaders = new Dictionary<string, ILoader>();
		
		/// <summary>
		/// Replaces any loader registered under the same name ignoring case; returns true in every
		/// case.
		/// </summary>
		public static bool RegisterLoader( string loaderName, ILoader loader )
		{	
			if(GameDatabase.database==null)
				GameDatabase.database=new GameDatabase();
			
			GameDatabase.database.loaders[loaderName.ToLower()]=loader;
			return true;
		}
		
		public static bool RegisterTable( string tableName, TableBase table)
		{	
			if(GameDatabase.database==null)
				GameDatabase.database=new GameDatabase();
			
			GameDatabase.database.tables[tableName.ToLower()]=table;
			return true;
		}
			
	
		/// <summary>
		/// Returns false only when no loader has that name; otherwise returns the loader's own
		/// result.
		/// </summary>
		public static bool ExecuteLoader( string loaderName, byte[] buffer)
		{	
			if(GameDatabase.database==null)
				GameDatabase.database=new GameDatabase();
			
			ILoader loader;
			if(!GameDatabase.database.loaders.TryGetValue(loaderName.ToLower(),out loader))
			{
				return false;
			}
			
			lastLoadingTable = loaderName;
			return loader.LoadBuffer(buffer);
		}
	
		/// <summary>
		/// Each call discards the previous table of this name and loads into an empty IntTable. It
		/// passes "Index" where LoadSimpleXmlWithKeyField passes its key field name. Use
		/// AdditiveLoadSimpleXml to keep earlier records.
		/// </summary>
		public static bool LoadSimpleXml( string tableName, string recordFieldName, Type recordType, byte[] buffer)
		{
			if(GameDatabase.database==null)
				GameDatabase.database=new GameDatabase();
			
			TableBase simpleTable = new IntTable();
			RegisterTable(tableName,simpleTable);
			ILoader loader = new XMLTableLoader(simpleTable,recordFieldName,recordType,"Index");	
			RegisterLoader(tableName,loader);
			
			ILoader searchedLoader;
			if(!GameDatabase.database.loaders.TryGetValue(tableName.ToLower(),out searchedLoader))
			{
				return false;
			}
			
			lastLoadingTable = tableName;
			return searchedLoader.LoadBuffer(buffer);
		}
		
		/// <summary>
		/// The loader is not registered, so FindLoader and ExecuteLoader cannot run this load again
		/// later.
		/// </summary>
		public static bool LoadSimpleBinary( string tableName, Type recordType, byte[] buffer,string indexName="Index")
		{
			if(GameDatabase.database==null)
				GameDatabase.database=new GameDatabase();
			
			TableBase simpleTable = new IntTable();
			RegisterTable(tableName,simpleTable);
			BinaryTableLoader loader = new BinaryTableLoader(simpleTable,recordType,indexName);	
			return loader.Load(buffer);
		}
			
		public static bool LoadSimpleBinaryStringIndex( string tableName , Type recordType, byte[] buffer,string indexName="Index")
		{			
			if(GameDatabase.database==null)
				GameDatabase.database=new GameDatabase();
			
			TableBase simpleTable = new StringTable();
			RegisterTable(tableName,simpleTable);
			BinaryTableLoader loader = new BinaryTableLoader(simpleTable,recordType,indexName);
			return loader.Load(buffer);
		}
		
		/// <summary>
		/// Differs from LoadSimpleBinary by using the typed IntTable&lt;T&gt; and the loader's
		/// LoadBuffers entry point.
		/// </summary>
		public static bool LoadBinaryBuffers<T>( string tableName , byte[] buffer,string indexName="Index") where T : class,ILoadOnDemand,IRecord
		{	
			if(GameDatabase.database==null)
				GameDatabase.database=new GameDatabase();
			
			TableBase simpleTable = new IntTable<T>();
			RegisterTable(tableName,simpleTable);
			BinaryTableLoader loader = new BinaryTableLoader(simpleTable,typeof(T),indexName);			
			return loader.LoadBuffers(buffer);
		}
			
		public static bool LoadSimpleXmlWithKeyField( string tableName, string recordFieldName, string keyFieldName, Type recordType, byte[] buffer)
		{
			if(GameDatabase.database==null)
				GameDatabase.database=new GameDatabase();
			
			TableBase simpleTable = new IntTable();
			RegisterTable(tableName,simpleTable);
			ILoader loader = new XMLTableLoader(simpleTable,recordFieldName,recordType,keyFieldName);	
			RegisterLoader(tableName,loader);
			
			ILoader searchedLoader;
			if(!GameDatabase.database.loaders.TryGetValue(tableName.ToLower(),out searchedLoader))
			{
				return false;
			}
			
			lastLoadingTable = tableName;
			return searchedLoader.LoadBuffer(buffer);
		}
	
		/// <summary>
		/// An existing table of either kind is kept and loaded into, so records from several
		/// buffers accumulate. A new IntTable is created only when none exists, and the loader is
		/// replaced on every call.
		/// </summary>
		public static bool AdditiveLoadSimpleXml( string tableName, string recordFieldName, Type recordType, byte[] buffer)
		{
			if(GameDatabase.database==null)
				GameDatabase.database=new GameDatabase();
			
			TableBase existTable = FindTable(tableName);
			if(existTable==null)
			{
				existTable = new IntTable();
				RegisterTable(tableName,existTable);
			}	
			
			ILoader loader = new XMLTableLoader(FindTable(tableName),recordFieldName,recordType,"Index");	
			RegisterLoader(tableName,loader);
			
			ILoader searchedLoader;
			if(!GameDatabase.database.loaders.TryGetValue(tableName.ToLower(),out searchedLoader))
			{
				return false;
			}
			
			lastLoadingTable = tableName;
			return searchedLoader.LoadBuffer(buffer);
		}				

		/// <summary>
		/// Same as AdditiveLoadSimpleXml, except a missing table is created as a StringTable; an
		/// existing IntTable is still reused as it is.
		/// </summary>
		public static bool AdditiveLoadSimpleXmlStringKeyTable( string tableName, string recordFieldName,Type recordType, byte[] buffer)
		{
			if(GameDatabase.database==null)
				GameDatabase.database=new GameDatabase();
			
			TableBase existTable = FindTable(tableName);
			if(existTable==null)
			{
				existTable = new StringTable();
				RegisterTable(tableName,existTable);
			}
			
			ILoader loader = new XMLTableLoader(FindTable(tableName),recordFieldName,recordType,"Index");	
			RegisterLoader(tableName,loader);
			
			ILoader searchedLoader;
			if(!GameDatabase.database.loaders.TryGetValue(tableName.ToLower(),out searchedLoader))
			{
				return false;
			}
			
			lastLoadingTable = tableName;
			return searchedLoader.LoadBuffer(buffer);
		}		
	
		/// <summary>
		/// Replaces any table of this name with an empty StringTable before loading.
		/// </summary>
		public static bool LoadSimpleXmlStringKeyTable( string tableName, string recordFieldName, Type recordType, byte[] buffer)
		{
			if(GameDatabase.database==null)
				GameDatabase.database=new GameDatabase();
			
			TableBase simpleTable = new StringTable();
			RegisterTable(tableName,simpleTable);
			ILoader loader = new XMLTableLoader(FindTable(tableName),recordFieldName,recordType,"Index");	
			RegisterLoader(tableName,loader);
			
			ILoader searchedLoader;
			if(!GameDatabase.database.loaders.TryGetValue(tableName.ToLower(),out searchedLoader))
			{
				return false;
			}
			
			lastLoadingTable = tableName;
			return searchedLoader.LoadBuffer(buffer);
		}
	
		public static ILoader FindLoader( string loaderName)
		{
			if(GameDatabase.database==null)
				GameDatabase.database=new GameDatabase();
			
			ILoader found;
			if(!GameDatabase.database.loaders.TryGetValue(loaderName.ToLower(),out found))
			{
				return null;
			}
			
			return found;
		}
			
		public static TableBase FindTable(string tablename)
		{
			if(GameDatabase.database==null)
				GameDatabase.database=new GameDatabase();
			
			TableBase foundTable;
			if(!GameDatabase.database.tables.TryGetValue(tablename.ToLower(),out foundTable))
			{
				return null;
			}
			
			return foundTable;
		}
		
		/// <summary>
		/// Returns null when the table is missing. Otherwise returns the table's Find result cast
		/// to IRecord, which throws InvalidCastException if Find returns a non-null object that is
		/// not a record.
		/// </summary>
		public static IRecord FindRecord( string tablename, object index)
		{
			TableBase table = FindTable(tablename);
			if(table==null)
				return null;

			return (IRecord)table.Find(index, false);
		}			
		
		public static IRecord FindRecordReference( string tablename, object index)
		{
			TableBase table = FindTable(tablename);
			if(table==null)
				return null;

			return (IRecord)table.Find(index, true);
		}
					
		/// <summary>
		/// Does nothing when no table is registered under that name.
		/// </summary>
		public static void SetDefaultRecord( string tableName, IRecord record)
		{
			TableBase table = FindTable(tableName);
			if(table==null)
				return;
			
			table.SetDefaultRecord(record);
		}			
		
		public static void ReleaseReference( IRecord record )
		{

		}
		
		/// <summary>
		/// Only the table entry is removed; a loader registered under the same name stays and can
		/// still be run through ExecuteLoader.
		/// </summary>
		public static void RemoveTable( string tableName )
		{	
			if(GameDatabase.database==null)
				GameDatabase.database=new GameDatabase();
			
			TableBase temp;
			if(GameDatabase.database.tables.TryGetValue(tableName.ToLower(),out temp))
			{
				GameDatabase.database.tables.Remove(tableName.ToLower());
			}
		}
		
		public static void RemoveLoader( string loaderName )
		{		
			if(GameDatabase.database==null)
				GameDatabase.database=new GameDatabase();
			
			ILoader temp;
			if(GameDatabase.database.loaders.TryGetValue(loaderName.ToLower(),out temp))
			{
				GameDatabase.database.loaders.Remove(loaderName.ToLower());
			}			
		}
	}	
	
	
}
