/*
 * Conversions between console text and values.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace EFT.Console.Core.Tests
{
    public class ConsoleSerializerTests
    {
        /// <summary>
        /// Each test gets its own serializer, so converters registered in one test do not leak into
        /// another.
        /// </summary>
        private readonly ConsoleSerializer _serializer = new();

        [Fact]
        public void SerializedValuesReadBackThroughTheTokenizer()
        {
            object[] values = { 1.5f, true, false, 42, (byte)7, "word", Shade.Dark, new Vector3(1, -2.5f, 3), new Vector2(0.25f, 4) };
            foreach (var value in values)
            {
                // Each serialized value must tokenize to a single token, so vectors and strings
                // stay in one piece, and that token must deserialize to an equal value.
                var token = _serializer.TokenSource(_serializer.Serialize(value)).Single();
                Assert.Equal(value, _serializer.Deserialize(token, value.GetType()));
            }

            // Wrapping in brackets keeps the comma-separated array as one token.
            var array = _serializer.TokenSource("[" + _serializer.Serialize(new[] { 1.5f, 2f }) + "]").Single();
            Assert.Equal(new[] { 1.5f, 2f }, _serializer.Deserialize<float[]>(array));
            // An enum also parses from its underlying number: 1 is Dark.
            Assert.Equal(Shade.Dark, _serializer.Deserialize<Shade>("1"));
        }

        [Fact]
        public void TokenSourceKeepsGroupsAndSplitsNamesButNotNumbers()
        {
            // The dot splits names but not "-1.5". Quotes and parentheses group text and are
            // removed, ';' stays as its own token, and '#' drops the rest.
            Assert.Equal(new[] { "spawn", "item", "a b", ";", "x", "-1.5", "1, 2" },
                _serializer.TokenSource("spawn.item \"a b\";x -1.5 (1, 2) # rest"));
        }

        [Fact]
        public void ConvertersAreAddedOnceAndFailuresAreReported()
        {
            _serializer.RegisterTypeConverter(typeof(TimeSpan), s => TimeSpan.FromSeconds(int.Parse(s)),
                v => ((TimeSpan)v).TotalSeconds.ToString());
            Assert.Equal(TimeSpan.FromSeconds(90), _serializer.Deserialize<TimeSpan>("90"));
            Assert.Equal("90", _serializer.Serialize(TimeSpan.FromSeconds(90)));
            // A second converter for a type that already has one, here int, is rejected.
            Assert.Throws<ArgumentException>(() => _serializer.RegisterTypeConverter(typeof(int), s => 0, v => ""));
            // A type with no converter fails with InvalidCastException.
            Assert.Throws<InvalidCastException>(() => _serializer.Deserialize<DateTime>("x"));
            // On failure TryDeserialize returns false and leaves the default value.
            Assert.False(_serializer.TryDeserialize<int>("x", out var n));
            Assert.Equal(0, n);
        }
    }
}
