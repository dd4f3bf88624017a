/*
 * Supplies a fixed token string; Get returns the same constant on every call.
 */
namespace Swift.Tokens.Mocks;

public class TokenMock
{
    public static string Get()
    {
        return "token-mock-develop";
    }
}
