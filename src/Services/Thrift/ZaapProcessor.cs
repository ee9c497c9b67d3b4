using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Thrift;
using Thrift.Processor;
using Thrift.Protocol;
using Thrift.Protocol.Entities;
using Thrift.Protocol.Utilities;

namespace VelvoTor.Services.Thrift
{
  /// <summary>
  /// Reads an IZaapService call's arguments by field id (1, 2, ... in parameter order), calls the
  /// service and writes the reply: the return value as field 0, a ZaapError as field 1.
  /// </summary>
  public class ZaapProcessor : ITAsyncProcessor
  {
    private readonly IZaapService _service;

    public ZaapProcessor(IZaapService service)
    {
      _service = service;
    }

    public async Task<bool> ProcessAsync(TProtocol iprot, TProtocol oprot, CancellationToken cancellationToken)
    {
      var message = await iprot.ReadMessageBeginAsync(cancellationToken);
      var args = await ReadArgumentsAsync(iprot, cancellationToken);
      await iprot.ReadMessageEndAsync(cancellationToken);

      (TType type, object? value) result = (TType.Void, null);
      ZaapError? error = null;
      try
      {
        var call = Call(message.Name, args, cancellationToken);
        if (call == null)
        {
          await WriteApplicationErrorAsync(oprot, message, new TApplicationException(
            TApplicationException.ExceptionType.UnknownMethod, $"Méthode inconnue: {message.Name}"), cancellationToken);
          return true;
        }
        result = await call;
      }
      catch (ZaapError ex)
      {
        error = ex;
      }
      catch (Exception ex)
      {
        // Missing or mistyped arguments land here too
        LoggingService.Error($"Zaap: erreur dans {message.Name}", ex);
        await WriteApplicationErrorAsync(oprot, message, new TApplicationException(
          TApplicationException.ExceptionType.InternalError, ex.Message), cancellationToken);
        return true;
      }

      await oprot.WriteMessageBeginAsync(new TMessage(message.Name, TMessageType.Reply, message.SeqID), cancellationToken);
      await oprot.WriteStructBeginAsync(new TStruct(message.Name + "_result"), cancellationToken);
      if (error != null)
      {
        await oprot.WriteFieldBeginAsync(new TField("error", TType.Struct, 1), cancellationToken);
        await error.WriteAsync(oprot, cancellationToken);
        await oprot.WriteFieldEndAsync(cancellationToken);
      }
      else if (result.type != TType.Void)
      {
        await oprot.WriteFieldBeginAsync(new TField("success", result.type, 0), cancellationToken);
        if (result.value is bool flag)
          await oprot.WriteBoolAsync(flag, cancellationToken);
        else
          await oprot.WriteStringAsync((string)result.value!, cancellationToken);
        await oprot.WriteFieldEndAsync(cancellationToken);
      }
      await oprot.WriteFieldStopAsync(cancellationToken);
      await oprot.WriteStructEndAsync(cancellationToken);
      await oprot.WriteMessageEndAsync(cancellationToken);
      await oprot.Transport.FlushAsync(cancellationToken);
      return true;
    }

    private Task<(TType, object?)>? Call(string name, Dictionary<short, object> a, CancellationToken ct) => name switch
    {
      "connect" => Value(_service.connect(Str(a, 1), Str(a, 2), Int(a, 3), Str(a, 4), ct)),
      "settings_get" => Value(_service.settings_get(Str(a, 1), Str(a, 2), ct)),
      "userInfo_get" => Value(_service.userInfo_get(Str(a, 1), ct)),
      "auth_getGameToken" => Value(_service.auth_getGameToken(Str(a, 1), Int(a, 2), ct)),
      "auth_getGameTokenWithWindowId" => Value(_service.auth_getGameTokenWithWindowId(Str(a, 1), Int(a, 2), Int(a, 3), ct)),
      "zaapMustUpdate_get" => Value(_service.zaapMustUpdate_get(Str(a, 1), ct)),
      "zaapVersion_get" => Value(_service.zaapVersion_get(Str(a, 1), ct)),
      "updater_isUpdateAvailable" => Value(_service.updater_isUpdateAvailable(Str(a, 1), ct)),
      "settings_set" => Void(_service.settings_set(Str(a, 1), Str(a, 2), Str(a, 3), ct)),
      "release_restartOnExit" => Void(_service.release_restartOnExit(Str(a, 1), ct)),
      "release_exitAndRepair" => Void(_service.release_exitAndRepair(Str(a, 1), (bool)a[2], ct)),
      "payArticle" => Value(_service.payArticle(Str(a, 1), Str(a, 2), Int(a, 3), (OverlayPosition)a[4], ct)),
      "openOverlay" => Value(_service.openOverlay(Str(a, 1), Str(a, 2), (OverlayPosition)a[3], ct)),
      _ => null
    };

    private static string Str(Dictionary<short, object> args, short id) => (string)args[id];
    private static int Int(Dictionary<short, object> args, short id) => (int)args[id];

    private static async Task<(TType, object?)> Value(Task<string> call) => (TType.String, await call);
    private static async Task<(TType, object?)> Value(Task<bool> call) => (TType.Bool, await call);
    private static async Task<(TType, object?)> Void(Task call)
    {
      await call;
      return (TType.Void, null);
    }

    private static async Task<Dictionary<short, object>> ReadArgumentsAsync(TProtocol iprot, CancellationToken ct)
    {
      var args = new Dictionary<short, object>();
      await iprot.ReadStructBeginAsync(ct);
      while (true)
      {
        var field = await iprot.ReadFieldBeginAsync(ct);
        if (field.Type == TType.Stop)
          break;
        switch (field.Type)
        {
          case TType.String:
            args[field.ID] = await iprot.ReadStringAsync(ct);
            break;
          case TType.I32:
            args[field.ID] = await iprot.ReadI32Async(ct);
            break;
          case TType.Bool:
            args[field.ID] = await iprot.ReadBoolAsync(ct);
            break;
          case TType.Struct:
            var pos = new OverlayPosition();
            await pos.ReadAsync(iprot, ct);
            args[field.ID] = pos;
            break;
          default:
            await TProtocolUtil.SkipAsync(iprot, field.Type, ct);
            break;
        }
        await iprot.ReadFieldEndAsync(ct);
      }
      await iprot.ReadStructEndAsync(ct);
      return args;
    }

    private static async Task WriteApplicationErrorAsync(TProtocol oprot, TMessage message, TApplicationException error, CancellationToken ct)
    {
      await oprot.WriteMessageBeginAsync(new TMessage(message.Name, TMessageType.Exception, message.SeqID), ct);
      await error.WriteAsync(oprot, ct);
      await oprot.WriteMessageEndAsync(ct);
      await oprot.Transport.FlushAsync(ct);
    }
  }
}
