/*
 * Runs a delegate as a console command. Execute awaits the delegate with the argument array fixed
 * at construction. PrintCommand calls the input delegate on every call, so the printed text is
 * whatever that delegate returns at print time.
 */
using System;
using System.Threading.Tasks;

namespace EFT.Console.Core
{
    public class AsyncReflectionMethodCommand : AsyncCommand, ICustomPrintCommand
    {
        protected Func<string> _originalInput;
        private readonly Func<object[], Task> _method;

        public override object[] ArgumentsValue { get; }

        public AsyncReflectionMethodCommand(Func<string> originalInput, Func<object[], Task> method, object[] pars)
        {
            _method = method;
            _originalInput = originalInput;
            ArgumentsValue = pars;
        }

        public override async Task Execute()
        {
            await _method(ArgumentsValue);
        }

        public string PrintCommand()
        {
            return _originalInput();
        }
    }
}
