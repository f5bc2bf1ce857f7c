// Stand-in for the host application's API exceptions (Autodesk.Revit.Exceptions): what the stand-in throws where
// the host throws, each deriving from the framework exception of the same kind. The add-in names none of them (it
// catches the framework's exceptions), so they are not public.
namespace Autodesk.Revit.Exceptions
{
    internal class ArgumentException : System.ArgumentException
    {
        public ArgumentException(string message) : base(message) { }
    }

    internal class ArgumentNullException : ArgumentException
    {
        public ArgumentNullException(string parameterName) : base("The argument must not be null: " + parameterName) { }
    }

    internal class ArgumentOutOfRangeException : ArgumentException
    {
        public ArgumentOutOfRangeException(string parameterName, string message) : base(message + " (" + parameterName + ")") { }
    }

    internal class InvalidOperationException : System.InvalidOperationException
    {
        public InvalidOperationException(string message) : base(message) { }
    }

    internal class ModificationOutsideTransactionException : InvalidOperationException
    {
        public ModificationOutsideTransactionException(string message) : base(message) { }
    }

    internal class FileNotFoundException : System.IO.FileNotFoundException
    {
        public FileNotFoundException(string message) : base(message) { }
    }
}
