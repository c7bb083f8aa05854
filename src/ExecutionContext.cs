/*
 * Runs queued commands one at a time for a named context. RegisterForExecute adds commands to the
 * front or back of a linked-list queue and starts processing if the context is idle. Each command
 * reports completion through a callback, which fires the success or failure event, calls the
 * caller's callback, and then starts the next command. Synchronous commands complete inside
 * Execute, so the chain runs nested until the queue empties or the per-frame limit defers it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace EFT.Console.Core
{
	public class ExecutionContext
	{
		
		public delegate void CompleteCallback(Exception exception);

		private const int MAX_COMMAND_PER_FRAME = 20;
		private readonly LinkedList<CommandRegisterData> _queue;
		private ConsoleProcessor _processor;
		private bool _isBusy;
		public string Name { get; }

		/// <summary>
		/// Returns true if Context is executing command or has commands in queue
		/// </summary>
		public bool IsBusy => _isBusy || _queue.Count > 0;
		
		public float LastBusyTime { get; private set; }

		public event Action<IConsoleCommand> OnSchedule;

		public event Action<IConsoleCommand> OnExecuteStart;

		public event Action<IConsoleCommand> OnExecuteSuccess;

		public event Action<IConsoleCommand, Exception> OnExecuteFailed;

		/// <summary>
		/// Holds the frame number and how many commands have started in that frame.
		/// </summary>
		private (int frame, int started) _frameStatus = (0, 0);

		public ExecutionContext(ConsoleProcessor owner, string name)
		{
			Name = name;
			_processor = owner;
			_queue = new LinkedList<CommandRegisterData>();
		}

		public void RegisterForExecute(ERegisterMode mode, CommandRegisterData item) =>
			RegisterForExecute(mode, new[] { item });

		public void RegisterForExecute(ERegisterMode mode, IEnumerable<CommandRegisterData> toRegister)
		{

			switch (mode)
			{

				case ERegisterMode.ScheduleAtStart:
					// Each item goes after the previously inserted node, so the batch keeps its
					// order ahead of older entries: queue [X] plus [A, B] gives [A, B, X].
					toRegister.Aggregate((LinkedListNode<CommandRegisterData>) null,
						(accum, el) =>
						{
							OnSchedule?.Invoke(el.Command);
							return accum == null ? _queue.AddFirst(el) : _queue.AddAfter(accum, el);
						});
					break;

				case ERegisterMode.ScheduleAtEnd:
					foreach (var el in toRegister)
					{
						_queue.AddLast(el);
						OnSchedule?.Invoke(el.Command);
					}

					break;

				default:
					throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
			}

			// While a command runs, its completion picks up new entries, so processing starts here
			// only when idle.
			if (!_isBusy)
			{
				StartProcessNextCommand();
			}
		}

		private async Task StartProcessNextCommand()
		{
			if (_queue.Count == 0) return;
			if (_frameStatus.frame != Time.frameCount)
			{
				_frameStatus = (Time.frameCount, 0);
			}

			var el = _queue.First.Value;
			_queue.RemoveFirst();
			
			// Once more than 20 commands have started this frame, the rest waits on Task.Yield.
			// _isBusy stays set meanwhile, so new registrations don't start another run.
			if (_frameStatus.started > MAX_COMMAND_PER_FRAME)
			{
				_isBusy = true;
				await Task.Yield();
			}

			ExecuteCommand(el.Command, el.Callback);
		}

		private void ExecuteCommand(IConsoleCommand command, CompleteCallback onComplete)
		{
			if (_frameStatus.frame == Time.frameCount)
			{
				_frameStatus.started++;
			}
			else
			{
				_frameStatus = (Time.frameCount, 1);
			}

			_isBusy = true;
			OnExecuteStart?.Invoke(command);
			try
			{
				// Errors thrown by Execute take the same path as errors reported through the
				// callback.
				command.Execute(_processor, error => { ExecuteCommandCallback(command, error, onComplete); });
			}
			catch (Exception e)
			{
				ExecuteCommandCallback(command, e, onComplete);
			}
		}

		private void ExecuteCommandCallback(IConsoleCommand command, Exception error, CompleteCallback onComplete)
		{
			LastBusyTime = Time.unscaledTime;
			if (error != null)
			{
				OnExecuteFailed?.Invoke(command, error);
			}
			else
			{
				OnExecuteSuccess?.Invoke(command);
			}

			try
			{
				onComplete?.Invoke(error);
			}
			catch (Exception e)
			{
				// A throwing callback is logged, and the queue still moves on.
				Debug.LogException(
					new Exception("Command execute callback broken? check it", e));
			}

			// The context stays busy through the handlers above, so a command they register waits
			// in the queue instead of starting beside the next one.
			_isBusy = false;
			StartProcessNextCommand();
		}
	}
}
