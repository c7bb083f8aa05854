/*
 * Marks a class, struct or method as a console command and holds its name, description, aliases
 * and two execution-context strings.
 */
using System;
using JetBrains.Annotations;

namespace EFT.Console.Core
{
    [MeansImplicitUse]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method)]
    public sealed class ConsoleCommandAttribute : Attribute
    {
        public string Name { get; }

        public string Description { get; }

        public string AwaitExecutionContext { get; }

        public string ExecutionContext { get; }

        public string[] Aliases { get; }

        /// <summary>
        /// With no aliases given, Aliases is an empty array. awaitExecutionContext defaults to
        /// null, while executionContext and description default to empty strings. Aliases come last
        /// as params, so callers list them after any optional arguments.
        /// </summary>
        public ConsoleCommandAttribute(
            string name,
            string executionContext = "",
            string awaitExecutionContext = null,
            string description = "",
            params string[] aliases)
        {
            Name = name;
            Description = description;
            ExecutionContext = executionContext;
            AwaitExecutionContext = awaitExecutionContext;
            Aliases = aliases;
        }
    }
}
