/*
 * Checks that AreVersionsDifferent ignores case and surrounding spaces and reads a blank version
 * as 0.0.0. Also checks that IsDowngrade holds only when the second, remote version is lower.
 */
using PDV_Launcher.Service;
using Xunit;

namespace PDV_Launcher.Tests;

public class VersionUtilsTests
{
    [Fact]
    public void AreVersionsDifferent_IgnoraMaiusculasEEspacosELeVazioComo000()
    {
        Assert.False(VersionUtils.AreVersionsDifferent("1.2.3-Beta", " 1.2.3-beta "));
        Assert.True(VersionUtils.AreVersionsDifferent("1.2.3", "1.2.4"));
        Assert.False(VersionUtils.AreVersionsDifferent(" ", "0.0.0"));
    }

    [Fact]
    public void IsDowngrade_SoQuandoARemotaEMenorQueALocal()
    {
        // Blank local counts as 0.0.0, below 1.0.0, so this is not a downgrade.
        Assert.False(VersionUtils.IsDowngrade("", "1.0.0"));
        Assert.True(VersionUtils.IsDowngrade("1.0.0", " "));
        Assert.True(VersionUtils.IsDowngrade("1.0.0", "0.9.0"));
        Assert.False(VersionUtils.IsDowngrade("1.0.0", "1.0.1"));
        // Components compare as numbers: 10 is greater than 9, so 1.10.0 is newer.
        Assert.False(VersionUtils.IsDowngrade("1.9.0", "1.10.0"));
    }
}
