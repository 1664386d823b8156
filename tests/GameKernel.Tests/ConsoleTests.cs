/*
 * Exercises GameConsole's Execute and GetHelpStrings against the command classes declared here.
 * Those classes store their arguments in static fields so each test can read back what a command
 * line did. The expected replies pin down how lines are matched to types and methods, how
 * arguments are converted, and how errors and help are answered.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace GameKernel.Tests
{
    /// <summary>
    /// The test expects either comma-separated name, or the class name, in any letter case, to
    /// reach this class.
    /// </summary>
    [ConsoleCommand( "shop, store" )]
    public class ShopCommands
    {
        public static int lastCount;
        public static string lastName;

        [CommandHelpString( "buys count items of a name" )]
        public static void Buy( int count, string name )
        {
            lastCount = count;
            lastName = name;
        }

        public static void Close()
        {
            throw new InvalidOperationException( "shop is closed" );
        }
    }

    /// <summary>
    /// Has no ConsoleCommand attribute, so only a console built with false as its second argument
    /// finds it.
    /// </summary>
    public class PlainCommands
    {
        public static bool ran;

        public static void Run()
        {
            ran = true;
        }
    }

    public class ConsoleTests
    {
        [Fact]
        public void ExecuteRunsStaticMethodWithConvertedArguments()
        {
            GameConsole console = new GameConsole( "GameKernel.Tests", true );
            Assert.Equal( "success", console.Execute( "shop.buy(3,sword)" ) );
            Assert.Equal( 3, ShopCommands.lastCount );
            Assert.Equal( "sword", ShopCommands.lastName );
            Assert.Equal( "success", console.Execute( "Store.BUY( 4,shield)" ) );
            Assert.Equal( 4, ShopCommands.lastCount );
            Assert.Equal( "success", console.Execute( "shopcommands.buy(5,bow)" ) );
            Assert.Equal( 5, ShopCommands.lastCount );

            // Without the attribute requirement a type is found through the namespace list.
            Assert.Contains( "invalid type name", console.Execute( "plaincommands.run()" ) );
            // The blank first entry in the comma-separated namespace list does not stop
            // GameKernel.Tests from being searched.
            Assert.Equal( "success", new GameConsole( " ,GameKernel.Tests", false ).Execute( "plaincommands.run()" ) );
            Assert.True( PlainCommands.ran );
        }

        [Fact]
        public void ExecuteRepliesWithErrors()
        {
            GameConsole console = new GameConsole( "", true );
            // Quoted arguments and nested parentheses are error 1; a line that stops before its
            // closing parenthesis, or before a method, is error 2.
            Assert.Equal( "syntax error(1) : cannot parse command line", console.Execute( "shop.buy(1,\"x\")" ) );
            Assert.Equal( "syntax error(1) : cannot parse command line", console.Execute( "shop.buy((1)" ) );
            Assert.Equal( "syntax error(2) : command line is not complete", console.Execute( "shop.buy(1" ) );
            Assert.Equal( "syntax error(2) : command line is not complete", console.Execute( "shop" ) );
            Assert.Contains( "invalid type name", console.Execute( "nothing.buy()" ) );
            Assert.Contains( "invalid method name", console.Execute( "shop.sell()" ) );
            Assert.Contains( "shop is closed", console.Execute( "shop.close()" ) );
            // The argument x fails conversion to the first parameter's Int32 type.
            Assert.Contains( "converting x into Int32 FAILED", console.Execute( "shop.buy(x,y)" ) );
        }

        [Fact]
        public void HelpListsTypesMethodsAndParameters()
        {
            GameConsole console = new GameConsole( "", true );
            Assert.Equal( new List<string> { "ShopCommands", "shop" }, console.GetHelpStrings( "sho" ) );
            // The typed method text need not start the name: u finds Buy.
            Assert.Equal( new List<string> { "store.Buy" }, console.GetHelpStrings( "store.u" ) );
            Assert.Equal( new List<string> { "shop.Buy", "shop.Close" }, console.GetHelpStrings( "shop." ) );
            // An open parenthesis asks for the signature, written with the alias and method name
            // as typed, followed by the help string.
            Assert.Equal( new List<string> { "shop.buy( Int32 count, String name )", "buys count items of a name" }, console.GetHelpStrings( "shop.buy(" ) );
            Assert.Equal( new List<string> { "shop.close()" }, console.GetHelpStrings( "shop.close()" ) );
            // A quote anywhere in the text yields no help lines.
            Assert.Empty( console.GetHelpStrings( "shop.b\"" ) );
        }
    }
}
