/*
 * A command with no arguments that does nothing and prints as empty text.
 */
using System;

namespace EFT.Console.Core
{
	public class NoopCommand : SyncCommand, ICustomPrintCommand
	{
		public override object[] ArgumentsValue => Array.Empty<object>();

		public override void Execute()
		{
		}

		public string PrintCommand() => "";
	}
}
