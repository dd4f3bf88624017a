/*
 * Checks the contract models. PrivateUserDto must read its snake_case wire fields into the
 * matching properties and write the same names back. PublicUserDto's Avatar setter must prefix a
 * relative path with a base address, start out empty and pass null through.
 */
using Newtonsoft.Json;
using Swiftly.Api.Contracts.Models;
using Xunit;

public class ContractsModelsTests
{
    [Fact]
    public void PrivateUserReadsWireNames()
    {
        var user = JsonConvert.DeserializeObject<PrivateUserDto>(
            "{\"id\":\"7\",\"nickname\":\"neo\",\"username\":\"thomas\",\"email\":\"t@x.io\",\"local_address\":\"127.0.0.1\",\"avatar_path\":\"a.png\",\"created_at\":\"2026-01-02T00:00:00\"}");

        Assert.Equal("7", user.Id);
        Assert.Equal("thomas", user.UserName);
        Assert.Equal("127.0.0.1", user.LocalAddress);
        Assert.Equal(2, user.CreatedAt.Day);
        Assert.Contains("\"avatar_path\":", JsonConvert.SerializeObject(user));
    }

    [Fact]
    public void AvatarGetsTheBaseAddressOnce()
    {
        var user = new PublicUserDto();
        Assert.Equal("", user.Avatar);
        user.Avatar = "a.png";
        Assert.Equal("https://avatars.example/api/koe/a.png", user.Avatar);
        // Assigning the prefixed value back must leave it unchanged, not prefix it twice.
        user.Avatar = user.Avatar;
        Assert.Equal("https://avatars.example/api/koe/a.png", user.Avatar);
        user.Avatar = null;
        Assert.Null(user.Avatar);
    }
}
