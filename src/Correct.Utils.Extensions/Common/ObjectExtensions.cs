/*
 * Throws when a reference argument is null, using a caller-supplied exception if given, otherwise
 * an ArgumentNullException whose Russian message names the argument and calling method.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace Correct.Utils.Extensions.Common
{
    public static class ObjectExtensions
    {
        public static void ThrowIfNull<T>(this T argument, string? argumentName = null, Exception? exception = null) where T: class
        {
            if (argument != null)
            {
                return;
            }
            
            // A supplied exception takes precedence, and no message is built.
            if (exception != null)
            {
                throw exception;
            }

            // A blank name yields an empty string, which later selects the unknown-argument
            // wording; otherwise the trailing space joins the next fragment.
            var wrappedArgumentName = string.IsNullOrWhiteSpace(argumentName)
                    ? string.Empty
                    : $"{argumentName.Wrap("\"")} ";

            // Frame 1 is whichever method called ThrowIfNull, for example Wrap.
            var method = new StackFrame(1, true).GetMethod();

            var exceptionMessage = new StringBuilder();
            exceptionMessage.Append(string.IsNullOrWhiteSpace(wrappedArgumentName)
                ? "Неизвестный аргумент "
                : $"Аргумент {wrappedArgumentName}");
            exceptionMessage.Append($"в методе \"{method.Name}\" не может быть null");

            throw new ArgumentNullException(argumentName, exceptionMessage.ToString());
        }
    }
}
