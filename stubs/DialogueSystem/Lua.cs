// Stand-in for the Dialogue System's Lua environment (PixelCrushers.DialogueSystem.Lua), not available
// here. RegisterFunction keeps C# methods that Lua.Run calls. Run understands the lines the game's
// conversations hold: a call of a registered function with literal arguments (strings, numbers, true,
// false, nil), `Name(args)`, or `return Name(args)`; Lua numbers are doubles.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public static class Lua
    {
        /// <summary>The value of a Lua expression.</summary>
        public struct Result
        {
            public object value;

            public Result(object value) => this.value = value;

            public bool AsBool => value is bool b && b;

            public int AsInt => value is IConvertible c && !(value is string) ? c.ToInt32(CultureInfo.InvariantCulture) : 0;
        }

        static readonly Dictionary<string, (object target, MethodInfo method)> functions = new Dictionary<string, (object, MethodInfo)>();

        static readonly Regex call = new Regex(@"^\s*(return\s+)?([A-Za-z_]\w*)\s*\((.*)\)\s*;?\s*$");
        static readonly Regex argument = new Regex(@"\G\s*(""(?:[^""\\]|\\.)*""|'(?:[^'\\]|\\.)*'|[-+]?[\d.]+(?:[eE][-+]?\d+)?|true|false|nil)\s*(?:,|$)");

        static Lua() => DialogueSystemStandIn.Hook();

        /// <summary>Makes the C# method callable from Lua under the name (target null for a static method).</summary>
        public static void RegisterFunction(string functionName, object target, MethodInfo method)
        {
            if (string.IsNullOrEmpty(functionName) || method == null)
            {
                Debug.LogWarning($"Dialogue System: Can't register Lua function '{functionName}': no method.");
                return;
            }
            functions[functionName] = (target, method);
        }

        public static void UnregisterFunction(string functionName)
        {
            if (functionName != null) functions.Remove(functionName);
        }

        /// <summary>Runs the line; its result is the value of a `return`, or nil. Errors are logged and give nil.</summary>
        public static Result Run(string luaCode)
        {
            var m = call.Match(luaCode ?? "");
            if (!m.Success || !functions.TryGetValue(m.Groups[2].Value, out var f))
            {
                Debug.LogError($"Dialogue System: Lua code '{luaCode}' threw exception 'not a call of a registered function'");
                return new Result(null);
            }
            var args = new List<object>();
            string text = m.Groups[3].Value;
            for (int at = 0; text.Trim().Length > 0 && at < text.Length;)
            {
                var a = argument.Match(text, at);
                if (!a.Success)
                {
                    Debug.LogError($"Dialogue System: Lua code '{luaCode}' threw exception 'unexpected argument'");
                    return new Result(null);
                }
                args.Add(Literal(a.Groups[1].Value));
                at = a.Index + a.Length;
            }
            var ps = f.method.GetParameters();
            var clrArgs = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
                clrArgs[i] = i < args.Count ? ToClr(args[i], ps[i].ParameterType)
                    : ps[i].HasDefaultValue ? ps[i].DefaultValue : ToClr(null, ps[i].ParameterType);
            try
            {
                object value = f.method.Invoke(f.method.IsStatic ? null : f.target, clrArgs);
                return new Result(m.Groups[1].Success ? value : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return new Result(null);
            }
        }

        static object Literal(string text)
        {
            if (text == "nil") return null;
            if (text == "true" || text == "false") return text == "true";
            if (text[0] == '"' || text[0] == '\'') return Regex.Unescape(text.Substring(1, text.Length - 2));
            return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        static object ToClr(object v, Type t)
        {
            if (t == typeof(string)) return v is double d ? d.ToString(CultureInfo.InvariantCulture) : v?.ToString();
            if (t == typeof(bool)) return v != null && !(v is bool b && !b);
            if (v == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t.IsPrimitive && v is double) return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
            return v;
        }

        internal static void Clear() => functions.Clear();
    }
}
