/*
 * Holds an error flag, code and message, defaulting to no error.
 */
namespace AIMAPI.Classes.General
{
    public class ErrorMessage
    {
        public bool IsError = false;
        public string Code = string.Empty;
        public string Message = string.Empty;
    }
}
