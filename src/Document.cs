/*
 * Keeps one process-wide store of named values under lower-cased names, plus a second store keyed
 * by Type, all static so every caller shares the same state. LoadSimpleConfigXml fills the named
 * store from an XML buffer. It uses the public fields of a record type only to decide which
 * element names to accept and what type to convert each Value attribute to. The getters then read
 * values back: numeric, char, bool and string getters coerce through Convert, while the object,
 * enum and Unity getters demand an exact runtime type and fall back to a zero or empty value
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.IO;
using System.Text;
using UnityEngine;

namespace GameKernel
{
	public class Document
	{
		/// <summary>
		/// Walks only the direct children of the root element. A child is stored only if its name
		/// matches a public field of recordType exactly, case included, and it carries a Value
		/// attribute; the value is converted to that field's type. Other nodes, such as comments
		/// named #comment, are skipped, and the record type is never instantiated. Example: with
		/// baseNameSpace "Audio", a float field Volume and &lt;Volume Value="0.5"/&gt;, 0.5f is
		/// stored under "audio.volume". With an empty baseNameSpace the key is just "volume".
		/// </summary>
		public static void LoadSimpleConfigXml( string baseNameSpace,byte[] buffer,Type recordType)
		{
			try
			{
				XmlTextReader reader = new XmlTextReader( new MemoryStream(buffer));	
				// Turns off resolution of external resources referenced by the buffer while it is
				// parsed.
				reader.XmlResolver = null;
				XmlDocument dataDoc = new XmlDocument();
				dataDoc.Load(reader);
					
				Dictionary<string,FieldInfo> recordFields = new Dictionary<string, FieldInfo>();
				foreach(var member in recordType.GetMembers())
				{
					if(member.MemberType == MemberTypes.Field)
					{
						FieldInfo fi = recordType.GetField(member.Name);
						recordFields[member.Name] = fi;
					}
				}
					
				XmlNode recordNode = dataDoc.DocumentElement.FirstChild;
				while( recordNode != null)
				{
					FieldInfo fieldInfo;
					if(!recordFields.TryGetValue(recordNode.Name,out fieldInfo))
					{
						recordNode = recordNode.NextSibling;
						continue;
					}
						
					XmlAttribute attrib = recordNode.Attributes["Value"];
					if(attrib == null)
					{
						recordNode = recordNode.NextSibling;
						continue;
					}
						
					object obj = TextConverter.Convert(attrib.Value,fieldInfo.FieldType);
					if(baseNameSpace.Length==0)
					{
						Document.Set(recordNode.Name,obj);
					}
					else
					{
						Document.Set(string.Format("{0}.{1}",baseNameSpace,recordNode.Name),obj);
					}
                
					recordNode = recordNode.NextSibling;
				}
			}
			catch( System.Exception ex)
			{
				// A failure of any kind, such as malformed XML or a conversion error, ends the
				// walk and is only written to the console; values stored before the failure stay
				// in place.
				Console.WriteLine( "Document Load Failed {0} : {1}",baseNameSpace,ex.ToString() );
			}
		}
		/// <summary>
		/// Overwrites any existing value of the same name; names that differ only in case share one
		/// entry, because the key is lower-cased here and in every lookup.
		/// </summary>
		public static void Set( string name, object value )
		{
			docs[name.ToLower()] = value;
		}
		

		/// <summary>
		/// Keyed by the compile-time T, not the value's runtime type, so a value stored through
		/// SetClass&lt;Derived&gt; is not found by GetClass&lt;Base&gt;. Each T holds one instance,
		/// and a later call replaces the earlier one.
		/// </summary>
		public static void SetClass<T>( T value ) where T : class
		{
			typeDocs[typeof(T)] = value;
		}
		
		public static T GetClass<T>() where T : class
		{
			object obj;
			if(!typeDocs.TryGetValue(typeof(T),out obj))
				return null;
			
			return obj as T;
		}

		public static void Clear(string name)
		{
			string nameKey = name.ToLower();
			if (!docs.ContainsKey(nameKey))
			{
				return;
			}

			docs.Remove(nameKey);
		}

		/// <summary>
		/// Missing names and stored nulls give false. Other values go through Convert.ToBoolean, so
		/// the string "true" converts but an unparsable string throws FormatException.
		/// </summary>
		public static bool GetBoolean( string name )
		{
			object obj = tryGetValue(name);
			if(obj==null)
				return false;
			
			return Convert.ToBoolean(obj);
		}
		
		public static char GetChar( string name )
		{
			object obj = tryGetValue(name);
			if(obj==null)
				return '\0';
			
			return Convert.ToChar(obj);
		}
		
		/// <summary>
		/// Convert.ToByte throws OverflowException for values outside 0 to 255, such as a stored
		/// int 300, rather than clamping.
		/// </summary>
		public static byte GetByte( string name )
		{
			object obj = tryGetValue(name);
			if(obj==null)
				return 0;
			
			return Convert.ToByte(obj);
		}
		
		public static short GetShort( string name )
		{
			object obj = tryGetValue(name);
			if(obj==null)
				return 0;
			
			return Convert.ToInt16(obj);
		}
		
		public static ushort GetUShort( string name )
		{
			object obj = tryGetValue(name);
			if(obj==null)
				return 0;
			
			return Convert.ToUInt16(obj);
		}

		/// <summary>
		/// Convert.ToInt32 rounds floating values to even, so a stored 2.5 reads as 2 and 3.5 as 4.
		/// </summary>
		public static int GetINT( string name )
		{
			object obj = tryGetValue(name);
			if(obj==null)
				return 0;
			
			return Convert.ToInt32(obj);
		}
		
		public static uint GetUINT( string name )
		{
			object obj = tryGetValue(name);
			if(obj==null)
				return 0;
			
			return Convert.ToUInt32(obj);
		}
		
		public static long GetInt64( string name )
		{
			object obj = tryGetValue(name);
			if(obj==null)
				return 0;
			
			return Convert.ToInt64(obj);
		}
		
		public static ulong GetUInt64( string name )
		{
			object obj = tryGetValue(name);
			if(obj==null)
				return 0;
			
			return Convert.ToUInt64(obj);
		}
		
		public static float GetFloat( string name )
		{
			object obj = tryGetValue(name);
			if(obj==null)
				return 0.0f;
			
			return Convert.ToSingle(obj);
		}
		
		public static double GetDouble( string name )
		{
			object obj = tryGetValue(name);
			if(obj==null)
				return 0.0;
			
			return Convert.ToDouble(obj);
		}
		
		public static string GetString( string name )
		{
			object obj = tryGetValue(name);
			if(obj==null)
				return "";
			
			return Convert.ToString(obj);
		}
		
		public static object GetRawObject(string name)
		{
			return tryGetValue(name);
		}
		
		/// <summary>
		/// The stored object's runtime type must equal T exactly, so an instance of a subclass of T
		/// reads as null.
		/// </summary>
		public static T GetObject<T>( string name ) where T : class
		{
			object obj = tryGetValue(name);
			if(obj==null)
				return null;
			
			if( obj.GetType() != typeof(T))
			{
				return null;
			}
			
			return obj as T;
		}
		
		/// <summary>
		/// Only a boxed value of exactly T is accepted. A stored int or string with the same
		/// meaning gives the enum's zero value, as does a missing name or a stored null.
		/// </summary>
		public static T GetEnum<T> (string name) where T : struct, IConvertible
		{
			if( !typeof(T).IsEnum )
				throw new System.NotSupportedException("Need Enum Type for GetEnum<T>");
			
			object obj = tryGetValue(name);
			if(obj==null)
				return (T)Activator.CreateInstance(typeof(T));
			
			if( obj.GetType() != typeof(T))
			{
				return (T)Activator.CreateInstance(typeof(T));
			}
			
			return (T)obj;
		}
		
		/// <summary>
		/// Like the other Unity getters below, a value of any other type, even another vector type,
		/// gives all zeros instead of being converted.
		/// </summary>
		public static Vector2 GetVector2( string name )
		{
			object obj = tryGetValue(name);
			if(obj == null)
				return new Vector2(0, 0);
			
			if( obj.GetType() != typeof(UnityEngine.Vector2))
			{
				return new Vector2(0,0);
			}
			
			return (UnityEngine.Vector2)obj;
		}
		
		public static Vector3 GetVector3( string name )
		{
			object obj = tryGetValue(name);
			if(obj == null)
				return new Vector3(0, 0, 0);
			
			if( obj.GetType() != typeof(UnityEngine.Vector3))
			{
				return new Vector3(0,0,0);
			}
			
			return (UnityEngine.Vector3)obj;
		}
		
		public static Vector4 GetVector4( string name )
		{
			object obj = tryGetValue(name);
			if(obj == null)
				return new Vector4(0, 0, 0, 0);
			
			if( obj.GetType() != typeof(UnityEngine.Vector4))
			{
				return new Vector4(0,0,0,0);
			}
			
			return (UnityEngine.Vector4)obj;
		}
		
		public static Rect GetRect( string name )
		{
			object obj = tryGetValue(name);
			if(obj == null)
				return new  Rect(0, 0, 0, 0);
			
			if( obj.GetType() != typeof(UnityEngine.Rect))
			{
				return new Rect(0,0,0,0);
			}
			
			return (UnityEngine.Rect)obj;
		}
		
		public static Bounds GetBounds( string name )
		{
			object obj = tryGetValue(name);
			if(obj == null)
				return new Bounds(new Vector3(0,0,0), new Vector3(0, 0, 0));
			
			if( obj.GetType() != typeof(UnityEngine.Bounds))
			{
				return new Bounds(new Vector3(0,0,0), new Vector3(0, 0, 0));
			}
			
			return (UnityEngine.Bounds)obj;
		}
		
		public static Font GetFont( string name )
		{
			object obj = tryGetValue(name);
			if(obj == null)
				return null;
			
			if( obj.GetType() != typeof(UnityEngine.Font))
			{
				return null;
			}
			
			return (UnityEngine.Font)obj;
		}	

		public static Color GetColor( string name )
		{
			object obj = tryGetValue(name);
			if(obj == null)
				return new Color(0,0,0,0);
			
			if( obj.GetType() != typeof(UnityEngine.Color))
			{
				return new Color(0,0,0,0);
			}
			
			return (UnityEngine.Color)obj;
		}
		
		public static Color32 GetColor32( string name )
		{
			object obj = tryGetValue(name);
			if(obj == null)
				return new Color32(0,0,0,0);
			
			if( obj.GetType() != typeof(UnityEngine.Color32))
			{
				return new Color32(0,0,0,0);
			}
			
			return (UnityEngine.Color32)obj;
		}
		
		public static Resolution GetResolution( string name )
		{
			object obj = tryGetValue(name);
			if(obj==null)
				return new Resolution();
			
			if( obj.GetType() != typeof(UnityEngine.Resolution))
			{
				return new Resolution();
			}
			
			return (Resolution)obj;
		}
		

		/// <summary>
		/// Shared lookup for the getters; lower-cases the name to match Set and Clear.
		/// </summary>
		private static  object tryGetValue( string name)
		{
			object obj;
			if(!docs.TryGetValue(name.ToLower(),out obj))
			{
				return null;
			}

			return obj;
		}

		private static Dictionary<Type,object> typeDocs = new Dictionary<Type, object>();
		/// <summary>
		/// A stored null looks the same as a missing name to every getter.
		/// </summary>
		private static Dictionary<string,object> docs = new Dictionary<string, object>();
	}
}
