/*
 * Attribute for method parameters that holds a default value and a description; the description is
 * empty when omitted.
 */
using System;

namespace EFT.Console.Core
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class ConsoleArgumentAttribute : Attribute
    {
        public object DefaultValue { get; }

        public string Description { get; }

        public ConsoleArgumentAttribute(object defaultValue, string description = "")
        {
            DefaultValue = defaultValue;
            Description = description;
        }
    }
}
