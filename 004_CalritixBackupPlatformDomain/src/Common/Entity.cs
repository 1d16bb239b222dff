namespace Calritix.Backup.Platform.Domain.Common;

public abstract class Entity<TId>
{
    protected Entity()
    {
        // EF Core / serialization için boş ctor; Id ctor ile set edilir.
    }

    protected Entity(TId id)
    {
        Id = id;
    }

    /// <summary>
    /// Has no setter, so only a constructor assigns the Id.
    /// </summary>
    public TId Id { get; }
}
