using Calritix.Backup.Application.Scheduling;
using Quartz;

namespace Calritix.Backup.Infrastructure.Scheduling;

/// <summary>
/// Checks text against Quartz's cron format (seconds first, "?" for an unused day field), the
/// format the scheduler builds its triggers from.
/// </summary>
public sealed class QuartzCronExpressionValidator : ICronExpressionValidator
{
    public CronExpressionValidationResult Validate(string cronExpression)
    {
        if (string.IsNullOrWhiteSpace(cronExpression))
        {
            return CronExpressionValidationResult.Failure("CRON ifadesi boş olamaz.");
        }

        try
        {
            CronExpression.Parse(cronExpression.Trim());
            return CronExpressionValidationResult.Success();
        }
        catch (FormatException ex)
        {
            return CronExpressionValidationResult.Failure("Geçersiz CRON ifadesi: " + ex.Message);
        }
    }
}
