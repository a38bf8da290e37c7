// Stands in for Java.Lang of Mono.Android: the Java exception types the head catches and java.lang.Math.
namespace Java.Lang
{
    /// <summary>
    /// These types take only a message, while the real ones also accept a cause.
    /// </summary>
    public class Throwable : System.Exception
    {
        public Throwable(string message) : base(message)
        {
        }
    }

    public class Exception : Throwable
    {
        public Exception(string message) : base(message)
        {
        }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message)
        {
        }
    }

    public class NullPointerException : RuntimeException
    {
        public NullPointerException(string message) : base(message)
        {
        }
    }

    public class Error : Throwable
    {
        public Error(string message) : base(message)
        {
        }
    }

    public class OutOfMemoryError : Error
    {
        public OutOfMemoryError(string message) : base(message)
        {
        }
    }

    public static class Math
    {
        public static double Pow(double a, double b) => System.Math.Pow(a, b);

        public static double Cos(double a) => System.Math.Cos(a);

        public static double Sin(double a) => System.Math.Sin(a);

        public static double ToRadians(double angdeg) => angdeg / 180.0 * System.Math.PI;
    }
}
