// The ERP host's part: it creates a class by its full name and calls a public method by name.
//   Example.exe <Namespace.Class> [constructor args...] -- <Method> [args...] [-- <Method> [args...]]...
// Each call goes to the same instance, as the ERP makes several calls on one object.
// Arguments are converted to the parameter types (text, numbers, bool, enums, comma lists for arrays,
// else a type's constructor from one text, e.g. a certificate from its file);
// "@file" gives the file's text, or for a document parameter (or an interface a document class
// implements) the document loaded from it. A ref/out document parameter takes no argument: it starts as
// a new empty document, as the ERP passes it; a ref document the ERP fills (a key) takes one when given.
// The return value (a Task awaited, a document as its XML) is printed, then each ref/out value.
namespace Example
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Xml.Serialization;

    public static class Program
    {
        public static int Main(string[] args)
        {
            List<string[]> parts = Split(args);
            if (parts.Count < 2 || parts[0].Length == 0 || parts.Skip(1).Any(p => p.Length == 0))
            {
                Console.Error.WriteLine("usage: Example.exe <Namespace.Class> [constructor args...] -- <Method> [args...] [-- <Method> [args...]]...");
                return 2;
            }
            try
            {
                Type type = FindType(parts[0][0]);
                object target = null;
                foreach (string[] call in parts.Skip(1))
                {
                    string[] callArgs = call.Skip(1).ToArray();
                    object[] values = null;
                    MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
                        .Where(m => m.Name == call[0])
                        .OrderBy(m => m.GetParameters().Length)
                        .Where(m => TryConvert(m.GetParameters(), callArgs, false, out values) || TryConvert(m.GetParameters(), callArgs, true, out values))
                        .FirstOrDefault();
                    if (method == null)
                        throw new MissingMethodException(type.FullName, call[0] + " taking " + callArgs.Length + " argument(s)");
                    if (!method.IsStatic && target == null)
                        target = Create(type, parts[0].Skip(1).ToArray());
                    object result = method.Invoke(method.IsStatic ? null : target, values);
                    if (result is Task task)
                    {
                        task.GetAwaiter().GetResult();
                        result = task.GetType().IsGenericType ? task.GetType().GetProperty("Result").GetValue(task) : null;
                    }
                    if (method.ReturnType != typeof(void) && method.ReturnType != typeof(Task))
                        Console.WriteLine(Show(result));
                    foreach (ParameterInfo parameter in method.GetParameters().Where(p => p.ParameterType.IsByRef))
                        Console.WriteLine(parameter.Name + ": " + Show(values[parameter.Position]));
                }
                return 0;
            }
            catch (TargetInvocationException ex)
            {
                Console.Error.WriteLine(ex.InnerException);
                return 1;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.GetType().Name + ": " + ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// The class with its constructor arguments, then each call, split at "--".
        /// </summary>
        private static List<string[]> Split(string[] args)
        {
            List<string[]> parts = new List<string[]> { new string[0] };
            foreach (string arg in args)
            {
                if (arg == "--")
                    parts.Add(new string[0]);
                else
                    parts[parts.Count - 1] = parts[parts.Count - 1].Concat(new[] { arg }).ToArray();
            }
            return parts;
        }

        private static Type FindType(string fullName)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string file in Directory.GetFiles(folder, "*.dll").Concat(Directory.GetFiles(folder, "*.exe")))
            {
                try
                {
                    Type type = Assembly.LoadFrom(file).GetType(fullName);
                    if (type != null)
                        return type;
                }
                catch (BadImageFormatException)
                {
                }
            }
            throw new TypeLoadException("No class " + fullName);
        }

        private static object Create(Type type, string[] ctorArgs)
        {
            object[] values = null;
            ConstructorInfo constructor = type.GetConstructors()
                .OrderBy(c => c.GetParameters().Length)
                .Where(c => TryConvert(c.GetParameters(), ctorArgs, false, out values))
                .FirstOrDefault();
            if (constructor == null)
                throw new MissingMethodException(type.FullName, "constructor taking " + ctorArgs.Length + " argument(s)");
            return constructor.Invoke(values);
        }

        /// <summary>
        /// Converts the arguments to the parameters' types; optional parameters left over keep their defaults.
        /// With refDocumentsGiven, a ref document parameter takes an argument too.
        /// </summary>
        private static bool TryConvert(ParameterInfo[] parameters, string[] args, bool refDocumentsGiven, out object[] values)
        {
            values = new object[parameters.Length];
            int next = 0;
            try
            {
                foreach (ParameterInfo parameter in parameters)
                {
                    Type type = parameter.ParameterType.IsByRef ? parameter.ParameterType.GetElementType() : parameter.ParameterType;
                    if (parameter.ParameterType.IsByRef && (parameter.IsOut || (StartsNew(type) && !refDocumentsGiven)))
                        values[parameter.Position] = StartsNew(type) ? Activator.CreateInstance(type) : null;
                    else if (next < args.Length)
                        values[parameter.Position] = Convert(args[next++], type);
                    else if (parameter.IsOptional)
                        values[parameter.Position] = parameter.DefaultValue;
                    else
                        return false;
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException || ex is TargetInvocationException)
            {
                return false;
            }
            return next == args.Length;
        }

        /// <summary>
        /// A ref/out document, or another class with a parameterless constructor (a StringBuilder log), starts new.
        /// </summary>
        private static bool StartsNew(Type type)
        {
            return IsDocument(type) || (type.IsClass && type != typeof(string) && type.GetConstructor(Type.EmptyTypes) != null);
        }

        private static bool IsDocument(Type type)
        {
            return LoadMethod(type) != null;
        }

        private static MethodInfo LoadMethod(Type type)
        {
            return type.GetMethod("LoadXml", new[] { typeof(string) }) ?? type.GetMethod("loadXML", new[] { typeof(string) });
        }

        private static object Convert(string arg, Type type)
        {
            if (type.IsInterface)
                type = type.Assembly.GetTypes().FirstOrDefault(t => !t.IsAbstract && type.IsAssignableFrom(t) && IsDocument(t)) ?? type;
            if (IsDocument(type))
            {
                object document = Activator.CreateInstance(type);
                LoadMethod(type).Invoke(document, new object[] { arg.StartsWith("@") ? File.ReadAllText(arg.Substring(1)) : arg });
                return document;
            }
            if (arg.StartsWith("@"))
                arg = File.ReadAllText(arg.Substring(1));
            if (type.IsArray)
            {
                string[] items = arg.Length == 0 ? new string[0] : arg.Split(',');
                Array array = Array.CreateInstance(type.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++)
                    array.SetValue(Convert(items[i], type.GetElementType()), i);
                return array;
            }
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum)
                return Enum.Parse(type, arg, true);
            if (type == typeof(object))
                return arg;
            if (!typeof(IConvertible).IsAssignableFrom(type) && type.GetConstructor(new[] { typeof(string) }) != null)
                return Activator.CreateInstance(type, arg);
            return System.Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
        }

        private static string Show(object value)
        {
            if (value == null)
                return "(null)";
            PropertyInfo xml = value.GetType().GetProperty("OuterXml") ?? value.GetType().GetProperty("xml");
            if (xml != null)
                return (string)xml.GetValue(value);
            if (value is string || value.GetType().IsPrimitive || value is decimal || value is DateTime || value is Enum)
                return System.Convert.ToString(value, CultureInfo.InvariantCulture);
            if (value is IEnumerable items)
                return string.Join(Environment.NewLine, items.Cast<object>().Select(Show));
            try
            {
                StringWriter text = new StringWriter();
                new XmlSerializer(value.GetType()).Serialize(text, value);
                return text.ToString();
            }
            catch (InvalidOperationException)
            {
                return value.ToString();
            }
        }
    }
}
