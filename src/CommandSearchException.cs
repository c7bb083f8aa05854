/*
 * Exceptions for failed command lookups, all built on one base that keeps the searched name.
 */
using System;

namespace EFT.Console.Core
{
    public class CommandSearchException : Exception
    {
        public string Name { get; }

        public CommandSearchException(string name, string message)
            : base(message)
        {
            Name = name;
        }
    }

    public class CommandSearchNotFound : CommandSearchException
    {
        public string Group { get; }

        /// <summary>
        /// Name "foo" with group "" gives a message ending in "foo" and a null Group. With group
        /// "net", the message ends with: in "net".
        /// </summary>
        public CommandSearchNotFound(string name, string group)
            : base(name,
                "Can not find sub command/group with name \"" + name + "\"" +
                (string.IsNullOrEmpty(group) ? "" : $" in \"{group}\""))
        {
            Group = string.IsNullOrEmpty(group) ? null : group;
        }
    }

    public class CommandSearchArgumentsInvalid : CommandSearchException
    {
        public int ArgumentsCount { get; }

        /// <summary>
        /// The message and ArgumentsCount both hold the number of words the command received, not
        /// the number it expects.
        /// </summary>
        public CommandSearchArgumentsInvalid(string name, int argumentsCount)
            : base(name, $"Invalid arguments count \"{argumentsCount}\" for command \"{name}\"")
        {
            ArgumentsCount = argumentsCount;
        }
    }
}
