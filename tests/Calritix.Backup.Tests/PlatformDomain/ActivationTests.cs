/*
 * Tests for activation domain objects: one-time code challenges, activation requests and issued
 * activation documents. Each test drives an object through its state methods with fixed
 * timestamps. It checks that refused calls throw DomainException and leave the earlier state
 * untouched. A request moves from Requested through PendingApproval and AwaitingClientOtp to
 * Approved or Rejected, and then on to Issued and Delivered; a decision cannot be taken twice.
 */
using Calritix.Backup.Platform.Domain.Activation;
using Calritix.Backup.Platform.Domain.Common;
using Calritix.Backup.Platform.Domain.Notifications;
using Calritix.Backup.Platform.Domain.Otp;
using Calritix.Backup.Platform.Domain.Products;
using Calritix.Backup.Platform.Domain.Subscriptions;
using Calritix.Backup.Platform.Domain.Tenants;

namespace Calritix.Backup.Tests.PlatformDomain;

public sealed class ActivationTests
{
    /// <summary>
    /// A fixed clock lets expiry and decision times be compared exactly.
    /// </summary>
    private static readonly DateTimeOffset T0 = new(2025, 1, 10, 9, 0, 0, TimeSpan.Zero);
    /// <summary>
    /// This is the deciding platform user in these tests; only its being non-empty matters, since
    /// Guid.Empty is refused as an approver.
    /// </summary>
    private static readonly Guid Operator = Guid.Parse("6f1c1f1e-0000-4000-8000-000000000001");

    [Fact]
    public void OtpChallenge_TryConsume_reports_each_outcome()
    {
        var expiry = T0.AddMinutes(5);
        var limited = NewChallenge(expiry);
        // Each of the five wrong codes counts as an attempt. The sixth call is refused with
        // TooManyAttempts even though its code is correct, and the challenge stays unconsumed.
        for (var i = 0; i < 5; i++)
        {
            Assert.Equal(OtpVerificationOutcome.CodeMismatch, limited.TryConsume("ffff", T0));
        }

        Assert.Equal(5, limited.AttemptCount);
        Assert.Equal(OtpVerificationOutcome.TooManyAttempts, limited.TryConsume("a1b2", T0));
        Assert.False(limited.IsConsumed);

        var used = NewChallenge(expiry);
        // Consuming at exactly the expiry instant succeeds, so the expiry bound is inclusive. A
        // later call on the same challenge reports AlreadyConsumed rather than Expired.
        Assert.Equal(OtpVerificationOutcome.Success, used.TryConsume("a1b2", expiry));
        Assert.Equal(expiry, used.ConsumedAtUtc);
        Assert.Equal(OtpVerificationOutcome.AlreadyConsumed, used.TryConsume("a1b2", expiry.AddHours(1)));

        var late = NewChallenge(expiry);
        // One tick past expiry gives Expired without counting an attempt, so AttemptCount stays 0.
        Assert.Equal(OtpVerificationOutcome.Expired, late.TryConsume("a1b2", expiry.AddTicks(1)));
        Assert.Equal(0, late.AttemptCount);

        // An empty Guid in the fourth argument is refused at creation.
        Assert.Throws<DomainException>(() => OtpChallenge.Create(OtpPurpose.ActivationApproval, NotificationChannel.Email,
            "a@b.com", Guid.Empty, "a1b2", expiry, T0));
    }

    [Fact]
    public void ActivationRequest_Create_trims_validates_and_nulls_blank_optionals()
    {
        // Surrounding spaces are trimmed. A whitespace-only phone and an empty user email become
        // null instead of being refused as malformed.
        var request = ActivationRequest.Create(ProductId.New(), " Acme ", " info@acme.com.tr ", T0,
            entityType: "corporate", taxOrNationalId: " 1234567890 ", contactPhone: " ", userEmail: "");

        Assert.Equal(("Acme", "info@acme.com.tr", "1234567890"), (request.CompanyName, request.ContactEmail, request.TaxOrNationalId));
        Assert.Null(request.ContactPhone);
        Assert.Null(request.UserEmail);
        Assert.Equal((ActivationRequestStatus.Requested, ActivationRequestKind.TenantSubscription), (request.Status, request.Kind));
        Assert.Null(request.TenantId);

        // An eleven-digit id is accepted unchanged when no entity type is given.
        Assert.Equal("10000000146", ActivationRequest.Create(ProductId.New(), "A", "a@b.com", T0, taxOrNationalId: "10000000146").TaxOrNationalId);
        // An address with nothing after @ is refused, and so is a three-digit phone.
        Assert.Throws<DomainException>(() => ActivationRequest.Create(ProductId.New(), "A", "a@", T0));
        Assert.Throws<DomainException>(() => ActivationRequest.Create(ProductId.New(), "A", "a@b.com", T0, contactPhone: "123"));
        // The entity type spelled Corporate paired with the eleven-digit id is refused, whereas
        // the earlier lowercase corporate with a ten-digit id passed.
        Assert.Throws<DomainException>(() => ActivationRequest.Create(ProductId.New(), "A", "a@b.com", T0,
            entityType: "Corporate", taxOrNationalId: "10000000146"));
    }

    [Fact]
    public void ActivationRequest_CreateUserRequest_links_tenant_and_subscription()
    {
        var tenant = TenantId.New();
        var subscription = TenantApplicationSubscriptionId.New();
        // A user request carries the tenant and subscription from creation, while Create leaves
        // TenantId null until approval; LegalName stays unset.
        var request = ActivationRequest.CreateUserRequest(ProductId.New(), tenant, subscription, "Acme", "info@acme.com",
            "Ayşe Yılmaz", " ayse@acme.com ", T0, machineName: "PC-1");

        Assert.Equal((ActivationRequestKind.User, tenant, subscription), (request.Kind, request.TenantId!.Value, request.SubscriptionId!.Value));
        Assert.Equal("ayse@acme.com", request.UserEmail);
        Assert.Null(request.LegalName);
    }

    [Fact]
    public void ActivationRequest_runs_the_approval_flow_to_delivery()
    {
        var request = NewRequest();
        var otp = Guid.NewGuid();
        var tenant = TenantId.New();

        request.MarkPendingApproval();
        // A whitespace-only note is stored as null.
        request.MarkAwaitingClientOtp(Operator, "  ", Guid.NewGuid(), T0);
        // The pending challenge id can be replaced while the request awaits the client's code. The
        // asserted id is this replacement, not the one given to MarkAwaitingClientOtp.
        request.UpdatePendingOtpChallenge(otp);
        Assert.Equal((ActivationRequestStatus.AwaitingClientOtp, otp), (request.Status, request.PendingOtpChallengeId!.Value));
        Assert.Null(request.ApprovalNote);

        // Approval records the tenant, the trimmed note, the approver and the decision time.
        request.Approve(tenant, Operator, " tamam ", T0.AddHours(1));
        Assert.Equal((tenant, "tamam", Operator, T0.AddHours(1)),
            (request.TenantId!.Value, request.ApprovalNote, request.ApprovedByPlatformUserId!.Value, request.DecidedAtUtc!.Value));
        request.MarkIssued();
        request.MarkDelivered();
        // A payment reference can still be attached after delivery, and it is trimmed.
        request.AttachPaymentReference(" P-1 ");
        Assert.Equal((ActivationRequestStatus.Delivered, "P-1"), (request.Status, request.PaymentReference));

        var rejected = NewRequest();
        // A rejected request keeps TenantId null.
        rejected.Reject(Operator, "eksik belge", T0);
        Assert.Equal(ActivationRequestStatus.Rejected, rejected.Status);
        Assert.Null(rejected.TenantId);
    }

    [Fact]
    public void ActivationRequest_decision_without_approver_throws_and_leaves_the_request_open()
    {
        // Each of the three decisions gets Guid.Empty as the deciding user.
        Action<ActivationRequest>[] decisions =
        [
            r => r.Approve(TenantId.New(), Guid.Empty, "n", T0),
            r => r.Reject(Guid.Empty, "n", T0),
            r => r.MarkAwaitingClientOtp(Guid.Empty, "n", Guid.NewGuid(), T0),
        ];

        foreach (var decide in decisions)
        {
            var request = NewRequest();
            // The failed call must change no field, and the same request must still accept a later
            // valid approval with a null note.
            Assert.Throws<DomainException>(() => decide(request));
            Assert.Equal(ActivationRequestStatus.Requested, request.Status);
            Assert.Null(request.TenantId);
            Assert.Null(request.ApprovalNote);
            Assert.Null(request.DecidedAtUtc);
            Assert.Null(request.PendingOtpChallengeId);

            request.Approve(TenantId.New(), Operator, null, T0);
            Assert.Equal(ActivationRequestStatus.Approved, request.Status);
        }
    }

    [Fact]
    public void ActivationRequest_refuses_out_of_order_steps_and_redecisions()
    {
        var request = NewRequest();
        // From Requested, issuing, delivering, replacing an OTP challenge and attaching a payment
        // reference are all refused.
        Assert.Throws<DomainException>(() => request.MarkIssued());
        Assert.Throws<DomainException>(() => request.MarkDelivered());
        Assert.Throws<DomainException>(() => request.UpdatePendingOtpChallenge(Guid.NewGuid()));
        Assert.Throws<DomainException>(() => request.AttachPaymentReference(" "));
        request.MarkPendingApproval();
        // Entering PendingApproval a second time is refused, and the status stays as it was.
        Assert.Throws<DomainException>(() => request.MarkPendingApproval());
        Assert.Equal(ActivationRequestStatus.PendingApproval, request.Status);

        var tenant = TenantId.New();
        // Approval is allowed straight from PendingApproval, with no OTP step.
        request.Approve(tenant, Operator, "ilk", T0);
        // Once the request is approved, each of the three further decisions throws, and the first
        // decision's tenant, note and time remain.
        Assert.Throws<DomainException>(() => request.Approve(TenantId.New(), Operator, "ikinci", T0.AddDays(1)));
        Assert.Throws<DomainException>(() => request.Reject(Operator, "ikinci", T0.AddDays(1)));
        Assert.Throws<DomainException>(() => request.MarkAwaitingClientOtp(Operator, "ikinci", Guid.NewGuid(), T0.AddDays(1)));
        Assert.Equal((ActivationRequestStatus.Approved, tenant, "ilk", T0),
            (request.Status, request.TenantId!.Value, request.ApprovalNote, request.DecidedAtUtc!.Value));

        var rejected = NewRequest();
        rejected.Reject(Operator, null, T0);
        // Approving a rejected request throws, so the rejection stands.
        Assert.Throws<DomainException>(() => rejected.Approve(tenant, Operator, null, T0));
        Assert.Equal(ActivationRequestStatus.Rejected, rejected.Status);
    }

    [Fact]
    public void ActivationDocument_is_issued_then_delivered_once()
    {
        // Issuing with no request id and empty content is refused.
        Assert.Throws<DomainException>(() => ActivationDocument.Issue(TenantId.New(), ProductId.New(), null, [], T0, null));

        var document = ActivationDocument.Issue(TenantId.New(), ProductId.New(), ActivationRequestId.New(), [1, 2, 3], T0, T0.AddYears(1));
        Assert.Equal(ActivationDocumentDeliveryStatus.Issued, document.DeliveryStatus);
        // A second MarkDelivered throws, and the status stays Delivered.
        document.MarkDelivered();
        Assert.Throws<DomainException>(() => document.MarkDelivered());
        Assert.Equal(ActivationDocumentDeliveryStatus.Delivered, document.DeliveryStatus);
    }

    private static ActivationRequest NewRequest() => ActivationRequest.Create(ProductId.New(), "Acme", "info@acme.com", T0);

    /// <summary>
    /// Every challenge from this helper holds the code a1b2, is created at T0 and expires at the
    /// given time, so tests vary only the expiry.
    /// </summary>
    private static OtpChallenge NewChallenge(DateTimeOffset expiry) =>
        OtpChallenge.Create(OtpPurpose.ActivationApproval, NotificationChannel.Email, "info@acme.com", Guid.NewGuid(), "a1b2", expiry, T0);
}
