/*
 * Adapts commands whose work finishes within one call to the callback-based command interface. It
 * stores the processor, runs the parameterless Execute, then passes null to the callback on
 * success or the thrown exception on failure.
 */
using System;

namespace EFT.Console.Core
{
	public abstract class SyncCommand : IConsoleCommand
	{
		protected ConsoleProcessor _processor;

		public abstract object[] ArgumentsValue { get; }

		public abstract void Execute();

		public void Execute(ConsoleProcessor processor, Action<Exception> onComplete)
		{
			_processor = processor;
			try
			{
				Execute();
				onComplete?.Invoke(null);
			}
			catch (Exception e)
			{
				onComplete?.Invoke(e);
			}

		}
	}
	public enum ERegisterMode
	{
		/// <summary>
		/// Inserts a batch ahead of queued commands while keeping the batch's own order.
		/// </summary>
		ScheduleAtStart,
		ScheduleAtEnd,
	}
	
	public interface IConsoleCommand
	{
		void Execute(ConsoleProcessor processor, Action<Exception> onComplete);
		object[] ArgumentsValue { get; }
	}
	
	public interface ICustomPrintCommand
	{
		string PrintCommand();
	}
}
