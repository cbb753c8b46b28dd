using ZalsaTor.Services;
using Xunit;

namespace ZalsaTor.Tests;

public class WebRTCServiceTests
{
    [Fact]
    public void MuLawBytesDecodeToLittleEndianLinearSamples()
    {
        // 0xFF is silence, 0x00 and 0x80 the loudest negative and positive G.711 values (-32124, 32124).
        var pcm = WebRTCService.ToLinearMuLaw([0xFF, 0x00, 0x80]);

        Assert.Equal(new byte[] { 0x00, 0x00, 0x84, 0x82, 0x7C, 0x7D }, pcm);
    }
}
