/*
 * Names used by RemuiStartup.GetTokenIsFake to find the session id in the token XML.
 */
namespace REMUI.Android.Lib.Infrastructure.Data;

internal static class TokenElementNames
{
    public const string RootElementName = "Token";
    public const string SessionIdElementName = "SessionId";
    public const string FakeSessionIdElementValue = "fake";
}
