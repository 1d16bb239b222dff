using Calritix.Backup.Platform.Ui.Models;

namespace Calritix.Backup.Platform.Ui.Services;

/// <summary>
/// Each call accepts an optional CancellationToken. The preview window treats an
/// InvalidOperationException from PreviewOfflineRequestAsync as a failed request, not as an invalid
/// file.
/// </summary>
public interface IActivationRequestService
{
    Task<IReadOnlyList<ActivationRequestRow>> ListPendingAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The note is optional here, whereas RejectAsync requires one.
    /// </summary>
    Task ApproveAsync(
        string requestId,
        string? note,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// A rejection must carry a note, unlike an approval.
    /// </summary>
    Task RejectAsync(
        string requestId,
        string approvalNote,
        CancellationToken cancellationToken = default);

    /// <summary>Offline-file upload path - see <see cref="ActivationRequestOfflineSubmission"/>.</summary>
    Task<ActivationRequestImportResult> ImportOfflineRequestAsync(
        ActivationRequestOfflineSubmission submission,
        CancellationToken cancellationToken = default);

    /// <summary>Validates an opened file against the server (product code, activation key,
    /// existing-tenant match) WITHOUT creating anything - lets the preview window show real
    /// server-side indicators before the user commits.
    /// </summary>
    Task<ActivationRequestPreviewResult> PreviewOfflineRequestAsync(
        ActivationRequestOfflineSubmission submission,
        CancellationToken cancellationToken = default);

    /// <summary>Exchanges a verification code for the activation result. Throws
    /// <see cref="InvalidOperationException"/> with a user-facing message on a wrong/expired/
    /// attempt-exhausted code.</summary>
    Task<ActivationRequestImportResult> ImportOtpVerificationAsync(
        Guid requestId,
        string code,
        CancellationToken cancellationToken = default);

    /// <summary>Deletes a pending request. Throws <see cref="InvalidOperationException"/> with a
    /// user-facing message on an unknown id.</summary>
    Task DeleteAsync(
        string requestId,
        CancellationToken cancellationToken = default);
}
