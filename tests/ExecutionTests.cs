/*
 * Running commands through execution contexts, with Frames pumped as the engine would.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

namespace EFT.Console.Core.Tests
{
    public class ExecutionTests
    {
        private readonly ConsoleProcessor _processor = new();

        private IConsoleCommand ParseOne(string input) => _processor.Parse(input).Single().command;

        [Fact]
        public void ExecuteRaisesEventsWithTheContextAndReportsFailures()
        {
            // Installs Frames as the current context until disposal, so posted work runs only
            // inside frames.Run.
            using var frames = new Frames();
            _processor.RegisterCommand<SpeedCommand>();
            _processor.RegisterCommandGroup<GroupCommands>();
            var log = new List<string>();
            _processor.OnSchedule += (c, cmd) => log.Add("schedule " + c.Name + ":" + _processor.PrintCommand(cmd));
            _processor.OnExecuteStart += (c, cmd) => log.Add("start " + c.Name + ":" + _processor.PrintCommand(cmd));
            _processor.OnExecuteSuccess += (c, cmd) => log.Add("ok " + c.Name + ":" + _processor.PrintCommand(cmd));
            _processor.OnExecuteFailed += (c, cmd, e) => log.Add("failed " + c.Name + ":" + _processor.PrintCommand(cmd));
            Exception reported = null;

            // Commands without a context run in the context named by the empty string, as the log
            // entries ":" show.
            _processor.Execute(ParseOne("game.speed 3"));
            // The completion callback receives the failure. The assertion below expects it wrapped
            // in an AggregateException.
            _processor.Execute(ParseOne("grp.fail"), e => reported = e);
            frames.Run();

            Assert.Equal(3f, SpeedCommand.Value);
            // Each command is scheduled, started and then finished before the next is scheduled,
            // and failures raise OnExecuteFailed instead of OnExecuteSuccess.
            Assert.Equal(new[]
            {
                "schedule :game.speed 3.0000", "start :game.speed 3.0000", "ok :game.speed 3.0000",
                "schedule :grp.fail", "start :grp.fail", "failed :grp.fail",
            }, log);
            Assert.Equal("boom", Assert.IsType<AggregateException>(reported).InnerException?.Message);
        }

        [Fact]
        public void ExecuteAsyncCompletesOnSuccessAndFaultsOnFailure()
        {
            using var frames = new Frames();
            _processor.RegisterCommandGroup<GroupCommands>();
            var ok = _processor.ExecuteAsync(ParseOne("grp.add 1 1"));
            var failed = _processor.ExecuteAsync(ParseOne("grp.fail"));
            // Two frames are given for both tasks to settle.
            frames.Run(2);
            Assert.True(ok.IsCompletedSuccessfully);
            Assert.Equal("boom", failed.Exception?.GetBaseException().Message);
        }

        [Fact]
        public void ContextsRunOneCommandAtATimeInQueueOrder()
        {
            using var frames = new Frames();
            _processor.RegisterCommand<WaitCommand>();
            _processor.RegisterCommand<MarkCommand>();
            _processor.RegisterCommand<AfterCommand>();
            _processor.RegisterCommandGroup<GroupCommands>();
            // Gate and Log are static and shared across tests, so each test resets them. The
            // assembly attribute in TestCommands keeps tests from running in parallel.
            WaitCommand.Gate = new TaskCompletionSource();
            MarkCommand.Log.Clear();

            // WaitCommand holds the "slow" context until the gate opens. Everything queued on slow
            // after it must wait.
            _processor.Execute(new WaitCommand());
            _processor.Execute(new AfterCommand());
            _processor.Execute(ParseOne("mark a"));
            _processor.Execute(ParseOne("grp.note e"));
            _processor.Schedule(ERegisterMode.ScheduleAtStart, new[] { ParseOne("mark c"), ParseOne("mark d") });
            // After the first Run, only "b" has run, so ExecuteImmediately did not wait behind the
            // busy slow queue.
            _processor.ExecuteImmediately(new[] { ParseOne("mark b") });
            // Removing a busy context does not take effect: "slow" is still present and busy, and
            // a context named temp_..._slow appears.
            _processor.RemoveExecutionContext("slow");
            frames.Run();
            Assert.Equal(new[] { "b" }, MarkCommand.Log);
            Assert.Contains(_processor.ExecutionContexts, c => c.Name == "slow" && c.IsBusy);
            Assert.Contains(_processor.ExecutionContexts, c => c.Name.StartsWith("temp_") && c.Name.EndsWith("_slow"));

            WaitCommand.Gate.SetResult();
            frames.Run();
            // "c" and "d", scheduled at the start, run ahead of "a" and "e" queued earlier.
            // "after" in the fast context runs once wait ends, before "a" and "e" queued after it.
            Assert.Equal(new[] { "b", "c", "d", "after", "a", "e" }, MarkCommand.Log);
            // Once slow is idle, the removal succeeds.
            _processor.RemoveExecutionContext("slow");
            Assert.DoesNotContain(_processor.ExecutionContexts, c => c.Name == "slow");
        }

        [Fact]
        public void ACommandQueuedOnCompletionWaitsForTheOnesAlreadyQueued()
        {
            using var frames = new Frames();
            _processor.RegisterCommand<WaitCommand>();
            _processor.RegisterCommand<MarkCommand>();
            WaitCommand.Gate = new TaskCompletionSource();
            MarkCommand.Log.Clear();
            // The completion callback queues "mark z" behind the second wait. One gate releases
            // both waits, but "z" still needs a second frame.
            _processor.Execute(new WaitCommand(), _ => _processor.Execute(ParseOne("mark z")));
            _processor.Execute(new WaitCommand());
            WaitCommand.Gate.SetResult();
            frames.Run();
            Assert.Empty(MarkCommand.Log);
            frames.Run();
            Assert.Equal(new[] { "z" }, MarkCommand.Log);
        }

        [Fact]
        public void AsyncCommandReportsOnTheContextItStartedOn()
        {
            using var frames = new Frames();
            _processor.RegisterCommand<WaitCommand>();
            WaitCommand.Gate = new TaskCompletionSource();
            int? thread = null;
            _processor.Execute(new WaitCommand(), _ => thread = Environment.CurrentManagedThreadId);
            // The gate is opened from a pool thread. The callback still does not run until the
            // frame pump, and then it runs on the test thread.
            Task.Run(() => WaitCommand.Gate.SetResult()).Wait();
            Assert.Null(thread);
            frames.Run();
            Assert.Equal(Environment.CurrentManagedThreadId, thread);
        }

        [Fact]
        public void CommandsBeyondTheFrameLimitWaitForTheNextFrame()
        {
            using var frames = new Frames();
            var frameOfEach = new List<int>();
            _processor.RegisterCommand("tick", () => frameOfEach.Add(Time.frameCount));
            var first = Time.frameCount;
            // Of 30 commands, only 20 or 21 run during Schedule itself. The rest run in the next
            // frame, and then every context is idle.
            _processor.Schedule(ERegisterMode.ScheduleAtEnd, Enumerable.Repeat(ParseOne("tick"), 30));
            Assert.InRange(frameOfEach.Count, 20, 21);
            frames.Run();
            Assert.Equal(30, frameOfEach.Count);
            Assert.Equal(first + 1, frameOfEach.Last());
            Assert.All(_processor.ExecutionContexts, c => Assert.False(c.IsBusy));
        }

        [Fact]
        public void PropertySetterSetsWithAValueAndLogsWithout()
        {
            _processor.RegisterCommand<SpeedCommand>();
            var output = new System.IO.StringWriter();
            var previous = System.Console.Out;
            System.Console.SetOut(output);
            try
            {
                _processor.Execute(ParseOne("game.speed 4"));
                // Without an argument the command prints the current value. Only that "4" reaches
                // the captured output, since Set writes nothing.
                _processor.Execute(ParseOne("game.speed"));
            }
            finally
            {
                System.Console.SetOut(previous);
            }

            Assert.Equal(4f, SpeedCommand.Value);
            Assert.Equal("4", output.ToString().Trim());
        }
    }
}
