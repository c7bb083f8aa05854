/*
 * Pairs a command with an optional callback to run when it completes; the one-argument constructor
 * leaves Callback null.
 */
using System;

namespace EFT.Console.Core
{
    public struct CommandRegisterData
    {
        public IConsoleCommand Command;

        public ExecutionContext.CompleteCallback Callback;

        public CommandRegisterData(IConsoleCommand command)
        {
            Command = command;
            Callback = null;
        }

        public CommandRegisterData(
            IConsoleCommand command,
            ExecutionContext.CompleteCallback callback)
        {
            Command = command;
            Callback = callback;
        }
    }
}
