/*
 * Wraps an error payload whose errorType, errorCode and message are read from rawHash on every
 * property access, while Type is stored and only refreshed when UpdateObject runs.
 */
using System;
using TaldaRio.Extensions;

namespace TaldaRio {
  public class ErrorResponse : SFSObjectWrapper<ErrorResponse> {

    public enum ErrorResponseType { NotFound, Unauthorized, Unknown, InvalidArguments };

    public ErrorResponseType Type { get; private set; }

    public string ErrorType { get { return rawHash.Get<string>("errorType", string.Empty); }}
		
    public int ErrorCode { get { return rawHash.Get<int>("errorCode", -1); }}
    
    public string Message { get { return rawHash.Get<string>("message", "EMPTY ERROR MESSAGE"); }}

    public ErrorResponse(Object obj) : base(obj) { }

    public override void UpdateObject() {
      base.UpdateObject();
      // Type follows ErrorCode by a direct cast in ParseErrorResponseType: code 0 gives NotFound,
      // 1 Unauthorized, 2 Unknown and 3 InvalidArguments.
      Type = ParseErrorResponseType(ErrorCode);
    }

    ErrorResponseType ParseErrorResponseType(int errorCode) {
      return (ErrorResponseType)errorCode;
    }
  }
}
