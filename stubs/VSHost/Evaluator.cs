// The stand-in for Visual Studio: its debugger's expression evaluator, reduced to the forms that
// the DSWatch add-in asks for, evaluated by reflection on the live objects.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace VSHost
{
    /// <summary>
    /// Evaluates C# casts "(Type)operand" (applied to the whole member chain after it), VB's
    /// "ctype(operand, Type)", parentheses, locals, ".Member", ".Method()" and the indexers
    /// [0], ["Name"], (0) and ("Name"), and shows the result as the debugger does.
    /// </summary>
    public class Evaluator
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private readonly IDictionary<string, object> locals;
        private string text;
        private int pos;

        public Evaluator(IDictionary<string, object> locals)
        {
            this.locals = locals;
        }

        public string Evaluate(string expression)
        {
            try
            {
                text = expression;
                pos = 0;
                object value = Operand();
                if (Peek() != '\0')
                    throw new FormatException("Unexpected '" + text.Substring(pos) + "'");
                return Display(value);
            }
            catch (Exception e)
            {
                return "error: " + (e is TargetInvocationException ? e.InnerException : e).Message;
            }
        }

        private static string Display(object value)
        {
            if (value == null)
                return "null";
            if (value is string)
            {
                StringBuilder quoted = new StringBuilder("\"");
                foreach (char c in (string)value)
                {
                    switch (c)
                    {
                        case '"': quoted.Append("\\\""); break;
                        case '\\': quoted.Append("\\\\"); break;
                        case '\r': quoted.Append("\\r"); break;
                        case '\n': quoted.Append("\\n"); break;
                        case '\t': quoted.Append("\\t"); break;
                        default: quoted.Append(c); break;
                    }
                }
                return quoted.Append('"').ToString();
            }
            if (value.GetType().IsPrimitive || value is decimal)
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            return "{" + value.GetType().FullName + "}";
        }

        private object Operand()
        {
            int start = pos;
            if (Eat('('))
            {
                string typeName = Name();
                if (typeName != null && Eat(')') && (char.IsLetter(Peek()) || Peek() == '_' || Peek() == '('))
                    return Cast(Operand(), typeName);
                pos = start;
            }
            return Postfix(Primary());
        }

        private object Primary()
        {
            if (Eat('('))
            {
                object inner = Operand();
                Expect(')');
                return inner;
            }
            string name = Identifier();
            if (name == null)
                throw new FormatException("Expected an expression at '" + text.Substring(pos) + "'");
            if (string.Equals(name, "ctype", StringComparison.OrdinalIgnoreCase) && Eat('('))
            {
                object operand = Operand();
                Expect(',');
                string typeName = Name();
                Expect(')');
                return Cast(operand, typeName);
            }
            object local;
            if (!locals.TryGetValue(name, out local))
                throw new ArgumentException("The name '" + name + "' does not exist in the current context");
            return local;
        }

        private object Postfix(object value)
        {
            while (true)
            {
                if (Eat('.'))
                {
                    string member = Identifier();
                    int start = pos;
                    if (Eat('(') && Eat(')'))
                    {
                        value = Call(value, member);
                        continue;
                    }
                    pos = start;
                    value = Get(value, member);
                }
                else if (Eat('['))
                {
                    value = Index(value, Literal());
                    Expect(']');
                }
                else if (Eat('('))
                {
                    value = Index(value, Literal());
                    Expect(')');
                }
                else
                {
                    return value;
                }
            }
        }

        private static object Get(object target, string name)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                // Mono's class library keeps the framework's private fields under "_" + name.
                foreach (string candidate in new[] { name, "_" + name })
                {
                    PropertyInfo property = type.GetProperty(candidate, Members);
                    if (property != null && property.GetIndexParameters().Length == 0)
                        return property.GetValue(target, null);
                    FieldInfo field = type.GetField(candidate, Members);
                    if (field != null)
                        return field.GetValue(target);
                }
            }
            throw new MissingMemberException("'" + target.GetType().FullName + "' does not contain a definition for '" + name + "'");
        }

        private static object Call(object target, string name)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(name, Members, null, Type.EmptyTypes, null);
                if (method != null)
                    return method.Invoke(target, null);
            }
            throw new MissingMethodException("'" + target.GetType().FullName + "' does not contain a method '" + name + "()'");
        }

        private static object Index(object target, object key)
        {
            // Only public indexers with one parameter whose type equals the key's exact type are
            // found. An array, which exposes no such property, or an indexer taking long given the
            // key 0, fails here, unlike in the debugger.
            foreach (PropertyInfo property in target.GetType().GetProperties())
            {
                ParameterInfo[] parameters = property.GetIndexParameters();
                if (parameters.Length == 1 && parameters[0].ParameterType == key.GetType())
                    return property.GetValue(target, new[] { key });
            }
            throw new MissingMemberException("Cannot apply indexing with [" + key.GetType().Name + "] to '" + target.GetType().FullName + "'");
        }

        private static object Cast(object value, string typeName)
        {
            // Only the keyword int is recognised here. Other C# keywords such as string or double,
            // and VB names such as Integer, must be written as full type names like System.String,
            // where the debugger's own evaluators accept them.
            Type type = typeName == "int" ? typeof(int) : null;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                type = type ?? assembly.GetType(typeName);
            if (type == null)
                throw new TypeLoadException("The type or namespace name '" + typeName + "' could not be found");
            if (value == null ? !type.IsValueType : type.IsInstanceOfType(value))
                return value;
            // Primitive conversions use Convert.ChangeType, which rounds half to even and throws
            // on overflow. So (int)3.5 gives 4 here, where the C# debugger truncates it to 3.
            if (type.IsPrimitive && value.GetType().IsPrimitive)
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            throw new InvalidCastException("Cannot cast '" + (value == null ? "null" : value.GetType().FullName) + "' to '" + type.FullName + "'");
        }

        /// <summary>
        /// An index may only be an unsigned decimal integer or a string literal, where the debugger
        /// accepts any expression.
        /// </summary>
        private object Literal()
        {
            char c = Peek();
            int start = pos;
            if (char.IsDigit(c))
            {
                while (pos < text.Length && char.IsDigit(text[pos]))
                    pos++;
                return int.Parse(text.Substring(start, pos - start), CultureInfo.InvariantCulture);
            }
            if (c != '"')
                throw new FormatException("Expected a number or a string at '" + text.Substring(pos) + "'");
            StringBuilder value = new StringBuilder();
            for (pos++; pos < text.Length && text[pos] != '"'; pos++)
                value.Append(text[pos] == '\\' ? text[++pos] : text[pos]);
            Expect('"');
            return value.ToString();
        }

        /// <summary>A dotted name such as System.Data.DataSet, or null.</summary>
        private string Name()
        {
            string name = Identifier();
            while (name != null && Eat('.'))
                name += "." + Identifier();
            return name;
        }

        private string Identifier()
        {
            Peek();
            int start = pos;
            while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_') && (pos > start || !char.IsDigit(text[pos])))
                pos++;
            return pos > start ? text.Substring(start, pos - start) : null;
        }

        private char Peek()
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos]))
                pos++;
            return pos < text.Length ? text[pos] : '\0';
        }

        private bool Eat(char c)
        {
            if (Peek() != c)
                return false;
            pos++;
            return true;
        }

        private void Expect(char c)
        {
            if (!Eat(c))
                throw new FormatException("Expected '" + c + "' at '" + text.Substring(pos) + "'");
        }
    }
}
