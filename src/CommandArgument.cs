/*
 * Describes one command argument: its name, description, default value as a string and Type, all
 * fixed once set by the constructor.
 */
using System;

namespace EFT.Console.Core
{
    public sealed class CommandArgument
    {
        public string Name { get; }

        public string Description { get; }

        public string DefaultValue { get; }

        public Type Type { get; }

        public CommandArgument(string name, string description, string defaultValue, Type type)
        {
            Name = name;
            Description = description;
            DefaultValue = defaultValue;
            Type = type;
        }
    }
}
