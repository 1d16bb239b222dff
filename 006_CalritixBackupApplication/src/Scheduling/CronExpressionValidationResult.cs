/*
 * Holds the outcome of validating a cron expression and is built through the Success and Failure
 * factories.
 */
namespace Calritix.Backup.Application.Scheduling
{
    public sealed record CronExpressionValidationResult(
        bool Succeeded,
        string Message = "")
    {
        /// <summary>
        /// Success leaves Message empty, while Failure stores the message the caller passes in.
        /// </summary>
        public static CronExpressionValidationResult Success() => new(true);

        public static CronExpressionValidationResult Failure(string message) => new(false, message);
    }
}
