/*
 * Attribute naming a console command group on a class or struct; the name is fixed once set.
 */
using System;

namespace EFT.Console.Core
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class ConsoleGroupAttribute : Attribute
    {
        public string Name { get; }

        public ConsoleGroupAttribute(string name)
        {
            Name = name;
        }
    }
}
