/*
 * Exercises Utils' test-file handling: a save and read-back round trip, padding of an older file
 * with shorter arrays, the mapping of the main window's test titles, the checksum of old text
 * files, and the logo resource. xUnit runs the constructor before each test, pointing RootDir and
 * AppDir at a new temporary folder so that the tests do not see one another's files. Parallel runs
 * are switched off because every test changes the single shared Settings1.Default instance.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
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
        // Reading back from the TEST_PATH entry passes only if the save wrote the file to that
        // path.
        Assert.True(u.SaveTestData(ref td, false));
        TestData back = u.GetTd(td.Sdata[(int)TestData.STRINGS.TEST_PATH]);

        Assert.Equal(td.Fdata, back.Fdata);
        Assert.Equal(td.Idata, back.Idata);
        Assert.Equal(td.Sdata, back.Sdata);
        // The literal index 0 here matches CSDATA.CustomerInfo, which the test used when setting
        // the value.
        Assert.Equal("Road Co.", back.customer.Sdata[0]);
    }

    [Fact]
    public void OlderFileWithShorterArraysIsPaddedOnLoad()
    {
        string path = Path.Combine(Settings1.Default.AppDir, "old.xml");
        File.WriteAllText(path, "<TestData><customer><Idata><int>0</int></Idata><Sdata><string>Old Co.</string></Sdata></customer>"
            + "<Fdata><float>1.5</float><float>2.5</float></Fdata><Idata><int>1</int><int>0</int><int>0</int><int>2</int></Idata>"
            + "<Sdata><string>Lab</string></Sdata><DtData><dateTime>2020-01-02T00:00:00</dateTime></DtData></TestData>");

        // The file holds two floats, four ints, one string and one date. Loading is expected to
        // pad each array to its enum's END length, and a string that was absent reads as "" rather
        // than null, as the TEST_PATH check shows.
        TestData td = new Utils().GetTd(path);

        Assert.Equal((int)TestData.RESULTS.END, td.Fdata.Length);
        Assert.Equal((int)TestData.INDATAS.END, td.Idata.Length);
        Assert.Equal((int)TestData.STRINGS.END, td.Sdata.Length);
        Assert.Equal((int)TestData.DATE_DATA.END, td.DtData.Length);
        Assert.Equal(2.5f, td.Fdata[1]);
        Assert.Equal((int)TESTS.T209 + 1, td.Idata[(int)TestData.INDATAS.TEST_TYPE]);
        Assert.Equal("Lab", td.Sdata[0]);
        Assert.Equal("", td.Sdata[(int)TestData.STRINGS.TEST_PATH]);
    }

    [Fact]
    public void EachTestTitleOfTheMainWindowMapsToItsType()
    {
        string dir = AppContext.BaseDirectory;
        // Walks upward from the test binaries to the folder holding src/MainWindow.xaml. If the
        // walk reaches the root without finding it, GetDirectoryName returns null and Path.Combine
        // throws.
        while (!File.Exists(Path.Combine(dir, "src", "MainWindow.xaml")))
            dir = Path.GetDirectoryName(dir);
        XNamespace ns = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        var items = XDocument.Load(Path.Combine(dir, "src", "MainWindow.xaml")).Descendants(ns + "ComboBoxItem")
            .Where(e => e.Parent.Attribute(XName.Get("Name", "http://schemas.microsoft.com/winfx/2006/xaml"))?.Value == "ComboBoxTests").ToList();

        // ComboBoxTests must list one item per TESTS value, in enum order, because the i-th item's
        // Content has to map to i and to that enum name followed by a space.
        Assert.Equal((int)TESTS.END, items.Count);
        for (int i = 0; i < items.Count; i++)
        {
            Assert.Equal(i, new Utils().GetTestTypeFromString(items[i].Attribute("Content").Value, out string name));
            Assert.Equal(Enum.GetName(typeof(TESTS), i) + " ", name);
        }
    }

    [Fact]
    public void OldTextFileChecksumAcceptsItsOwnLinesAndRefusesAChangedByte()
    {
        Utils u = new();
        // The final "CRC=\t" line holds the checksum of the lines before it. Changing "a" to "b",
        // a single byte, makes the check fail.
        Assert.True(u.CheckCRC(new[] { "a", "bc", "CRC=\tCADBBE3D" }));
        Assert.False(u.CheckCRC(new[] { "b", "bc", "CRC=\tCADBBE3D" }));
    }

    /// <summary>
    /// 0xFF 0xD8 is the JPEG start-of-image marker, so these two bytes show that the resource is
    /// JPEG data.
    /// </summary>
    [Fact]
    public void AFreshInstallGetsThePlaceholderLogo()
    {
        // GetLogoPath writes these bytes as CoLogo.jpg (its CreateDirectory names WPF, so it cannot run here).
        Assert.Equal(new byte[] { 0xFF, 0xD8 }, Resources.Logo[..2]);
    }
}
