using Calritix.Backup.Platform.Domain.Common;

namespace Calritix.Backup.Platform.Domain.Geography;

/// <summary>
/// Operatörün korumakta olduğu il altında bir ilçe katalog kaydı.
/// <see cref="Province"/> ile aynı operatör sözlüğü kategorisi - belirli bir
/// kuruluşa ait değil, yalnızca platform seviyesinde bir kategori olarak yönetilir.
/// </summary>
public sealed class District : Entity<DistrictId>
{
    private District(DistrictId id, ProvinceId provinceId, string name, bool isActive, DateTimeOffset createdAtUtc)
        : base(id)
    {
        ProvinceId = provinceId;
        Name = name;
        IsActive = isActive;
        CreatedAtUtc = createdAtUtc;
    }

    public ProvinceId ProvinceId { get; private set; }
    public string Name { get; private set; }
    public bool IsActive { get; private set; }
    public DateTimeOffset CreatedAtUtc { get; }

    /// <summary>
    /// New districts start active. The province id is stored as given, without a lookup.
    /// </summary>
    public static District Register(ProvinceId provinceId, string name, DateTimeOffset createdAtUtc) =>
        new(DistrictId.New(), provinceId, Guard.NotEmpty(name, nameof(name)), isActive: true, createdAtUtc);

    /// <summary>
    /// Only the name can change. No method reassigns ProvinceId after registration.
    /// </summary>
    public void UpdateDefinition(string name) => Name = Guard.NotEmpty(name, nameof(name));

    /// <summary>
    /// No guard applies. Setting the current value again changes nothing.
    /// </summary>
    public void SetActive(bool isActive) => IsActive = isActive;
}
