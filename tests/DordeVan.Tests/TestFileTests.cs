using System;
using System.IO;
using DordeVan;
using DordeVan.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DordeVan.Tests;

public class TestFileTests
{
    public TestFileTests()
    {
        string dir = Path.Combine(Path.GetTempPath(), "DordeVanTests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Settings1.Default.RootDir = Path.GetDirectoryName(dir);
        Settings1.Default.AppDir = dir;
    }

    [Fact]
    public void SavedTestReadsBackEqual()
    {
        TestData td = new((int)TESTS.T209);
        td.Sdata[(int)TestData.STRINGS.TEST_PATH] = Path.Combine(Settings1.Default.AppDir, "T209 SN-7.xml");
        td.Sdata[(int)TestData.STRINGS.SAMPLE_NUMBER] = "7";
        td.Fdata[(int)TestData.RESULTS.MASS_A] = 1234.5f;
        td.Idata[(int)TestData.INDATAS.BAG_TYPE] = 2;
        td.customer.Sdata[(int)CSDATA.CustomerInfo] = "Road Co.";

        Utils u = new();
        Assert.True(u.SaveTestData(ref td, false));
        TestData back = u.GetTd(td.Sdata[(int)TestData.STRINGS.TEST_PATH]);

        Assert.Equal(td.Fdata, back.Fdata);
        Assert.Equal(td.Idata, back.Idata);
        Assert.Equal(td.Sdata, back.Sdata);
        Assert.Equal("Road Co.", back.customer.Sdata[0]);
    }
}
