/*
 * Pairs an error message with a result code: success, failure or password changed.
 */
namespace ElroNex
{
    public class ErrorObj
    {
        public string Message;

        public ErrorCode Code;

        public enum ErrorCode
        {
            Success = 0,
            Failure = 1,
            PasswordChanged = 2
        }
    }
}
