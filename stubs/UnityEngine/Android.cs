// Stand-in for Unity's Android bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaProxy) and Handheld (Unity itself is absent).
// There is no Java VM: the Java classes the game names are C# classes of this assembly marked [JavaClass("java.name")]
// (Unity's player activity here, Google Play services in stubs/GooglePlayServices/). Calls, static fields and constructors
// are looked up by name as JNI does; a missing class, method or field throws, as a Java exception would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Stand-in only: marks a C# class as playing the Java class of that name.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class JavaClassAttribute : Attribute
    {
        public readonly string name;

        public JavaClassAttribute(string name)
        {
            this.name = name;
        }
    }

    public class AndroidJavaObject : IDisposable
    {
        static Dictionary<string, Type> javaClasses;

        object javaObject;
        Type javaClass;
        readonly string className;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            if (!(this is AndroidJavaClass))
                javaObject = Activator.CreateInstance(JavaClass, args.Select(ToJava).ToArray());
        }

        AndroidJavaObject(object javaObject)
        {
            this.javaObject = javaObject;
            javaClass = javaObject.GetType();
            className = javaClass.GetCustomAttribute<JavaClassAttribute>()?.name ?? javaClass.Name;
        }

        Type JavaClass
        {
            get
            {
                if (javaClass == null)
                {
                    javaClasses ??= typeof(AndroidJavaObject).Assembly.GetTypes()
                        .Where(t => t.GetCustomAttribute<JavaClassAttribute>() != null)
                        .ToDictionary(t => t.GetCustomAttribute<JavaClassAttribute>().name);
                    if (!javaClasses.TryGetValue(className, out javaClass))
                        throw new Exception("java.lang.ClassNotFoundException: " + className);
                }
                return javaClass;
            }
        }

        public void Call(string methodName, params object[] args)
        {
            Invoke(methodName, false, args);
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return FromJava<ReturnType>(Invoke(methodName, false, args));
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Invoke(methodName, true, args);
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            return FromJava<ReturnType>(Invoke(methodName, true, args));
        }

        public FieldType Get<FieldType>(string fieldName)
        {
            return FromJava<FieldType>(Field(fieldName, false));
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            return FromJava<FieldType>(Field(fieldName, true));
        }

        /// <summary>Lets the Java object go; this reference can no longer be used.</summary>
        public void Dispose()
        {
            javaObject = null;
        }

        public override string ToString()
        {
            return javaObject != null ? javaObject.ToString() : className;
        }

        object Target(bool isStatic)
        {
            if (isStatic)
                return null;
            if (javaObject == null)
                throw new Exception("java.lang.NullPointerException: no Java object behind " + className);
            return javaObject;
        }

        object Invoke(string methodName, bool isStatic, object[] args)
        {
            object target = Target(isStatic);
            BindingFlags flags = BindingFlags.Public | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
            MethodInfo method = JavaClass.GetMethods(flags).FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
            if (method == null)
                throw new Exception("java.lang.NoSuchMethodError: " + className + "." + methodName);
            try
            {
                return method.Invoke(target, args.Select(ToJava).ToArray());
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        object Field(string fieldName, bool isStatic)
        {
            object target = Target(isStatic);
            BindingFlags flags = BindingFlags.Public | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
            FieldInfo field = JavaClass.GetField(fieldName, flags);
            if (field == null)
                throw new Exception("java.lang.NoSuchFieldError: " + className + "." + fieldName);
            return field.GetValue(target);
        }

        // What C# hands to Java: the Java object behind a reference, or the value itself (a proxy is its own Java object).
        static object ToJava(object value)
        {
            return value is AndroidJavaObject reference ? reference.Target(false) : value;
        }

        // What Java hands to C#: a new reference to a Java object, or the value itself for primitives, strings and arrays.
        internal static object FromJava(object value)
        {
            if (value == null || value is string || value is Array || value is AndroidJavaProxy || value.GetType().IsPrimitive)
                return value;
            return new AndroidJavaObject(value);
        }

        static T FromJava<T>(object value)
        {
            return (T)FromJava(value);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }

    /// <summary>A C# object that implements a Java interface; Java calls its methods through Invoke, by name.</summary>
    public class AndroidJavaProxy
    {
        public readonly AndroidJavaClass javaInterface;

        public AndroidJavaProxy(string javaInterface)
        {
            this.javaInterface = new AndroidJavaClass(javaInterface);
        }

        public virtual AndroidJavaObject Invoke(string methodName, object[] args)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null)
                throw new Exception("No such proxy method: " + GetType().Name + "." + methodName);
            return method.Invoke(this, args.Select(AndroidJavaObject.FromJava).ToArray()) as AndroidJavaObject;
        }
    }

    /// <summary>Unity's player (com.unity3d.player.UnityPlayer): the activity the game runs in.</summary>
    [JavaClass("com.unity3d.player.UnityPlayer")]
    internal sealed class UnityPlayer
    {
        public static readonly object currentActivity = new UnityPlayerActivity();

        [JavaClass("com.unity3d.player.UnityPlayerActivity")]
        internal sealed class UnityPlayerActivity
        {
        }
    }

    public static class Handheld
    {
        /// <summary>Stand-in only: the movies asked for, in order.</summary>
        public static readonly List<string> PlayedMovies = new List<string>();

        /// <summary>No movie is shown: the path is logged and recorded, and the call returns at once as a skipped movie would.</summary>
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
        {
            PlayedMovies.Add(path);
            Debug.Log("PlayFullScreenMovie " + path);
            return true;
        }
    }
}
