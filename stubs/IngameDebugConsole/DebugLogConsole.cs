// Stand-in for IngameDebugConsole's command table: commands are added under a name, and a typed line (the name, then the arguments, quoted where they hold spaces) is parsed against their parameter types and run.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace IngameDebugConsole
{
    public static class DebugLogConsole
    {
        private class Command
        {
            public string name;
            public string description;
            public MethodInfo method;
            public object instance;
            public Type[] parameters;
        }

        private static readonly List<Command> commands = new List<Command>();

        static DebugLogConsole()
        {
            // Only the argument-less help command is registered up front. The package also
            // registers its own built-in commands, such as sysinfo.
            AddCommand("help", "Prints the available commands", LogAllCommands);
        }

        public static void AddCommand(string command, string description, Action method) => Add(command, description, method);
        public static void AddCommand<T1>(string command, string description, Action<T1> method) => Add(command, description, method);
        public static void AddCommand<T1, T2>(string command, string description, Action<T1, T2> method) => Add(command, description, method);
        public static void AddCommand<TResult>(string command, string description, Func<TResult> method) => Add(command, description, method);
        public static void AddCommand<T1, TResult>(string command, string description, Func<T1, TResult> method) => Add(command, description, method);

        /// <summary>Adds the named method of the instance (public or not) as a command.</summary>
        public static void AddCommandInstance(string command, string description, string methodName, object instance)
        {
            var method = instance?.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null)
            {
                Debug.LogError($"Method {methodName} couldn't be found for command {command}");
                return;
            }
            Add(command, description, method, instance);
        }

        private static void Add(string command, string description, Delegate method) => Add(command, description, method.Method, method.Target);

        /// <summary>A command with the same name and parameter count as an existing one replaces it.</summary>
        private static void Add(string command, string description, MethodInfo method, object instance)
        {
            if (string.IsNullOrWhiteSpace(command) || command.Any(char.IsWhiteSpace))
            {
                Debug.LogError($"Command name can't be empty or contain whitespace: \"{command}\"");
                return;
            }
            var parameters = method.GetParameters().Select(p => p.ParameterType).ToArray();
            commands.RemoveAll(c => string.Equals(c.name, command, StringComparison.OrdinalIgnoreCase) && c.parameters.Length == parameters.Length);
            commands.Add(new Command { name = command, description = description, method = method, instance = instance, parameters = parameters });
        }

        private static void LogAllCommands()
        {
            var text = new StringBuilder("Available commands:");
            foreach (var c in commands.OrderBy(c => c.name, StringComparer.OrdinalIgnoreCase))
                text.Append("\n- ").Append(c.name).Append(string.Concat(c.parameters.Select(p => $" [{p.Name}]"))).Append(": ").Append(c.description);
            Debug.Log(text.ToString());
        }

        /// <summary>Runs a typed line; an unknown command or an argument that doesn't fit its parameter is logged as an error.</summary>
        public static void ExecuteCommand(string command)
        {
            if (command == null) return;
            var tokens = Split(command.Trim());
            if (tokens.Count == 0) return;
            var name = tokens[0];
            var args = tokens.Skip(1).ToArray();
            var named = commands.Where(c => string.Equals(c.name, name, StringComparison.OrdinalIgnoreCase)).ToList();
            if (named.Count == 0)
            {
                Debug.LogError("Can't find command: " + name);
                return;
            }
            var match = named.FirstOrDefault(c => c.parameters.Length == args.Length);
            if (match == null)
            {
                Debug.LogError($"Parameter count mismatch: Expected {string.Join(" or ", named.Select(c => c.parameters.Length))} parameters, found {args.Length}");
                return;
            }
            var values = new object[args.Length];
            for (var i = 0; i < args.Length; i++)
            {
                if (!TryParse(args[i], match.parameters[i], out values[i]))
                {
                    Debug.LogError($"ERROR: couldn't parse {args[i]} to {match.parameters[i].Name}");
                    return;
                }
            }
            object result;
            try
            {
                result = match.method.Invoke(match.instance, values);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return;
            }
            if (match.method.ReturnType != typeof(void)) Debug.Log("Returned: " + (result ?? "null"));
        }

        /// <summary>Words separated by spaces; a part in double or single quotes is one word.</summary>
        private static List<string> Split(string line)
        {
            var tokens = new List<string>();
            var current = new StringBuilder();
            char quote = '\0';
            var inToken = false;
            foreach (var c in line)
            {
                if (quote != '\0')
                {
                    if (c == quote) quote = '\0';
                    else current.Append(c);
                }
                else if (c == '"' || c == '\'')
                {
                    quote = c;
                    inToken = true;
                }
                else if (char.IsWhiteSpace(c))
                {
                    if (inToken) tokens.Add(current.ToString());
                    current.Clear();
                    inToken = false;
                }
                else
                {
                    current.Append(c);
                    inToken = true;
                }
            }
            if (inToken) tokens.Add(current.ToString());
            return tokens;
        }

        private static bool TryParse(string text, Type type, out object value)
        {
            value = null;
            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                if (string.Equals(text, "null", StringComparison.OrdinalIgnoreCase)) return true;
                type = underlying;
            }
            var inv = CultureInfo.InvariantCulture;
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.String: value = text; return true;
                case TypeCode.Boolean:
                    if (bool.TryParse(text, out var b)) value = b;
                    else if (text == "1" || text == "0") value = text == "1";
                    return value != null;
                case TypeCode.Char: value = text.Length == 1 ? text[0] : (object)null; return value != null;
            }
            if (type.IsEnum)
            {
                if (Enum.TryParse(type, text, true, out var e)) value = e;
                return value != null;
            }
            // Any type not handled above fails to parse, so commands taking vectors, colours,
            // quaternions or GameObjects can't be run from a typed line. The package has parsers
            // for those Unity types.
            if (!type.IsPrimitive && type != typeof(decimal)) return false;
            if ((type == typeof(float) || type == typeof(double)) && text.EndsWith("f", StringComparison.OrdinalIgnoreCase)) text = text[..^1];
            try
            {
                value = Convert.ChangeType(text, type, inv);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                return false;
            }
        }
    }
}
