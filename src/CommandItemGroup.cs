/*
 * Inner node of the command tree that resolves input one word at a time. It takes the first word
 * and finds a child with a matching name, ignoring case. It then passes the remaining words to
 * that child, or stops with a not-found result pointing at itself.
 */
using System.Collections.Generic;
using System.Linq;

namespace EFT.Console.Core
{
    public sealed class CommandItemGroup : CommandItemBase
    {
        public readonly List<CommandItemBase> Children = new List<CommandItemBase>();

        public CommandItemGroup(CommandItemBase parent, string name)
            : base(parent, new string[] { name }, string.Empty)
        {
        }

        public override ConstructorFindResult FindConstructor(IEnumerable<string> arguments)
        {
            // The word list is read several times below, so it is turned into an array once,
            // reusing it when the caller already passed one.
            var argumentsArray = arguments as string[] ?? arguments.ToArray();
            
            // Empty input becomes an empty name, which matches only a child that has an empty
            // string among its names.
            var commandName = argumentsArray.FirstOrDefault() ?? "";
            var child = Children.FirstOrDefault(el => el.ContainsNameVariant(commandName));
            if (child == null)
            {
                return new ConstructorFindResult
                {
                    Item = this,
                    Arguments = argumentsArray,
                    Exception = new CommandSearchNotFound(commandName, Names[0])
                };
            }

            // The child sees only the words after its own name; a group repeats this step, and a
            // command checks how many words are left.
            return child.FindConstructor(argumentsArray.Skip(1));
        }
    }
}
