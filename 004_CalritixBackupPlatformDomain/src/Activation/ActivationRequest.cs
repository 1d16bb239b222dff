/*
 * Models a client's licence activation request and the status flow an operator takes it through.
 * Create builds a TenantSubscription request with no tenant, and CreateUserRequest builds a User
 * request already tied to a tenant and a subscription. Both start in Requested and check emails,
 * phones and the tax or national id through private helpers that trim the input and throw
 * DomainException. MarkPendingApproval moves Requested to PendingApproval, while
 * MarkAwaitingClientOtp, Approve and Reject accept any status except Approved and Rejected. After
 * Approve, MarkIssued and then MarkDelivered must be called in that order, and EnsureStatus checks
 * each step.
 */
namespace Calritix.Backup.Platform.Domain.Activation;

using Calritix.Backup.Platform.Domain.Common;
using Calritix.Backup.Platform.Domain.Products;
using Calritix.Backup.Platform.Domain.Subscriptions;
using Calritix.Backup.Platform.Domain.Tenants;

using Calritix.Platform.Validation;

/// <summary>
/// Activation request submitted by a client for a product licence. Besides the company name and contact email it
/// can carry the organisation data (legal name, <see cref="EntityType"/> Individual | Corporate, tax or national id,
/// tax office, contact person, <see cref="ContactPhone"/>, address), a billing address (or a "same as the contact
/// address" flag), the login user to create and the machine the licence is bound to; all of these are optional.
/// The contact/user email, the phone numbers and the tax or national id are validated when given.
/// </summary>
public sealed class ActivationRequest : Entity<ActivationRequestId>
{
    /// <summary>
    /// Stores each argument unchanged, because checks and trimming happen in the factory methods
    /// before this call. PendingOtpChallengeId is not a parameter, so a newly built request always
    /// starts with it null.
    /// </summary>
    private ActivationRequest(
        ActivationRequestId id,
        ProductId productId,
        string companyName,
        string contactEmail,
        TenantId? tenantId,
        ActivationRequestStatus status,
        string? approvalNote,
        string? paymentReference,
        Guid? approvedByPlatformUserId,
        DateTimeOffset requestedAtUtc,
        DateTimeOffset? decidedAtUtc,
        string? legalName,
        string? entityType,
        string? taxOrNationalId,
        string? taxOffice,
        string? contactPersonName,
        string? contactPhone,
        string? preferredContactMethod,
        string? countryIso2Code,
        string? provinceName,
        string? districtName,
        string? postalCode,
        string? addressLine,
        bool billingSameAsContactAddress,
        string? billingCountryIso2Code,
        string? billingProvinceName,
        string? billingDistrictName,
        string? billingPostalCode,
        string? billingAddressLine,
        // user (login) info
        string? userFullName,
        string? userEmail,
        string? userPhone,
        // license binding info
        string? machineName,
        string? machineFingerprint,
        ActivationRequestKind kind,
        TenantApplicationSubscriptionId? subscriptionId)
        : base(id)
    {
        ProductId = productId;
        CompanyName = companyName;
        ContactEmail = contactEmail;
        TenantId = tenantId;
        Status = status;
        ApprovalNote = approvalNote;
        PaymentReference = paymentReference;
        ApprovedByPlatformUserId = approvedByPlatformUserId;
        RequestedAtUtc = requestedAtUtc;
        DecidedAtUtc = decidedAtUtc;
        LegalName = legalName;
        EntityType = entityType;
        TaxOrNationalId = taxOrNationalId;
        TaxOffice = taxOffice;
        ContactPersonName = contactPersonName;
        ContactPhone = contactPhone;
        PreferredContactMethod = preferredContactMethod;
        CountryIso2Code = countryIso2Code;
        ProvinceName = provinceName;
        DistrictName = districtName;
        PostalCode = postalCode;
        AddressLine = addressLine;
        BillingSameAsContactAddress = billingSameAsContactAddress;
        BillingCountryIso2Code = billingCountryIso2Code;
        BillingProvinceName = billingProvinceName;
        BillingDistrictName = billingDistrictName;
        BillingPostalCode = billingPostalCode;
        BillingAddressLine = billingAddressLine;
        UserFullName = userFullName;
        UserEmail = userEmail;
        UserPhone = userPhone;
        MachineName = machineName;
        MachineFingerprint = machineFingerprint;
        Kind = kind;
        SubscriptionId = subscriptionId;
    }

    /// <summary>
    /// Set once at creation: Create gives TenantSubscription and CreateUserRequest gives User.
    /// </summary>
    public ActivationRequestKind Kind { get; }

    /// <summary>
    /// Null for requests from Create, set from the start for requests from CreateUserRequest.
    /// </summary>
    public TenantApplicationSubscriptionId? SubscriptionId { get; }

    public ProductId ProductId { get; }
    public string CompanyName { get; }
    public string ContactEmail { get; }

    /// <summary>
    /// Create leaves this null until Approve assigns it, while CreateUserRequest sets it at once.
    /// </summary>
    public TenantId? TenantId { get; private set; }
    public ActivationRequestStatus Status { get; private set; }
    public string? ApprovalNote { get; private set; }
    public string? PaymentReference { get; private set; }
    /// <summary>
    /// Set by MarkAwaitingClientOtp, Approve and Reject alike, so after a rejection it holds the
    /// rejecting user.
    /// </summary>
    public Guid? ApprovedByPlatformUserId { get; private set; }
    public DateTimeOffset RequestedAtUtc { get; }
    /// <summary>
    /// Each of MarkAwaitingClientOtp, Approve and Reject overwrites this, so after an OTP step
    /// followed by Approve it holds the Approve time.
    /// </summary>
    public DateTimeOffset? DecidedAtUtc { get; private set; }

    // pending OTP challenge
    public Guid? PendingOtpChallengeId { get; private set; }

    // org / contact / address data (may be null)
    public string? LegalName { get; }
    /// <summary>
    /// Stored as given; only "Individual" and "Corporate", in any letter case, change how
    /// TaxOrNationalId is checked.
    /// </summary>
    public string? EntityType { get; }
    /// <summary>
    /// Null when the input was blank; otherwise the trimmed value that passed the check.
    /// </summary>
    public string? TaxOrNationalId { get; }
    public string? TaxOffice { get; }
    public string? ContactPersonName { get; }
    /// <summary>
    /// Null when blank; otherwise trimmed and checked by PhoneValidator.
    /// </summary>
    public string? ContactPhone { get; }
    public string? PreferredContactMethod { get; }
    public string? CountryIso2Code { get; }
    public string? ProvinceName { get; }
    public string? DistrictName { get; }
    public string? PostalCode { get; }
    public string? AddressLine { get; }
    /// <summary>
    /// Stored as given; the billing fields are neither cleared nor copied from the contact address
    /// when it is true.
    /// </summary>
    public bool BillingSameAsContactAddress { get; }
    public string? BillingCountryIso2Code { get; }
    public string? BillingProvinceName { get; }
    public string? BillingDistrictName { get; }
    public string? BillingPostalCode { get; }
    public string? BillingAddressLine { get; }

    // user (login) info
    public string? UserFullName { get; }
    /// <summary>
    /// Null when blank; otherwise trimmed and checked by EmailValidator.
    /// </summary>
    public string? UserEmail { get; }
    public string? UserPhone { get; }

    // license binding info
    public string? MachineName { get; }
    public string? MachineFingerprint { get; }

    /// <summary>
    /// Only the product, company name, contact email and request time are required. A tax id or
    /// phone that is blank or whitespace becomes null instead of failing. For example, a
    /// contactPhone of "  " is stored as null, while " abc " goes to ValidatePhone and throws if
    /// PhoneValidator rejects it.
    /// </summary>
    public static ActivationRequest Create(
        ProductId productId,
        string companyName,
        string contactEmail,
        DateTimeOffset requestedAtUtc,
        string? legalName = null,
        string? entityType = null,
        string? taxOrNationalId = null,
        string? taxOffice = null,
        string? contactPersonName = null,
        string? contactPhone = null,
        string? preferredContactMethod = null,
        string? countryIso2Code = null,
        string? provinceName = null,
        string? districtName = null,
        string? postalCode = null,
        string? addressLine = null,
        bool billingSameAsContactAddress = false,
        string? billingCountryIso2Code = null,
        string? billingProvinceName = null,
        string? billingDistrictName = null,
        string? billingPostalCode = null,
        string? billingAddressLine = null,
        string? userFullName = null,
        string? userEmail = null,
        string? userPhone = null,
        string? machineName = null,
        string? machineFingerprint = null)
    {
        // Arguments run left to right, so an empty company name fails before the contact email is
        // looked at. The contact email goes through Guard.NotEmpty and then ValidateEmail, so it
        // is both required and format-checked.
        return new ActivationRequest(
            ActivationRequestId.New(),
            productId,
            Guard.NotEmpty(companyName, nameof(companyName)),
            ValidateEmail(Guard.NotEmpty(contactEmail, nameof(contactEmail)), nameof(contactEmail)),
            null,
            ActivationRequestStatus.Requested,
            null,
            null,
            null,
            requestedAtUtc,
            null,
            legalName,
            entityType,
            string.IsNullOrWhiteSpace(taxOrNationalId)
                ? null
                : ValidateTaxOrNationalId(taxOrNationalId, entityType),
            taxOffice,
            contactPersonName,
            string.IsNullOrWhiteSpace(contactPhone)
                ? null
                : ValidatePhone(contactPhone, nameof(contactPhone)),
            preferredContactMethod,
            countryIso2Code,
            provinceName,
            districtName,
            postalCode,
            addressLine,
            billingSameAsContactAddress,
            billingCountryIso2Code,
            billingProvinceName,
            billingDistrictName,
            billingPostalCode,
            billingAddressLine,
            userFullName,
            string.IsNullOrWhiteSpace(userEmail)
                ? null
                : ValidateEmail(userEmail, nameof(userEmail)),
            string.IsNullOrWhiteSpace(userPhone)
                ? null
                : ValidatePhone(userPhone, nameof(userPhone)),
            machineName,
            machineFingerprint,
            ActivationRequestKind.TenantSubscription,
            null);
    }

    /// <summary>
    /// Activation request for an extra user of an existing tenant subscription. It is linked to the tenant and the
    /// subscription from the start and carries no organisation or address data.
    /// </summary>
    public static ActivationRequest CreateUserRequest(
        ProductId productId,
        TenantId tenantId,
        TenantApplicationSubscriptionId subscriptionId,
        string companyName,
        string contactEmail,
        string userFullName,
        string userEmail,
        DateTimeOffset requestedAtUtc,
        string? userPhone = null,
        string? machineName = null,
        string? machineFingerprint = null)
    {
        // The runs of nulls and false fill the organisation fields (legal name through preferred
        // contact method), the contact address, the billing flag and the billing address.
        // userEmail is a required parameter, yet a blank value is stored as null like the optional
        // fields. userFullName is passed through without any check.
        return new ActivationRequest(
            ActivationRequestId.New(),
            productId,
            Guard.NotEmpty(companyName, nameof(companyName)),
            ValidateEmail(Guard.NotEmpty(contactEmail, nameof(contactEmail)), nameof(contactEmail)),
            tenantId,
            ActivationRequestStatus.Requested,
            null,
            null,
            null,
            requestedAtUtc,
            null,
            null, null, null, null, null, null, null,
            null, null, null, null, null,
            false,
            null, null, null, null, null,
            userFullName,
            string.IsNullOrWhiteSpace(userEmail)
                ? null
                : ValidateEmail(userEmail, nameof(userEmail)),
            string.IsNullOrWhiteSpace(userPhone)
                ? null
                : ValidatePhone(userPhone, nameof(userPhone)),
            machineName,
            machineFingerprint,
            ActivationRequestKind.User,
            subscriptionId);
    }

    // client sign-up email/phone must be valid, otherwise messages to these addresses would never arrive.
    private static string ValidateEmail(string value, string paramName)
    {
        var trimmed = value.Trim();
        if (!EmailValidator.IsValid(trimmed))
        {
            throw new DomainException($"'{paramName}' is not a valid email address.");
        }

        return trimmed;
    }

    private static string ValidatePhone(string value, string paramName)
    {
        var trimmed = value.Trim();
        if (!PhoneValidator.IsValid(trimmed))
        {
            throw new DomainException($"'{paramName}' is not a valid phone number.");
        }

        return trimmed;
    }

    // tax number / national id: a natural person (entityType=Individual) needs a TCKN, a corporation (Corporate)
    // a VKN; if the type is not given, either is accepted.
    private static string ValidateTaxOrNationalId(string value, string? entityType)
    {
        var trimmed = value.Trim();
        // Maps entityType to true for Individual, false for Corporate and null for anything else,
        // including null or an unknown word.
        bool? isIndividual = string.Equals(entityType, "Individual", StringComparison.OrdinalIgnoreCase)
            ? true
            : string.Equals(entityType, "Corporate", StringComparison.OrdinalIgnoreCase)
                ? false
                : null;

        // A known type checks the id against that type only. With no known type, IsValidEither
        // accepts an id valid as either kind.
        if (!(isIndividual.HasValue ? TaxIdentityValidator.IsValid(trimmed, isIndividual.Value) : TaxIdentityValidator.IsValidEither(trimmed)))
        {
            throw new DomainException("Tax or national id is not a valid VKN/TCKN.");
        }

        return trimmed;
    }

    /// <summary>
    /// Allowed only from Requested; from any other status EnsureStatus throws.
    /// </summary>
    public void MarkPendingApproval()
    {
        EnsureStatus(ActivationRequestStatus.Requested);
        Status = ActivationRequestStatus.PendingApproval;
    }

    /// <summary>
    /// Records the approver, note and decision time, but not a tenant; TenantId stays as it was
    /// until Approve.
    /// </summary>
    public void MarkAwaitingClientOtp(Guid approvedByPlatformUserId, string? note, Guid otpChallengeId, DateTimeOffset decidedAtUtc)
    {
        // This check and the guard below run before any property changes, so if either throws the
        // request stays as it was.
        if (Status is ActivationRequestStatus.Approved or ActivationRequestStatus.Rejected)
        {
            throw new DomainException($"Activation request with status '{Status}' cannot be approved.");
        }

        ApprovedByPlatformUserId = Guard.NotEmpty(approvedByPlatformUserId, nameof(approvedByPlatformUserId));
        Status = ActivationRequestStatus.AwaitingClientOtp;
        // A blank note is stored as null, and any other note is trimmed.
        ApprovalNote = string.IsNullOrWhiteSpace(note) ? null : note.Trim();
        DecidedAtUtc = decidedAtUtc;
        PendingOtpChallengeId = otpChallengeId;
    }

    /// <summary>
    /// Only while AwaitingClientOtp; it replaces the challenge id and leaves every other field
    /// alone.
    /// </summary>
    public void UpdatePendingOtpChallenge(Guid otpChallengeId)
    {
        EnsureStatus(ActivationRequestStatus.AwaitingClientOtp);
        PendingOtpChallengeId = otpChallengeId;
    }

    /// <summary>
    /// Accepted from Requested, PendingApproval, AwaitingClientOtp or any other status except
    /// Approved and Rejected. PendingOtpChallengeId is left as it was.
    /// </summary>
    public void Approve(TenantId tenantId, Guid approvedByPlatformUserId, string? note, DateTimeOffset decidedAtUtc)
    {
        if (Status is ActivationRequestStatus.Approved or ActivationRequestStatus.Rejected)
        {
            throw new DomainException($"Activation request with status '{Status}' cannot be approved.");
        }

        ApprovedByPlatformUserId = Guard.NotEmpty(approvedByPlatformUserId, nameof(approvedByPlatformUserId));
        // Overwrites any tenant already set, including the one a User request got at creation.
        TenantId = tenantId;
        Status = ActivationRequestStatus.Approved;
        ApprovalNote = string.IsNullOrWhiteSpace(note) ? null : note.Trim();
        DecidedAtUtc = decidedAtUtc;
    }

    /// <summary>
    /// Uses the same guard as Approve, so a request can be rejected from any status except Approved
    /// and Rejected.
    /// </summary>
    public void Reject(Guid approvedByPlatformUserId, string? note, DateTimeOffset decidedAtUtc)
    {
        if (Status is ActivationRequestStatus.Approved or ActivationRequestStatus.Rejected)
        {
            throw new DomainException($"Activation request with status '{Status}' cannot be rejected.");
        }

        ApprovedByPlatformUserId = Guard.NotEmpty(approvedByPlatformUserId, nameof(approvedByPlatformUserId));
        Status = ActivationRequestStatus.Rejected;
        ApprovalNote = string.IsNullOrWhiteSpace(note) ? null : note.Trim();
        DecidedAtUtc = decidedAtUtc;
    }

    /// <summary>
    /// Only an approved request can become Issued.
    /// </summary>
    public void MarkIssued()
    {
        EnsureStatus(ActivationRequestStatus.Approved);
        Status = ActivationRequestStatus.Issued;
    }

    /// <summary>
    /// Only an issued request can become Delivered, so the order is always Approved, Issued,
    /// Delivered.
    /// </summary>
    public void MarkDelivered()
    {
        EnsureStatus(ActivationRequestStatus.Issued);
        Status = ActivationRequestStatus.Delivered;
    }

    /// <summary>
    /// No status check, so this can run at any point and replaces any earlier reference.
    /// </summary>
    public void AttachPaymentReference(string paymentReference)
    {
        PaymentReference = Guard.NotEmpty(paymentReference, nameof(paymentReference));
    }

    /// <summary>
    /// Requires an exact status match and names both the expected and the actual status in the
    /// exception message.
    /// </summary>
    private void EnsureStatus(ActivationRequestStatus expected)
    {
        if (Status != expected)
        {
            throw new DomainException($"Expected status '{expected}' but was '{Status}'.");
        }
    }
}
