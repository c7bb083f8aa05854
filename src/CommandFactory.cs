/*
 * Pairs a command's argument list with the delegate that builds it. CommandItemInfo matches the
 * length of Arguments against the input. Documentation is the only writable member and starts
 * empty.
 */
namespace EFT.Console.Core
{
    public sealed class CommandFactory
    {

        public CommandArgument[] Arguments { get; }

        public ConsoleProcessor.AsyncCommandFactory Factory { get; }

        public string Documentation { get; set; }

        public CommandFactory(CommandArgument[] arguments, ConsoleProcessor.AsyncCommandFactory factory)
        {
            Arguments = arguments;
            Factory = factory;
            Documentation = string.Empty;
        }
    }
}
