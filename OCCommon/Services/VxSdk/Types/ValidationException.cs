/*
 * Maps validation outcomes to (ok, message) pairs. The exception always gives failure with its
 * message. An SDK Value gives success with empty text when IsSuccessful holds, and otherwise
 * failure with its string form.
 */
using System;
using OCCommon.Extensions;
using VxSdkNet.Results;

namespace OCCommon.Services.VxSdk.Types
{
    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message) { }

        public (bool, string) GetValidationResult() => (false, Message);
    }

    internal static class ValidationResultExtensions
    {
        public static (bool, string) GetValidationResult(this Value value) => (value.IsSuccessful(), value.IsSuccessful() ? string.Empty : value.ToString());
    }
}
