/*
 * Names the keys under which the app saves and reads its settings, and adds a helper that builds
 * compound keys by joining parts with hyphens. Stored data depends on each constant's string
 * value, not its identifier. Renaming a constant is harmless, but changing a value orphans
 * whatever was saved under the old string.
 */
namespace ObvaVex.Commissioning
{
    using System.Linq;

    public static class RegistryKeys
    {
        public const string S3BucketName = "S3BucketName";
        public const string S3Region = "S3Region";
        public const string S3IdentityPoolId = "S3IdentityPoolId";
        public const string S3SignPublicKey = "S3SignPublicKey";
        public const string S3Type = "S3Type";
        public const string PackageInfo = "PackageInfo";
        public const string LastAuthDate = "LastAuthDate";
        public const string EulaVersion = "EulaVersion";
        public const string NFCChannelPassword = "NFCChannelPassword";
        public const string BLEChannelPassword = "BLEChannelPassword";
        public const string BrandContentsDownloaded = "BrandContentsDownloaded";
        public const string ApplicationLanguage = "ApplicationLanguage";
        public const string Oauth2DataAccessToken = "Oauth2DataAccessToken"; //Google
        public const string Oauth2DataRefreshToken = "Oauth2DataRefreshToken"; //Google
        public const string Tenant = "Tenant";
        public const string ContentTenant = "ContentTenant";
        public const string ContentUser = "ContentUser";
        public const string ContentPassword = "ContentPassword";
        public const string ContentToken = "ContentToken";
        public const string ContentEnvironment = "ContentEnvironment";
        public const string TcpIp = "TcpIp";
        public const string Token = "Token";
        public const string AskRegisterDevice = "AskRegisterDevice";
        public const string CheckAppVersion = "CheckAppVersion";
        public const string MinAppVersion = "MinAppVersion";
        public const string ContentUpdateCheck = "ContentUpdateCheck";
        public const string WiFiPassword = "WiFiPassword";
        public const string ContentUoM = "ContentUoM";
        public const string ISAIUoM = "ISAIUoM";

        /// <summary>
        /// Indexed modbus node used in simulation mode
        /// </summary>
        public const string ModbusNode = "ModbusNode";

        public const string PriberoUserEnabled = "PriberoUserEnabled";
        public const string LoggedAsDeveloper = "LoggedAsDeveloper";
        public const string PgdxUser = "PgdxUser";
        public const string PgdxPassword = "PgdxPassword";
        public const string FeedVisited = "FeedVisited";
        public const string CachedFeedResult = "CachedFeedResult";
        public const string CachedContactsResult = "CachedContactsResult";
        /// <summary>
        /// The ".2" is part of the key, so values saved under the earlier key string are no longer
        /// found, and this setting starts empty.
        /// </summary>
        public const string CachedExportPositionAnswer = "CachedExportPositionAnswer.2"; //Use 2 to reload
        
        //Log
        public const string VerboseDebug = "VerboseDebug";
        public const string LogMgmtDBVersion = "LogMgmtDBVersion";
        public const string LogMgmtAskSendLogsOnConnection = "LogMgmtAskSendLogsOnConnection";
        public const string LogMgmtExportPeriod = "LogMgmtExportPeriod";
        public const string LogMgmtDownloadPeriod = "LogMgmtDownloadPeriod";
        /// <summary>
        /// The stored key is the string value, which differs from the constant's name. Look up
        /// saved data by the value.
        /// </summary>
        public const string LogMgmtDefaultExportEMails = "LogExportDefaultMail";
        public const string LogMgmtDownloadOnConnection = "LogMgmtDownloadOnConnection";
        public const string LogMgmtLastLogDownloadEpochPrefix = "LogMgmtLastLogDownloadEpoch_";
        public const string LogMgmtDefaultExportAttachmentFileName = "LogExportDefaultAttachmentFileName";

        /// <summary>
        /// Gets the product key.
        /// </summary>
        /// <param name="keys">The keys.</param>
        /// <returns></returns>
        public static string GetProductKey(params object[] keys)
        {
            // Joins each argument's string form with hyphens, so ("unit", 3) gives "unit-3" and
            // one argument comes back unchanged. Passing a null array throws ArgumentNullException
            // from string.Join.
            return string.Join("-", keys);
        }
    }
}
