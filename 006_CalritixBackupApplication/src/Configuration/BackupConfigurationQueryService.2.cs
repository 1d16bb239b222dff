using Calritix.Backup.Application.Security;
using Calritix.Backup.Application.ServiceControl;
using Calritix.Backup.Shared.Certificates;
using Calritix.Backup.Shared.Compression;
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.Databases;
using Calritix.Backup.Shared.Encryption;
using Calritix.Backup.Shared.Recovery;
using Calritix.Backup.Shared.Retention;
using Calritix.Backup.Shared.Scheduling;
using Calritix.Backup.Shared.Sources;
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Application.Configuration;
