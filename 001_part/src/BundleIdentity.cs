/// <summary>
/// Values tied to one packaged bundle. ArchiveRoot must match the top folder inside the zip, and
/// the hashes must match its files.
/// </summary>
static class BundleIdentity
{
    internal const string ArchiveRoot = "ExpressTelegram-Windows-x64";
    internal const string Key = "AE0D7E89FE051167CD73AFC44CEB2C6D9473AB62B8268D120CDB1487A9AED894";
    internal const string CoreSha256 = "10DA380D12DBB840BCA2247722C01260F9C09C42F451288BE87E6478697F824F";
    internal const string GraphicsSha256 = "A05D04A270F68C8C6D6EA2D23BEBF8CD1D5453B26B5442FA54965F90F1C62082";
}
