/*
 * Runs console command lines of the form Type.Method(arg,arg) by reflection over static methods.
 * The constructor indexes the calling assembly's types that carry ConsoleCommand, by lower-cased
 * class name and by each alias. ParseLine reports how far a line got, and that stage drives two
 * paths. Execute needs a complete line and hands it to TryMethod, which resolves type and method,
 * converts each argument string with TextConverter and invokes. GetHelpStrings instead returns
 * matching type names, matching method names, or the method signature followed by its
 * CommandHelpString texts.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;

namespace GameKernel
{
	public class GameConsole
	{
		public enum Format
		{ 
			Invalid,  Type, Method, Parameter, Complete 
		};
		
		/// <summary>
		/// namespaces is a comma-separated list with blank entries dropped; findType tries these
		/// prefixes only when onlyWithConsoleCommandAttribute is false. Two command types whose
		/// class names match ignoring case make Add throw ArgumentException here. A repeated alias
		/// keeps the first type that registered it.
		/// </summary>
		public GameConsole( string namespaces, bool onlyWithConsoleCommandAttribute )
		{
			string[] names = namespaces.Split(new char[]{','});
			List<string> validNames = new List<string>();
			foreach(string name in names)
			{
				string trimedName = name.Trim();
				if(trimedName.Length>0)
					validNames.Add(trimedName);
			}
			
			namespaceNames = validNames.ToArray();
			onlyCommand = onlyWithConsoleCommandAttribute;
			// The assembly whose code called this constructor is the only one scanned and the one
			// named in every Type.GetType lookup.
			callingAssembly = System.Reflection.Assembly.GetCallingAssembly();
			assemblySuffix = "," + callingAssembly.FullName;
			foreach(Type type in callingAssembly.GetTypes())
			{
				ConsoleCommand[] attributes = (ConsoleCommand[])type.GetCustomAttributes(typeof(ConsoleCommand),true);
				if(attributes.Length>0)
				{
					typesByName.Add(type.Name.ToLower(),type);
					foreach(var at in attributes)
					{
						if(at.Names.Length>0)
						{
							foreach(string name in at.Names)
							{
								string nameLower = name.ToLower();
								if(!typesByAttribute.ContainsKey(nameLower))
								{
									typesByAttribute.Add(nameLower,type);
								}
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Case-insensitive substring match, so an empty partial name lists every indexed type.
		/// Class-name hits come back in their declared case and alias hits lower-cased; a type that
		/// matches both ways appears twice.
		/// </summary>
		public List<string> FindTypeNames( string partialTypeName)
		{
			List<string> typeNames = new List<string>();
			string key = partialTypeName.ToLower();
			foreach(var kvpair in typesByName)
			{
				if( kvpair.Key.Contains(key) )
				{
					typeNames.Add(kvpair.Value.Name);
				}
			}
			foreach(var kvpair in typesByAttribute)
			{
				if( kvpair.Key.ToLower().Contains(key) )
				{
					typeNames.Add(kvpair.Key);
				}
			}
			
			return typeNames;
		}
		
		public List<string> FindMethods( string typeName, string partialMethodName)
		{
			List<string> methodNames = new List<string>();
			Type type = findType( typeName );
			if(type==null)
				return methodNames;
			
			return findMethods(type,partialMethodName);
		}
		
		public List<string> GetParameterInfo( string typeName, string methodName )
		{
			MethodInfo method = findMethod(typeName,methodName);
			if( method==null)
				return new List<string>();
			
			return getParameterInfo(method);
		}

		/// <summary>
		/// Example: ["Int32 a", "Boolean b"] gives "( Int32 a, Boolean b )". The single "void"
		/// placeholder from getParameterInfo gives "()", and an empty list gives "(  )".
		/// </summary>
		public string BuildParameterExpression( List<string> parameters )
		{
			//( int a, bool b ,...)
			string expression = "( ";
			bool first = true;
			foreach(string s in parameters)
			{
				if(first)
				{
					first = false;
					expression += s;
				}
				else
				{
					expression += ", " + s;
				}
			}
			
			if(parameters.Count==1 && parameters[0] == "void")
			{
				expression = "()";
			}
			else
			{
				expression += " )";
			}
			return expression;
		}
				
		/// <summary>
		/// Arguments map to parameters by position and are not trimmed. Fewer arguments than
		/// parameters throw IndexOutOfRangeException, and extra ones are ignored. Exceptions from
		/// the invoked method arrive wrapped in TargetInvocationException.
		/// </summary>
		public void TryMethod( string typeName, string methodName, string[] arguments )
		{
			Type type = findType( typeName);
			if( type==null)
				throw new System.Exception("invalid type name");
			
			MethodInfo method = findMethod(typeName,methodName);
			if(method==null)
			{
				throw new System.Exception("invalid method name");
			}
			
			List<object> paramList = new List<object>();
			int index = 0;
			foreach(ParameterInfo info in method.GetParameters())
			{
				object param = TextConverter.Convert(arguments[index++],info.ParameterType);
				paramList.Add(param);
			}
			
			// A null target works because findMethod returns only static methods.
			method.Invoke(null,paramList.ToArray());			
		}
		
		/// <summary>
		/// Parse problems return a syntax error text, and exceptions from resolving, converting or
		/// invoking come back as their full text instead of propagating. A line still missing its
		/// closing bracket counts as incomplete.
		/// </summary>
		public string Execute( string commandLine )
		{
			string typeName;
			string methodName;
			string[] args;
			
			Format progress = ParseLine(commandLine,out typeName,out methodName,out args);
			if( progress == Format.Invalid)
				return "syntax error(1) : cannot parse command line";
				
			if( progress != Format.Complete)
				return "syntax error(2) : command line is not complete";
			
			try
			{				
				TryMethod(typeName,methodName,args);
			}
			catch( Exception ex )
			{
				return ex.ToString();
			}
			
			return "success";
		}

		/// <summary>
		/// Example: "pla" lists types containing "pla". "Player.se" lists the static methods of
		/// Player containing "se", each prefixed with "Player.". Once a bracket is open, the
		/// signature and any help strings are returned even if the line is unfinished.
		/// </summary>
		public List<string> GetHelpStrings( string commandLine)
		{
			string typeName;
			string methodName;
			string[] args;
			
			List<string> strings = new List<string>();
			Format progress = ParseLine(commandLine,out typeName,out methodName,out args);
			if( progress == Format.Invalid)
				return strings;
			
			if( progress == Format.Type)
			{
				return FindTypeNames(typeName);
			}
			
			if( progress == Format.Method)
			{
				List<string> tempStrings = new List<string>();
				List<string> methods = FindMethods(typeName,methodName);
				foreach(var m in methods )
				{
					tempStrings.Add(string.Format("{0}.{1}",typeName,m));
				}
				
				return tempStrings;
			}
			
			
			List<string> paramStrings = GetParameterInfo(typeName,methodName);
			string expression = typeName + "." + methodName + BuildParameterExpression(paramStrings);
			List<string> expressions = new List<string>();
			expressions.Add(expression);
			MethodInfo method = findMethod(typeName,methodName);
			if( method != null )
			{
				foreach(CommandHelpString help in method.GetCustomAttributes(typeof(CommandHelpString),false))
					expressions.Add(help.HelpString);
			}
			return expressions;	
	
		}
		
	
		/// <summary>
		/// Example: "Player.SetHp(10,20)" gives type "Player", method "SetHp", arguments "10" and
		/// "20", and Complete. "Player.SetHp(10" stops at Parameter. "Player." gives Method with an
		/// empty method name, which matches every static method. An empty line is Type with an
		/// empty name, which lists all types. Text after ")" is ignored.
		/// </summary>
		public Format ParseLine( string commandLine,out string typeName, out string methodName, out string[] parameters)
		{
			typeName = "";
			methodName = "";
			parameters = new string[0];
			
			if( commandLine.Length == 0)
				return Format.Type;
			
			for(int i=0;i<commandLine.Length;++i)
			{
				char c = commandLine[i];
				if( validString.IndexOf(c) < 0)
				{
					return Format.Invalid ;
				}
			}
						
			// Only the first dot splits type from method, so a dot inside the arguments, as in
			// 1.5, is allowed. "A.B.C" is refused because the method part would contain a dot.
			int separator = commandLine.IndexOf('.');
			
			if( separator < 0 )
			{
				if( commandLine.IndexOfAny(new char[]{'(',')',','}) >= 0)
				{
					return Format.Invalid;
				}
				
				typeName = commandLine.Trim();
				return Format.Type;
			}
			
			int bracketOpen = commandLine.IndexOf('(');
			if( bracketOpen != commandLine.LastIndexOf('(') )
			{
				return Format.Invalid;
			}
			
			int bracketClose = commandLine.IndexOf(')');
			if(bracketClose != commandLine.LastIndexOf(')') )
			{
				return Format.Invalid;
			}
						
			typeName = commandLine.Substring(0,separator).Trim();
			if( typeName.Length == 0 )
				return Format.Invalid;
			
			if( typeName.IndexOfAny(new char[]{'(',')',','}) >= 0 )
				return Format.Invalid;
			
			if( bracketOpen < 0 )
			{
				methodName = commandLine.Substring(separator+1).Trim();
				if( methodName.IndexOfAny(new char[]{'(',')',',','.'}) >= 0 )
					return Format.Invalid;
					
				return Format.Method;
			}
			
			
			methodName = commandLine.Substring(separator+1,bracketOpen-separator-1).Trim();
			if( methodName.IndexOfAny(new char[]{'(',')',',','.'}) >= 0 )
				return Format.Invalid;
			
			if( methodName.Length == 0)
				return Format.Invalid;
			
			if( bracketClose < 0)
				return Format.Parameter;
			
			
			// A ")" before "(" stands in the type or method name, which were refused above.
			string paramString = commandLine.Substring(bracketOpen+1,bracketClose-bracketOpen-1);
			parameters = paramString.Split(new char[]{','});
			// Empty brackets split into one empty string, and this turns them into zero arguments;
			// "( )" still yields one blank argument.
			if( parameters.Length == 1 && parameters[0]=="" )
			{
				parameters = new string[0];
				return Format.Complete;
			}
			
			return Format.Complete;
		}
				
		/// <summary>
		/// Lookup order: the class-name index, then the alias index, then, unless restricted to
		/// attributed types, each configured namespace prefix and finally the bare name. These last
		/// lookups are qualified with the calling assembly and ignore case. Example: namespace
		/// "GameKernel" and "document" try "GameKernel.document" plus assemblySuffix.
		/// </summary>
		private Type findType( string typeName)
		{
			Type type;
			string key = typeName.ToLower();
			if( typesByName.TryGetValue(key,out type))
			{
				return type;
			}

			if( typesByAttribute.TryGetValue(key,out type))
			{
				return type;
			}
			
			if(onlyCommand)
				return null;
						
			foreach(var ns in namespaceNames)
			{
				type = Type.GetType( ns + "." + typeName + assemblySuffix,false,true);
				if( type != null)
					return type;
			}
			
			return Type.GetType( typeName+assemblySuffix,false,true);
		}
		
		/// <summary>
		/// Considers public static methods only and compares names ignoring case. With overloads,
		/// the first one GetMethods returns wins, and reflection does not guarantee that order.
		/// </summary>
		private MethodInfo findMethod( string typeName, string methodName )
		{
			Type type = findType(typeName);
			if(type==null)
				return null;
			
			string key = methodName.ToLower();
			foreach(var m in type.GetMethods() )
			{
				if( m.IsStatic && m.Name.ToLower()==key)
				{
					return m;
				}
			}
			
			return null;
		}		

		private List<string> findMethods( Type type, string partialMethodName)
		{
			List<string> found = new List<string>();
			string key = partialMethodName.ToLower();
			foreach(var m in type.GetMethods())
			{
				if( m.IsStatic )
				{
					string mName = m.Name.ToLower();
					if( key.Length <= 0 || mName.Contains(key))
						found.Add(m.Name);
				}
			}
			
			return found;
		}			
		
		/// <summary>
		/// Uses the runtime type name, e.g. "Int32 count" rather than "int count", and returns a
		/// single "void" when there are no parameters.
		/// </summary>
		public List<string> getParameterInfo( MethodInfo method )
		{
			List<string> infoStrings = new List<string>();
			bool noparam = true;
			foreach(var pinfo in method.GetParameters())
			{
				noparam = false;
				infoStrings.Add(string.Format("{0} {1}",pinfo.ParameterType.Name,pinfo.Name));
			}
			
			if(noparam)
			{
				infoStrings.Add("void");
			}
			
			return infoStrings;
		}
				
		/// <summary>
		/// A command line may contain only letters, digits, . , ( ) _ - and space. Negative and
		/// decimal numbers therefore pass, but quoted text does not.
		/// </summary>
		static private string validString = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789.,()_- ";
		
		private string assemblySuffix="";	
		private bool onlyCommand;
		private string[] namespaceNames;	
		private System.Reflection.Assembly callingAssembly;
		private Dictionary<string,Type> typesByName = new Dictionary<string, Type>();
		private Dictionary<string,Type> typesByAttribute = new Dictionary<string, Type>();
	}
	
	[AttributeUsage(AttributeTargets.Class|AttributeTargets.Struct)]
	public class ConsoleCommand : System.Attribute
	{
		public string[] Names
		{
			get
			{
				return names;
			}
		}

		/// <summary>
		/// No aliases, so the type is reachable only by its class name.
		/// </summary>
		public ConsoleCommand()
		{
			names = new string[0];
		}
		
		/// <summary>
		/// Example: "hp, health," gives the aliases hp and health.
		/// </summary>
		public ConsoleCommand( string name )
		{
			string[] namepairs = name.Split(new char[]{','});
			List<string> validPairs = new List<string>();
			foreach(var pair in namepairs)
			{
				string trimedName = pair.Trim();
				if(trimedName.Length>0)
					validPairs.Add(trimedName);
			}
			names = validPairs.ToArray();
		}		
		
		private string[] names;
	}
	
	/// <summary>
	/// GetHelpStrings reads this from the resolved method itself without inheritance;
	/// AttributeUsage allows one per method.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class CommandHelpString : System.Attribute
	{
		public string HelpString
		{
			get
			{
				return helpString;
			}
		}

		public CommandHelpString( string helpString)
		{
			this.helpString = helpString;
		}
		
		private string helpString;
	}
}
