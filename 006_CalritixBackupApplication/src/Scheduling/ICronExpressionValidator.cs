/*
 * Contract that validates a cron expression string and returns a result.
 */
using Calritix.Backup.Shared.Scheduling;

namespace Calritix.Backup.Application.Scheduling;

public interface ICronExpressionValidator
{
    CronExpressionValidationResult Validate(string cronExpression);
}
