/*
 * Leaf node of the command tree: a command with its execution-context strings and its constructor
 * factories. Resolution picks the first factory whose argument count equals the number of
 * remaining words, so factories are told apart by count alone, never by argument types.
 */
using System.Collections.Generic;
using System.Linq;

namespace EFT.Console.Core
{
    public class CommandItemInfo : CommandItemBase
    {
        public CommandFactory[] Constructors { get; }

        public string ExecutionContext { get; }

        public string AwaitExecutionContext { get; }

        public CommandItemInfo(CommandItemBase parent, string[] names, string description, string executionContext,
            string awaitExecutionContext, CommandFactory[] constructors) : base(parent, names, description)
        {
            Constructors = constructors;
            ExecutionContext = executionContext;
            AwaitExecutionContext = awaitExecutionContext;
        }

        public override ConstructorFindResult FindConstructor(IEnumerable<string> arguments)
        {
            // The words are counted here and also returned in the result, so they are read into an
            // array once.
            var argumentList = arguments.ToArray();

            // If two factories have the same argument count, only the earlier one can ever be
            // chosen. For example, two words left after the name select the first factory that
            // declares two arguments.
            var factory = Constructors.FirstOrDefault(el => el.Arguments.Length == argumentList.Length);
            if (factory == null)
            {
                // A failed match still returns this item and the words, so the caller can report
                // which command failed and with how many arguments.
                return new ConstructorFindResult
                {
                    Item = this,
                    Arguments = argumentList,
                    Exception = new CommandSearchArgumentsInvalid(Names[0], argumentList.Length)
                };
            }

            // Success sets Factory and no Exception.
            return new ConstructorFindResult
            {
                Item = this,
                Factory = factory,
                Arguments = argumentList
            };
        }
    }
}
