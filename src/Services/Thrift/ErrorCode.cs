/*
 * Declares named numeric error codes; the values are not consecutive, so gaps between them carry
 * no meaning.
 */
using System.Collections.Concurrent;
using System.Net.Http;
using Thrift;
using System.Text.Json;
using Thrift.Collections;

namespace VelvoTor.Services.Thrift
{
  public enum ErrorCode
  {
    UNKNOWN = 0,
    USER_INFO_UNAVAILABLE = 1,
    SETTINGS_KEY_NOT_FOUND = 3,
    AUTH_FAILED = 10,
    SERVER_UNAVAILABLE = 20,
  }
}
