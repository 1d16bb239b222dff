/*
 * Lists the database engines a backup source can use, each with a display name.
 */
using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Domain.Sources;

public enum DatabaseProviderKind
{
    [Display(Name = "Microsoft SQL Server")]
    SqlServer = 0,

    [Display(Name = "PostgreSQL")]
    PostgreSql = 1,

    [Display(Name = "MySQL")]
    MySql = 2,

    [Display(Name = "IBM DB2")]
    Db2 = 3,

    [Display(Name = "Oracle")]
    Oracle = 4,

    [Display(Name = "Firebird")]
    Firebird = 5
}
