/*
 * Implements the generator contract; Generate delegates to TokenMock.Get, so it returns one
 * constant token whatever seed is passed.
 */
using System;
using Swift.Tokens.Abstractions;
using Swift.Tokens.Mocks;

namespace Swift.Tokens.Implementations.CSharp;

internal sealed class JwtTokenService: ITokenGenerator
{
    public string Generate(string seed)
    {
        return TokenMock.Get();
    }

    public bool Validate(string token)
    {
        throw new NotImplementedException();
    }
}
