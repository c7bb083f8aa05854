/*
 * Registration, parsing, auto-completion and printing through ConsoleProcessor.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace EFT.Console.Core.Tests
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test starts with an empty processor.
    /// </summary>
    public class ConsoleProcessorTests
    {
        private readonly ConsoleProcessor _processor = new();

        /// <summary>
        /// Single throws unless the input yields exactly one command result.
        /// </summary>
        private IConsoleCommand ParseOne(string input) => _processor.Parse(input).Single().command;

        private Exception ParseError(string input) => _processor.Parse(input).Single().argumentsConstructorInfo.Exception;

        [Fact]
        public void ClassCommandIsFoundByNameAndAliasUntilUnregistered()
        {
            // RegisterCommand returns a delegate that removes the registration again.
            var unregister = _processor.RegisterCommand<SpeedCommand>();
            Assert.Equal(new object[] { 2.5f }, Assert.IsType<SpeedCommand>(ParseOne("game.speed 2.5")).ArgumentsValue);
            // The alias under its group is found regardless of case. Without an argument the
            // parameterless constructor is used, so no values are recorded.
            Assert.Empty(Assert.IsType<SpeedCommand>(ParseOne("GAME.gs")).ArgumentsValue);
            unregister();
            Assert.IsType<CommandSearchNotFound>(ParseError("game.speed 2.5"));
        }

        [Fact]
        public void GroupMethodsRunUnderTheGroupNameUntilUnregistered()
        {
            var unregister = _processor.RegisterCommandGroup<GroupCommands>();
            _processor.Execute(ParseOne("grp.add 2 3"));
            Assert.Equal(5, GroupCommands.Sum);
            // A group method returning Task becomes an async reflection command.
            Assert.IsType<AsyncReflectionMethodCommand>(ParseOne("grp.fail"));
            // Methods without ConsoleCommand are not registered.
            Assert.IsType<CommandSearchNotFound>(ParseError("grp.NotACommand"));
            unregister();
            Assert.IsType<CommandSearchNotFound>(ParseError("grp.add 2 3"));
        }

        [Fact]
        public void DelegateCommandReceivesParsedArguments()
        {
            (int[], Shade, Vector3) got = default;
            _processor.RegisterCommand<int[], Shade, Vector3>("draw.line", (a, s, v) => got = (a, s, v));
            // This exercises the array form "1,2", a lower-case enum name, and a parenthesized
            // vector with a negative component.
            _processor.Execute(ParseOne("draw.line 1,2 dark (1.5, -2, 3)"));
            Assert.Equal(new[] { 1, 2 }, got.Item1);
            Assert.Equal(Shade.Dark, got.Item2);
            Assert.Equal(new Vector3(1.5f, -2f, 3f), got.Item3);
        }

        [Fact]
        public void ParseGivesOneResultPerCommandAndReportsEachFailure()
        {
            _processor.RegisterCommand<SpeedCommand>();
            // Empty segments between semicolons are skipped. Of the eight pieces, five are
            // non-empty, which gives five results.
            var results = _processor.Parse(";game.speed 1;;game.speed 2; nope; game.speed 1 2; game.speed x;");
            Assert.Equal(5, results.Length);
            Assert.Equal(new object[] { 1f }, results[0].command.ArgumentsValue);
            Assert.Equal(new object[] { 2f }, results[1].command.ArgumentsValue);
            Assert.Equal("nope", Assert.IsType<CommandSearchNotFound>(results[2].argumentsConstructorInfo.Exception).Name);
            // Passing two values to a one-argument command is reported with the count it was
            // given.
            Assert.Equal(2, Assert.IsType<CommandSearchArgumentsInvalid>(results[3].argumentsConstructorInfo.Exception).ArgumentsCount);
            Assert.Null(results[4].command);
            // A value that fails to convert yields a FormatException and no command.
            Assert.IsType<FormatException>(results[4].argumentsConstructorInfo.Exception);
            // '#' discards the rest of the line, including text after ';', which leaves one no-op
            // command.
            Assert.IsType<NoopCommand>(ParseOne("# game.speed 1; game.speed 2"));
        }

        [Fact]
        public void AutoCompleteOffersGroupsByPrefixAndEveryOverloadOfACommand()
        {
            _processor.RegisterCommand<SpeedCommand>();
            _processor.RegisterCommandGroup<GroupCommands>();
            _processor.RegisterCommand<Shade>("draw.shade", _ => { });

            // Input made only of separators produces no tips.
            Assert.Empty(_processor.CalculateAutoCompleteVariants(" ; "));
            // Only the last segment after ';' is completed. "g" matches both the "game." and
            // "grp." groups but not "draw.".
            var groups = _processor.CalculateAutoCompleteVariants("grp.add 1 2; g");
            Assert.Equal(new[] { "game.", "grp." }, groups.Select(t => t.Result).OrderBy(r => r));
            // The second argument caps the number of tips, here at one of the two group matches.
            Assert.Single(_processor.CalculateAutoCompleteVariants("g", 1));

            var speed = _processor.CalculateAutoCompleteVariants("game.sp");
            // One tip per constructor: the empty form and the one taking a Single. The value form
            // fills in a default formatted with four decimals.
            Assert.Equal(new[] { "game.speed", "game.speed value[Single]" }, speed.Select(t => t.Title).OrderBy(r => r));
            Assert.Contains(speed, t => t.Result == "game.speed 0.0000");

            var add = Assert.Single(_processor.CalculateAutoCompleteVariants("grp.add"));
            // Parameter a takes its ConsoleArgument default of 5. Parameter b has no default and
            // gets 0.
            Assert.Equal("grp.add 5 0", add.Result);
            Assert.Contains("Adds two numbers", add.Description);
            Assert.Contains("Def: <b>5</b>", add.Description);
            Assert.Contains("left side", add.Description);
            // An enum argument's description lists its members.
            Assert.Contains("- Dark", Assert.Single(_processor.CalculateAutoCompleteVariants("draw.shade")).Description);
        }

        [Fact]
        public void PrintedCommandsParseBackToTheSameArguments()
        {
            _processor.RegisterCommand<SpeedCommand>();
            _processor.RegisterCommandGroup<GroupCommands>();
            foreach (var input in new[] { "game.speed 2.5", "grp.add 1 2" })
            {
                var command = ParseOne(input);
                // Printing and re-parsing must keep the argument values for both a class command
                // and a group method.
                Assert.Equal(command.ArgumentsValue, ParseOne(_processor.PrintCommand(command)).ArgumentsValue);
            }

            // Floats print with four decimals, as in "2.5000".
            Assert.Equal("game.speed 2.5000", _processor.PrintCommand(new SpeedCommand(2.5f)));
            Assert.Equal("grp.add [1] [2]", _processor.PrintCommand(ParseOne("grp.add 1 2")));
            Assert.Equal("", _processor.PrintCommand(new NoopCommand()));
            // Printing a command whose type is not registered throws ArgumentException. Once it is
            // registered, a null argument prints as the bare name.
            Assert.Throws<ArgumentException>(() => _processor.PrintCommand(new MarkCommand("x")));
            _processor.RegisterCommand<MarkCommand>();
            Assert.Equal("mark", _processor.PrintCommand(new MarkCommand(null)));
        }
    }
}
