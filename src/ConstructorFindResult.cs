/*
 * Groups a command item, its argument strings, a factory and an exception.
 */
using System;

namespace EFT.Console.Core
{
	public class ConstructorFindResult
	{
		public CommandItemBase Item;
		public string[] Arguments;
		public CommandFactory Factory;
		public Exception Exception;
	}
}
