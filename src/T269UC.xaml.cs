/*
 * Drives a tabbed form that records ten paired Gmb and Gmm measurements and lists each pair's
 * percent voids and compaction. The TestData object td is the one store: fixed slots in Sdata and
 * Fdata hold the page-1 details and, per row i, lab and sample numbers, source files, heights,
 * diameters, Gmb, Gmm, absorption, voids and compaction. Edits flow through TextBox_TextChanged
 * into ParseValues, which writes the selected row, rebuilds its list text and saves. ReloadPair
 * fills the boxes back from td with those handlers detached. Next and Back walk the tabs and keep
 * the page in td.Idata[5].
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using Properties = DordeVan.Properties;

namespace DordeVan;

/// <summary>
/// Interaction logic for T269UC.xaml
/// </summary>
public partial class T269UC : UserControl
{
    /// <summary>
    /// Blue for the Back button's text and border on every tab after the first; the first tab shows
    /// a red Cancel instead.
    /// </summary>
    private readonly Brush I2Blue = new SolidColorBrush(Color.FromArgb(255, 34, 64, 131));

    /// <summary>
    /// Set when GetPage1Data sees a new customer or project name; it stays set across calls until
    /// SaveData hands it to Utils.SaveTestData and clears it.
    /// </summary>
    bool changed;
    /// <summary>
    /// Holds every value the form shows; FillData reads it into the controls and SaveData writes it
    /// out through Utils.
    /// </summary>
    public TestData td;
    /// <summary>
    /// Main window that receives the finish, cancel, repeat and PDF requests.
    /// </summary>
    MainWindow mw;
    /// <summary>
    /// Progress indicator, set from the tab index on every page change.
    /// </summary>
    CircleProgressBar CirProgBar;

    // Initialize the public variables
    public T269UC(MainWindow MW, CircleProgressBar cb)
    {
        // Create a new test data object for this test
        td = new TestData(10);

        // Blank every string slot the form uses, 0 to 71, so the Equals and Trim calls in
        // GetPage1Data and GetListString have strings to work on; the highest slot read is 62 + 9,
        // the last row's Gmm sample number.
        for (var i = 0; i < 72; i++)
            td.Sdata[i] = "";
        
        // Zero float slots 20 to 129, which cover the Gmb, Gmm, voids, compaction, absorption and
        // Gmm height and diameter blocks; slots 0 to 19, the Gmb heights and diameters, keep what
        // TestData set.
        for (var i = 20; i < 130; i++)
            td.Fdata[i] = 0f;

        // td is built before the controls, so handlers that can fire while the XAML loads, such as
        // the list selection, already have data to read.
        InitializeComponent();

        // Initialize the main window
        mw = MW;
        CirProgBar = cb;

        // Change the Cancel button to be in the default cancel colors
        BtnBack.Content = "Cancel";
        BtnBack.Foreground = Brushes.Red;
        BtnBack.BorderBrush = Brushes.Red;

        // Make sure the tab window is set to Page 1
        TabControlT269Test.SelectedIndex = 0;

        // A new test starts with the saved company, last used customer and technician; FillData
        // replaces these when an existing test is opened.
        CompanyInfoTextBox.Text = Properties.Settings1.Default.CoInfo;
        CustomerInfoTextBox.Text = Properties.Settings1.Default.PrevCustomer;
        TechTextBox.Text = Properties.Settings1.Default.Tech;

        BtnNext.Content = "Next";
        // Puts the results list on a valid row, which ParseValues and ReloadPair need before they
        // index any slot.
        ResultsListBox.SelectedIndex = 0;
    }

    // Fill the testData for use later
    public string FillData()
    {
        // Start by filling all of the page1 data
        CompanyInfoTextBox.Text = td.Sdata[0];
        CustomerInfoTextBox.Text = td.customer.Sdata[0];
        ProjNumTextBox.Text = td.Sdata[9];
        TxBxTestDate.Text = td.Sdata[7];
        ProjNameTextBox.Text = td.Sdata[2];
        TxBxRecDate.Text = td.Sdata[8];
        TechTextBox.Text = td.Sdata[1];

        // Figure out what page we are on and adjust the graphics on this tab for guided mode
        TabControlT269Test.SelectedIndex = td.Idata[5];

        // Buttons follow the restored page: the last tab offers FINISHED, the first a red Cancel,
        // tab 2 Guided Mode, and other tabs keep Next.
        if (td.Idata[5] == TabControlT269Test.Items.Count - 1)
            BtnNext.Content = "FINISHED";
        else
        {
            BtnNext.Content = "Next";
            if (td.Idata[5] == 0)
            {
                // There is nothing to delete yet, just close the window
                BtnBack.Content = "Cancel";
                BtnBack.Foreground = Brushes.Red;
                BtnBack.BorderBrush = Brushes.Red;
            }
            else if (td.Idata[5] == 2)
                BtnNext.Content = "Guided Mode";
        }

        // Recompute the PDF button's visibility from the stored voids, then rebuild all ten list
        // rows, since list text comes only from GetListString.
        CalcAll();

        //Start with processing data and tests
        for (var i = 0; i < 10; i++)
            GetListString(i);
        // SaveData runs GetPage1Data, which reads the page-1 boxes filled above straight back into
        // td before the save.
        SaveData();

        ResultsListBox.SelectedIndex = 0;
        // Show the first row in the edit boxes; the returned company info is read from td after
        // the save.
        ReloadPair(0);
        return td.Sdata[0];
    }

    // Load the Page 1 tab
    private void LoadPage1Data()
    {
        // Refreshes the page-1 boxes from td when Back returns to the first tab; it writes the
        // controls only and sets no flag.
        TechTextBox.Text = td.Sdata[1];
        CustomerInfoTextBox.Text = td.customer.Sdata[0];
        CompanyInfoTextBox.Text = td.Sdata[0];
        TxBxTestDate.Text = td.Sdata[7];
        ProjNameTextBox.Text = td.Sdata[2];
        ProjNumTextBox.Text = td.Sdata[9];
        TxBxRecDate.Text = td.Sdata[8];
        TxBxTestDate.Text = td.Sdata[7];
        TxBxRecDate.Text = td.Sdata[8];
    }

    // Gets page 1 data from the text boxes and stores it in testdata (returns changed = true if changes were made)
    private bool GetPage1Data()
    {
        var u = new Utils();

        // Save the data from Page1 to the TestData class
        td.Sdata[0] = CompanyInfoTextBox.Text;
        // These four fields are copied with no comparison, so editing only them does not set
        // changed.
        td.Sdata[7] = TxBxTestDate.Text;
        td.Sdata[9] = ProjNumTextBox.Text;
        td.Sdata[8] = TxBxRecDate.Text;
        td.Sdata[1] = TechTextBox.Text;

        // The customer is compared before it is copied, so any edit of the customer box sets
        // changed.
        if (!td.customer.Sdata[0].Equals(CustomerInfoTextBox.Text)) 
        { changed = true; td.customer.Sdata[0] = CustomerInfoTextBox.Text; }

        // The last used customer is stored in the application settings whenever it differs, so the
        // next new test's constructor prefills it.
        if (!td.customer.Sdata[0].Equals(Properties.Settings1.Default.PrevCustomer))
        {
            Properties.Settings1.Default.PrevCustomer = CustomerInfoTextBox.Text;
            Properties.Settings1.Default.Save();
        }
            

        if (!td.Sdata[2].Equals(ProjNameTextBox.Text)) 
        { changed = true; td.Sdata[2] = ProjNameTextBox.Text; }
        if (!td.Sdata[9].Equals(ProjNumTextBox.Text)) 
        { changed = true; td.Sdata[9] = ProjNumTextBox.Text;}

        // Returns the accumulated flag, which stays true from an earlier change until SaveData
        // clears it.
        return changed;
    }

    // Save all the Options and data for T269
    public void SaveData()
    {
        var u = new Utils();
        // td is passed by reference, so Utils.SaveTestData may update or replace it; the flag
        // tells it whether the customer or project name changed. The project name box is then
        // refreshed from td for that reason.
        u.SaveTestData(ref td, GetPage1Data());
        changed = false;

        // Update project name for potential printing
        ProjNameTextBox.Text = td.Sdata[2].ToString();
    }

    // Check to see if any values are non zero and enable the print button if needed
    public bool CalcAll()
    {
        // Scans the ten voids slots, 70 to 79; the first row with voids above zero shows the PDF
        // button and returns true. Rows with no Gmm have voids 0, and a row with Gmb above Gmm has
        // negative voids, so neither counts; Gmb 2.35 with Gmm 2.5 gives 6 and shows the button.
        for (var i = 0; i < 10; i++)
        {
            if (td.Fdata[70 + i] > 0)
            {
                BtnCreatePdf.Visibility = Visibility.Visible;
                return true;
            }
        }

        BtnCreatePdf.Visibility = Visibility.Collapsed;
        return false;
    }

    /// <summary>
    /// Finished means at least one row has positive voids, the same test that shows the PDF button.
    /// </summary>
    public bool CheckFinished()
    {
        return CalcAll();
    }

    /// <summary>
    /// Undoes an edit that wraps a box past MaxLines. The Undo is queued on the dispatcher at Input
    /// priority so it runs after the current text change completes rather than inside the event.
    /// </summary>
    private void LimitNumLInes_TextChanged(object sender, TextChangedEventArgs e)
    {
        var textBox = (TextBox)sender;
        if (textBox.LineCount > textBox.MaxLines)
            Dispatcher.BeginInvoke(DispatcherPriority.Input,
                new Action(() => { textBox.Undo(); }));
    }

    /// <summary>
    /// Detaches the edit handler from the eleven measurement boxes so code can fill them without
    /// each assignment running ParseValues and clearing the file labels. Each call needs a matching
    /// AddTextChange; the handler stays off until then.
    /// </summary>
    private void RemoveTextChange()
    {
        TxBxLabNoGmb.TextChanged -= TextBox_TextChanged;
        TxBxSampNoGmb.TextChanged -= TextBox_TextChanged;
        TxBxLabNoGmm.TextChanged -= TextBox_TextChanged;
        TxBxSampNoGmm.TextChanged -= TextBox_TextChanged;
        TxBxHeightGmb.TextChanged -= TextBox_TextChanged;
        TxBxDiameterGmb.TextChanged -= TextBox_TextChanged;
        TxBxHeightGmm.TextChanged -= TextBox_TextChanged;
        TxBxDiameterGmm.TextChanged -= TextBox_TextChanged;
        TxBxAbsorption.TextChanged -= TextBox_TextChanged;
        TxBxGmb.TextChanged -= TextBox_TextChanged;
        TxBxGmm.TextChanged -= TextBox_TextChanged;
    }

    /// <summary>
    /// Reattaches the handler; each += adds a separate subscription, so two calls without a
    /// RemoveTextChange between them would run TextBox_TextChanged twice per edit.
    /// </summary>
    private void AddTextChange()
    {
        TxBxLabNoGmb.TextChanged += TextBox_TextChanged;
        TxBxSampNoGmb.TextChanged += TextBox_TextChanged;
        TxBxLabNoGmm.TextChanged += TextBox_TextChanged;
        TxBxSampNoGmm.TextChanged += TextBox_TextChanged;
        TxBxHeightGmb.TextChanged += TextBox_TextChanged;
        TxBxDiameterGmb.TextChanged += TextBox_TextChanged;
        TxBxHeightGmm.TextChanged += TextBox_TextChanged;
        TxBxDiameterGmm.TextChanged += TextBox_TextChanged;
        TxBxAbsorption.TextChanged += TextBox_TextChanged;
        TxBxGmb.TextChanged += TextBox_TextChanged;
        TxBxGmm.TextChanged += TextBox_TextChanged;
    }

    /// <summary>
    /// Formats float slot i through Utils.Rf with dec decimals, going through decimal first;
    /// ReloadPair uses it for each numeric box.
    /// </summary>
    private string Rf(int i, int dec)
    {
        var u = new Utils();
        var val = (decimal)td.Fdata[i];
        return u.Rf(val, dec);
    }

    private void CalcVoidsComp(int indx, out decimal v, out decimal c)
    {
        decimal.TryParse(TxBxGmb.Text, out var g);
        td.Fdata[50 + ResultsListBox.SelectedIndex] = (float)g;
        decimal.TryParse(TxBxGmm.Text, out var m);
        td.Fdata[60 + ResultsListBox.SelectedIndex] = (float)m;
        v = m == 0 ? 0 : (m - g) / m * 100;
        c = m == 0 ? 0 : g / m * 100;
        td.Fdata[70 + ResultsListBox.SelectedIndex] = (float)v;
        td.Fdata[80 + ResultsListBox.SelectedIndex] = (float)c;
    }

    private void ParseValues()
    {
        // This makes sure that a valid sample is selected before it processes the data

        var indx = ResultsListBox.SelectedIndex;
        // Guards against no selection (-1) and rows past the MaxPaths setting, since the row index
        // is added to every slot base below.
        if (indx < 0 || indx > Properties.Settings1.Default.MaxPaths - 1)
            return;

        decimal value;

        // Strings sit at fixed bases per row: 32 and 42 for the Gmb lab and sample numbers, 52 and
        // 62 for the Gmm ones, 22 and 12 for the Gmb and Gmm files; row 3 uses 35, 45, 55, 65, 25
        // and 15.
        td.Sdata[32 + indx] = TxBxLabNoGmb.Text.Trim();
        td.Sdata[42 + indx] = TxBxSampNoGmb.Text.Trim();
        td.Sdata[52 + indx] = TxBxLabNoGmm.Text.Trim();
        td.Sdata[62 + indx] = TxBxSampNoGmm.Text.Trim();
        td.Sdata[22 + indx] = LblGmbFile.Text;
        td.Sdata[12 + indx] = LblGmmFile.Text;

        // TryParse leaves 0 when a box is empty or not a number, so a cleared box stores 0. Gmb
        // height and diameter go to i and 10 + i, Gmm height and diameter to 100 + i and 110 + i,
        // absorption to 90 + i.
        decimal.TryParse(TxBxHeightGmb.Text, out value);
        td.Fdata[indx] = (float)value;
        decimal.TryParse(TxBxDiameterGmb.Text, out value);
        td.Fdata[10 + indx] = (float)value;
        decimal.TryParse(TxBxHeightGmm.Text, out value);
        td.Fdata[100 + indx] = (float)value;
        decimal.TryParse(TxBxDiameterGmm.Text, out value);
        td.Fdata[110 + indx] = (float)value;

        decimal.TryParse(TxBxAbsorption.Text, out value);
        td.Fdata[90 + indx] = (float)value;
        // td.Fdata[50 + indx] is the Gmb value;
        float.TryParse(TxBxGmb.Text, out td.Fdata[50 + indx]);
        // td.Fdata[60 + indx] is the Gmm value;
        float.TryParse(TxBxGmm.Text, out td.Fdata[60 + indx]);
        // GetListString recomputes voids and compaction from the Gmb and Gmm just stored, so the
        // two result boxes show fresh values; SaveData then persists the row on every edit.
        GetListString(indx);
        TxBxComp.Text = Math.Round(td.Fdata[80 + indx], 1, MidpointRounding.AwayFromZero).ToString();
        TxBxVoids.Text = Math.Round(td.Fdata[70 + indx], 1, MidpointRounding.AwayFromZero).ToString();
        SaveData();
    }

    private void GetListString(int indx)
    {
        // 1 ) S#1, %Voids: XX.X, % Comp XX.X... is the format for the meaurements

        var item = (ListBoxItem)ResultsListBox.Items[indx];

        // Builds, for row index 2, text like '3) S#: 12 and 14, %Voids: 6, %Compaction: 94,
        // %Absorption: 1.25'. The list's items must be ListBoxItem objects or the cast above
        // throws.
        var temp = (indx + 1).ToString() + ") S#: ";
        var SampIndx = "NA";
        var SampNo1 = td.Sdata[42 + indx].Trim();
        var SampNo2 = td.Sdata[62 + indx].Trim();
        double temp1 = td.Fdata[50 + indx];
        double temp2 = td.Fdata[60 + indx];

        // Voids = (Gmm - Gmb) / Gmm * 100 and compaction = Gmb / Gmm * 100, both 0 when Gmm is 0
        // to avoid dividing by zero. With Gmb 2.350 and Gmm 2.500, voids is 0.150 / 2.500 * 100 =
        // 6.0 and compaction 94.0.
        td.Fdata[70 + indx] = (float)(temp2 == 0 ? 0 : (temp2 - temp1) / temp2 * 100);
        td.Fdata[80 + indx] = (float)(temp2 == 0 ? 0 : temp1 / temp2 * 100);

        // Rounded to one decimal with halves away from zero; ToString drops trailing zeros, so 6.0
        // shows as '6'. Absorption keeps up to two decimals.
        var scomp = Math.Round(td.Fdata[80 + indx], 1, MidpointRounding.AwayFromZero).ToString();
        var svoids = Math.Round(td.Fdata[70 + indx], 1, MidpointRounding.AwayFromZero).ToString();
        var absorb = td.Fdata[90 + indx].ToString("0.##");

        // Both sample numbers equal gives one, both set but different gives 'A and B', only one
        // set gives that one, and neither keeps 'NA'.
        if (SampNo1.Length > 0 && SampNo2.Length > 0)
            if (SampNo1.Equals(SampNo2))
                //Same, so just use one
                SampIndx = SampNo1;
            else
                //Different so use both and fill in the data in case 
                SampIndx = SampNo1 + " and " + SampNo2;
        else if (SampNo1.Length > 0)
            SampIndx = SampNo1;
        else if (SampNo2.Length > 0) SampIndx = SampNo2;

        temp += SampIndx + ", %Voids: " + svoids + ", %Compaction: " + scomp + ", %Absorption: " + absorb;
        item.Content = temp;
    }

    private void ReCalculateAllListStrings()
    {
        // Returns quietly if the list box is not yet set, as can happen for handlers raised during
        // InitializeComponent.
        if (ResultsListBox == null)
            return;
        // Only when the Use-all-Gmm box is checked: the selected row's Gmm lab and sample numbers,
        // file, height, diameter and Gmm value go to every other row, whose voids and compaction
        // are then recomputed. Nothing is saved here; the copies reach disk on the next SaveData.
        if (CkBxUseAllGmm.IsChecked == true)
        {
            int indx = ResultsListBox.SelectedIndex;
            for (var i = 0; i < ResultsListBox.Items.Count; i++)
                if (i != indx)
                {
                    td.Sdata[52 + i] = td.Sdata[52 + indx];
                    td.Sdata[62 + i] = td.Sdata[62 + indx];
                    td.Sdata[12 + i] = td.Sdata[12 + indx];
                    td.Fdata[100 + i] = td.Fdata[100 + indx];
                    td.Fdata[110 + i] = td.Fdata[110 + indx];
                    td.Fdata[60 + i] = td.Fdata[60 + indx];
                    // Recalculate List String
                    GetListString(i);
                } }
    }

    private void ReloadPair(int i)
    {
        if (i < 0 || i > Properties.Settings1.Default.MaxPaths - 1)
            return;

        // Handlers are off while the boxes fill; otherwise each assignment would run ParseValues,
        // write a half-loaded row into td and clear the file labels.
        RemoveTextChange();

        TxBxLabNoGmb.Text = td.Sdata[32 + i];
        TxBxSampNoGmb.Text = td.Sdata[42 + i];
        TxBxLabNoGmm.Text = td.Sdata[52 + i];
        TxBxSampNoGmm.Text = td.Sdata[62 + i];
        // Display precision: Gmb and Gmm three decimals, heights and diameters two, absorption,
        // compaction and voids one.
        TxBxGmb.Text = Rf(50 + i, 3);
        TxBxGmm.Text = Rf(60 + i, 3);
        TxBxHeightGmb.Text = Rf(i, 2);
        TxBxDiameterGmb.Text = Rf(10 + i, 2);
        TxBxHeightGmm.Text = Rf(100 + i, 2);
        TxBxDiameterGmm.Text = Rf(110 + i, 2);
        TxBxAbsorption.Text = Rf(90 + i, 1);
        TxBxComp.Text = Rf(80 + i, 1);
        TxBxVoids.Text = Rf(70 + i, 1);
        // After the file labels, the list text is rebuilt for the list's current index, not i; the
        // two agree when called from the selection handler.
        LblGmbFile.Text = td.Sdata[22 + i];
        LblGmmFile.Text = td.Sdata[12 + i];

        // Make sure data is still correct
        GetListString(ResultsListBox.SelectedIndex);

        AddTextChange();
    }

    private void CommonGmb(TestData t, string path)
    {
        // Copies from a loaded Gmb test: lab number from Sdata[6], sample number from Sdata[9],
        // Gmb from Fdata[11] to three decimals and absorption from Fdata[13] to one. The caller
        // has the edit handlers detached, so this file label is kept.
        LblGmbFile.Text = path;
        TxBxLabNoGmb.Text = t.Sdata[6];
        TxBxSampNoGmb.Text = t.Sdata[9];
        TxBxGmb.Text = Math.Round(t.Fdata[11], 3, MidpointRounding.AwayFromZero).ToString();
        TxBxAbsorption.Text = Math.Round(t.Fdata[13], 1, MidpointRounding.AwayFromZero).ToString();
    }

    private void CommonGmm(TestData t, string path)
    {
        // Same as CommonGmb for the Gmm side, without absorption.
        LblGmmFile.Text = path;
        TxBxLabNoGmm.Text = t.Sdata[6];
        TxBxSampNoGmm.Text = t.Sdata[9];
        TxBxGmm.Text = Math.Round(t.Fdata[11], 3, MidpointRounding.AwayFromZero).ToString();
    }

    private void ResultsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Handled stops this SelectionChanged from bubbling on; the tab control has its own
        // SelectionChanged handler, which would otherwise also run for list selections if the list
        // sits inside it.
        ReloadPair(ResultsListBox.SelectedIndex);
        e.Handled = true;
    }

    private void BtnClear_Click(object sender, RoutedEventArgs e)
    {
        var temp = ResultsListBox.Items.Count.ToString() + ") S#: NA %Voids: 0 %Compaction: 0 %Absorption: 0";
        ((ListBoxItem)ResultsListBox.Items[ResultsListBox.SelectedIndex]).Content = temp;
        // The edit handler is still attached, so each cleared box runs ParseValues; the final
        // ParseValues stores the row as blanks and zeros, and GetListString rewrites the list text
        // set above.
        TxBxSampNoGmb.Text = "";
        TxBxLabNoGmb.Text = "";
        TxBxSampNoGmm.Text = "";
        TxBxLabNoGmm.Text = "";
        TxBxHeightGmb.Text = "";
        TxBxDiameterGmb.Text = "";
        TxBxHeightGmm.Text = "";
        TxBxDiameterGmm.Text = "";
        TxBxGmb.Text = "";
        TxBxGmm.Text = "";
        TxBxVoids.Text = "";
        TxBxComp.Text = "";
        TxBxAbsorption.Text = "";
        LblGmbFile.Text = "";
        LblGmmFile.Text = "";
        ParseValues();
    }

    private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Stores the edit, then by the box's Tag clears the file label of the side edited, so a
        // hand-typed value is no longer tied to its source file, and parses again to save that.
        // Each box wired here needs a Tag, or ToString throws.
        ParseValues();
        var textBox = (TextBox)sender;
        if (textBox != null)
        {
            var tag = textBox.Tag.ToString();
            switch (tag)
            {
                case "GMM":
                case "LM#":
                case "SM#":
                case "HTM":
                case "DIM":
                    LblGmmFile.Text = "";
                    ParseValues();
                    break;
                case "GMB":
                case "LB#":
                case "SB#":
                case "HTB":
                case "DIB":
                case "MO":
                    LblGmbFile.Text = "";
                    ParseValues();
                    break;
            }
        }
    }

    private void ResultsListBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Enter steps down the ten rows and wraps from index 9 back to 0; the key is not marked
        // handled.
        if (e.Key == Key.Enter)
        {
            // move to the next result, wrapping around to the first
            if (ResultsListBox.SelectedIndex == 9)
                ResultsListBox.SelectedIndex = 0;
            else
                ResultsListBox.SelectedIndex++;
        }
    }

    // Unfortunately having strict requirements for key movement is the main way to get them to focus on things
    private void TextBoxMass_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Enter moves focus in a loop by Tag: LB# to the Gmb sample number, SB# to Gmb, GMB to
        // absorption, MO to the Gmm lab number, LM# to the Gmm sample number, SM# to Gmm, GMM back
        // to the Gmb lab number.
        if (e.Key == Key.Enter)
        {
            var tag = ((TextBox)sender).Tag.ToString();
            switch (tag)
            {
                case "LB#":
                    TxBxSampNoGmb.Focus();
                    return;
                case "SB#":
                    TxBxGmb.Focus();
                    return;
                case "GMB":
                    // shift focus to the next control in document (Absorption data box)
                    TxBxAbsorption.Focus();
                    return;
                case "MO":
                    TxBxLabNoGmm.Focus();
                    return;
                case "LM#":
                    TxBxSampNoGmm.Focus();
                    return;
                case "SM#":
                    TxBxGmm.Focus();
                    return;
                case "GMM":
                    TxBxLabNoGmb.Focus();
                    break;
            }
        }
    }

    private void TextBoxFloat_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // block any non numeric text entry
        var re = new Regex("[^0-9.-]+");
        // Rejects a typed chunk holding any character other than a digit, '.' or '-'; it checks
        // characters only, so whether the text is a number is left to ParseValues, where a failed
        // parse stores 0.
        e.Handled = re.IsMatch(e.Text);
    }

    private void CoInfoTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        var textBox = (TextBox)sender;
        // Swallows Enter once a multi-line box has reached MaxLines; LimitNumLInes_TextChanged
        // undoes overflow that arrives another way, such as wrapping.
        if (textBox.LineCount >= textBox.MaxLines && e.Key == Key.Enter)
            e.Handled = true;
    }

    private void TabControlT269Test_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var tab = (TabControl)sender;
        // Selection events can fire while InitializeComponent is still building the tabs, before
        // BtnBack exists.
        if (BtnBack == null)
            return;

        // The first tab offers a red Cancel, which deletes the test file; every other tab shows a
        // blue Back.
        if (TabControlT269Test.SelectedIndex == 0)
        {
            BtnBack.Content = "Cancel";
            BtnBack.Foreground = BtnBack.BorderBrush = Brushes.Red;
        }
        else if (TabControlT269Test.SelectedIndex == TabControlT269Test.Items.Count)
        {
            BtnBack.Content = "Back";
            BtnBack.Foreground = BtnBack.BorderBrush = I2Blue;
        }
        else
        {
            BtnBack.Content = "Back";
            BtnBack.Foreground = BtnBack.BorderBrush = I2Blue;
        }

        // Stored so FillData can reopen the test on the same tab.
        td.Idata[5] = TabControlT269Test.SelectedIndex;
        LabelPage.Content = "Page " + (TabControlT269Test.SelectedIndex + 1) + " of " +
                            TabControlT269Test.Items.Count + " For Project T269 " + td.Sdata[2];
        // Progress is index over last index: with four tabs, tab 2 gives 2 / 3 * 100 = 66.7,
        // truncated to 66.
        CirProgBar.Value = (int)(TabControlT269Test.SelectedIndex / (float)(TabControlT269Test.Items.Count - 1) * 100d);
    }

    private void ButtonSkipToEnd_Click(object sender, RoutedEventArgs e)
    {
        //Skip to the last page, change button to FINISHED
        SaveData();
        // Saves before jumping, then shows FINISHED; on the last tab the next click takes the
        // finish branch of BtnNext_Click.
        TabControlT269Test.SelectedIndex = TabControlT269Test.Items.Count - 1;
        BtnNext.Content = "FINISHED";
        CalcAll();
    }

    private void BtnBack_Click(object sender, RoutedEventArgs e)
    {
        var u = new Utils();
        BtnNext.Content = "Next";
        var page = TabControlT269Test.SelectedIndex;
        // Next is reset to 'Next' first; only the tab 2 branch changes it.
        switch (page)
        {
            // Cancel removes the test only if Utils deletes its file at Sdata[11]; if the delete
            // returns false the form stays open.
            case 0:
                // Cancel Clicked, go back to Home Screen
                if (u.DeleteFile(td.Sdata[11]))
                    mw.EndRemoveTest(this);
                break;
            // From tab 1 the page-1 boxes are refreshed from td before tab 0 shows.
            case 1:
                LoadPage1Data();
                TabControlT269Test.SelectedIndex = 0;
                break;
            case 2:
                // Back on T269 tab brings you back one as normal
                BtnNext.Content = "Guided Mode";
                TabControlT269Test.SelectedIndex = 1;
                break;
            default:
                TabControlT269Test.SelectedIndex--;
                break;
        }
    }

    private void BtnNext_Click(object sender, RoutedEventArgs e)
    {
        BtnNext.Content = "Next";
        var page = TabControlT269Test.SelectedIndex;

        // Setup to do the next click
        if (page == TabControlT269Test.Items.Count - 2)
            page = 3000; // Second to last
        else if (page == TabControlT269Test.Items.Count - 1) page = 3001; // Last page

        // The last two tabs are remapped to 3000 and 3001 so fixed cases handle them whatever the
        // tab count. With five tabs, index 3 becomes 3000 and index 4 becomes 3001; with only two,
        // index 0 is second to last and takes the 3000 branch, not case 0.
        switch (page)
        {
            // Page-1 values are copied into td, but this branch returns before SaveData; they are
            // written by a later save.
            case 0:
                // Coming from Page 1, save Page 1 data
                TabControlT269Test.SelectedIndex = 1;
                GetPage1Data();
                BtnNext.Content = "Guided Mode";
                return;
            // Moving to the last tab refreshes the PDF button and offers FINISHED; the save
            // follows the switch.
            case 3000:
                TabControlT269Test.SelectedIndex++;
                CalcAll();
                BtnNext.Content = "FINISHED";
                break;
            // Finishing saves and hands the form back through EndRemoveTest, then returns so the
            // trailing SaveData is not repeated.
            case 3001:
                // Finished, save and close the test
                CalcAll();
                SaveData();
                mw.EndRemoveTest(this);
                return;
            default:
                TabControlT269Test.SelectedIndex++;
                break;
        }

        SaveData();
    }

    private void BtnCreatePdf_Click(object sender, RoutedEventArgs e)
    {
        CalcAll();
        SaveData();
        // Saves first, then passes the file path in Sdata[11] and the project name to the main
        // window's CheckAll.
        mw.CheckAll(this, 10, td.Sdata[11], td.Sdata[2]);
    }

    private void BtnRepeatTest_Click(object sender, RoutedEventArgs e)
    {
        // The current test is saved before the main window takes over; the new test starts empty
        // except for the customer.
        CalcAll();
        SaveData();

        // Create a new copy of the test 
        var t = new TestData(10);
        t.customer.Sdata[0] = td.customer.Sdata[0]; // Update the same customer when testing for greatest ease

        // This will close and reopen the test and fill in all the data.
        mw.RepeatTest(this, t);
    }

	private void BtnLoadPrevTest_Click(object sender, RoutedEventArgs e)
	{
		var ClickBtn = (Button)sender;
		// Handlers are detached while loaded values fill the boxes, so TextBox_TextChanged does
		// not clear the file label CommonGmb or CommonGmm sets.
		RemoveTextChange();

		if (ClickBtn.Name != null)
		{
			var u = new Utils();
			var ParamFilt = "";
			var TestType = " ";
			var tempData = new TestData(0);

			// The button's name picks the dialog title and the starting file name pattern; any
			// other name ends the method here.
			switch (ClickBtn.Name)
			{
				case "btnGmb_1":
					TestType = " Gmb ";
					ParamFilt = "T166*.xml;T331*.xml;D2726*.xml;D6752*.xml"; // AASHTO makes no sence + didn't work with commas
					break;
				case "btnGmm_1":
					TestType = " Gmm ";
					ParamFilt = "T209*.xml;D2041*.xml";
					break;
				default:
					return;
			}

			// In the file directory see if there is one of the correct types
			var OpenFile = new OpenFileDialog();
			OpenFile.Filter = "XML Files (*.xml)|*.xml";
			OpenFile.Title = "I2 EMMA - Select a" + TestType + "Project";
			OpenFile.InitialDirectory = Properties.Settings1.Default.AppDir;
			OpenFile.FileName = ParamFilt;
			OpenFile.Multiselect = false;

			// Only a confirmed choice whose name ends in .xml, in any letter case, is loaded.
			if (OpenFile.ShowDialog() == true && OpenFile.FileName.ToLower().EndsWith(".xml"))
			{
				var Load = false;
				var TestCount = 0;

				tempData = u.GetTd(OpenFile.FileName);
				TestCount = ResultsListBox.Items.Count;

				// The branch follows the loaded file's test number, not the button, so a Gmb file
				// picked through the Gmm button still fills the Gmb side. Cases 5 and 0 clear
				// absorption after the copy; only the Gmm cases set Load.
				switch (tempData.Idata[3]) // Gives the test number
				{
					case 4: // Leaf Gmb (Gmb) T166
						CommonGmb(tempData, OpenFile.FileName);
						break;
					case 5: // Handbook Gmb (Gmb) T331
						CommonGmb(tempData, OpenFile.FileName);
						TxBxAbsorption.Text = "";
						break;
					case 2: // D2726 
						CommonGmb(tempData, OpenFile.FileName);
						break;
					case 0: // D6752
						CommonGmb(tempData, OpenFile.FileName);
						TxBxAbsorption.Text = "";
						break;
					case 1: // Leaf Gmm (Gmm) T209
						CommonGmm(tempData, OpenFile.FileName);
						Load = true;
						break;
					case 3: // D2041 Gmm
						CommonGmm(tempData, OpenFile.FileName);
						Load = true;
						break;
					default:
						MessageBox.Show("Selected test is not a valid" + TestType + "test at this time",
							"Error Selecting" + TestType + "Test");
						break;
				}

				// One ParseValues stores the loaded values into the selected row and saves; after
				// an unrecognised file it saves the boxes as they stood.
				ParseValues();

				if (Load)
				{
					// A newly loaded Gmm is copied to every row when Use-all-Gmm is checked.
					ReCalculateAllListStrings();
				}
			}
		}
		AddTextChange();
	}

	private void CkBxUseAllGmm_Checked(object sender, RoutedEventArgs e)
    {
        // Checking the box applies the selected row's Gmm to all rows at once.
        ReCalculateAllListStrings();
    }
}
