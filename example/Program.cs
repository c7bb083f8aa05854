/*
 * Drives the console library the way a game does. The main thread plays the engine's part: it
 * gets a synchronization context that the frame loop pumps once per frame, advancing Time.frameCount
 * and Time.unscaledTime. Lines read from standard input are handed over to that loop: a line
 * starting with '?' prints auto-complete tips for the rest, any other line is parsed and its
 * commands are scheduled. When input ends, frames run until every execution context is idle.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EFT.Console.Core;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// A synchronization context that never runs posted work on its own: callbacks wait in a queue
    /// until the main loop calls RunFrame. This lets awaited continuations of commands land on the
    /// main thread one frame at a time.
    /// </summary>
    public sealed class FrameLoop : SynchronizationContext
    {
        /// <summary>
        /// A concurrent queue, because continuations after an await such as Task.Delay can be
        /// posted from thread-pool threads while the main thread is dequeuing.
        /// </summary>
        private readonly ConcurrentQueue<(SendOrPostCallback, object)> _posted = new();

        public override void Post(SendOrPostCallback d, object state) => _posted.Enqueue((d, state));

        /// <summary>
        /// Runs what was posted before this frame began; work posted meanwhile waits for the next.
        /// </summary>
        public void RunFrame()
        {
            // The frame number and clock advance before any queued work runs, so callbacks in this
            // pass see the new frame; 1/60 matches the roughly 16 ms sleep in Main.
            Time.frameCount++;
            Time.unscaledTime += 1f / 60;
            // The count is read once. With 3 items queued, at most 3 dequeues happen even if the
            // first callback enqueues a fourth. TryDequeue also ends the loop early if the queue
            // runs dry.
            for (var count = _posted.Count; count > 0 && _posted.TryDequeue(out var work); count--)
            {
                work.Item1(work.Item2);
            }
        }
    }

    public enum Weather
    {
        Clear,
        Rain,
        Fog,
    }

    /// <summary>
    /// The alias "gs" is matched under the "game" group, as the test SpeedCommand with the same
    /// attribute shape shows: "GAME.gs" parses to it.
    /// </summary>
    [ConsoleCommand("game.speed", "", null, "Game speed multiplier", "gs")]
    public class GameSpeedCommand : PropertySetterCommand<float>
    {
        /// <summary>
        /// The value is static, so every instance reads and writes the same value. A parsed
        /// instance only carries the argument and applies it through Set.
        /// </summary>
        private static float _speed = 1f;

        /// <summary>
        /// Used when no argument is given. The setter tests show that such a command prints the
        /// current value instead of setting it.
        /// </summary>
        public GameSpeedCommand()
        {
        }

        /// <summary>
        /// Stores the value so that running the command calls Set with it.
        /// </summary>
        public GameSpeedCommand(float speed) : base(speed)
        {
        }

        protected override void Set(float v)
        {
            _speed = v;
            System.Console.WriteLine($"game speed set to {v}");
        }

        protected override float Get() => _speed;
    }

    [ConsoleCommand("save", "io", null, "Saves the game in the io context")]
    public class SaveCommand : AsyncCommand
    {
        private readonly string _slot;

        public SaveCommand(string slot) => _slot = slot;

        /// <summary>
        /// Gives the slot back so PrintCommand can rebuild the command text for the success and
        /// failure messages.
        /// </summary>
        public override object[] ArgumentsValue => new object[] { _slot };

        public override async Task Execute()
        {
            System.Console.WriteLine($"saving {_slot} from frame {Time.frameCount}");
            // 300 ms spans many loop passes at about 16 ms each, so the two lines show frame
            // numbers roughly 18 apart.
            await Task.Delay(300);
            System.Console.WriteLine($"saved {_slot} at frame {Time.frameCount}");
        }
    }

    /// <summary>
    /// Per its description and the AfterCommand test, the "io" argument makes the load wait behind
    /// work on the io context, for example a pending save.
    /// </summary>
    [ConsoleCommand("level.load", "", "io", "Loads a level once the io context is done")]
    public class LoadLevelCommand : SyncCommand
    {
        private readonly string _level;

        public LoadLevelCommand(string level) => _level = level;

        public override object[] ArgumentsValue => new object[] { _level };

        public override void Execute() => System.Console.WriteLine($"level {_level} loaded at frame {Time.frameCount}");
    }

    /// <summary>
    /// The group name prefixes each method's command, giving "net.ping" and "net.download".
    /// </summary>
    [ConsoleGroup("net")]
    public class NetCommands
    {
        /// <summary>
        /// The ConsoleArgument defaults fill auto-complete results, as the test "grp.add"
        /// completing to "grp.add 5 0" shows.
        /// </summary>
        [ConsoleCommand("ping", description: "Pings a host")]
        public static void Ping([ConsoleArgument("localhost", "host name")] string host, [ConsoleArgument(3)] int count)
        {
            System.Console.WriteLine($"pinging {host} {count} times");
        }

        [ConsoleCommand("download", "net", description: "Downloads for some frames in the net context")]
        public static async Task Download(int frames)
        {
            // With FrameLoop as the current context, each Task.Yield resumes only at a later
            // RunFrame. For example, frames = 3 loops through three pumps and prints 3. A value of
            // 0 or less prints 0 at once.
            var start = Time.frameCount;
            while (Time.frameCount - start < frames) await Task.Yield();
            System.Console.WriteLine($"downloaded in {Time.frameCount - start} frames");
        }
    }

    public static class Program
    {
        public static void Main()
        {
            var loop = new FrameLoop();
            // Installed before any command runs, so continuations of awaited commands post to the
            // loop rather than the thread pool.
            SynchronizationContext.SetSynchronizationContext(loop);

            var processor = new ConsoleProcessor();
            processor.RegisterCommand<GameSpeedCommand>();
            processor.RegisterCommand<SaveCommand>();
            processor.RegisterCommand<LoadLevelCommand>();
            processor.RegisterCommandGroup<NetCommands>();
            // A delegate with no parameters registers a command that takes no arguments.
            processor.RegisterCommand("help", () => System.Console.WriteLine("type ? and a prefix for tips"));
            // The tests show a Vector3 argument written as "(1.5, -2, 3)" and a bool as true or
            // false.
            processor.RegisterCommand<Vector3, bool>("player.teleport",
                (position, safe) => System.Console.WriteLine($"teleported to {position} safe={safe}"));
            processor.RegisterCommand<int, float>("player.give",
                (count, quality) =>
                {
                    // The throw surfaces through OnExecuteFailed below rather than stopping Main.
                    if (count <= 0) throw new ArgumentOutOfRangeException(nameof(count), "nothing to give");
                    System.Console.WriteLine($"gave {count} items of quality {quality}");
                });
            // Enum names are matched regardless of case and arrays are written comma-separated,
            // for example "world.weather rain 6,18".
            processor.RegisterCommand<Weather, int[]>("world.weather",
                (weather, hours) => System.Console.WriteLine($"{weather} at hours {string.Join(", ", hours)}"));

            // The default context's name is the empty string, so commands without a context print
            // "[]".
            processor.OnExecuteSuccess += (context, command) =>
                System.Console.WriteLine($"[{context.Name}] ok: {processor.PrintCommand(command)}");
            processor.OnExecuteFailed += (context, command, error) =>
                System.Console.WriteLine($"[{context.Name}] failed: {processor.PrintCommand(command)}: {error.GetBaseException().Message}");

            var lines = new ConcurrentQueue<string>();
            // Console.ReadLine blocks, so it runs on its own background thread. That thread cannot
            // keep the process alive, and lines reach the main thread only through the concurrent
            // queue.
            var reader = new Thread(() =>
            {
                string line;
                while ((line = System.Console.ReadLine()) != null) lines.Enqueue(line);
            }) { IsBackground = true };
            reader.Start();

            // Keeps pumping while input is open, unread lines remain, or any context still has
            // work. After end of input, async commands such as saves and downloads still finish.
            while (reader.IsAlive || !lines.IsEmpty || processor.ExecutionContexts.Any(c => c.IsBusy))
            {
                while (lines.TryDequeue(out var line)) HandleLine(processor, line);
                loop.RunFrame();
                Thread.Sleep(16);
            }
        }

        private static void HandleLine(ConsoleProcessor processor, string line)
        {
            System.Console.WriteLine("> " + line);
            if (line.StartsWith("?"))
            {
                // Drops the '?' so the rest is completed. Each tip's Result is the text it would
                // complete to.
                foreach (var tip in processor.CalculateAutoCompleteVariants(line.Substring(1)))
                {
                    System.Console.WriteLine($"  {tip.Title}  ->  {tip.Result}");
                }

                return;
            }

            var commands = new List<IConsoleCommand>();
            // Parse gives one pair per command. A failed one carries its exception and no command,
            // so it is reported here and left out of the schedule.
            foreach (var (command, found) in processor.Parse(line))
            {
                if (found.Exception != null) System.Console.WriteLine("  " + found.Exception.Message);
                else commands.Add(command);
            }

            // Appends to the end of each context's queue; an empty list schedules nothing.
            processor.Schedule(ERegisterMode.ScheduleAtEnd, commands);
        }
    }
}
