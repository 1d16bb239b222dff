namespace Calritix.Backup.Tests;

/// <summary>The servers tests/servers.sh starts on this machine for the tests.</summary>
internal static class TestServers
{
    public const string Host = "127.0.0.1";
    public const string Password = "Calritix.Test1";
    public const int MariaDbPort = 13306;
    public const string MariaDbUser = "calritix";
    public const int PostgreSqlPort = 15432;
    public const string PostgreSqlUser = "calritix";
    public const int FirebirdPort = 3050;
    public const string FirebirdUser = "SYSDBA";
    /// <summary>A folder the Firebird server may write its databases and backups to.</summary>
    public const string FirebirdFolder = "/tmp/calritix-test-servers/firebird";
    public const string AzuriteConnectionString =
        "DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;AccountKey=Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==;BlobEndpoint=http://127.0.0.1:10000/devstoreaccount1;";
    public const string S3ServiceUrl = "http://127.0.0.1:14568";
    public const string S3AccessKey = "S3RVER";
    public const string S3SecretKey = "S3RVER";
    public const int SmtpPort = 10025;
    /// <summary>Each message the SMTP sink receives is written here as an .eml file.</summary>
    public const string MailFolder = "/tmp/calritix-test-servers/mail";
}
