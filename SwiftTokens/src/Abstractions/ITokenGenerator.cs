/*
 * Declares a contract for producing a token from a seed and checking a token.
 */
namespace Swift.Tokens.Abstractions;

public interface ITokenGenerator
{
    string Generate(string seed);

    bool Validate(string token);
}
