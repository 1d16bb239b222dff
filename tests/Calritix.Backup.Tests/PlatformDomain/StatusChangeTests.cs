/*
 * Checks the status-change methods of five domain types: tenant, tenant user, tenant machine,
 * product category and storage server. Each accepted call flips IsActive and returns a record with
 * the id, the previous and new status, the reason, a trimmed note, the operator and the time. The
 * shared AssertRefused helper reads IsActive, expects a DomainException, then reads the flag
 * again, which proves a refused call has no side effect. The last two tests cover Tenant's
 * contact, billing-mirror and legal-identity rules, where a rejected update must leave the earlier
 * values in place.
 */
using Calritix.Backup.Platform.Domain.Common;
using Calritix.Backup.Platform.Domain.Geography;
using Calritix.Backup.Platform.Domain.Products;
using Calritix.Backup.Platform.Domain.Storage;
using Calritix.Backup.Platform.Domain.Tenants;

namespace Calritix.Backup.Tests.PlatformDomain;

public sealed class StatusChangeTests
{
    /// <summary>
    /// Fixed UTC instant used as the change time so recorded timestamps compare exactly; later
    /// steps offset it with AddDays.
    /// </summary>
    private static readonly DateTimeOffset T0 = new(2025, 1, 10, 9, 0, 0, TimeSpan.Zero);
    /// <summary>
    /// Non-empty operator id; the refusal test shows Guid.Empty is rejected as an operator, so this
    /// must stay non-empty.
    /// </summary>
    private static readonly Guid Operator = Guid.Parse("6f1c1f1e-0000-4000-8000-000000000003");

    [Fact]
    public void Tenant_ChangeStatus_flips_and_records_the_change()
    {
        var tenant = NewTenant();
        // The note is passed padded with spaces, and the record must hold it trimmed.
        var off = tenant.ChangeStatus(false, TenantStatusChangeReason.PaymentOverdue, " gecikme ", Operator, T0);
        Assert.False(tenant.IsActive);
        Assert.Equal((tenant.Id, true, false, TenantStatusChangeReason.PaymentOverdue, "gecikme", Operator, T0),
            (off.TenantId, off.PreviousStatus, off.NewStatus, off.Reason, off.Note, off.ChangedByPlatformUserId, off.ChangedAtUtc));

        // A whitespace-only note is stored as null, not as an empty string, as the next assertion
        // checks.
        var on = tenant.ChangeStatus(true, TenantStatusChangeReason.Reactivated, " ", Operator, T0.AddDays(1));
        Assert.Equal((false, true, (string?)null), (on.PreviousStatus, on.NewStatus, on.Note));
        Assert.True(tenant.IsActive);
    }

    [Fact]
    public void TenantUser_ChangeStatus_activates_a_pending_admin_with_a_record()
    {
        // A pending admin starts inactive with IsTenantAdmin set, and the padded email comes back
        // trimmed.
        var user = TenantUser.RegisterPendingAdmin(TenantId.New(), "Ayşe Yılmaz", " ayse@acme.com ", T0);
        Assert.Equal((false, true, "ayse@acme.com"), (user.IsActive, user.IsTenantAdmin, user.Email));

        // An empty-string note also ends up as null in the record, like a whitespace one.
        var change = user.ChangeStatus(true, TenantUserStatusChangeReason.Reactivated, "", Operator, T0);
        Assert.True(user.IsActive);
        Assert.Equal((user.Id, false, true, (string?)null), (change.UserId, change.PreviousStatus, change.NewStatus, change.Note));
    }

    [Fact]
    public void TenantMachine_ChangeStatus_deactivates_with_a_record()
    {
        // Optional responsible-person fields: a blank name becomes null while the contact is
        // trimmed.
        var machine = TenantMachine.Register(TenantId.New(), "PC-1", "fp-1", T0, " ", " ali@acme.com ");
        Assert.Equal(((string?)null, "ali@acme.com"), (machine.ResponsiblePersonName, machine.ResponsiblePersonContact));

        var change = machine.ChangeStatus(false, TenantMachineStatusChangeReason.Other, " çalındı ", Operator, T0);
        Assert.False(machine.IsActive);
        Assert.Equal((machine.Id, true, false, "çalındı"), (change.MachineId, change.PreviousStatus, change.NewStatus, change.Note));
    }

    [Fact]
    public void ProductCategory_ChangeStatus_deactivates_with_a_record()
    {
        // Name and description are trimmed, and a blank code becomes null.
        var category = ProductCategory.Create(" Yedekleme ", " ", " Açıklama ");
        Assert.Equal(("Yedekleme", (string?)null, "Açıklama"), (category.Name, category.Code, category.Description));

        var change = category.ChangeStatus(false, ProductCategoryStatusChangeReason.Merged, null, Operator, T0);
        Assert.False(category.IsActive);
        Assert.Equal((category.Id, true, false, ProductCategoryStatusChangeReason.Merged), (change.CategoryId, change.PreviousStatus, change.NewStatus, change.Reason));
    }

    [Fact]
    public void StorageServer_ChangeStatus_deactivates_with_a_record()
    {
        // The region is trimmed on register; the previous status of true in the record shows a new
        // server starts active.
        var server = StorageServer.Register("S3-1", "https://s3.local", " ist ", "access", "secret", true, 1000, T0);
        Assert.Equal("ist", server.Region);

        var change = server.ChangeStatus(false, StorageServerStatusChangeReason.MaintenanceRequired, null, Operator, T0);
        Assert.False(server.IsActive);
        Assert.Equal((server.Id, true, false, Operator), (change.StorageServerId, change.PreviousStatus, change.NewStatus, change.ChangedByPlatformUserId));
    }

    [Fact]
    public void Refused_status_changes_throw_and_leave_IsActive_unchanged()
    {
        var tenant = NewTenant();
        // A new tenant is already active, so asking to activate it again is refused.
        AssertRefused(() => tenant.IsActive, () => tenant.ChangeStatus(true, TenantStatusChangeReason.Reactivated, null, Operator, T0));
        // Reason Other with a whitespace-only note is refused. The user, machine, category and
        // server lines below refuse Other with a blank or null note in the same way.
        AssertRefused(() => tenant.IsActive, () => tenant.ChangeStatus(false, TenantStatusChangeReason.Other, "  ", Operator, T0));
        // Guid.Empty as the operator is refused even with a concrete reason and the right
        // direction.
        AssertRefused(() => tenant.IsActive, () => tenant.ChangeStatus(false, TenantStatusChangeReason.ContractEnded, null, Guid.Empty, T0));

        var user = TenantUser.Register(TenantId.New(), "Ali", "ali@acme.com", false, T0);
        AssertRefused(() => user.IsActive, () => user.ChangeStatus(true, TenantUserStatusChangeReason.Reactivated, "x", Operator, T0));
        AssertRefused(() => user.IsActive, () => user.ChangeStatus(false, TenantUserStatusChangeReason.Other, " ", Operator, T0));

        // Machines, categories and servers start active (the earlier tests record a previous
        // status of true), so the activation attempts below are refused.
        var machine = TenantMachine.Register(TenantId.New(), "PC-1", "fp-1", T0);
        AssertRefused(() => machine.IsActive, () => machine.ChangeStatus(true, TenantMachineStatusChangeReason.Reactivated, null, Operator, T0));
        AssertRefused(() => machine.IsActive, () => machine.ChangeStatus(false, TenantMachineStatusChangeReason.Other, null, Operator, T0));

        var category = ProductCategory.Create("Yedekleme", null, null);
        AssertRefused(() => category.IsActive, () => category.ChangeStatus(true, ProductCategoryStatusChangeReason.Reactivated, null, Operator, T0));
        AssertRefused(() => category.IsActive, () => category.ChangeStatus(false, ProductCategoryStatusChangeReason.Other, "", Operator, T0));

        var server = StorageServer.Register("S3-1", "https://s3.local", null, "access", "secret", true, 1000, T0);
        AssertRefused(() => server.IsActive, () => server.ChangeStatus(true, StorageServerStatusChangeReason.Reactivated, null, Operator, T0));
        AssertRefused(() => server.IsActive, () => server.ChangeStatus(false, StorageServerStatusChangeReason.Other, null, Operator, T0));
    }

    [Fact]
    public void Tenant_contact_rules_and_billing_mirror()
    {
        // Title and contact email are trimmed on create, taxOrNationalId is passed as a named
        // optional argument, and the tenant starts active.
        var tenant = Tenant.Create(" Acme ", TenantEntityType.Corporate, " info@acme.com ", 5, T0, taxOrNationalId: "1234567890");
        Assert.Equal(("Acme", "info@acme.com", "1234567890", true), (tenant.Title, tenant.ContactEmail, tenant.TaxOrNationalId, tenant.IsActive));

        tenant.ChangeContactDetails("Ali", "+90 532 123 45 67", TenantContactMethod.Sms);
        // A blank phone with WhatsApp as the method is refused, and the SMS contact details set
        // just before survive the failed call.
        Assert.Throws<DomainException>(() => tenant.ChangeContactDetails("Veli", " ", TenantContactMethod.WhatsApp));
        Assert.Equal(("Ali", "+90 532 123 45 67", TenantContactMethod.Sms), (tenant.ContactPersonName, tenant.ContactPhone, tenant.PreferredContactMethod));

        // With true as the first argument, the billing fields follow the location. The next
        // UpdateLocation therefore copies the country, the trimmed postal code and the address
        // line into them.
        tenant.UpdateBillingAddress(true, null, null, null, null, null);
        var country = CountryId.New();
        tenant.UpdateLocation(null, country, null, null, " 34000 ", " Cad. 1 ");
        Assert.Equal((country, "34000", "Cad. 1"), (tenant.BillingCountryId!.Value, tenant.BillingPostalCode, tenant.BillingAddressLine));

        // With false, billing keeps its own values, such as the trimmed postal code. A later
        // location change no longer reaches them, so BillingCountryId stays null.
        tenant.UpdateBillingAddress(false, null, null, null, " 06000 ", null);
        tenant.UpdateLocation(null, CountryId.New(), null, null, "35000", null);
        Assert.Equal(((CountryId?)null, "06000"), (tenant.BillingCountryId, tenant.BillingPostalCode));
    }

    [Fact]
    public void Tenant_ChangeLegalIdentity_with_an_invalid_id_keeps_type_and_id()
    {
        var tenant = Tenant.Create("Acme", TenantEntityType.Corporate, "info@acme.com", 5, T0, taxOrNationalId: "1234567890");

        // Switching to Individual with the ten-digit corporate id is refused, and type, id and tax
        // office stay as they were.
        Assert.Throws<DomainException>(() => tenant.ChangeLegalIdentity(TenantEntityType.Individual, "1234567890", "Kadıköy"));
        Assert.Equal((TenantEntityType.Corporate, "1234567890", (string?)null), (tenant.EntityType, tenant.TaxOrNationalId, tenant.TaxOffice));

        // An eleven-digit id is accepted for Individual, and both the id and the tax office are
        // trimmed.
        tenant.ChangeLegalIdentity(TenantEntityType.Individual, " 10000000146 ", " Kadıköy ");
        Assert.Equal((TenantEntityType.Individual, "10000000146", "Kadıköy"), (tenant.EntityType, tenant.TaxOrNationalId, tenant.TaxOffice));
    }

    private static Tenant NewTenant() => Tenant.Create("Acme", TenantEntityType.Corporate, "info@acme.com", 5, T0);

    /// <summary>
    /// Reads IsActive before the call so the test proves the refused change left the flag
    /// unchanged, not just that it threw.
    /// </summary>
    private static void AssertRefused(Func<bool> isActive, Action change)
    {
        var before = isActive();
        Assert.Throws<DomainException>(change);
        Assert.Equal(before, isActive());
    }
}
