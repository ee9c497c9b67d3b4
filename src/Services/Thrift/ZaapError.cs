using System.Threading;
using System.Threading.Tasks;
using Thrift;
using Thrift.Protocol;
using Thrift.Protocol.Entities;

namespace VelvoTor.Services.Thrift
{
  /// <summary>
  /// Thrift exception {1: ErrorCode code, 2: string details} that every IZaapService call may
  /// throw; it travels as field 1 of the call's result.
  /// </summary>
  public class ZaapError : TException
  {
    public ErrorCode Code { get; }
    public string Details { get; }

    public ZaapError(ErrorCode code, string details) : base(details, null)
    {
      Code = code;
      Details = details;
    }

    public async Task WriteAsync(TProtocol oprot, CancellationToken cancellationToken)
    {
      await oprot.WriteStructBeginAsync(new TStruct("ZaapError"), cancellationToken);
      await oprot.WriteFieldBeginAsync(new TField("code", TType.I32, 1), cancellationToken);
      await oprot.WriteI32Async((int)Code, cancellationToken);
      await oprot.WriteFieldEndAsync(cancellationToken);
      await oprot.WriteFieldBeginAsync(new TField("details", TType.String, 2), cancellationToken);
      await oprot.WriteStringAsync(Details, cancellationToken);
      await oprot.WriteFieldEndAsync(cancellationToken);
      await oprot.WriteFieldStopAsync(cancellationToken);
      await oprot.WriteStructEndAsync(cancellationToken);
    }
  }
}
