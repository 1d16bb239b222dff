/*
 * Offers only one operation, a read-only list of user limit validation rows.
 */
using Calritix.Backup.Platform.Ui.Models;

namespace Calritix.Backup.Platform.Ui.Services;

public interface IUserLimitValidationService
{
    Task<IReadOnlyList<UserLimitValidationRow>> ListAsync(CancellationToken cancellationToken = default);
}
