// Stand-in for the Dialogue System's Lua layer: a MoonSharp environment, registered C# functions, DialogueLua tables.
using System;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using MoonSharp.Interpreter;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public static class Lua
    {
        static Script env;

        // MoonSharp takes the stand-in engine for Unity and prints that Unity's asset loader is missing: keep that quiet.
        static Lua()
        {
            var output = Console.Out;
            Console.SetOut(System.IO.TextWriter.Null);
            try
            {
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Script).TypeHandle);
            }
            finally
            {
                Console.SetOut(output);
            }
        }

        internal static Script environment => env ??= NewEnvironment();

        public struct Result
        {
            public static readonly Result noResult = new Result(DynValue.Nil);
            readonly DynValue value;

            public Result(DynValue value) { this.value = value; }

            DynValue V => value ?? DynValue.Nil;
            public bool hasReturnValue => !V.IsNil();
            public bool isString => V.Type == DataType.String;
            public string asString => ToText(V);
            public bool asBool => ToBool(V);
            public float asFloat => (float)ToNumber(V);
            public int asInt => (int)ToNumber(V);
        }

        static Script NewEnvironment()
        {
            var s = new Script(CoreModules.Preset_SoftSandbox);
            s.Options.DebugPrint = m => Debug.Log(m);
            foreach (var name in new[] { "Actor", "Item", "Location", "Variable", "Conversation" }) s.Globals[name] = new Table(s);
            s.Globals["Quest"] = s.Globals["Item"];
            return s;
        }

        internal static void Reset() => env = null;

        internal static Table GetTable(string name)
        {
            var t = environment.Globals.Get(name);
            if (t.Type == DataType.Table) return t.Table;
            var table = new Table(environment);
            environment.Globals[name] = table;
            return table;
        }

        public static Result Run(string luaCode, bool debug = false, bool allowExceptions = false)
        {
            if (string.IsNullOrEmpty(luaCode)) return Result.noResult;
            try
            {
                if (debug) Debug.Log("Lua: " + luaCode);
                var r = environment.DoString(luaCode);
                if (r.Type == DataType.Tuple) r = r.Tuple.Length > 0 ? r.Tuple[0] : DynValue.Nil;
                return new Result(r);
            }
            catch (Exception e) when (!allowExceptions)
            {
                var message = e is InterpreterException ie ? ie.DecoratedMessage ?? ie.Message : e.Message;
                Debug.LogError("Lua: " + luaCode + " failed: " + message);
                return Result.noResult;
            }
        }

        public static bool IsTrue(string luaCondition, bool debug = false, bool allowExceptions = false)
        {
            return string.IsNullOrEmpty(luaCondition) || Run("return " + luaCondition, debug, allowExceptions).asBool;
        }

        public static void RegisterFunction(string functionName, object target, MethodInfo method)
        {
            if (method == null)
            {
                Debug.LogWarning("Lua: no method to register as " + functionName);
                return;
            }
            var ps = method.GetParameters();
            environment.Globals[functionName] = DynValue.NewCallback((ctx, args) =>
            {
                // Each argument converts to the type the method declares, and a missing or nil one
                // takes the parameter's default; the Dialogue System's own Lua interpreter hands
                // numbers over as double, so functions registered there declare double parameters.
                var a = new object[ps.Length];
                for (int i = 0; i < ps.Length; i++)
                {
                    var type = ps[i].ParameterType;
                    a[i] = i < args.Count && !args[i].IsNil() ? ToClr(args[i], type)
                        : ps[i].HasDefaultValue ? ps[i].DefaultValue : Default(type);
                }
                object r;
                try
                {
                    r = method.Invoke(method.IsStatic ? null : target, a);
                }
                catch (TargetInvocationException e)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
                return method.ReturnType == typeof(void) ? DynValue.Nil : ToLua(r);
            }, functionName);
        }

        public static void UnregisterFunction(string functionName)
        {
            env?.Globals.Remove(functionName);
        }

        static object Default(Type t) => t.IsValueType ? Activator.CreateInstance(t) : null;

        static object ToClr(DynValue v, Type t)
        {
            if (t == typeof(string)) return ToText(v);
            if (t == typeof(bool)) return ToBool(v);
            if (t.IsEnum) return v.Type == DataType.String ? Enum.Parse(t, v.String, true) : Enum.ToObject(t, (int)ToNumber(v));
            if (t.IsPrimitive || t == typeof(decimal)) return Convert.ChangeType(ToNumber(v), t, CultureInfo.InvariantCulture);
            var o = v.ToObject();
            return t.IsInstanceOfType(o) ? o : Default(t);
        }

        internal static DynValue ToLua(object o)
        {
            switch (o)
            {
                case null: return DynValue.Nil;
                case DynValue d: return d;
                case bool b: return DynValue.NewBoolean(b);
                case string s: return DynValue.NewString(s);
                case Enum e: return DynValue.NewString(e.ToString());
                case IConvertible c: return DynValue.NewNumber(c.ToDouble(CultureInfo.InvariantCulture));
                default: return DynValue.NewString(o.ToString());
            }
        }

        internal static string ToText(DynValue v)
        {
            switch (v.Type)
            {
                case DataType.Nil: case DataType.Void: return string.Empty;
                case DataType.String: return v.String;
                case DataType.Number: return v.Number.ToString(CultureInfo.InvariantCulture);
                case DataType.Boolean: return v.Boolean ? "true" : "false";
                default: return v.ToPrintString();
            }
        }

        internal static bool ToBool(DynValue v)
        {
            switch (v.Type)
            {
                case DataType.Boolean: return v.Boolean;
                case DataType.Number: return v.Number != 0;
                case DataType.String: return string.Equals(v.String, "true", StringComparison.OrdinalIgnoreCase);
                default: return false;
            }
        }

        internal static double ToNumber(DynValue v)
        {
            switch (v.Type)
            {
                case DataType.Number: return v.Number;
                case DataType.Boolean: return v.Boolean ? 1 : 0;
                case DataType.String: return double.TryParse(v.String, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
                default: return 0;
            }
        }

        // A database value as Lua sees it: numbers and booleans by their text, the rest as strings.
        internal static DynValue FromText(string s)
        {
            if (s == null) return DynValue.Nil;
            if (bool.TryParse(s, out var b)) return DynValue.NewBoolean(b);
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return DynValue.NewNumber(d);
            return DynValue.NewString(s);
        }
    }

    public static class SymbolExtensions
    {
        public static MethodInfo GetMethodInfo(Expression<Action> expression) => (expression.Body as MethodCallExpression)?.Method
            ?? throw new ArgumentException("GetMethodInfo needs a lambda that calls one method.");
    }

    public static class DialogueLua
    {
        public static string StringToTableIndex(string s) => string.IsNullOrEmpty(s) ? string.Empty : Regex.Replace(s, @"[^\p{L}\p{N}_]", "_");

        public static Lua.Result GetVariable(string variable) => new Lua.Result(Lua.GetTable("Variable").Get(StringToTableIndex(variable)));

        public static void SetVariable(string variable, object value) => Lua.GetTable("Variable")[StringToTableIndex(variable)] = Lua.ToLua(value);

        public static Lua.Result GetActorField(string actor, string field) => GetTableField("Actor", actor, field);

        public static void SetActorField(string actor, string field, object value) => SetTableField("Actor", actor, field, value);

        public static Lua.Result GetLocalizedActorField(string actor, string field)
        {
            if (!string.IsNullOrEmpty(Localization.Language))
            {
                var r = GetActorField(actor, field + " " + Localization.Language);
                if (r.asString != string.Empty) return r;
            }
            return GetActorField(actor, field);
        }

        internal static Lua.Result GetTableField(string table, string element, string field)
        {
            var e = Lua.GetTable(table).Get(StringToTableIndex(element));
            return new Lua.Result(e.Type == DataType.Table ? e.Table.Get(StringToTableIndex(field)) : DynValue.Nil);
        }

        internal static void SetTableField(string table, string element, string field, object value)
        {
            var t = Lua.GetTable(table);
            var key = StringToTableIndex(element);
            var e = t.Get(key);
            if (e.Type != DataType.Table)
            {
                e = DynValue.NewTable(Lua.environment);
                t[key] = e;
            }
            e.Table[StringToTableIndex(field)] = Lua.ToLua(value);
        }

        // Sets the database's actors and variables in the Lua tables.
        internal static void AddDatabase(DialogueDatabase db)
        {
            // This stub loads only actors and variables, so the Item, Quest, Location and
            // Conversation tables stay empty; the Dialogue System also fills those tables from the
            // database's items, quests, locations and conversations.
            foreach (var a in db.actors)
            {
                SetTableField("Actor", a.Name, "Name", a.Name);
                SetTableField("Actor", a.Name, "IsPlayer", a.IsPlayer);
                if (a.fields != null) foreach (var f in a.fields) SetTableField("Actor", a.Name, f.title, Lua.FromText(f.value));
            }
            foreach (var v in db.variables) Lua.GetTable("Variable")[StringToTableIndex(v.Name)] = Lua.FromText(v.InitialValue);
        }
    }

    public static class Localization
    {
        public static string Language { get; set; } = string.Empty;
    }
}
