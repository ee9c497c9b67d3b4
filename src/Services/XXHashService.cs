using System.IO;
using System.IO.Hashing;
using System.Threading.Tasks;

namespace VelvoTor.Services;

public static class XXHashService
{
    /// <summary>
    /// XXH64 (graine 0) du flux lu jusqu'au bout, en 16 chiffres hexadécimaux.
    /// </summary>
    public static async Task<string> ComputeHashAsync(Stream data, bool lowercase)
    {
        var hash = new XxHash64();
        await hash.AppendAsync(data);
        return hash.GetCurrentHashAsUInt64().ToString(lowercase ? "x16" : "X16");
    }
}
