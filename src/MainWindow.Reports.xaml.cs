/*
 * Builds PDF reports from the open test tabs and the tests they reference, starts a repeat of an
 * existing test under an incremented name, and keeps the two Link-S scale combo boxes and the
 * firmware-update progress bar in step. CheckAll gathers report labels and TestData through
 * GetProjString, GetTestData and GetReferencedTests, drops duplicates, lets the user pick tests,
 * then renders each chosen test into one PdfDocument. The two combo boxes always receive matching
 * items, and a single placeholder item stands in for them while no box has been found. DelayMS and
 * CheckIfUpdating share the TmrDly timer and the FirmUpdate list with the rest of the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Threading;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Windows.Devices.Enumeration;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Storage.Streams;
using PdfSharp.Pdf;
using DordeVan.Properties;

namespace DordeVan;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// Collects the chosen tab's test first, then every other open test, so the tab passed as uc
    /// sits at index 0 and becomes the default name when only its own PDF is wanted. type and
    /// projID are not read here, and the incoming savePath is overwritten before the save dialog
    /// opens.
    /// </summary>
    public void CheckAll(Control uc, int type, string savePath, string projID)
    {
        PdfSharp.Pdf.PdfDocument document = new PdfSharp.Pdf.PdfDocument();
        document.Info.Title = "I2 Smart Scale";
        List<string> tstrs = new List<string>();
        List<TestData> tds = new List<TestData>();
        List<TestData> pdfs = new List<TestData>();
        Utils ut = new Utils();

        string s1;
        string filename = "";
        // Swaps the last three characters for "pdf", so "C:\data\a.tst" becomes "C:\data\a.pdf".
        // Paths of four characters or fewer just get ".pdf" appended.
        if (savePath.Length > 4) savePath = savePath.Substring(0, savePath.Length - 3) + "pdf";
        else savePath += ".pdf";

        // Only the first tab whose control matches uc is taken. A tab with an empty project string
        // adds nothing.
        for (int i = 0; i < TestList.Count; i++)
        {
            if (TestList[i].uc.Equals(uc))
            {
                s1 = GetProjString(i);
                if (s1.Length > 0)
                {
                    tstrs.Add(s1);
                    GetTestData(i, ref tds, out var tdstrs);
                    // The label just added is passed, so GetReferencedTests can append the tests
                    // that this one points to, along with their data.
                    GetReferencedTests(tstrs[tstrs.Count - 1], ref tstrs, ref tds, tdstrs); 
                }
                break;
            }
        }

        // tstrs[0] is read only when the shown test was added above. Any exception here leaves
        // the method without a message.
        try
        {
            for (int i = 0; i < TestList.Count; i++)
            {
                s1 = GetProjString(i);
                // Skips the tab already collected above by comparing its project string with
                // tstrs[0].
                if (tstrs.Count > 0 && s1 == tstrs[0]) { continue; }
                if (s1.Length > 0)
                {
                    tstrs.Add(s1);
                    GetTestData(i, ref tds, out var tdstrs);
                    GetReferencedTests (tstrs[tstrs.Count - 1], ref tstrs, ref tds, tdstrs); 
                }
            }
            if (tstrs.Count == 0)
            {
                MessageBox.Show("You do not have any completed Tests opened.", "Create PDF Error!");
                return;
            }
        }
        catch { return; }

        // Two entries count as duplicates when Sdata[11] is equal. The later one is removed, but
        // if its label contains " Referenced by: ", that label is first moved to position i so it
        // survives. Stepping i back and breaking rechecks the same position against the shortened
        // list, and the i++ of the loop brings it back to where it was.
        for (int i = 0; i < tds.Count - 1; i++)
        {
            for (int j = i + 1; j < tds.Count; j++)
            {
                if (tds[i].Sdata[11] == tds[j].Sdata[11])
                {
                    if (tstrs[j].Contains(" Referenced by: "))
                    {
                        string swap = tstrs[j];
                        tstrs[j] = tstrs[i];
                        tstrs[i] = swap;
                    }
                    tds.RemoveAt(j);
                    tstrs.RemoveAt(j);
                    --i;
                    break;
                }
            }
        }

        int res = 1;
        List<WindowMorePDFs.SELECTED_STRUCT> Selected = new List<WindowMorePDFs.SELECTED_STRUCT>();
        List<int> SelectedRemove = new List<int>();
        // With several candidates the dialog returns res and one SELECTED_STRUCT per entry. With a
        // single candidate it is selected without asking and res stays 1.
        if (tstrs.Count > 1)
        {
            WindowMorePDFs wfp = new WindowMorePDFs(tstrs, 0);
            wfp.ShowDialog();
            res = wfp.res;
            Selected = wfp.selected;
        }
        else
        {
            WindowMorePDFs.SELECTED_STRUCT ss = new WindowMorePDFs.SELECTED_STRUCT(0, 0, true);
            Selected.Add(ss);
        }
        if (res > 0)
        {
            // res == 1 proposes the first test's own file, renamed to .pdf, as the target name and
            // folder. Any other positive res starts in the application directory with no file
            // name.
            if (res == 1)
            {
                savePath = tds[0].Sdata[11];
                if (savePath.Length > 4) { savePath = savePath.Substring(0, savePath.Length - 3) + "pdf"; }
                else { savePath = savePath ?? "";}

                filename = Path.GetFileName(savePath);
                savePath = Path.GetDirectoryName(savePath);
            }
            else
            {
                savePath = Settings1.Default.AppDir;
            }

            // An empty name falls back to the "*.pdf" pattern in the dialog.
            if (filename.Length == 0) { filename = "*.pdf"; }

            // Selected[i] is matched to tds[i] by position, so the dialog's entries must follow
            // the order of tds.
            for (int i = 0; i < Selected.Count; i++)
            {
                WindowMorePDFs.SELECTED_STRUCT ss = Selected[i];
                if (ss.selected == true) { pdfs.Add(tds[i]); }
                else { SelectedRemove.Add(i); }
            }
        }
        else { return; } // no PDFs selected = cancel

        // Replaces the title set at creation with the configured report title.
        document.Info.Title = Settings1.Default.PDFTitle;

        SaveFileDialog saveFileDialog = new SaveFileDialog();
        saveFileDialog.FileName = filename;
        saveFileDialog.InitialDirectory = savePath;
        saveFileDialog.Filter = "PDF Files|*.pdf";
        if (saveFileDialog.ShowDialog() == true)
            savePath = saveFileDialog.FileName;
        else { return; }

        PDF f = new PDF(pdfs.Count, IsDemo);
        for (int i = 0; i < pdfs.Count; i++)
        {
            TestData td = pdfs[i];
            // The last argument is true only for the final test, telling CreatePdf that this page
            // set ends the document.
            f.CreatePdf(document, td, (i == pdfs.Count - 1));
        }
        try
        {
            // In demo mode the watermark is drawn after all pages exist, so it reaches every page.
            if (IsDemo) f.DrawWaterMark(document);
            document.Save(savePath);
            document.Close();
            var d = Path.GetDirectoryName(savePath);
            // Opens the saved PDF through the shell with its default viewer. A failure to save or
            // open lands in the catch and shows the same message.
            Process.Start(new ProcessStartInfo { FileName = savePath, Arguments = d, UseShellExecute = true });
        }
        catch (Exception)
        {
            MessageBox.Show("The PDF was NOT saved!", "Error Saving PDF!");
        }
    }

    private void ComboBoxScaleType_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Clears the serial number and scale id before the firmware version is read again for the
        // newly selected scale type.
        StrScaleSerialNumber = ScaleId = "";

        ReadScaleFirmwareVersion();
        CheckFirmwareVersions();
    }

    /// <summary>
    /// Loads a test from a file. The test is kept only when Idata[3] is above -1. Types 6 and 7
    /// also return their reference paths (Sdata[12] and Sdata[13] for 6, Sdata[12] for 7). Any
    /// other type, listed or not, returns an empty RefPaths.
    /// </summary>
    private void GetTestData(string path, ref List<TestData> tds, out List<string> RefPaths)
    {
        Utils ut = new Utils();
        RefPaths = new List<string>();
        TestData td = ut.GetTd(path);
        if (td.Idata[3] > -1)
        {
            tds.Add(td);
            switch (td.Idata[3])
            {
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 8:
                case 9:
                case 10:
                case 11:  
                case 12:
                case 13:
                    return;
                case 6:
                {
                    RefPaths.Add(td.Sdata[12]);
                    RefPaths.Add(td.Sdata[13]);
                    return;
                }
                case 7:
                {
                    RefPaths.Add(td.Sdata[12]);
                    return;
                }
            }
        }
    }
    /// <summary>
    /// Takes the TestData straight from the tab's control, choosing the control class by the tab's
    /// type code, and always adds exactly one entry to tds. The reference paths follow the same
    /// rule as the file-based overload.
    /// </summary>
    private void GetTestData(int index, ref List<TestData> tds, out List<string> RefPaths)
    {
        Utils ut = new Utils();
        RefPaths = new List<string>();
        switch (TestList[index].type)
        {
            case 11:
            {
                T27UC tuc = (T27UC)TestList[index].uc;
                tds.Add(tuc.td);
                return;
            }
            case 6:
            {
                T30UC tuc = (T30UC)TestList[index].uc;
                tds.Add(tuc.td);
                RefPaths.Add(tuc.td.Sdata[12]);
                RefPaths.Add(tuc.td.Sdata[13]);
                return;
            }
            case 2:
            {
                T166UC tuc = (T166UC)TestList[index].uc;
                tds.Add(tuc.td);
                return;
            }
            case 1:
            {
                T209UC tuc = (T209UC)TestList[index].uc;
                tds.Add(tuc.td);
                return;
            }
            case 9:
            {
                T255UC tuc = (T255UC)TestList[index].uc;
                tds.Add(tuc.td);
                return;
            }
            case 10:
            {
                T269UC tuc = (T269UC)TestList[index].uc;
                tds.Add(tuc.td);
                return;
            }
            case 7:
            {
                T308UC tuc = (T308UC)TestList[index].uc;
                tds.Add(tuc.td);
                RefPaths.Add(tuc.td.Sdata[12]);
                return;
            }
            case 8:
            {
                T329UC tuc = (T329UC)TestList[index].uc;
                tds.Add(tuc.td);
                return;
            }
            case 5:
            {
                D6752UC tuc = (D6752UC)TestList[index].uc;
                tds.Add(tuc.td);
                return;
            }
            case 3:
            {
                D2041UC tuc = (D2041UC)TestList[index].uc;
                tds.Add(tuc.td);
                return;
            }
            case 4:
            {
                D2726UC tuc = (D2726UC)TestList[index].uc;
                tds.Add(tuc.td);
                return;
            }
            case 12:
            {
                QAQCUC tuc = (QAQCUC)TestList[index].uc;
                tds.Add(tuc.td);
                return;
            }
            case 13:
            {
                QAQCMAUC tuc = (QAQCMAUC)TestList[index].uc;
                tds.Add(tuc.td);
                return;
            }
            // Every type code not listed above, including 0 and codes above 13, is treated as a
            // T331UC control. The cast throws if the control is of another class.
            default:
            {
                T331UC tuc = (T331UC)TestList[index].uc;
                tds.Add(tuc.td);
                return;
            }
        }

    }
    /// <summary>
    /// Opens a copy of td as a new, incomplete test in its own tab. The name in Sdata[9] has its
    /// last run of digits incremented.
    /// </summary>
    public void RepeatTest(Control uc, TestData td)
    {
        // The repeat gets its own arrays, so the caller's test keeps its state, save path and name.
        td.Fdata = (float[])td.Fdata.Clone(); td.Idata = (int[])td.Idata.Clone(); td.Sdata = (string[])td.Sdata.Clone(); td.DtData = (DateTime[])td.DtData.Clone();
        td.customer.Sdata = (string[])td.customer.Sdata.Clone(); td.customer.Idata = (int[])td.customer.Idata.Clone();
        List<string> strs = new List<string>();
        List<int> ints = new List<int>();

        //change test status to incomplete
        td.Idata[0] = 0;

        //Scrub sData[11] to cause a save name prompt
        td.Sdata[11] = "";

        // Splits the name into alternating runs of digits and non-digits. ints holds the indices
        // of the digit runs in strs. For example, "Run12B" becomes ["Run","12","B"] with ints =
        // [1], and then "Run13B".
        if (td.Sdata[9].Length > 0)
        {
            string str = td.Sdata[9][0]+"";
            bool isInt = char.IsDigit(td.Sdata[9][0]);

            for (int i = 1; i < td.Sdata[9].Length; i++)
            {
                if (isInt)
                {
                    if (char.IsDigit(td.Sdata[9][i]) == true) { str += td.Sdata[9][i]; }
                    else { ints.Add(strs.Count); strs.Add(str); str = td.Sdata[9][i] + ""; isInt = false; }
                }
                else
                {
                    if (char.IsDigit(td.Sdata[9][i]) == true) { isInt = true; strs.Add(str); str = td.Sdata[9][i] + ""; }
                    else { str += td.Sdata[9][i]; }
                }
            }
            // The final run is still in str, so it is recorded here, and its index is noted if it
            // is numeric.
            if (isInt == true) { ints.Add(strs.Count); }
            strs.Add(str);

            int j;
            if (ints.Count > 0 && Int32.TryParse(strs[ints[ints.Count - 1]], out j) == true)
            {
                // The number is rewritten without leading zeros, so "A007" becomes "A8".
                strs[ints[ints.Count - 1]] = (j + 1).ToString();
                td.Sdata[9] = strs[0];
                for (int i = 1; i < strs.Count; i++)
                {
                    td.Sdata[9] += strs[i];
                }
            }
            else if (Int32.TryParse(td.Sdata[9], out j) == true) { j += 1; td.Sdata[9] = j.ToString(); }
            else { td.Sdata[9] += "2"; }
        }
        else if (Int32.TryParse(td.Sdata[9], out int j) == true) { j += 1; td.Sdata[9] = j.ToString(); }
        else { td.Sdata[9] += "2"; }

        // Builds a tab for the copied test using its type code and switches to that tab.
        SelectTestTab(SetupTest(td.Idata[3], td));
        return;
    }
    /// <summary>
    /// Stops scanning, forgets every discovered device, leaves the same placeholder entry in both
    /// combo boxes, and then sets up the Bluetooth watcher again.
    /// </summary>
    private void ClearComboBoxes()
    {
        string lsWEMCheck = "There Are No Link-S Boxes In Range";

        BTWatch?.Stop();
        bleNames.Clear();
        bleIds.Clear();
        StrScaleSerialNumber = ScaleId = "";
        ComboBoxScales.Items.Clear();
        ComboBoxScaleTest.Items.Clear();

        // Each combo box gets its own ComboBoxItem, because a WPF element can belong to only one
        // parent.
        var bleItem = new ComboBoxItem { Content = lsWEMCheck };
        ComboBoxScaleTest.Items.Add(bleItem);

        bleItem = new ComboBoxItem { Content = lsWEMCheck };
        ComboBoxScales.Items.Add(bleItem);
        ComboBoxScaleTest.SelectedIndex = ComboBoxScales.SelectedIndex = 0;
        SetupBTWatcher();
    }
    /// <summary>
    /// Removes the placeholder before the first real scale is added. The check ignores case, so it
    /// matches the text set in ClearComboBoxes.
    /// </summary>
    private void ComboBoxAdd(string s1)
    {
        if (ComboBoxScales.Items.Count == 1)
        {
            var cbi = (ComboBoxItem)ComboBoxScales.SelectedItem;
            if (cbi != null && cbi.Content != null && cbi.Content.ToString().ToLower().Contains("there are no link-s boxes in range"))
            {
                ComboBoxScales.Items.Clear();
                ComboBoxScaleTest.Items.Clear();
                ComboBoxScaleTest.SelectedIndex = ComboBoxScales.SelectedIndex = -1;
            }
            AddScaleCombobox(s1);
        }
        else { AddScaleCombobox(s1); }

        // When the new scale is the only entry, it is selected and its firmware is checked at
        // once.
        if (ComboBoxScales.Items.Count == 1)
        {
            ComboBoxScaleTest.SelectedIndex = ComboBoxScales.SelectedIndex = 0;
            CheckFirmwareVersions();
        }
    }

    private void SetProgressBar(FIRMWAREUPDATE fu)
    {
        ProgressBarFirmwareUpdate.Minimum = fu.min;
        // The maximum is the firmware image length in bytes, so the bar shows how many bytes have
        // been sent so far.
        ProgressBarFirmwareUpdate.Maximum = fu.ba.Length;
        ProgressBarFirmwareUpdate.Value = fu.cur;
        ProgressStackPanel.Visibility = Visibility.Visible;
    }

    private void AddScaleCombobox(string s1)
    {
        ComboBoxItem cbi = new ComboBoxItem { Content = s1 };
        ComboBoxScaleTest.Items.Add(cbi);
        DoEvents();
        cbi = new ComboBoxItem { Content = s1 };
        ComboBoxScales.Items.Add(cbi);
        if (ComboBoxScaleTest.Items.Count == 1)
        {
            ComboBoxScaleTest.SelectedIndex = ComboBoxScales.SelectedIndex = 0;
        }
    }

    /// <summary>
    /// Blocks the caller while still pumping the dispatcher: each empty Background invoke lets
    /// pending higher-priority work, such as input and rendering, run first. The loop ends only
    /// when TmrDly.IsEnabled turns false elsewhere, because the loop never clears it. A value of
    /// 250 waits about a quarter of a second.
    /// </summary>
    private void DelayMS(int milliseconds)
    {
        TmrDly.Interval = new TimeSpan(0, 0, 0, 0, milliseconds);
        TmrDly.Start();
        TmrDly.IsEnabled = true;
        while (TmrDly.IsEnabled) { Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { })); }
    }

    /// <summary>
    /// Looks for a firmware update already running for this scale, matching the name without regard
    /// to case. On the first match it restores that update's progress on the bar and returns true.
    /// Otherwise it hides the progress panel.
    /// </summary>
    private bool CheckIfUpdating(string scale)
    {
        scale = scale.ToLower();
        foreach (FIRMWAREUPDATE fu in FirmUpdate)
        {
            if (fu.scale.ToLower().Equals(scale))
            {
                ProgressBarFirmwareUpdate.Value = 0;
                ProgressBarFirmwareUpdate.Maximum = fu.ba.Length;
                ProgressBarFirmwareUpdate.Value = fu.cur;
                ProgressStackPanel.Visibility = Visibility.Visible;
                return true;
            }
        }

        ProgressStackPanel.Visibility = Visibility.Hidden;
        return false;
    }
}
