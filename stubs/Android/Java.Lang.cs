// Stand-in for Java.Lang: the base of every bound Java object, and the Java exception types the parts catch.
using System;

namespace Java.Lang
{
    /// <summary>
    /// Bound classes such as this one are normally backed by a Java object, but here there is no
    /// Java side: Handle is always zero, and Dispose releases nothing.
    /// </summary>
    public class Object : IDisposable
    {
        public IntPtr Handle
        {
            // Always zero, unlike .NET for Android, where Handle is the JNI reference to the Java
            // peer object.
            get { return IntPtr.Zero; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Does nothing here, whereas the bound class releases its Java peer reference at this
        /// point.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public static implicit operator Object(Object[] value)
        {
            return value == null ? null : new JavaArray(value);
        }
    }

    /// <summary>
    /// A Java array passed where a Java object is expected.
    /// </summary>
    public class JavaArray : Object
    {
        internal JavaArray(Object[] items)
        {
            Items = items;
        }

        public Object[] Items { get; private set; }
    }

    public class Throwable : System.Exception
    {
        public Throwable()
        {
        }

        public Throwable(string message)
            : base(message)
        {
        }

        public Throwable(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class Exception : Throwable
    {
        public Exception()
        {
        }

        public Exception(string message)
            : base(message)
        {
        }

        public Exception(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException()
        {
        }

        public RuntimeException(string message)
            : base(message)
        {
        }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message)
            : base(message)
        {
        }
    }

    public interface IRunnable
    {
        void Run();
    }

    public class Runnable : Object, IRunnable
    {
        private readonly Action _action;

        public Runnable(Action action)
        {
            _action = action;
        }

        public void Run()
        {
            _action?.Invoke();
        }
    }

    public class StringBuilder : Object
    {
        private readonly System.Text.StringBuilder _builder = new System.Text.StringBuilder();

        public StringBuilder Append(string value)
        {
            _builder.Append(value);
            return this;
        }

        public StringBuilder Append(char value)
        {
            _builder.Append(value);
            return this;
        }

        public override string ToString()
        {
            return _builder.ToString();
        }
    }
}
