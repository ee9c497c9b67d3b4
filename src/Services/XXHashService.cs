using System.IO.Hashing;

namespace VelvoTor.Services;

public static class XXHashService
{
    /// <summary>
    /// XXH64 (graine 0) des données, en 16 chiffres hexadécimaux.
    /// </summary>
    public static string ComputeHash(byte[] data, bool lowercase) =>
        XxHash64.HashToUInt64(data).ToString(lowercase ? "x16" : "X16");
}
