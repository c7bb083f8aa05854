/*
 * Commands the tests register, and Frames, which plays the engine's part: work posted to it runs
 * only when a frame is pumped, and each frame advances Time.frameCount and Time.unscaledTime.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EFT.Console.Core.Tests
{
    /// <summary>
    /// Frames installs itself as the current context on construction and restores the previous one
    /// on Dispose.
    /// </summary>
    public sealed class Frames : SynchronizationContext, IDisposable
    {
        /// <summary>
        /// Post can come from other threads, as the Task.Run test shows, so every access to the
        /// queue is locked.
        /// </summary>
        private readonly Queue<(SendOrPostCallback, object)> _posted = new();
        private readonly SynchronizationContext _previous = Current;

        public Frames() => SetSynchronizationContext(this);

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (_posted) _posted.Enqueue((d, state));
        }

        public void Run(int count = 1)
        {
            for (var i = 0; i < count; i++)
            {
                // Each frame advances by 0.02 before its work runs, so callbacks see the new frame
                // number.
                Time.frameCount++;
                Time.unscaledTime += 0.02f;
                (SendOrPostCallback, object)[] work;
                lock (_posted)
                {
                    // Takes a snapshot and clears the queue, so work posted while running waits
                    // for the next frame. This gives Run(2) its two steps.
                    work = _posted.ToArray();
                    _posted.Clear();
                }

                foreach (var (d, state) in work) d(state);
            }
        }

        public void Dispose() => SetSynchronizationContext(_previous);
    }

    public enum Shade
    {
        Light,
        Dark,
    }

    [ConsoleCommand("game.speed", "", null, "Game speed", "gs")]
    public class SpeedCommand : PropertySetterCommand<float>
    {
        /// <summary>
        /// Public and static, so tests read the value directly after running commands.
        /// </summary>
        public static float Value = 1f;

        public SpeedCommand()
        {
        }

        public SpeedCommand(float value) : base(value)
        {
        }

        protected override void Set(float v) => Value = v;

        protected override float Get() => Value;
    }

    [ConsoleCommand("wait", "slow")]
    public class WaitCommand : AsyncCommand
    {
        public static TaskCompletionSource Gate = new();

        public override object[] ArgumentsValue => Array.Empty<object>();

        /// <summary>
        /// The command completes only when a test sets Gate's result, keeping the slow context busy
        /// until then.
        /// </summary>
        public override Task Execute() => Gate.Task;
    }

    [ConsoleCommand("mark", "slow")]
    public class MarkCommand : SyncCommand
    {
        /// <summary>
        /// A shared list of run order, also written by AfterCommand and GroupCommands.Note.
        /// </summary>
        public static readonly List<string> Log = new();
        private readonly string _tag;

        public MarkCommand(string tag) => _tag = tag;

        public override object[] ArgumentsValue => new object[] { _tag };

        public override void Execute() => Log.Add(_tag);
    }

    /// <summary>
    /// Runs in "fast" but orders itself behind "slow", as the execution order test shows.
    /// </summary>
    [ConsoleCommand("after", "fast", "slow")]
    public class AfterCommand : SyncCommand
    {
        public override object[] ArgumentsValue => Array.Empty<object>();

        public override void Execute() => MarkCommand.Log.Add("after");
    }

    [ConsoleGroup("grp")]
    public class GroupCommands
    {
        public static int Sum;

        [ConsoleCommand("add", description: "Adds two numbers")]
        public static void Add([ConsoleArgument(5, "left side")] int a, int b) => Sum = a + b;

        [ConsoleCommand("fail")]
        public static Task Fail() => Task.FromException(new InvalidOperationException("boom"));

        [ConsoleCommand("note", "slow")]
        public static void Note(string tag) => MarkCommand.Log.Add(tag);

        /// <summary>
        /// Has no ConsoleCommand attribute, so parsing "grp.NotACommand" fails.
        /// </summary>
        public static void NotACommand()
        {
        }
    }
}
