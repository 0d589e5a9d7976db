// Stand-in for the Dialogue System's Lua environment (PixelCrushers.DialogueSystem.Lua), not available
// here. RegisterFunction keeps C# methods that Lua.Run calls. Run understands a small part of Lua:
// statements `Name(args)`, `Variable["x"] = expr` (also `Variable.x`, and plain globals `x = expr`),
// `return expr`; expressions with nil, true, false, numbers, strings, calls, Variable[...] reads,
// `not and or == ~= < > <= >= .. + - * /` and parentheses; `--` comments. The Variable table is
// DialogueSystemStandIn.Variables.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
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

            public string AsString => ToLuaString(value);

            public bool AsBool => value is bool b ? b
                : value is string s ? string.Equals(s, "true", StringComparison.OrdinalIgnoreCase)
                : value is double d && d != 0;

            public int AsInt => (int)AsNumber;

            double AsNumber => value is double d ? d
                : value is bool b ? (b ? 1 : 0)
                : value is string s && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n
                : 0;

            public override string ToString() => AsString;
        }

        public static readonly Result noResult = new Result(null);

        static readonly Dictionary<string, (object target, MethodInfo method)> functions = new Dictionary<string, (object, MethodInfo)>();
        static readonly Dictionary<string, object> globals = new Dictionary<string, object>();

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

        /// <summary>Runs the code; its result is the value of a `return`, or nil. Errors are logged and give nil.</summary>
        public static Result Run(string luaCode)
        {
            if (string.IsNullOrWhiteSpace(luaCode)) return noResult;
            try
            {
                var parser = new Parser(Tokenize(luaCode));
                return new Result(parser.RunChunk());
            }
            catch (LuaException e)
            {
                Debug.LogError($"Dialogue System: Lua code '{luaCode}' threw exception '{e.Message}'");
                return noResult;
            }
        }

        internal static void Clear()
        {
            functions.Clear();
            globals.Clear();
        }

        // ------------------------------------------------------------ values

        sealed class LuaException : Exception
        {
            public LuaException(string message) : base(message)
            {
            }
        }

        /// <summary>Lua's truth: everything but nil and false.</summary>
        static bool Truthy(object v) => v != null && !(v is bool b && !b);

        static string ToLuaString(object v)
        {
            switch (v)
            {
                case null: return "nil";
                case bool b: return b ? "true" : "false";
                case double d:
                    return d == Math.Floor(d) && Math.Abs(d) < 1e15
                        ? ((long)d).ToString(CultureInfo.InvariantCulture)
                        : d.ToString("R", CultureInfo.InvariantCulture);
                default: return v.ToString();
            }
        }

        static double ToNumber(object v)
        {
            if (v is double d) return d;
            if (v is string s && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var n)) return n;
            throw new LuaException($"attempt to perform arithmetic on a {TypeName(v)} value");
        }

        static string TypeName(object v) => v == null ? "nil" : v is bool ? "boolean" : v is double ? "number" : v is string ? "string" : v is Dictionary<string, object> ? "table" : "userdata";

        static object FromClr(object v)
        {
            switch (v)
            {
                case null: return null;
                case bool _:
                case string _:
                case double _: return v;
                case float _:
                case int _:
                case long _:
                case short _:
                case byte _:
                case uint _:
                case ulong _:
                case decimal _: return Convert.ToDouble(v, CultureInfo.InvariantCulture);
                case Enum e: return e.ToString();
                default: return v;
            }
        }

        static object ToClr(object v, Type t)
        {
            if (t == typeof(object)) return v;
            if (t == typeof(string)) return v == null ? null : ToLuaString(v);
            if (t == typeof(bool)) return Truthy(v);
            if (t.IsPrimitive || t == typeof(decimal))
                return v == null ? Activator.CreateInstance(t) : Convert.ChangeType(ToNumber(v), t, CultureInfo.InvariantCulture);
            if (v == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            return v;
        }

        static object Call(string name, List<object> args)
        {
            if (!functions.TryGetValue(name, out var f))
                throw new LuaException($"attempt to call a nil value (global '{name}')");
            var ps = f.method.GetParameters();
            var clrArgs = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
                clrArgs[i] = i < args.Count ? ToClr(args[i], ps[i].ParameterType)
                    : ps[i].HasDefaultValue ? ps[i].DefaultValue : ToClr(null, ps[i].ParameterType);
            try
            {
                return FromClr(f.method.Invoke(f.method.IsStatic ? null : f.target, clrArgs));
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                throw new LuaException($"{name}: {(e.InnerException ?? e).Message}");
            }
        }

        // ------------------------------------------------------------ tokens

        enum Kind { Name, Number, String, Symbol, End }

        struct Token
        {
            public Kind kind;
            public string text;
            public object value;
        }

        static readonly string[] symbols = { "==", "~=", "<=", ">=", "..", "(", ")", "[", "]", ",", "=", "<", ">", "+", "-", "*", "/", ";", "." };

        static List<Token> Tokenize(string code)
        {
            var tokens = new List<Token>();
            int i = 0;
            while (i < code.Length)
            {
                char c = code[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < code.Length && code[i + 1] == '-')
                {
                    while (i < code.Length && code[i] != '\n') i++;
                    continue;
                }
                if (char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    while (i < code.Length && (char.IsLetterOrDigit(code[i]) || code[i] == '_')) i++;
                    tokens.Add(new Token { kind = Kind.Name, text = code.Substring(start, i - start) });
                    continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < code.Length && char.IsDigit(code[i + 1])))
                {
                    int start = i;
                    while (i < code.Length && (char.IsDigit(code[i]) || code[i] == '.' || code[i] == 'e' || code[i] == 'E'
                        || ((code[i] == '-' || code[i] == '+') && (code[i - 1] == 'e' || code[i - 1] == 'E')))) i++;
                    string text = code.Substring(start, i - start);
                    if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                        throw new LuaException($"malformed number near '{text}'");
                    tokens.Add(new Token { kind = Kind.Number, text = text, value = number });
                    continue;
                }
                if (c == '"' || c == '\'')
                {
                    var sb = new StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= code.Length || code[i] == '\n') throw new LuaException("unfinished string");
                        char ch = code[i++];
                        if (ch == c) break;
                        if (ch == '\\' && i < code.Length)
                        {
                            char e = code[i++];
                            sb.Append(e == 'n' ? '\n' : e == 't' ? '\t' : e);
                        }
                        else sb.Append(ch);
                    }
                    tokens.Add(new Token { kind = Kind.String, text = sb.ToString(), value = sb.ToString() });
                    continue;
                }
                string sym = Array.Find(symbols, s => string.CompareOrdinal(code, i, s, 0, s.Length) == 0);
                if (sym == null) throw new LuaException($"unexpected symbol near '{c}'");
                tokens.Add(new Token { kind = Kind.Symbol, text = sym });
                i += sym.Length;
            }
            tokens.Add(new Token { kind = Kind.End, text = "<eof>" });
            return tokens;
        }

        // ------------------------------------------------------------ parser (builds closures, then runs them)

        /// <summary>A place that can be read and written: a global or a table entry.</summary>
        sealed class Place
        {
            public Func<object> get;
            public Action<object> set;
        }

        sealed class Parser
        {
            readonly List<Token> tokens;
            int pos;

            public Parser(List<Token> tokens) => this.tokens = tokens;

            Token Peek => tokens[pos];

            bool IsSymbol(string s) => Peek.kind == Kind.Symbol && Peek.text == s;

            bool IsKeyword(string s) => Peek.kind == Kind.Name && Peek.text == s;

            void Expect(string s)
            {
                if (!IsSymbol(s)) throw new LuaException($"'{s}' expected near '{Peek.text}'");
                pos++;
            }

            /// <summary>Parses the whole chunk first (a syntax error runs nothing), then runs it.</summary>
            public object RunChunk()
            {
                var statements = new List<Func<(bool returned, object value)>>();
                while (Peek.kind != Kind.End)
                {
                    if (IsSymbol(";")) { pos++; continue; }
                    statements.Add(Statement());
                }
                foreach (var s in statements)
                {
                    var (returned, value) = s();
                    if (returned) return value;
                }
                return null;
            }

            Func<(bool, object)> Statement()
            {
                if (IsKeyword("return"))
                {
                    pos++;
                    if (Peek.kind == Kind.End || IsSymbol(";")) return () => (true, null);
                    var e = Expr();
                    return () => (true, e());
                }
                int start = pos;
                var place = Suffixed(out bool isCall);
                if (IsSymbol("="))
                {
                    pos++;
                    if (place.set == null) throw new LuaException($"cannot assign near '{tokens[start].text}'");
                    var value = Expr();
                    return () => { place.set(value()); return (false, null); };
                }
                if (!isCall) throw new LuaException($"syntax error near '{Peek.text}'");
                return () => { place.get(); return (false, null); };
            }

            Func<object> Expr() => Or();

            Func<object> Or()
            {
                var left = And();
                while (IsKeyword("or"))
                {
                    pos++;
                    var l = left;
                    var r = And();
                    left = () => { var a = l(); return Truthy(a) ? a : r(); };
                }
                return left;
            }

            Func<object> And()
            {
                var left = Comparison();
                while (IsKeyword("and"))
                {
                    pos++;
                    var l = left;
                    var r = Comparison();
                    left = () => { var a = l(); return Truthy(a) ? r() : a; };
                }
                return left;
            }

            Func<object> Comparison()
            {
                var left = Concat();
                while (Peek.kind == Kind.Symbol && (Peek.text == "==" || Peek.text == "~=" || Peek.text == "<" || Peek.text == ">" || Peek.text == "<=" || Peek.text == ">="))
                {
                    string op = tokens[pos++].text;
                    var l = left;
                    var r = Concat();
                    left = () => Compare(op, l(), r());
                }
                return left;
            }

            static object Compare(string op, object a, object b)
            {
                if (op == "==") return Equals(a, b);
                if (op == "~=") return !Equals(a, b);
                int c;
                if (a is double x && b is double y) c = x.CompareTo(y);
                else if (a is string s && b is string t) c = string.CompareOrdinal(s, t);
                else throw new LuaException($"attempt to compare {TypeName(a)} with {TypeName(b)}");
                switch (op)
                {
                    case "<": return c < 0;
                    case ">": return c > 0;
                    case "<=": return c <= 0;
                    default: return c >= 0;
                }
            }

            Func<object> Concat()
            {
                var left = Additive();
                if (IsSymbol(".."))
                {
                    pos++;
                    var l = left;
                    var r = Concat();
                    return () =>
                    {
                        object a = l(), b = r();
                        if (a == null || a is bool || b == null || b is bool)
                            throw new LuaException($"attempt to concatenate a {TypeName(a == null || a is bool ? a : b)} value");
                        return ToLuaString(a) + ToLuaString(b);
                    };
                }
                return left;
            }

            Func<object> Additive()
            {
                var left = Multiplicative();
                while (IsSymbol("+") || IsSymbol("-"))
                {
                    bool plus = tokens[pos++].text == "+";
                    var l = left;
                    var r = Multiplicative();
                    left = plus ? (Func<object>)(() => ToNumber(l()) + ToNumber(r())) : () => ToNumber(l()) - ToNumber(r());
                }
                return left;
            }

            Func<object> Multiplicative()
            {
                var left = Unary();
                while (IsSymbol("*") || IsSymbol("/"))
                {
                    bool times = tokens[pos++].text == "*";
                    var l = left;
                    var r = Unary();
                    left = times ? (Func<object>)(() => ToNumber(l()) * ToNumber(r())) : () => ToNumber(l()) / ToNumber(r());
                }
                return left;
            }

            Func<object> Unary()
            {
                if (IsKeyword("not"))
                {
                    pos++;
                    var e = Unary();
                    return () => !Truthy(e());
                }
                if (IsSymbol("-"))
                {
                    pos++;
                    var e = Unary();
                    return () => -ToNumber(e());
                }
                return Primary();
            }

            Func<object> Primary()
            {
                var t = Peek;
                if (t.kind == Kind.Number || t.kind == Kind.String)
                {
                    pos++;
                    var v = t.value;
                    return () => v;
                }
                if (t.kind == Kind.Name && (t.text == "true" || t.text == "false" || t.text == "nil"))
                {
                    pos++;
                    object v = t.text == "nil" ? null : (object)(t.text == "true");
                    return () => v;
                }
                if (IsSymbol("("))
                {
                    pos++;
                    var e = Expr();
                    Expect(")");
                    return e;
                }
                return Suffixed(out _).get;
            }

            /// <summary>A name followed by calls and indexing: `F(a, b)`, `Variable["x"]`, `Variable.x`.</summary>
            Place Suffixed(out bool isCall)
            {
                isCall = false;
                if (Peek.kind != Kind.Name) throw new LuaException($"unexpected symbol near '{Peek.text}'");
                string name = tokens[pos++].text;
                Place place;
                if (name == "Variable")
                {
                    var variables = DialogueSystemStandIn.Variables;
                    place = new Place { get = () => variables };
                }
                else
                {
                    string global = name;
                    place = new Place
                    {
                        get = () => globals.TryGetValue(global, out var v) ? FromClr(v) : null,
                        set = v => { if (v == null) globals.Remove(global); else globals[global] = v; },
                    };
                }
                while (true)
                {
                    if (IsSymbol("("))
                    {
                        if (name == null || name == "Variable") throw new LuaException("attempt to call a non-function value");
                        pos++;
                        var args = new List<Func<object>>();
                        if (!IsSymbol(")"))
                        {
                            args.Add(Expr());
                            while (IsSymbol(",")) { pos++; args.Add(Expr()); }
                        }
                        Expect(")");
                        string fn = name;
                        place = new Place { get = () => Call(fn, args.ConvertAll(a => a())) };
                        isCall = true;
                        name = null;
                    }
                    else if (IsSymbol("[") || IsSymbol("."))
                    {
                        Func<object> key;
                        if (tokens[pos++].text == "[")
                        {
                            key = Expr();
                            Expect("]");
                        }
                        else
                        {
                            if (Peek.kind != Kind.Name) throw new LuaException($"name expected near '{Peek.text}'");
                            string field = tokens[pos++].text;
                            key = () => field;
                        }
                        var owner = place.get;
                        Dictionary<string, object> Table()
                        {
                            var o = owner();
                            return o as Dictionary<string, object> ?? throw new LuaException($"attempt to index a {TypeName(o)} value");
                        }
                        place = new Place
                        {
                            get = () => Table().TryGetValue(ToLuaString(key()), out var v) ? FromClr(v) : null,
                            set = v =>
                            {
                                var table = Table();
                                string k = ToLuaString(key());
                                if (v == null) table.Remove(k);
                                else table[k] = v;
                            },
                        };
                        isCall = false;
                        name = null;
                    }
                    else return place;
                }
            }
        }
    }
}
