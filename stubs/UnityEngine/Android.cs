// Stand-in for Unity's Android bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaProxy) and Handheld (Unity itself is absent).
// Android's JNI is absent: no Java object exists, every call returns the default value of its type (null for an object).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
        }

        internal string className { get; }

        public void Call(string methodName, params object[] args)
        {
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return default(ReturnType);
        }

        public void CallStatic(string methodName, params object[] args)
        {
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            return default(ReturnType);
        }

        public FieldType Get<FieldType>(string fieldName)
        {
            return default(FieldType);
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            return default(FieldType);
        }

        public void Dispose()
        {
        }

        public override string ToString()
        {
            return className;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }

    /// <summary>A C# object that implements a Java interface; Java would call its methods through Invoke, by name.</summary>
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
            return method.Invoke(this, args) as AndroidJavaObject;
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
