/*
 * Base node of the command tree. Each node has a list of names, a description, and a parent link
 * that is null at the top. GetParents walks that link upward, and GetFullName joins the base names
 * from the top down. FindConstructor lets each subclass resolve the remaining input words.
 */
using System.Collections.Generic;
using System.Linq;

namespace EFT.Console.Core
{
    public abstract class CommandItemBase
    {
        public string[] Names { get; }

        public string Description { get; }

        public CommandItemBase Parent { get; }

        /// <summary>
        /// The first entry of Names is the primary name, so Names needs at least one entry.
        /// </summary>
        public string BaseName => Names[0];

        protected CommandItemBase(CommandItemBase parent, string[] names, string description)
        {
            Parent = parent;
            Names = names;
            Description = description;
        }

        /// <summary>
        /// Yields this node first when includeSelf is set, then each ancestor from nearest to
        /// farthest, ending at the node whose Parent is null.
        /// </summary>
        public IEnumerable<CommandItemBase> GetParents(bool includeSelf)
        {
            if (includeSelf)
            {
                yield return this;
            }

            if (Parent == null)
            {
                yield break;
            }

            foreach (var parent in Parent.GetParents(true))
            {
                yield return parent;
            }
        }

        public string GetFullName()
        {
            var names = new List<string>();
            foreach (var parent in GetParents(true))
            {
                // Nodes whose base name is null or empty add nothing to the full name.
                if (!string.IsNullOrEmpty(parent.BaseName))
                {
                    names.Add(parent.BaseName);
                }
            }

            // Parents come nearest first, so reversing puts the top first: command "b" in group
            // "a" gives "a", then "b", joined by the separator.
            names.Reverse();
            return string.Join(ConsoleSerializer.COMMAND_NAME_SEPARATOR.ToString(), names);
        }

        public bool ContainsNameVariant(string variant)
        {
            foreach (var name in Names)
            {
                // Comparison is ordinal and ignores case, so "Help" matches the name "help".
                if (string.Equals(name, variant, System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        public abstract ConstructorFindResult FindConstructor(IEnumerable<string> arguments);
    }
}
