using System.Threading;
using System.Threading.Tasks;
using Thrift.Protocol;
using Thrift.Protocol.Entities;
using Thrift.Protocol.Utilities;

namespace VelvoTor.Services.Thrift
{
  /// <summary>
  /// Thrift struct {1: i32 posX, 2: i32 posY, 3: i32 width, 4: i32 height}.
  /// </summary>
  public class OverlayPosition
  {
    public int PosX { get; set; }
    public int PosY { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }

    public async Task ReadAsync(TProtocol iprot, CancellationToken cancellationToken)
    {
      await iprot.ReadStructBeginAsync(cancellationToken);
      while (true)
      {
        var field = await iprot.ReadFieldBeginAsync(cancellationToken);
        if (field.Type == TType.Stop)
          break;
        if (field.Type == TType.I32 && field.ID is >= 1 and <= 4)
        {
          var value = await iprot.ReadI32Async(cancellationToken);
          switch (field.ID)
          {
            case 1: PosX = value; break;
            case 2: PosY = value; break;
            case 3: Width = value; break;
            case 4: Height = value; break;
          }
        }
        else
        {
          await TProtocolUtil.SkipAsync(iprot, field.Type, cancellationToken);
        }
        await iprot.ReadFieldEndAsync(cancellationToken);
      }
      await iprot.ReadStructEndAsync(cancellationToken);
    }
  }
}
