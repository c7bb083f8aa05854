/*
 * Base for console commands whose work is a Task. The outer Execute keeps the processor for
 * subclasses, starts the abstract Execute, and reports a fault or null to onComplete.
 */
using System;
using System.Threading.Tasks;

namespace EFT.Console.Core
{
    public abstract class AsyncCommand : IConsoleCommand
    {
        protected ConsoleProcessor _processor;

        public void Execute(ConsoleProcessor processor, Action<Exception> onComplete)
        {
            _processor = processor;
            try
            {
                // onComplete runs on the synchronization context current at this call. It gets the
                // task's AggregateException when the task faults, and null when it succeeds or is
                // cancelled.
                Execute().ContinueWith(t => onComplete(t.IsFaulted ? t.Exception : null), TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch (Exception ex)
            {
                onComplete(ex);
            }
        }

        public abstract object[] ArgumentsValue { get; }

        public abstract Task Execute();
    }
}
