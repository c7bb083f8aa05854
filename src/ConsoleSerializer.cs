/*
 * Converts between console text and typed values, and splits command lines into tokens.
 * TokenSource breaks a line into words, bracketed or quoted groups and ';' markers. Deserialize
 * turns a token into a value of the requested type through a per-type parser table; enums and
 * arrays are handled separately. Serialize goes the other way with matching formats, so floats and
 * bools it prints parse back. Both tables start with built-in entries, and RegisterTypeConverter
 * adds a parser and serializer pair for another type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EFT.Console.Core
{
    public class ConsoleSerializer
    {
        /// <summary>
        /// Outside brackets it ends the current token; inside brackets it stays part of the token.
        /// </summary>
        public static readonly char SEPARATOR = ' ';
        /// <summary>
        /// A token containing it is split into separate name parts unless the token looks like a
        /// number; see the check in TokenSource.
        /// </summary>
        public static readonly char COMMAND_NAME_SEPARATOR = '.';
        /// <summary>
        /// Outside brackets it ends the current token and is also emitted as a token of its own.
        /// </summary>
        public static readonly char COMMANDS_SEPARATOR = ';';
        /// <summary>
        /// The open and close sets are paired by index, so a group opened by '(' ends only at ')'
        /// and a quote is closed by another quote. Brackets don't nest.
        /// </summary>
        private static readonly char[] BRACKETS_OPEN_CHARS = { '"', '(', '[' };
        private static readonly char[] BRACKETS_CLOSE_CHARS = { '"', ')', ']' };
        private static readonly Type STRING_TYPE = typeof(string);

        /// <summary>
        /// Used for every type that has no entry in _serializers, such as int or string, and falls
        /// back to ToString.
        /// </summary>
        private readonly ConsoleProcessor.ArgumentSerializer _defaultSerializer = SerializeSimple;
        /// <summary>
        /// Keyed by exact element type. A missing entry makes Deserialize throw
        /// InvalidCastException.
        /// </summary>
        private readonly Dictionary<Type, ConsoleProcessor.ArgumentDeserializer> _deserializers;
        private readonly Dictionary<Type, ConsoleProcessor.ArgumentSerializer> _serializers;

        public ConsoleSerializer()
        {
            _deserializers = new Dictionary<Type, ConsoleProcessor.ArgumentDeserializer>
            {
                {typeof(byte), ParseByte},
                {typeof(int), ParseInt},
                {typeof(float), ParseFloat},
                {typeof(string), ParseString},
                {typeof(Vector2), ParseVector2},
                {typeof(Vector3), ParseVector3},
                {typeof(bool), ParseBool},
            };

            _serializers = new Dictionary<Type, ConsoleProcessor.ArgumentSerializer>
            {
                {typeof(float), SerializeFloat},
                {typeof(Vector2), SerializeVector2},
                {typeof(Vector3), SerializeVector3},
                {typeof(bool), SerializeBool},
            };
        }

        /// <summary>
        /// Refuses any type that already has a parser, including built-ins such as int or Vector3.
        /// Only the parser table is checked.
        /// </summary>
        public void RegisterTypeConverter(Type t, ConsoleProcessor.ArgumentDeserializer deserializer,
            ConsoleProcessor.ArgumentSerializer serializer)
        {
            if (_deserializers.ContainsKey(t))
                throw new ArgumentException(string.Format(
                    "Converter for type \"{0}\" already exists", t));

            _deserializers[t] = deserializer;
            _serializers[t] = serializer;
        }

        public string Serialize(object source)
        {
            var sourceType = source?.GetType() ?? typeof(object);
            ConsoleProcessor.ArgumentSerializer serializer = _defaultSerializer;

            // Arrays are serialized element by element, each by its own runtime type, and joined
            // with ", ". For example, new[] {1.5f, 2f} gives "1.5000, 2.0000", which ParseArray
            // reads back because it trims each part.
            if (sourceType.IsArray)
            {
                var elements = (source as System.Collections.IEnumerable ?? Array.Empty<object>())
                    .Cast<object>()
                    .Select(Serialize)
                    .ToArray();

                return string.Join(", ", elements);
            }

            // Lookup is by exact runtime type, so a derived type does not pick up a base type's
            // serializer.
            if (_serializers.TryGetValue(sourceType, out var s))
            {
                serializer = s;
            }

            return serializer(source);
        }

        public object Deserialize(string source, Type targetType)
        {
            // Enums are checked before the table, so they need no registered parser.
            if (targetType.IsEnum)
                return ParseEnum(source, targetType);

            var isArray = targetType.IsArray;
            // For arrays the element type's parser is used, so int[] looks up int.
            targetType = isArray ? targetType.GetElementType() ?? targetType : targetType;

            if (!_deserializers.TryGetValue(targetType, out var deserializer))
                throw new InvalidCastException(string.Format(
                    "Can not find parser for type \"{0}\"", targetType));

            return isArray ? ParseArray(source, targetType, deserializer) : deserializer(source);
        }

        public T Deserialize<T>(string source)
        {
            return (T)Deserialize(source, typeof(T));
        }

        /// <summary>
        /// Any failure, including an unknown type or badly formatted text, returns false with
        /// default(T).
        /// </summary>
        public bool TryDeserialize<T>(string source, out T result)
        {
            try
            {
                result = (T)Deserialize(source, typeof(T));
                return true;
            }
            catch (Exception)
            {
                result = default;
                return false;
            }
        }

        /// <summary>
        /// Tokenize input
        /// </summary>
        public string[] TokenSource(string source)
        {
            // Example: spawn.item "a b";x gives spawn, item, a b, ;, x. The dotted word is split,
            // the quoted part keeps its space, and ';' becomes its own token.
            var result = new List<string>();
            var buffer = new System.Text.StringBuilder();

            // Moves the buffer into result and returns true to continue. Bracketed text skips
            // post-processing and is added as is. Otherwise a token starting with '#' is dropped
            // and false is returned, which the space branch uses to stop scanning.
            bool AddBuffer(bool denyPostProcessing)
            {
                if (buffer.Length == 0)
                {
                    //empty buffer. skip section
                    return true;
                }

                var bufferData = buffer.ToString();
                buffer.Clear();
                if (denyPostProcessing)
                {
                    result.Add(bufferData);
                    return true;
                }

                //comment. do not process rest of data
                if (bufferData.StartsWith("#"))
                {
                    return false;
                }

                var point = bufferData.IndexOf(COMMAND_NAME_SEPARATOR);
                //if buffer contains some command names delimited by '.', we will split it and add separetly with spaces
                //but only if buffer not contains ONLY dots and digits... it seems that number contains separator and not available for split
                if (point > -1 && !IsDigitLike(bufferData.Remove(point, 1)))
                {
                    result.AddRange(bufferData.Split(COMMAND_NAME_SEPARATOR));
                }
                else
                {
                    result.Add(bufferData);
                }

                return true;
            }

            var isInsideBrackets = false;
            var bracketIndex = -1;
            foreach (var c in source)
            {
                if (!isInsideBrackets)
                {
                    // An opening bracket does not flush the buffer, so a(b) yields the single
                    // token ab. bracketIndex remembers which closer ends the group.
                    bracketIndex = Array.IndexOf(BRACKETS_OPEN_CHARS, c);
                    if (bracketIndex > -1)
                    {
                        isInsideBrackets = true;
                    }
                    else if (c == SEPARATOR)
                    {
                        if (AddBuffer(false)) continue;
                        break;
                    }
                    else if (c == COMMANDS_SEPARATOR)
                    {
                        // Flushes the pending word, then pushes ';' alone through AddBuffer so it
                        // becomes its own token.
                        AddBuffer(false);
                        buffer.Append(c);
                        AddBuffer(false);
                    }
                    else
                    {
                        buffer.Append(c);
                    }

                    continue;
                }

                if (c == BRACKETS_CLOSE_CHARS[bracketIndex])
                {
                    isInsideBrackets = false;
                    // An empty group such as "" adds nothing, because AddBuffer skips an empty
                    // buffer.
                    AddBuffer(true);
                    continue;
                }

                buffer.Append(c);
            }

            // Flushes the last word. Text of a bracket that was never closed also ends up here and
            // gets normal post-processing.
            AddBuffer(false);

            return result.ToArray();
        }

        /// <summary>
        /// Value types serialize their default instance: int gives "0", float "0.0000" and bool
        /// "f". Strings give an empty quoted pair, and any other type, such as an array, gives
        /// "[]".
        /// </summary>
        public string GetDefaultValueForType(Type t)
        {
            if (t.IsValueType)
            {
                return Serialize(Activator.CreateInstance(t));
            }

            if (t == STRING_TYPE)
            {
                return "\"\"";
            }

            return "[]";
        }
        /// <summary>
        /// Example: ("a.b", ["1", "2"]) gives "a.b 1 2". With no arguments, no trailing space is
        /// added.
        /// </summary>
        public static string FormatCommandInput(string commandFullName, IEnumerable<string> arguments)
        {
            var js = string.Join(SEPARATOR.ToString(), arguments);
            return commandFullName + (js.Length > 0 ? SEPARATOR.ToString() : "") + js;
        }

        private static string SerializeSimple(object source)
        {
            return source?.ToString() ?? "";
        }

        private static string SerializeFloat(object source)
        {
            // Always four decimals in invariant culture, so 1.5f becomes "1.5000".
            return ((float)source).ToString("0.0000", System.Globalization.CultureInfo.InvariantCulture);
        }

        private static string SerializeVector3(object source)
        {
            // The F2 format is handed to the vector's own formatting.
            return string.Format("{0:F2}", source);
        }

        private static string SerializeVector2(object source)
        {
            return string.Format("{0:F2}", source);
        }

        private static string SerializeBool(object source)
        {
            // These short forms are accepted by ParseBool.
            return (bool)source ? "t" : "f";
        }

        private static object ParseBool(string source)
        {
            // Never throws. Anything other than 1, true or t (case-insensitive) is false.
            return source == "1"
                   || string.Equals(source, "true", StringComparison.OrdinalIgnoreCase)
                   || string.Equals(source, "t", StringComparison.OrdinalIgnoreCase);
        }

        private static object ParseByte(string source)
        {
            // Uses the current culture and throws on text that is not a number or is out of range,
            // such as 256 for byte.
            return byte.Parse(source);
        }

        private static object ParseInt(string source)
        {
            return int.Parse(source);
        }

        private static object ParseFloat(string source)
        {
            return ParseFloatUniversal(source);
        }

        private static object ParseString(string source)
        {
            return source;
        }
        
        private static object ParseEnum(string source, Type target)
        {
            // All-digit text is taken as the underlying number, e.g. "2"; anything else is looked
            // up as a name, case-insensitively.
            if (source.All(char.IsDigit)) return Enum.ToObject(target, int.Parse(source));
            return Enum.Parse(target, source, true);
        }

        private static object ParseArray(string source, Type target, ConsoleProcessor.ArgumentDeserializer parser)
        {
            // Elements are split on commas and trimmed, so "1, 2,3" for int gives [1, 2, 3]. One
            // failing element fails the whole array.
            var data = source.Split(',').Select(s => s.Trim()).ToArray();
            var arr = Array.CreateInstance(target, data.Length);
            for (var i = 0; i < data.Length; i++)
            {
                arr.SetValue(parser(data[i]), i);
            }

            return arr;
        }

        private static object ParseVector3(string source)
        {
            // Needs at least three comma-separated parts; any parts beyond the third are ignored.
            var st = source.Split(',');
            return new Vector3(
                ParseFloatUniversal(st[0].Trim()),
                ParseFloatUniversal(st[1].Trim()),
                ParseFloatUniversal(st[2].Trim())
            );
        }

        private static object ParseVector2(string source)
        {
            // Needs at least two comma-separated parts; any parts beyond the second are ignored.
            var st = source.Split(',');
            return new Vector2(
                ParseFloatUniversal(st[0].Trim()),
                ParseFloatUniversal(st[1].Trim())
            );
        }

        /// <summary>
        /// A leading sign is allowed only when more characters follow, so "-" alone is false. An
        /// empty string is true, so a lone "." token stays whole.
        /// </summary>
        private static bool IsDigitLike(string s)
        {
            for (var i = 0; i < s.Length; i++)
            {
                var c = s[i];
                //skip plus and minus at first position, if string is numeric
                if (i == 0 && s.Length > 1)
                {
                    switch (c)
                    {
                        case '+':
                        case '-':
                            continue;
                    }
                }

                if (!char.IsDigit(c)) return false;
            }

            return true;
        }

        /// <summary>
        /// Invariant culture keeps '.' as the decimal point whatever the system locale.
        /// </summary>
        private static float ParseFloatUniversal(string f) => float.Parse(
                                                  f,
                                                  System.Globalization.CultureInfo.InvariantCulture
                                              .NumberFormat);
    }
}
