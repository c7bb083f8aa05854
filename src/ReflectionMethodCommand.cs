/*
 * Wraps a delegate and a fixed argument array as a synchronous command. Execute passes the stored
 * arguments to the delegate. Printing calls the supplied input function each time rather than
 * rebuilding text from the arguments.
 */
using System;

namespace EFT.Console.Core
{
    public class ReflectionMethodCommand : SyncCommand, ICustomPrintCommand
    {
        private Action<object[]> _method;
        protected Func<string> _originalInput;

        public override object[] ArgumentsValue { get; }

        public ReflectionMethodCommand(Func<string> originalInput, Action<object[]> method, object[] pars)
        {
            _method = method;
            _originalInput = originalInput;
            ArgumentsValue = pars;
        }

        public override void Execute()
        {
            _method(ArgumentsValue);
        }

        public string PrintCommand()
        {
            return _originalInput();
        }
    }
}
