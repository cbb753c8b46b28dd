using ZalsaTor.Models;
using Xunit;

namespace ZalsaTor.Tests;

public class ParsedPhoneNumberTests
{
    [Fact]
    public void UkNationalNumberGivesItsE164AndLocalForms()
    {
        var number = new ParsedPhoneNumber("07400 123456");

        Assert.True(number.IsValid);
        Assert.Equal("+447400123456", number.E164);
        Assert.Equal("447400123456", number.E164WithoutPlus);
        Assert.Equal("07400 123456", number.Local);
    }

    [Fact]
    public void TextThatIsNoNumberGivesEmptyForms()
    {
        var number = new ParsedPhoneNumber("not a number");

        Assert.False(number.IsValid);
        Assert.Equal(string.Empty, number.E164);
        Assert.Equal(string.Empty, number.E164WithoutPlus);
    }
}
