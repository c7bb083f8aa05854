/*
 * Autocomplete entry whose equality and hash use only Result, so entries with the same Result but
 * a different Title or Description count as equal.
 */
using System;

namespace EFT.Console.Core
{
    public struct AutoCompleteItem
    {
        public string Description;

        public string Title;

        public string Result;

        public override int GetHashCode() => Result.GetHashCode();

        public override bool Equals(object obj) => obj is AutoCompleteItem other && Equals(other);

        private bool Equals(AutoCompleteItem other) => Result == other.Result;
    }
}
