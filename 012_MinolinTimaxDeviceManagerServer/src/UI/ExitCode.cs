/*
 * Numbered exit codes, with Success at 0 and every other outcome a distinct nonzero value.
 */
namespace Minolin.Timax.DeviceManager.Server.UI
{
    public enum ExitCode
    {
        Success = 0,
        IncorrectParameter = 1,
        ServiceNotFound = 2,
        InvalidCommand = 3,
        UnknownError = 4,
        Permission = 5,
        InvalidOperation = 6,
        AlreadyStopped = 7,
        AlreadyStarted = 8,
        AlreadyPaused = 9
    }
}
