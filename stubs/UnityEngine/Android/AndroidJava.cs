// Stand-in for Unity's AndroidJavaObject / AndroidJavaClass (plain, headless): calls go by reflection to the
// Java-class stand-ins in stubs/Android, found by Java class name.
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>The stand-in Java object (null for a class).</summary>
        private readonly object instance;

        /// <summary>The stand-in type playing the Java class.</summary>
        private readonly Type javaClass;

        /// <summary>
        /// Unity's AndroidJavaObject also has a public constructor taking a Java class name and
        /// arguments, which this stub lacks; here only the stub's own code makes these objects.
        /// </summary>
        internal AndroidJavaObject(object instance, Type javaClass)
        {
            this.instance = instance;
            this.javaClass = javaClass;
        }

        public void Call(string methodName, params object[] args)
        {
            Invoke(instance, methodName, BindingFlags.Instance, args);
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return Convert<ReturnType>(Invoke(instance, methodName, BindingFlags.Instance, args));
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Invoke(null, methodName, BindingFlags.Static, args);
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            return Convert<ReturnType>(Invoke(null, methodName, BindingFlags.Static, args));
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            FieldInfo field = javaClass.GetField(fieldName, Any | BindingFlags.Static);
            if (field == null)
                throw new AndroidJavaException("java.lang.NoSuchFieldError: no static field with name='" + fieldName + "' in " + javaClass.Name);
            return Convert<FieldType>(field.GetValue(null));
        }

        private object Invoke(object target, string methodName, BindingFlags kind, object[] args)
        {
            args = args ?? new object[0];
            // This stub takes the first method with that name and argument count, ignoring the
            // argument types, while Unity picks the Java method by the signature it builds from
            // the arguments.
            MethodInfo method = javaClass.GetMethods(Any | kind)
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
            if (method == null)
                throw new AndroidJavaException("java.lang.NoSuchMethodError: no " + (kind == BindingFlags.Static ? "static " : "")
                    + "method with name='" + methodName + "' and " + args.Length + " arguments in " + javaClass.Name);

            // Java objects cross the bridge as the stand-ins they wrap.
            object[] javaArgs = args.Select(a => a is AndroidJavaObject o ? o.instance : a).ToArray();
            return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, javaArgs, null);
        }

        /// <summary>Plain values come back as they are; Java objects come back wrapped.</summary>
        private static T Convert<T>(object value)
        {
            if (value == null)
                return default(T);
            if (typeof(T) == typeof(AndroidJavaObject))
                return (T)(object)new AndroidJavaObject(value, value.GetType());
            return (T)value;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
            : base(null, FindClass(className))
        {
        }

        private static Type FindClass(string className)
        {
            Type type = global::Android.JavaClasses.Find(className);
            if (type == null)
                throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
            return type;
        }
    }

    public sealed class AndroidJavaException : Exception
    {
        internal AndroidJavaException(string message)
            : base(message)
        {
        }
    }
}
