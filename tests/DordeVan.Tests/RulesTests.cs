/*
 * Checks Utils rules against worked numbers: percent retained on the washed or the dry mass, the
 * fineness modulus needing every required sieve, the VMA minimum, and inclusive sieve tolerance
 * bounds.
 */
using System.Collections.Generic;
using DordeVan;
using Xunit;

namespace DordeVan.Tests;

public class RulesTests
{
    [Fact]
    public void PercentRetainedUsesTheWashedOrTheDryMass()
    {
        TestData td = new((int)TESTS.T27);
        td.Fdata[0] = 1000;
        td.Fdata[1] = 500;
        // With Idata[8] at 1 the divisor is Fdata[0] = 1000, so 250 gives 25 %. At 0 it is
        // Fdata[1] = 500, so 250 gives 50 %.
        td.Idata[8] = 1;
        Assert.Equal(25M, new Utils().CalPerRetT27(250, td));
        td.Idata[8] = 0;
        Assert.Equal(50M, new Utils().CalPerRetT27(250, td));
    }

    [Fact]
    public void FinenessModulusNeedsEveryRequiredSieve()
    {
        Utils.SVMM[] sieves = { Utils.SVMM.s37_5, Utils.SVMM.s19_0, Utils.SVMM.s9_50, Utils.SVMM.s4_75, Utils.SVMM.s2_36,
            Utils.SVMM.s1_180, Utils.SVMM.s0_600, Utils.SVMM.s0_300, Utils.SVMM.s0_150 };
        TestData td = new((int)TESTS.T27);
        td.Fdata[0] = 1000;
        td.Idata[8] = 1;
        uint mask = 0;
        List<int> indexes = new();
        foreach (Utils.SVMM s in sieves)
        {
            mask |= 1u << (int)s;
            indexes.Add((int)s + 4);
            td.Fdata[(int)s + 4] = 100; // cumulative: 10 % retained on each
        }

        // Nine sieves at 10 % each add up to 90, returned as 0.9, which is the sum over 100.
        // Clearing only s0_150's bit from the mask makes the result 0.
        Assert.Equal(0.9M, new Utils().FinenessModulus(td, mask, true, indexes));
        Assert.Equal(0M, new Utils().FinenessModulus(td, mask & ~(1u << (int)Utils.SVMM.s0_150), true, indexes));
    }

    [Fact]
    public void VmaWarnsOnlyBelowTheMinimum()
    {
        Utils u = new();
        Assert.Equal("", u.Table610_3Vma("S9.5B", 16M));
        Assert.Equal("", u.Table610_3Vma("S9.5B", 20M));
        Assert.Contains("greater than or equal to 16", u.Table610_3Vma("S9.5B", 15.9M));
    }

    [Fact]
    public void SieveToleranceIsInclusive()
    {
        Utils u = new();
        Assert.True(u.Table609_1Tolerance("S9.5B", (int)Utils.SVMM.s2_36, -8.0M));
        Assert.False(u.Table609_1Tolerance("S9.5B", (int)Utils.SVMM.s2_36, 8.1M));
        Assert.True(u.Table609_1Tolerance("S9.5B", (int)Utils.SVMM.s12_5, 50M));
    }
}
