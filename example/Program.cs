using System;
using System.IO;
using GameKernel;

namespace Example
{
	public class Item : IRecord
	{
		public int Index;
		public string Name;
		public int Price;
	}

	[ConsoleCommand("item")]
	public class ItemCommands
	{
		[CommandHelpString("prints the item with this index")]
		public static void Show( int index )
		{
			Item item = GameDatabase.FindRecord("items",index) as Item;
			if(item==null)
			{
				Console.WriteLine("no item has index {0}",index);
				return;
			}
			
			Console.WriteLine("{0}: {1}, price {2}",item.Index,item.Name,item.Price);
		}
	}
	
	/// <summary>
	/// Loads items.xml into the table "items", then reads console lines from standard input: a
	/// line ending in '?' prints the help for the text before it, any other line is executed.
	/// </summary>
	public static class Program
	{
		public static void Main()
		{
			byte[] buffer = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory,"items.xml"));
			if(!GameDatabase.LoadSimpleXml("items","Item",typeof(Item),buffer))
				Console.WriteLine("items.xml did not load");
			
			GameConsole console = new GameConsole("Example",true);
			string line;
			while((line = Console.ReadLine()) != null)
			{
				if(line.EndsWith("?"))
				{
					foreach(string help in console.GetHelpStrings(line.Substring(0,line.Length-1)))
						Console.WriteLine(help);
				}
				else
				{
					Console.WriteLine(console.Execute(line));
				}
			}
		}
	}
}
