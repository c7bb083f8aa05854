/*
 * Keeps a tree of command groups under one root, a map from command type to command info, and a
 * set of named execution contexts. The registration methods build command entries with one or more
 * argument factories, place them in the tree through FindCommandGroup and AddCommand, and create
 * any contexts the entries name. Each registration returns an Action that takes the entry out
 * again. Typed text is tokenized by the serializer and split into segments, and each segment is
 * resolved from the root; Parse then deserializes arguments and builds commands, while
 * CalculateAutoCompleteVariants builds tips from the last segment only. Execute and Schedule map
 * each command to a context name, putting await-context commands behind a wrapper, and queue them
 * on those contexts, whose events are re-raised here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace EFT.Console.Core;

public class ConsoleProcessor
{
    /// <summary>
    /// Return types are compared by exact equality, so only a static method returning exactly Task
    /// gets the async command wrapper in RegisterCommandGroup.
    /// </summary>
    private static readonly Type TASK_TYPE = typeof(Task);

    /// <summary>
    /// Tokenizes input for ParseRaw, deserializes argument tokens in Parse, and serializes values
    /// for printing and for argument defaults.
    /// </summary>
    public ConsoleSerializer Serializer { get; } = new();

    #region Events

    /// <summary>
    /// These four events are raised by forwarding handlers that CreateExecutionContext attaches to
    /// each context, with the raising context passed first.
    /// </summary>
    public event Action<ExecutionContext, IConsoleCommand>            OnSchedule;
    public event Action<ExecutionContext, IConsoleCommand>            OnExecuteStart;
    public event Action<ExecutionContext, IConsoleCommand>            OnExecuteSuccess;
    public event Action<ExecutionContext, IConsoleCommand, Exception> OnExecuteFailed;

    #endregion

    #region Root

    /// <summary>
    /// Has a null parent and an empty name; every full command name is resolved from here, and
    /// FindCommandGroup creates missing intermediate groups beneath it.
    /// </summary>
    private readonly CommandItemGroup _root = new(null, "");

    #endregion

    #region Contexts

    /// <summary>
    /// Contexts are created by AddCommand for each name a command declares, and by Schedule for
    /// names produced by a context switcher. Execute and Schedule index this dictionary directly,
    /// so a mapped name must already be present.
    /// </summary>
    private readonly Dictionary<string, ExecutionContext> _executionContexts = new();

    /// <summary>
    /// Copies the values into an array, so callers can enumerate it while contexts are added or
    /// removed.
    /// </summary>
    public IEnumerable<ExecutionContext> ExecutionContexts => _executionContexts.Values.ToArray();

    #endregion

    #region Commands

    /// <summary>
    /// Filled only by RegisterCommand&lt;T&gt;. A command whose runtime type is not a key here
    /// cannot be printed by PrintCommand unless it prints itself, and MapSourceCommand sends it to
    /// the "" context unless _groupCommands holds it.
    /// </summary>
    private readonly Dictionary<Type, CommandItemInfo> _commands = new();

    /// <summary>
    /// Commands built by RegisterCommandGroup share their runtime types, so each one is tied to
    /// its entry here when it is built.
    /// </summary>
    private readonly ConditionalWeakTable<IConsoleCommand, CommandItemInfo> _groupCommands = new();
    #endregion

    #region Commands parsing

    /// <summary>
    /// Calculate autocomplete tips for command in this context.
    /// Use smart suggestions only for last command.
    /// </summary>
    public AutoCompleteItem[] CalculateAutoCompleteVariants(string input, int countLimit = 15)
    {
        // An empty result means the input had no non-empty segment, so there is nothing to
        // suggest.
        var found = ParseRaw(input);
        if (found.Length == 0) return Array.Empty<AutoCompleteItem>();

        // Only the segment after the last commands separator drives suggestions; earlier segments
        // are parsed but ignored.
        var constructorFindResult = found.Last();

        // Entries go into a set, so entries that AutoCompleteItem's own equality treats as equal
        // appear once.
        var result = new HashSet<AutoCompleteItem>();
        if (constructorFindResult.Item is CommandItemInfo commandItemInfo)
        {
            // For a resolved command, its own overload tips come first. Then come siblings in its
            // parent group whose names start with its BaseName, which also offers longer names
            // sharing that prefix.
            AppendResultForCommandInfo(commandItemInfo, constructorFindResult.Factory, ref result);

            if (commandItemInfo.Parent is CommandItemGroup cg)
            {
                AppendAutocompleteMessagesForGroup(cg, commandItemInfo.BaseName, ref result);
            }
        }
        else if (constructorFindResult.Item is CommandItemGroup cg)
        {
            // With no argument typed after the group name, the prefix is empty, and StartsWith("")
            // matches every child up to countLimit.
            var nearestArgument = constructorFindResult.Arguments.FirstOrDefault() ?? "";
            AppendAutocompleteMessagesForGroup(cg, nearestArgument, ref result);
        }
        else AppendResultForCommandInfo(constructorFindResult.Item, null, ref result);

        return result.ToArray();

        // countLimit applies only to group listings; a command adds one tip for each overload it
        // offers.
        void AppendResultForCommandInfo(CommandItemBase anyItem, CommandFactory foundFactory, ref HashSet<AutoCompleteItem> tips)
        {
            if (anyItem is CommandItemInfo commandInfo)
            {
                // If the parse settled on a factory, only that overload is shown; otherwise every
                // constructor is listed.
                var targetList = foundFactory == null ? commandInfo.Constructors : new[] { foundFactory };
                var fullName = commandInfo.GetFullName();
                foreach (var overloadItem in targetList)
                {
                    // Result pastes the command with each argument's default value filled in,
                    // while Title shows the argument name and short type name in brackets.
                    var defaults = overloadItem.Arguments.Select(arg => arg.DefaultValue);
                    var docs = overloadItem.Arguments.Select(arg => arg.Name + "[" + arg.Type.Name + "]");
                    var input = ConsoleSerializer.FormatCommandInput(fullName, defaults);
                    var title = ConsoleSerializer.FormatCommandInput(fullName, docs);
                    // The generated text is stored on the factory, so it is built once per
                    // overload and reused on later calls.
                    if (string.IsNullOrEmpty(overloadItem.Documentation))
                        overloadItem.Documentation = GenerateFullCommandDoc(commandInfo, overloadItem.Arguments);
                    tips.Add(new AutoCompleteItem
                    {
                        Description = overloadItem.Documentation,
                        Title = title,
                        Result = input
                    });
                }
            }
            else
            {
                // Groups get a Result that ends with the name separator, so accepting the tip
                // leaves the cursor ready for a child name.
                var name = anyItem.GetFullName();
                tips.Add(new AutoCompleteItem
                {
                    Description = $"<b>{name}</b> - group",
                    Title = name,
                    Result = name + ConsoleSerializer.COMMAND_NAME_SEPARATOR
                });
            }
        }

        void AppendAutocompleteMessagesForGroup(CommandItemGroup cg, string nearestArgument,
            ref HashSet<AutoCompleteItem> hashSet)
        {
            // Prefix matching is case-insensitive against every name and alias. Take runs after
            // filtering, and the order follows the Children list, which is re-sorted only when
            // FindCommandGroup adds a group.
            var items = cg.Children
                .Where(el => el.Names.Any(n =>
                    n.StartsWith(nearestArgument, StringComparison.InvariantCultureIgnoreCase)))
                .Take(countLimit)
                .ToArray();

            foreach (var anyItem in items)
            {
                AppendResultForCommandInfo(anyItem, null, ref hashSet);
            }
        }
    }

    /// <summary>
    /// Builds rich text with b and i tags: the bold full name, the description if not blank, then
    /// one block per argument.
    /// </summary>
    private string GenerateFullCommandDoc(CommandItemBase command, CommandArgument[] factoryArgumentList)
    {
        var sb = new StringBuilder();
        sb.Append("<b>").Append(command.GetFullName()).AppendLine("</b>");
        if (!string.IsNullOrWhiteSpace(command.Description))
            sb.AppendLine(command.Description);
        // The blank line separating the description from the argument list is written only when
        // there are arguments.
        if (factoryArgumentList.Length > 0) sb.AppendLine("");
        foreach (var el in factoryArgumentList)
        {
            // Appending the Type itself writes its full name, for example System.Int32, whereas
            // the autocomplete title uses the short name Int32.
            sb.Append("<b>").Append(el.Name).Append("</b>: <b><i>").Append(el.Type).Append("</i></b>");
            if (!string.IsNullOrWhiteSpace(el.DefaultValue))
                sb.Append(" Def: <b>").Append(el.DefaultValue).AppendLine("</b>");
            else
                sb.AppendLine("");
            if (!string.IsNullOrWhiteSpace(el.Description))
                sb.AppendLine(el.Description);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Parse string that may contain multiple commands split by the commands separator
    /// </summary>
    public (IConsoleCommand command, ConstructorFindResult argumentsConstructorInfo)[] Parse(string command)
    {
        // skip command if comment command
        if (command.StartsWith("#"))
        {
            // A line starting with # yields one no-op command, so any separators after it are
            // ignored too.
            return new[] { (new NoopCommand() as IConsoleCommand, new ConstructorFindResult()) };
        }

        var constructors = new List<(IConsoleCommand, ConstructorFindResult)>();
        var found = ParseRaw(command);
        foreach (var constructorFindResult in found)
        {
            // Lookup already failed for this segment, so it is passed on with a null command and
            // the same exception.
            if (constructorFindResult.Exception != null)
            {
                constructors.Add((null, constructorFindResult));
                continue;
            }

            IConsoleCommand consoleCommand = null;
            try
            {
                var preparedValues = new List<object>();
                // Arguments are matched by position to the chosen factory's parameters and
                // deserialized to each parameter's type.
                for (var i = 0; i < constructorFindResult.Factory.Arguments.Length; i++)
                {
                    var targetArg = constructorFindResult.Factory.Arguments[i];
                    var foundArg = constructorFindResult.Arguments[i];
                    var val = Serializer.Deserialize(foundArg, targetArg.Type);
                    preparedValues.Add(val);
                }

                // The factory receives the values in parameter order; for constructor factories
                // this calls the matching constructor.
                consoleCommand = constructorFindResult.Factory.Factory(preparedValues.ToArray());
            }
            catch (Exception e)
            {
                // Any failure here, from a missing token, deserialization or the factory, is
                // stored on the find result and the command stays null. The caller gets one entry
                // per segment in input order and can check each one.
                constructorFindResult.Exception = e;
            }

            constructors.Add((consoleCommand, constructorFindResult));
        }

        return constructors.ToArray();
    }
    #endregion

    #region Execution

    /// <summary>
    /// Execute command with awaiter (ExecuteContext)
    /// </summary>
    public void Execute(IConsoleCommand command, ExecutionContext.CompleteCallback onComplete = null)
    {
        // MapSourceCommand yields one pair here, which may be a wrapper for the await context; it
        // is always appended after work already queued there.
        foreach (var (contextName, item) in MapSourceCommand(new CommandRegisterData(command, onComplete)))
        {
            _executionContexts[contextName].RegisterForExecute(ERegisterMode.ScheduleAtEnd, item);
        }
    }

    /// <summary>
    /// Execute command with awaiter
    /// </summary>
    public async Task ExecuteAsync(IConsoleCommand command)
    {
        // Bridges the callback-based Execute to a Task: a null from the completion callback
        // completes the task, and an exception faults it, so awaiting the task rethrows it.
        var complete = new TaskCompletionSource<Exception>();
        Execute(command, e => { if (e == null) complete.SetResult(null); else complete.SetException(e); });
        await complete.Task;
    }

    /// <summary>
    /// Generates temp names like temp_{guid}_ctx.
    /// </summary>
    public Func<string, string> TempContextSwitcher()
    {
        // One GUID per call, so every context name passed through the same switcher shares a
        // prefix, while separate calls never collide with each other or with normal names.
        var uniqueKey = Guid.NewGuid().ToString();
        return ctx => "temp_" + uniqueKey + "_" + ctx;
    }

    public void ExecuteImmediately(IEnumerable<IConsoleCommand> commands)
    {
        // Each command runs in a fresh temporary context and is placed at the start, so it does
        // not wait behind work queued in its usual context.
        Schedule(ERegisterMode.ScheduleAtStart, commands, null, TempContextSwitcher());
    }

    /// <summary>
    /// Schedule commands to contexts
    /// </summary>
    /// <param name="onCompleteEachCommand">Will executes after each command in sequence</param>
    /// <param name="contextSwitcher">Allow to switch context for specified commands</param>
    public void Schedule(ERegisterMode registerMode,
        IEnumerable<IConsoleCommand> commands,
        ExecutionContext.CompleteCallback onCompleteEachCommand = null,
        Func<string, string> contextSwitcher = null)
    {
        // Every command shares the same per-command callback.
        var cmds = commands.Select(cmd => new CommandRegisterData(cmd, onCompleteEachCommand)).ToArray();
        // GroupBy keeps the order in which context names first appear and the command order within
        // each name, so each context gets its batch in input order with one registration call.
        var mappedCommands = MapSourceCommand(cmds).GroupBy(el => el.key).ToArray();
        foreach (var grouping in mappedCommands)
        {
            var key = grouping.Key;
            if (contextSwitcher != null)
            {
                // A switched name may be new, so it is created here; CreateExecutionContext
                // returns early if it already exists. Without a switcher the original name must
                // already exist.
                key = contextSwitcher(key);
                CreateExecutionContext(key);
            }

            _executionContexts[key].RegisterForExecute(registerMode, grouping.Select(el => el.Item2));
        }
    }

    /// <summary>
    /// Get readable string that equals with original input if it exist
    /// <example>
    /// player.level [35]
    /// </example>
    /// </summary>
    public string PrintCommand(IConsoleCommand cmd)
    {
        // Commands that format themselves bypass the registry.
        if (cmd is ICustomPrintCommand printer)
        {
            return printer.PrintCommand();
        }

        var cmdType = cmd.GetType();
        // Only types added by RegisterCommand<T> are found; any other command type that does not
        // print itself throws here.
        if (!_commands.TryGetValue(cmdType, out var commandItemInfo))
        {
            throw new ArgumentException($"Command with type \"{cmdType}\" not registered");
        }

        var name = commandItemInfo.GetFullName();
        // Each serialized value is passed as is, whereas GenerateOriginalInput wraps every value
        // in brackets.
        var docs = cmd.ArgumentsValue.Select(Serializer.Serialize);
        return ConsoleSerializer.FormatCommandInput(name, docs);
    }

    /// <summary>
    /// Trying to delete execution context if it is not busy
    /// </summary>
    public void RemoveExecutionContext(string name)
    {
        // Does nothing if the name is unknown or the context is still busy.
        if (!_executionContexts.TryGetValue(name, out var ctx)) return;
        if (ctx.IsBusy) return;
        _executionContexts.Remove(name);
    }
    #endregion

    #region Private methods
    
    private ConstructorFindResult[] ParseRaw(string command)
    {
        // The commands separator is recognised only when it is a whole token, since each token is
        // compared with the separator as a string.
        var tokens = Serializer.TokenSource(command);
        var constructorFindResults = new List<ConstructorFindResult>();
        var offsetIndex = 0;

        // The loop runs one step past the last token so that the final segment is flushed without
        // a trailing separator.
        for (var i = 0; i <= tokens.Length; i++)
        {
            if (i == tokens.Length ||
                tokens[i] == ConsoleSerializer.COMMANDS_SEPARATOR.ToString())
            {
                // An empty segment, from a leading or trailing separator or two in a row, is
                // skipped. For tokens a, 1, separator, b the segments are a,1 (i=2, length 2) and
                // b (i=4, offset 3, length 1).
                if (i == offsetIndex) { offsetIndex = i + 1; continue; }

                var targetLength = i - offsetIndex;
                var inputCommands = new string[targetLength];
                Array.Copy(tokens, offsetIndex, inputCommands, 0, inputCommands.Length);
                // Each segment, name tokens first and then argument tokens, is resolved against
                // the whole tree from the root.
                constructorFindResults.Add(_root.FindConstructor(inputCommands));
                offsetIndex = i + 1;
            }
        }

        return constructorFindResults.ToArray();
    }

    /// <summary>
    /// A lazy iterator, so lookups run only when the caller enumerates the result; Execute and
    /// Schedule do this at once.
    /// </summary>
    private IEnumerable<(string key, CommandRegisterData)> MapSourceCommand(params CommandRegisterData[] data)
    {
        foreach (var reg in data)
        {
            // A command with no registered entry goes to the context named by the empty string.
            var commandContext = FindCommandInfo(reg.Command)?.ExecutionContext ?? "";
            var awaitContext = FindCommandInfo(reg.Command)?.AwaitExecutionContext;
            // A command with an await context is not queued directly: a wrapper is queued in the
            // await context, and when the wrapper runs it appends the real command to the end of
            // its own context.
            if (awaitContext != null)
            {
                yield return (awaitContext,
                    new CommandRegisterData(new ReflectionMethodCommand(() => PrintCommand(reg.Command), args =>
                    {
                        _executionContexts[commandContext].RegisterForExecute(ERegisterMode.ScheduleAtEnd, reg);
                    }, Array.Empty<object>())));
            }
            else
            {
                yield return (commandContext, reg);
            }
        }
    }

    /// <summary>
    /// Returns null instead of throwing, unlike PrintCommand.
    /// </summary>
    private CommandItemInfo FindCommandInfo(IConsoleCommand cmd)
    {
        if (!_groupCommands.TryGetValue(cmd, out var commandItemInfo) &&
            !_commands.TryGetValue(cmd.GetType(), out commandItemInfo))
        {
            return null;
        }

        return commandItemInfo;
    }

    #endregion

    #region Delegate methods registration

    public Action RegisterCommand<T>() where T : IConsoleCommand
    {
        var commandType = typeof(T);
        // The command type is expected to carry ConsoleCommandAttribute; its Name gives the group
        // path and command name, and its Aliases are extra names.
        var attr = commandType.GetCustomAttributes(typeof(ConsoleCommandAttribute)).FirstOrDefault() as
            ConsoleCommandAttribute;
        var (cg, item) = FindCommandGroup(attr.Name);
        var list = new List<string> { item };
        list.AddRange(attr.Aliases);
        // One factory is made per public constructor, ordered with the most parameters first
        // before it is handed to the command entry.
        var factories = commandType.GetConstructors().Select(ci =>
                new CommandFactory(ParseMethodArguments(ci.GetParameters()), args => (IConsoleCommand)ci.Invoke(args)))
            .OrderByDescending(a => a.Arguments.Length)
            .ToArray();
        var command = new CommandItemInfo(cg, list.ToArray(), attr.Description, attr.ExecutionContext,
            attr.AwaitExecutionContext, factories);

        // The type is passed along so that AddCommand records it for PrintCommand and context
        // mapping.
        return AddCommand(cg, command, commandType);
    }

    /// <summary>
    /// Register static commands for group items from type
    /// Allow to specify group name with <see cref="ConsoleGroupAttribute"/> attribute
    /// </summary>
    public Action RegisterCommandGroup<T>()
    {
        var groupType = typeof(T);
        var groupAttribute = groupType.GetCustomAttributes(typeof(ConsoleGroupAttribute)).FirstOrDefault() as
            ConsoleGroupAttribute;
        // With ConsoleGroupAttribute, every method's command name gets that group name and a
        // separator in front; without it, names are used as written.
        var groupName = groupAttribute != null ? groupAttribute.Name + ConsoleSerializer.COMMAND_NAME_SEPARATOR : "";
        Action restoreHandle = null;
        // Only public static methods are considered, and only those marked with
        // ConsoleCommandAttribute.
        var methods = groupType.GetMethods(BindingFlags.Static | BindingFlags.Public);
        foreach (var method in methods)
        {
            if (method.GetCustomAttributes(typeof(ConsoleCommandAttribute)).FirstOrDefault() is not
                ConsoleCommandAttribute attr)
            {
                continue;
            }

            var commandFullName = groupName + attr.Name;
            var (cg, item) = FindCommandGroup(commandFullName);
            var list = new List<string> { item };
            list.AddRange(attr.Aliases);

            var inputArguments = ParseMethodArguments(method.GetParameters());

            CommandItemInfo command = null;
            AsyncCommandFactory commandFactory;
            if (method.ReturnType == TASK_TYPE)
            {
                // The method is invoked with a null target because it is static; the arguments are
                // kept so the command can print its original input.
                commandFactory = args =>
                    new AsyncReflectionMethodCommand(() => GenerateOriginalInput(commandFullName, args),
                        a => (Task)method.Invoke(null, a), args);
            }
            else
            {
                commandFactory = args => new ReflectionMethodCommand(() => GenerateOriginalInput(commandFullName, args),
                    a => { method.Invoke(null, a); }, args);
            }

            command = new CommandItemInfo(cg, list.ToArray(), attr.Description, attr.ExecutionContext,
                attr.AwaitExecutionContext, new[] { new CommandFactory(inputArguments, args =>
                {
                    var built = commandFactory(args);
                    _groupCommands.Add(built, command);
                    return built;
                }) });
            // The undo actions are combined into one multicast delegate; the result stays null if
            // no method was registered.
            restoreHandle += AddCommand(cg, command);
        }

        return restoreHandle;
    }

    /// <summary>
    /// Register anonymous command with Action that has no arguments
    /// </summary>
    public Action RegisterCommand(string commandFullName, Action method) =>
        RegisterAnonymousCommand(commandFullName, Array.Empty<Type>(),
            _ => { method?.Invoke(); });

    /// <summary>
    /// Register anonymous command with Action that has one argument
    /// </summary>
    public Action RegisterCommand<T1>(string commandFullName, Action<T1> method) =>
        RegisterAnonymousCommand(commandFullName, new[] { typeof(T1) },
            args => { method?.Invoke((T1)args[0]); });

    /// <summary>
    /// Register anonymous command with Action that has two arguments
    /// </summary>
    public Action RegisterCommand<T1, T2>(string commandFullName, Action<T1, T2> method) =>
        RegisterAnonymousCommand(commandFullName, new[] { typeof(T1), typeof(T2) },
            args => { method?.Invoke((T1)args[0], (T2)args[1]); });

    /// <summary>
    /// Register anonymous command with Action that has three arguments
    /// </summary>
    public Action RegisterCommand<T1, T2, T3>(string commandFullName, Action<T1, T2, T3> method) =>
        RegisterAnonymousCommand(commandFullName, new[] { typeof(T1), typeof(T2), typeof(T3) },
            args => { method?.Invoke((T1)args[0], (T2)args[1], (T3)args[2]); });

    private Action RegisterAnonymousCommand(string commandFullName, Type[] inputArguments, Action<object[]> call)
    {
        // Delegate commands get no aliases, only the last part of the full name.
        var (cg, item) = FindCommandGroup(commandFullName);
        var list = new List<string> { item };

        var sb = new StringBuilder();
        // The description lists the members of every enum-typed argument: a line with the type
        // name and a colon, then one "- " line per member.
        foreach (var type in inputArguments)
        {
            if (!type.IsEnum) continue;

            sb.AppendLine(type.Name + ":");
            var values = Enum.GetValues(type).Cast<Enum>();
            foreach (var value in values)
            {
                sb.AppendLine("- " + value);
            }
        }

        // These commands use the "" context and no await context, so registering one creates the
        // "" context if it is missing.
        var command = new CommandItemInfo(cg, list.ToArray(), sb.ToString(), "", null, new[]
        {
            new CommandFactory(
                inputArguments.Select((a, i) => new CommandArgument("i" + i, "", "", a)).ToArray(),
                args => new ReflectionMethodCommand(() => GenerateOriginalInput(commandFullName, args), call, args))
        });
        return AddCommand(cg, command);
    }
    #endregion

    #region Methods override with custom serializer

    private CommandArgument[] ParseMethodArguments(ParameterInfo[] parameters)
    {
        return parameters
            .Select(pi =>
            {
                var attr = pi.GetCustomAttributes(typeof(ConsoleArgumentAttribute)).FirstOrDefault() as
                    ConsoleArgumentAttribute;
                // The default text comes from the attribute's DefaultValue when it is not null,
                // serialized; otherwise the serializer supplies a default for the parameter type.
                return new CommandArgument(pi.Name, attr?.Description ?? string.Empty, attr?.DefaultValue != null ? Serializer.Serialize(attr.DefaultValue) : Serializer.GetDefaultValueForType(pi.ParameterType) , pi.ParameterType);
            }).ToArray();
    }


    public delegate object ArgumentDeserializer(string argument);

    public delegate string ArgumentSerializer(object argument);

    /// <summary>
    /// The factory signature used for static-method commands in RegisterCommandGroup.
    /// </summary>
    public delegate IConsoleCommand AsyncCommandFactory(object[] arguments);
    #endregion

    #region Preparation stage

    /// <summary>
    /// Allow to find nearest command group and command name from string
    /// </summary>
    private (CommandItemGroup cg, string cmd) FindCommandGroup(string fullName)
    {
        // All parts but the last form the group path; a name with parts a, b and c puts command c
        // in group b inside group a, and a one-part name lands in the root.
        var list = fullName.Split(ConsoleSerializer.COMMAND_NAME_SEPARATOR);

        var group = list.Length > 1 ? list.Take(list.Length - 1).ToArray() : Array.Empty<string>();

        var cg = _root;
        foreach (var groupPart in group)
        {
            // An existing group is reused if any of its names matches the part, so aliases of a
            // group also route into it.
            var childGroup = cg.Children
                .OfType<CommandItemGroup>()
                .FirstOrDefault(el => el.ContainsNameVariant(groupPart));
            if (childGroup == null)
            {
                childGroup = new CommandItemGroup(cg, groupPart);
                cg.Children.Add(childGroup);
                // avoid commands fragmentation
                cg.Children.Sort((a, b) =>
                    string.Compare(a.Names[0], b.Names[0], StringComparison.InvariantCultureIgnoreCase));
            }

            cg = childGroup;
        }

        var commandName = list.Last();
        return (cg, commandName);
    }

    /// <summary>
    /// Add command
    /// </summary>
    private Action AddCommand(CommandItemGroup group, CommandItemInfo command, Type commandType = null)
    {
        // Registering the same type again replaces its map entry.
        if (commandType != null)
        {
            _commands[commandType] = command;
        }

        // The entry is appended without checking for duplicates or sorting.
        group.Children.Add(command);
        if (!_executionContexts.ContainsKey(command.ExecutionContext))
        {
            CreateExecutionContext(command.ExecutionContext);
        }

        if (command.AwaitExecutionContext != null && !_executionContexts.ContainsKey(command.AwaitExecutionContext))
        {
            CreateExecutionContext(command.AwaitExecutionContext);
        }

        // The undo action removes the type mapping and the tree entry but leaves any contexts
        // created here in place.
        return () =>
        {
            if (commandType != null)
            {
                _commands.Remove(commandType);
            }

            group.Children.Remove(command);
        };
    }

    /// <summary>
    /// Create new execution context with name
    /// </summary>
    private void CreateExecutionContext(string name)
    {
        // Returns early if the name exists, so repeated calls do not replace a context or attach
        // its handlers twice.
        if (_executionContexts.ContainsKey(name)) return;

        var ec = _executionContexts[name] = new ExecutionContext(this, name);
        // Each handler captures its context so the processor events can report which context
        // raised them.
        ec.OnSchedule += command => OnSchedule?.Invoke(ec, command);
        ec.OnExecuteStart += command => OnExecuteStart?.Invoke(ec, command);
        ec.OnExecuteSuccess += command => OnExecuteSuccess?.Invoke(ec, command);
        ec.OnExecuteFailed += (command, err) => OnExecuteFailed?.Invoke(ec, command, err);
    }

    private string GenerateOriginalInput(string commandFullName, IEnumerable<object> args)
    {
        // Each argument becomes its serialized text wrapped in brackets; a value serialized to s
        // is written as [s].
        var docs = args.Select(arg => "[" + Serializer.Serialize(arg) + "]");
        return ConsoleSerializer.FormatCommandInput(commandFullName, docs);
    }
    #endregion
}
