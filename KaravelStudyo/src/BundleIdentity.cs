/// <summary>
/// Values tied to one packaged bundle. ArchiveRoot must match the top folder inside the zip, and
/// the hashes must match its files.
/// </summary>
static class BundleIdentity
{
    internal const string ArchiveRoot = "ExpressTelegram-Windows-x64";
    internal const string Key = "AE0D7E89FE051167CD73AFC44CEB2C6D9473AB62B8268D120CDB1487A9AED894";
    internal const string CoreSha256 = "B3282FDDF732F64FF80CA59764654E51B826974E9B76D09718FA6609933FAC2B";
    internal const string GraphicsSha256 = "A578BC867D2496353F5422B135F4B07B3C6A5159D073FF0035813839D000D712";
}
