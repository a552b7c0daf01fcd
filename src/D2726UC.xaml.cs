using System;
using PdfSharp.Pdf;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DordeVan
{
    /// <summary>
    /// Interaction logic for D2726UC.xaml
    /// </summary>
    //======================================================================================
    /// <summary>
    /// D2726UC.cs create the Create the "User Control" (page) for the Gmb D2726 test.
    /// </summary>
    //======================================================================================

    public partial class D2726UC : UserControl
    {
        private bool changed;
        public TestData td;
        private readonly Brush I2Blue = new SolidColorBrush(Color.FromArgb(255, 34, 64, 131));
        private MainWindow? mw;
        private CircleProgressBar? CirProgBar;

        //========================================= Constructor =================================
        /// <summary>
        /// Constructor for the D2726 form.
        /// </summary>
        /// 
        /// <param name="MW"> MainWindow </param>
        /// <param name="cb"> Circle Progress Bar </param>

        public D2726UC(MainWindow MW, CircleProgressBar cb)
        {
            // td is created before InitializeComponent, so handlers wired in the XAML never find
            // it null.
            td = new TestData(4);
            InitializeComponent();
            mw = MW;
            CirProgBar = cb;
            BtnBack.Content = "Cancel";
            BtnBack.Foreground = Brushes.Red;
            BtnBack.BorderBrush = Brushes.Red;
            TabControlD2726Test.SelectedIndex = 0;
            LabNumTextBox.Text = DordeVan.Properties.Settings1.Default.LabNumber;
            CompanyInfoTextBox.Text = DordeVan.Properties.Settings1.Default.CoInfo;
            CustomerInfoTextBox.Text = DordeVan.Properties.Settings1.Default.PrevCustomer;
            // The warnings and the PDF button stay hidden until CalcAll decides to show them.
            lblD2726Warn1.Visibility = lblD2726Warn11.Visibility = BtnCreatePdf.Visibility = Visibility.Hidden;
            SampleDatePicker.SelectedDate = DateTime.Now;
            SampleDatePicker.CalendarClosed += SampleDatePicker_CalendarClosed;
            BtnNext.Content = "Next";
            ButtonSkipToEnd.Visibility = Visibility.Collapsed;
            BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
        } // End of constructor

        //=================================== fill Data =============================
        /// <summary>
        /// fillData create and put data into the test form.
        /// </summary>
        /// 
        /// <returns> String </returns>
        /// string;

        public string FillData()
        {
            CompanyInfoTextBox.Text = td.Sdata[0];
            CustomerInfoTextBox.Text = td.customer.Sdata[0];
            LabNumTextBox.Text = td.Sdata[6];
            MixtypeTextBox.Text = td.Sdata[7];
            ProjIdTextBox.Text = td.Sdata[2];
            SampledByTextBox.Text = td.Sdata[10];
            SampleDatePicker.SelectedDate = td.DtData[1];
            SampleDatePicker.Text = td.DtData[1].ToShortDateString();
            SampleNumTextBox.Text = SampleNumTextBox2.Text = td.Sdata[9];
            SampleSizeTextBox.Text = td.Sdata[4];
            SourceTextBox.Text = td.Sdata[8];
            // Each assignment raises TextChanged, which runs GetWeight and CalcAll with the parsed
            // value.
            TextBoxMassA1.Text = TextBoxMassA2.Text = TextBoxMassAF.Text = td.Fdata[0].ToString("0.0");
            TextBoxMassB1.Text = TextBoxMassB2.Text = TextBoxMassBF.Text = td.Fdata[1].ToString("0.0");
            TextBoxMassC1.Text = TextBoxMassC2.Text = TextBoxMassCF.Text = td.Fdata[8].ToString("0.0");

            TechTextBox.Text = td.Sdata[1];

            // A Gmb at or below zero is shown as 0.000. The CalcAll call below then recomputes it.
            if (td.Fdata[11] <= 0.0f)
                td.Fdata[11] = 0.0f;

            LabelGmb.FontSize = 26;
            LabelGmb.Foreground = Brushes.Black;
            LabelGmb.Content = td.Fdata[11].ToString("0.000");
            // Idata[5] holds the page index saved by the SelectionChanged handler, so the test
            // reopens on the page where it was left.
            TabControlD2726Test.SelectedIndex = td.Idata[5];

            // The procedure is kept as text in Sdata[3]. Any text containing "dry", in any case,
            // selects the dry layout. This matches the strings written by SaveData.
            if (td.Sdata[3].ToLower().Contains("dry"))
            {
                RadioButtonMoist.IsChecked = false;
                RadioButtonDry.IsChecked = true;
            }
            else
            {
                RadioButtonMoist.IsChecked = true;
                RadioButtonDry.IsChecked = false;
            }
            // The button states are restored to match the reopened page: "FINISHED" on the last
            // page, "Cancel" on page 0 and "Guided Mode" on page 2.
            if (td.Idata[5] == TabControlD2726Test.Items.Count - 1)
            {
                BtnNext.Content = "FINISHED";
                ButtonSkipToEnd.Visibility = Visibility.Collapsed;
                BtnZeroScaleFinal.Visibility = Visibility.Visible;
            }
            else
            {
                BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
                BtnNext.Content = "Next";
                ButtonSkipToEnd.Visibility = Visibility.Visible;
                if (td.Idata[5] == 0)
                {
                    ButtonSkipToEnd.Visibility = Visibility.Collapsed;
                    BtnBack.Content = "Cancel";
                    BtnBack.Foreground = Brushes.Red;
                    BtnBack.BorderBrush = Brushes.Red;
                }
                else if (td.Idata[5] == 2)
                {
                    BtnNext.Content = "Guided Mode";
                }
            }
            // The results are recomputed from the stored masses rather than taken from the saved
            // Gmb. ChangeFinalPage is called directly because Checked does not fire when a radio
            // button was already checked.
            CalcAll();
            ChangeFinalPage();
            return (td.Sdata[0]);
        } // End of filldata method

        //=================================== CheckFinished =============================
        /// <summary>
        /// CheckFinished verifies the cpntrol forms data entries are complete.
        /// </summary>
        /// 
        /// <returns> Bool </returns>
        /// 
        public bool CheckFinished() => CalcAll();

        //======================================== CreatePDF ================================
        /// <summary>
        /// CreatePDF is the PDF page hook for the Gmb D2726 test; it draws nothing.
        /// </summary>
        /// 
        /// <param name="document"> PDF document </param>
        /// <param name="open"> true or false </param>
        /// <param name="pageNo"> Int Page Number </param>
        /// <param name="totalPages"> Int Total Pages </param>
        /// <param name="savePath"> String Save Path </param>

        public void CreatePDF(PdfDocument document, bool open, int pageNo, int totalPages, string savePath)
        {
        }// End pf CreatePdf

        //=================================== load page 1 data =========================
        /// <summary>
        /// Load page 1 data loads the project and laboratory information.
        /// </summary>

        private void LoadPage1Data()
        {
            TechTextBox.Text = td.Sdata[1];
            CustomerInfoTextBox.Text = td.customer.Sdata[0];
            CompanyInfoTextBox.Text = td.Sdata[0];
            MixtypeTextBox.Text = td.Sdata[7];
            ProjIdTextBox.Text = td.Sdata[2];
            LabNumTextBox.Text = td.Sdata[6];
            SourceTextBox.Text = td.Sdata[8];
            SampleSizeTextBox.Text = td.Sdata[4];
            SampleNumTextBox.Text = td.Sdata[9];
            SampledByTextBox.Text = td.Sdata[10];
            SampleDatePicker.Text = td.DtData[1].ToShortDateString();

            SampleDatePicker.SelectedDate = td.DtData[1];
        } // End of LoadPage1Data method

        //================================== Get Page 1 Data =============================
        /// <summary>
        /// GetPage1Data gets the data entered.
        /// </summary>
        /// 
        /// <returns> true if the data has changed </returns>

        private bool GetPage1Data()
        {
            Utils u = new();
            td.Sdata[0] = CompanyInfoTextBox.Text;
            td.Sdata[7] = MixtypeTextBox.Text;
            td.Sdata[6] = LabNumTextBox.Text;
            td.Sdata[8] = SourceTextBox.Text;
            td.Sdata[4] = SampleSizeTextBox.Text;
            td.Sdata[10] = SampledByTextBox.Text;
            // If the date text does not parse, TryParse sets DtData[1] to DateTime.MinValue, and
            // the next two lines write that value back to the picker.
            DateTime.TryParse(SampleDatePicker.Text, out td.DtData[1]);
            SampleDatePicker.Text = td.DtData[1].ToShortDateString();
            SampleDatePicker.SelectedDate = td.DtData[1];
            td.Sdata[1] = TechTextBox.Text;
            // Only the customer, sample number and project ID set the changed flag. The other
            // fields are stored without marking a change.
            if (!td.customer.Sdata[0].Equals(CustomerInfoTextBox.Text))
            {
                changed = true;
                td.customer.Sdata[0] = CustomerInfoTextBox.Text;
            }
            // The setting is written only when it differs. The next new test's constructor reads
            // it into the customer box.
            if (!td.customer.Sdata[0].Equals(DordeVan.Properties.Settings1.Default.PrevCustomer))
            {
                DordeVan.Properties.Settings1.Default.PrevCustomer = CustomerInfoTextBox.Text;
                DordeVan.Properties.Settings1.Default.Save();
            }

            if (!td.Sdata[9].Equals(SampleNumTextBox.Text))
            {
                changed = true;
                td.Sdata[9] = SampleNumTextBox.Text;
            }
            if (!td.Sdata[2].Equals(ProjIdTextBox.Text))
            {
                changed = true;
                td.Sdata[2] = ProjIdTextBox.Text;
            }
            // The handler is called directly so the final-page layout follows whichever procedure
            // is currently checked. The sender is not used.
            RadioButtonProcedureChecked(RadioButtonDry, new RoutedEventArgs());

            return changed;
        }// End of GetPage1Data method

        //===================================SaveData ===============================
        /// <summary>
        /// SaveData saves the D2726 test data.
        /// </summary>

        public void SaveData()
        {
            Utils u = new();
            // GetPage1Data runs as an argument, so the page-1 fields are copied into td before
            // SaveTestData receives it.
            if (RadioButtonMoist.IsChecked == true)
                td.Sdata[3] = "Specimens Contain Moisture";
            else
                td.Sdata[3] = "Thoroughly Dry Specimens";
            u.SaveTestData(ref td, GetPage1Data());

            // The changed flag counts edits only since the last save.
            changed = false;
            ProjIdTextBox.Text = td.Sdata[2].ToString();
        }

        private void RemoveTextChange()
        {
            TextBoxMassA1.TextChanged -= TextBox_TextChanged;
            TextBoxMassA2.TextChanged -= TextBox_TextChanged;
            TextBoxMassB1.TextChanged -= TextBox_TextChanged;
            TextBoxMassB2.TextChanged -= TextBox_TextChanged;
            TextBoxMassC1.TextChanged -= TextBox_TextChanged;
            TextBoxMassC2.TextChanged -= TextBox_TextChanged;
            TextBoxMassAF.TextChanged -= TextBox_TextChanged;
            TextBoxMassBF.TextChanged -= TextBox_TextChanged;
            TextBoxMassCF.TextChanged -= TextBox_TextChanged;
        }

        private void AddTextChange()
        {
            TextBoxMassA1.TextChanged += TextBox_TextChanged;
            TextBoxMassB1.TextChanged += TextBox_TextChanged;
            TextBoxMassC1.TextChanged += TextBox_TextChanged;
            TextBoxMassA2.TextChanged += TextBox_TextChanged;
            TextBoxMassB2.TextChanged += TextBox_TextChanged;
            TextBoxMassC2.TextChanged += TextBox_TextChanged;
            TextBoxMassAF.TextChanged += TextBox_TextChanged;
            TextBoxMassBF.TextChanged += TextBox_TextChanged;
            TextBoxMassCF.TextChanged += TextBox_TextChanged;
        }

        /// <summary>
        /// Calc all
        /// </summary>
        /// <returns> true or false </returns>
        public bool CalcAll()
        {
            //Fdata[0] = Mass A
            //Fdata[1] = Mass B
            //Fdata[8] = Mass C
            //Fdata[11] = Gmb
            //Fdata[12] = Rntf
            //Fdata[13] = Water Absorption

            td.Fdata[11] = td.Fdata[12] = td.Fdata[13] = 0.0f;
            // LabelGmb is null until InitializeComponent has built it, so this method reports
            // false if it runs that early.
            if (LabelGmb == null)
                return false;
            bool ret = false;
            GridDens.Visibility = Visibility.Hidden;
            float n1 = td.Fdata[0] - td.Fdata[8];
            float n2 = td.Fdata[1] - td.Fdata[0];
            float n3 = td.Fdata[1] - td.Fdata[8];
            // Both step-page warnings follow A - C. While A and C are both still 0, the difference
            // is 0, so the warning is shown.
            lblD2726Warn1.Visibility = lblD2726Warn11.Visibility = n1 <= 0 ? Visibility.Visible : Visibility.Hidden;
            LabelGmb.Content = "";
            LabelGmb.Foreground = Brushes.Red;
            BtnCreatePdf.Visibility = Visibility.Hidden;
            LabelGmb.FontSize = 16;
            // Only the first missing mass is reported, checked in the order A, then B, then C.
            if (td.Fdata[0] <= 0)
                LabelGmb.Content = "You must have a valid Dry Mass value!";
            else if (td.Fdata[1] <= 0)
                LabelGmb.Content = "You must have a valid Bag Mass value!";
            else if (td.Fdata[8] <= 0)
                LabelGmb.Content = "You must have a valid Final Mass value!";
            else
            {
                if (n1 <= 0)
                {
                    LabelGmb.FontSize = 12;
                    LabelGmb.Content = "The Mass 'A' must be greater than Mass 'C'.";
                }
                else if (n2 <= 0)
                {
                    LabelGmb.FontSize = 12;
                    LabelGmb.Content = "The Mass 'B' must be greater than Mass 'A'.";
                }
                else if (n3 <= 0)
                {
                    LabelGmb.FontSize = 12;
                    LabelGmb.Content = "The Mass 'B' must be greater than Mass 'C'.";
                }
                else
                {
                    // Bulk specific gravity is A / (B - C). For example, A = 1200.0, B = 1210.0
                    // and C = 700.0 give 1200 / 510 = 2.353. Earlier checks guarantee all three
                    // masses are positive and B - C > 0, so this division never divides by zero.
                    float temp = td.Fdata[0] / (td.Fdata[1] - td.Fdata[8]);
                    if (temp > 0)
                    {
                        Utils u = new();
                        GridDens.Visibility = Visibility.Visible;
                        LabelGmb.FontSize = 26;
                        LabelGmb.Foreground = Brushes.Black;
                        td.Fdata[11] = temp;
                        // The value is rounded away from zero to 3 places for display. td keeps
                        // the unrounded value.
                        LabelGmb.Content = Math.Round(td.Fdata[11], 3, MidpointRounding.AwayFromZero).ToString("0.000");

                        // Water absorption
                        temp = (float)(td.Fdata[1] - td.Fdata[0]) / (td.Fdata[1] - td.Fdata[8]) * 100;
                        // Water absorption is (B - A) / (B - C) * 100. With the masses above, 10 /
                        // 510 * 100 = 1.96. Rounding away from zero to one place gives 2.0, and
                        // the "0.#" format then shows "2%".
                        td.Fdata[13] = temp;
                        WaterLabel.Content = $"{Math.Round(td.Fdata[13], 1, MidpointRounding.AwayFromZero).ToString("0.#")}%";

                        // Rntf
                        td.Fdata[12] = td.Fdata[11] * 0.997f;
                        // The density is Gmb times 0.997. For example, 2.353 * 0.997 = 2.346. The
                        // label shows the value returned by u.SigDig for 4 and this value,
                        // followed by the unit.
                        DensityLabel.Content = u.SigDig(4, td.Fdata[12]) + " g/cm³";

                        ret = true;
                    }
                    else
                        LabelGmb.Content = "Gmm cannot be <= 0!";
                }
                // The PDF button appears once all three masses are positive, even if an ordering
                // message is shown instead of a result.
                BtnCreatePdf.Visibility = Visibility.Visible;
            }
            return ret;
        }// End of CalcAll method

        //============================================ StTxt ===============================
        /// <summary>
        /// StTxt sets text boxes for mass data.
        /// </summary>
        /// 
        /// <param name="t">Text box</param>
        /// <param name="v">Float</param>

        private void StTxt(TextBox t, float v)
        {
            // StTxt rewrites the box only when its parsed value differs from v. A box holding
            // "1200." parses to 1200, so it is left alone and the user keeps the decimal point
            // being typed. Text that fails to parse compares as 0.
            float cm;
            float.TryParse(t.Text, out cm);
            if (cm != v)
            {
                t.Text = v.ToString();
            }
        }// End of StTxt method

        //================================== get weight ==============================
        /// <summary>
        /// GetWeight gets a mass value.
        /// </summary>
        /// 
        /// <param name="Mass">float</param>
        /// <param name="tag">string</param>

        private void GetWeight(float Mass, string tag)
        {
            // Handlers must be detached before StTxt writes the mirrored boxes. Otherwise each
            // write raises TextChanged, which calls GetWeight again. Every RemoveTextChange needs
            // a matching AddTextChange, or each edit will run GetWeight twice.
            RemoveTextChange();

            // Tags are matched after trimming and upper-casing. An unknown tag stores nothing, but
            // CalcAll still runs.
            tag = tag.Trim().ToUpper();
            switch (tag)
            {
                // Mass A is shared by Step 1, Step 2 and Results through Fdata[0], and all three
                // boxes are kept equal. B uses Fdata[1] and C uses Fdata[8] in the same way.
                case "AM1":
                    td.Fdata[0] = Mass;

                    StTxt(TextBoxMassA2, Mass);
                    StTxt(TextBoxMassAF, Mass);
                    StTxt(TextBoxMassA1, Mass);

                    break;

                case "AM2":
                    td.Fdata[0] = Mass;

                    StTxt(TextBoxMassA2, Mass);
                    StTxt(TextBoxMassAF, Mass);
                    StTxt(TextBoxMassA1, Mass);

                    break;

                case "BM1":
                    td.Fdata[1] = Mass;
                    StTxt(TextBoxMassB1, Mass);
                    StTxt(TextBoxMassB2, Mass);
                    StTxt(TextBoxMassBF, Mass);
                    break;

                case "BM2":
                    td.Fdata[1] = Mass;
                    StTxt(TextBoxMassB1, Mass);
                    StTxt(TextBoxMassB2, Mass);
                    StTxt(TextBoxMassBF, Mass);
                    break;

                case "CM1":
                    td.Fdata[8] = Mass;

                    StTxt(TextBoxMassC2, Mass);
                    StTxt(TextBoxMassCF, Mass);
                    StTxt(TextBoxMassC1, Mass);

                    break;

                case "CM2":
                    td.Fdata[8] = Mass;

                    StTxt(TextBoxMassC1, Mass);
                    StTxt(TextBoxMassCF, Mass);
                    StTxt(TextBoxMassC2, Mass);

                    break;

                case "AF":
                    td.Fdata[0] = Mass;

                    StTxt(TextBoxMassA2, Mass);
                    StTxt(TextBoxMassAF, Mass);
                    StTxt(TextBoxMassA1, Mass);

                    break;

                case "BF":
                    td.Fdata[1] = Mass;
                    StTxt(TextBoxMassB1, Mass);
                    StTxt(TextBoxMassB2, Mass);
                    StTxt(TextBoxMassBF, Mass);

                    break;

                case "CF":
                    td.Fdata[8] = Mass;

                    StTxt(TextBoxMassC1, Mass);
                    StTxt(TextBoxMassC2, Mass);
                    StTxt(TextBoxMassCF, Mass);

                    break;
            }
            // The results are recomputed before the handlers are reattached, so the label updates
            // do not trigger further mass edits.
            CalcAll();
            AddTextChange();
        }// End of GetWeight method

        //========================================= Set Final Grid Row Properties =======================
        /// <summary>
        /// SetFinalGridRowProperties set the Final grid row properties.
        /// </summary>
        /// 
        /// <param name="a">int</param>
        /// <param name="b">int</param>
        /// <param name="c">int</param>

        private void SetFinalGridRowProperties(int a, int b, int c)
        {
            StackPanelFinalA.SetValue(Grid.RowProperty, a);
            LabelFinalA.SetValue(Grid.RowProperty, a);
            BtnReadMassAF.SetValue(Grid.RowProperty, a);

            StackPanelFinalB.SetValue(Grid.RowProperty, b);
            LabelFinalB.SetValue(Grid.RowProperty, b);
            BtnReadMassBF.SetValue(Grid.RowProperty, b);

            StackPanelFinalC.SetValue(Grid.RowProperty, c);
            LabelFinalC.SetValue(Grid.RowProperty, c);
            BtnReadMassCF.SetValue(Grid.RowProperty, c);
        }// End of SetFinalGridRow Properties method

        //======================================== Sample Date Picker CalandarClosed ================================
        /// <summary>
        /// SampleDatePicker_CalendarClosed sets the focus to the sample date after the calendar closes.
        /// </summary>
        /// <param name="sender"> data picker sender object</param>
        /// <param name="e">event args</param>

        private void SampleDatePicker_CalendarClosed(object sender, RoutedEventArgs e)
        {
            SetFocus("DP");
        }// End of SampleDatePicker_CalendarClosed method

        //============================================ SetFocus ========================================
        /// <summary>
        /// SetFocus set focus to text boxes.
        /// </summary>
        /// <param name="s"> tag of the control that had the focus </param>

        private void SetFocus(string s)
        {
            switch (s)
            {
                // Dry order on Results is A, C, B, so Enter on A moves to C. In moist order A is
                // last, so Enter moves on to the sample number once a result is shown.
                case "AF":
                    if (RadioButtonDry.IsChecked == true)
                        TextBoxMassCF.Focus();
                    else
                    {
                        if (GridDens.Visibility == Visibility.Visible)
                            SampleNumTextBox2.Focus();
                        else
                            TextBoxMassCF.Focus();
                    }
                    break;

                case "BF":
                    if (RadioButtonDry.IsChecked == false)
                        TextBoxMassAF.Focus();
                    else
                    {
                        if (GridDens.Visibility == Visibility.Visible)
                            SampleNumTextBox2.Focus();
                        else
                            TextBoxMassAF.Focus();
                    }
                    break;

                case "CI":
                    ProjIdTextBox.Focus();
                    break;

                case "PI":
                    MixtypeTextBox.Focus();
                    break;

                case "LN":
                    TechTextBox.Focus();
                    break;

                case "MI":
                    SourceTextBox.Focus();
                    break;

                case "DP":
                    SourceTextBox.Focus();
                    break;

                case "SI":
                    SampleNumTextBox.Focus();
                    break;

                case "SN":
                    SampleSizeTextBox.Focus();
                    break;

                case "SS":
                    SampledByTextBox.Focus();
                    break;

                case "SB":
                    SampleDatePicker.Focus();
                    break;

                case "TK":
                    CustomerInfoTextBox.Focus();
                    break;

                case "BM1":
                case "BM2":
                    if (RadioButtonMoist.IsChecked == true)
                        TextBoxMassC1.Focus();
                    else
                        TextBoxMassC2.Focus();
                    break;

                case "CM1":
                case "CM2":
                    if (RadioButtonMoist.IsChecked == true)
                        TextBoxMassB1.Focus();
                    else
                        TextBoxMassB2.Focus();
                    break;

                case "CF":
                    TextBoxMassBF.Focus();
                    break;

                // Enter on the second sample-number box returns to the first mass of the current
                // procedure's order.
                case "SN2":
                    if (RadioButtonDry.IsChecked == true)
                        TextBoxMassAF.Focus();
                    else
                        TextBoxMassCF.Focus();
                    break;
            }
        }// End of SetFocus method

        //========================================== event TextBoxMass PreviewKeyDown =============================
        /// <summary>
        /// TextBoxMass_PreviewKeyDown goes to the next text box after the enter key pressed.
        /// </summary>
        /// <param name="sender"> sender object</param>
        /// <param name="e"> KeyEventArgs </param>

        private void TextBoxMass_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TextBox tb = (TextBox)sender;
                var s = tb.Tag.ToString();
                if (s != null)
                    SetFocus(s);
            }
        }// End pf preview key down event

        //======================================== Event TextBoxFloat PreviewTextInput ================================
        /// <summary>
        /// TextBoxFloat_PreviewTextInput allows only float characters to be entered into the text box.
        /// </summary>
        /// <param name="sender"> sender object </param>
        /// <param name="e"> Text Compostion Event Args</param>

        private void TextBoxFloat_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only digits, '.' and '-' are accepted, but their order is not checked. "1.2.3" can
            // be typed and is then ignored by the TryParse in TextBox_TextChanged.
            Regex regex = new("[^0-9.-]+");
            e.Handled = regex.IsMatch(e.Text);

        }// End pf preview text input

        //========================================== private void CoInfoTextBox_KeyDown =========================
        /// <summary>
        /// CoInfoTextBox_KeyDown restricts the number of lines that can be entered into a text box.
        /// </summary>
        /// <param name="sender"> object</param>
        /// <param name="e"> KeyDown </param>

        private void CoInfoTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = (TextBox)sender;

            

            if (tb.LineCount >= tb.MaxLines && e.Key == Key.Return)
            {
                e.Handled = true;
            }
        }// End of CoInfoTextBox_KeyDown method

        //======================================= Event Selection Changed =====================================
        /// <summary>
        /// TabControlD2726Test_SelectionChanged set the back button context based on the current form page.
        /// </summary>
        /// <param name="sender"> Object sender</param>
        /// <param name="e"> Selection Changed Event Args</param>

        private void TabControlD2726Test_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire while the XAML is still loading. BtnBack is declared after
            // the TabControl, so it is still null at that point.
            if (BtnBack == null)
                return;
            if (TabControlD2726Test.SelectedIndex == 0)
            {
                BtnBack.Content = "Cancel";
                BtnBack.Foreground = BtnBack.BorderBrush = Brushes.Red;
            }
            else if (TabControlD2726Test.SelectedIndex == TabControlD2726Test.Items.Count)
            {
                BtnBack.Content = "Back";
                BtnBack.Foreground = BtnBack.BorderBrush = I2Blue;
            }
            else
            {
                BtnBack.Content = "Back";
                BtnBack.Foreground = BtnBack.BorderBrush = I2Blue;
            }
            // The current page is stored so FillData can reopen the test on it.
            td.Idata[5] = TabControlD2726Test.SelectedIndex;
            LabelPage.Content = "Page " + (TabControlD2726Test.SelectedIndex + 1).ToString() +
                                " of " + TabControlD2726Test.Items.Count.ToString() +
                                " For Project D2726 " + td.Sdata[2];
            // Progress is index / (count - 1) * 100. With 6 tabs, index 3 gives 60.
            CirProgBar.Value = (int)((float)TabControlD2726Test.SelectedIndex /
                                    (float)(TabControlD2726Test.Items.Count - 1) * 100.0);
        }// End of TabControlD2726Test_SelectionChanged method

        //======================================= Button Skip To End ========================
        private void ButtonSkipToEnd_Click(object sender, RoutedEventArgs e)
        {
            // The data is saved before jumping to the last page so the page-1 entries are kept.
            SaveData();
            BtnNext.Content = "FINISHED";
            BtnZeroScaleFinal.Visibility = Visibility.Visible;
            ButtonSkipToEnd.Visibility = Visibility.Collapsed;
            TabControlD2726Test.SelectedIndex = TabControlD2726Test.Items.Count - 1;
            CalcAll();
        }

        //========================================== Button Zero Scale ======================
        private async void BtnZeroScale_Click(object sender, RoutedEventArgs e)
        {
            // The whole control is disabled while the scale command is awaited, so no second scale
            // command can start.
            IsEnabled = false;
            await mw.ZeroScale();
            IsEnabled = true;
        }

        //=========================================== Button Read Scale =====================
        private async void BtnReadScale_Click(object sender, RoutedEventArgs e)
        {
            IsEnabled = false;
            Button b = (Button)sender;
            float nm = await mw.ReadScaleValue();
            
            if (b.Tag != null)
            {
                // A reading of Single.MinValue is treated as no value, and the stored masses stay
                // unchanged.
                if (nm != System.Single.MinValue)
                {
                    string? tg = b.Tag.ToString();
                    if (tg != null)
                        GetWeight(nm, tg);
                }
            }
            IsEnabled = true;
        }

        //========================================= Event TextBox Text Changed ========================
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox t = (TextBox)sender;
            string? tg = t.Tag as string;
            float wt;
            // Text that does not parse, such as "", "-" or ".", leaves the stored mass at its
            // previous value.
            if (tg != null)
                if (Single.TryParse(t.Text, out wt))
                    GetWeight(wt, tg);
        }// End of private textbox text changed

        //======================================= Event ComboBoX Selection changed ===================
        private void ComboBoxBags_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CalcAll();
        }// End of CombBoxBags_Selection changed

        //========================================= Btn Back Click ==================================
        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            Utils u = new Utils();
            BtnNext.Content = "Next";
            BtnZeroScaleFinal.Visibility = Visibility.Collapsed;

            int i = TabControlD2726Test.SelectedIndex;

            switch (i)
            {
                case 0:
                    // The test is removed only when the file at Sdata[11] is deleted.
                    if (u.DeleteFile(td.Sdata[11]))
                        mw.EndRemoveTest(this);
                    ButtonSkipToEnd.Visibility = Visibility.Hidden;
                    break;

                case 1:
                    // Going back from page 1 reloads the page-1 fields from td, so edits made
                    // since they were last read are replaced.
                    LoadPage1Data();
                    ButtonSkipToEnd.Visibility = Visibility.Collapsed;
                    TabControlD2726Test.SelectedIndex = 0;
                    ButtonSkipToEnd.Visibility = BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
                    break;

                case 2:
                    BtnNext.Content = "Guided Mode";
                    TabControlD2726Test.SelectedIndex = 1;
                    break;

                default:
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    TabControlD2726Test.SelectedIndex--;
                    break;
            }
        }// End of Btn Back Click method

        //========================================= Btn Next Click ==================================
        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            BtnNext.Content = "Next";
            BtnZeroScaleFinal.Visibility = Visibility.Collapsed;

            int i = TabControlD2726Test.SelectedIndex;

            // The last two pages are remapped to 3000 and 3001 so the switch does not depend on
            // the tab count. With 6 tabs, index 4 becomes 3000 and index 5 becomes 3001. These
            // values must stay above any real tab index.
            if (i == TabControlD2726Test.Items.Count - 2)
                i = 3000;
            else if (i == TabControlD2726Test.Items.Count - 1)
                i = 3001;

            switch (i)
            {
                case 0:
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    BtnNext.Content = "Guided Mode";
                    TabControlD2726Test.SelectedIndex = 1;
                    // Page 0 reads the page-1 fields here and returns without calling SaveData.
                    GetPage1Data();
                    return;

                case 3000:
                    TabControlD2726Test.SelectedIndex++;
                    // The results are recomputed on arrival at the Results page so the labels
                    // match the current masses.
                    CalcAll();
                    BtnNext.Content = "FINISHED";
                    BtnZeroScaleFinal.Visibility = Visibility.Visible;
                    ButtonSkipToEnd.Visibility = Visibility.Collapsed;
                    break;

                case 3001:
                    // The results are recalculated before saving so Gmb, density and water
                    // absorption in td are current when stored.
                    CalcAll();
                    SaveData();
                    mw.EndRemoveTest(this);
                    return;

                default:
                    TabControlD2726Test.SelectedIndex++;
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    break;
            }
            SaveData();
        }// End of Btn Next Clicked

        //============================================ BtnCreatePdfFile =================================
        /// <summary>
        /// BtnCreatePDF_Click processes the Create PDF button click.
        /// </summary>
        /// <param name="sender"> Object sender</param>
        /// <param name="e"> Routed Event Arguments</param>
        // 
        private void BtnCreatePdf_Click(object sender, RoutedEventArgs e)
        {
            CalcAll();
            SaveData();
            mw.CheckAll(this, 4, td.Sdata[11], td.Sdata[2]);
        }// End of BtnCreatePDf Click method

        //========================================== private void LimitNumLInes changed ==============================
        /// <summary>
        /// LimitNumLInes_TextChanged allows only MaxLines (4) number of lines to be entered into a multi line text box.
        /// </summary>
        /// <param name="sender"> sender is the text box </param>
        /// <param name="e"> Text ChangedEventArgs </param>

        private void LimitNumLInes_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox target = (TextBox)sender;
            if (target.LineCount > target.MaxLines)
            {
                // The Undo is queued at Input priority rather than called here. The edit that
                // pushed the text past MaxLines (4) then finishes first, and the Undo removes it.
                base.Dispatcher.BeginInvoke(new Action(() =>
                {
                    target.Undo();
                }), System.Windows.Threading.DispatcherPriority.Input);
            }
        }// End of LimitNumLInes_TextChanged method

        //============================================ event SamNumTxBx2 changed =============================
        /// <summary>
        /// SamNumTxBx2_TextChanged make the sample number of both sample number boxes the same.
        /// </summary>
        /// <param name="sender"> sender is the textBox</param>
        /// <param name="e"> Text Changed Events Args</param>

        private void SamNumTxBx2_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox? t = (TextBox)sender;
            if (t == null)
                return;
            string? tg = t.Tag.ToString();
            if (tg == null)
                return;

            // Both handlers are detached while the text is copied, so the two sample-number boxes
            // do not keep updating each other.
            SampleNumTextBox2.TextChanged -= SamNumTxBx2_TextChanged;
            SampleNumTextBox.TextChanged -= SamNumTxBx2_TextChanged;
            string temp = t.Text;
            // The changed flag is set when the sample number differs from the stored one, before
            // the new value is stored.
            if (!td.Sdata[9].Equals(t.Text))
            {
                changed = true;
            }
            if (tg.Equals("SN"))
                SampleNumTextBox2.Text = temp;
            else
                SampleNumTextBox.Text = temp;
            td.Sdata[9] = temp;
            SampleNumTextBox2.TextChanged += SamNumTxBx2_TextChanged;
            SampleNumTextBox.TextChanged += SamNumTxBx2_TextChanged;
        }//End of SamNumTxBx2_TextChanged method

        //=================================================== Repeat this specimen button =================
        private void BtnRepeatTest_Click(object sender, RoutedEventArgs e)
        {
            CalcAll();
            SaveData();
            // The result is saved before the test is repeated.
            mw.RepeatTest(this, td);
        }// End of BtnRepeatThisSpecimen_Click method

        //========================================== Change Final Page ==============================================
        /// <summary>
        /// ChangeFinalPage sets up the mass boxes for a moist or dry test.
        /// </summary>

        public void ChangeFinalPage()
        {
            // The Moist radio button is checked in the XAML, so its Checked event fires during
            // InitializeComponent. That happens before GridMoist1 and the later controls exist,
            // which is why this method returns early then.
            if (GridMoist1 == null)
                return;

            if (RadioButtonMoist.IsChecked == true)
            {
                // Moist order: C in row 0, B in row 1, A in row 2, with tab order C, B, A. This
                // matches Step 1 (C and B) followed by Step 2 (A). The dry branch uses A, C, B,
                // matching its own steps.
                SetFinalGridRowProperties(2, 1, 0);

                StackPanelMoist1.Visibility =
                GridMoist1.Visibility =
                Visibility.Visible;
                GridDry1.Visibility =
                StackPanelDry1.Visibility =
                Visibility.Collapsed;

                TextBoxMassAF.TabIndex = 5;
                BtnReadMassAF.TabIndex = 6;

                TextBoxMassBF.TabIndex = 3;
                BtnReadMassBF.TabIndex = 4;

                TextBoxMassCF.TabIndex = 1;
                BtnReadMassCF.TabIndex = 2;
            }
            else
            {
                SetFinalGridRowProperties(0, 2, 1);

                StackPanelMoist1.Visibility =
                GridMoist1.Visibility =
                Visibility.Collapsed;
                GridDry1.Visibility =
                StackPanelDry1.Visibility =
                Visibility.Visible;

                TextBoxMassAF.TabIndex = 1;
                BtnReadMassAF.TabIndex = 2;

                TextBoxMassBF.TabIndex = 5;
                BtnReadMassBF.TabIndex = 6;

                TextBoxMassCF.TabIndex = 3;
                BtnReadMassCF.TabIndex = 4;
            }
        }// End of ChangeFinalPage method

        //========================================= procedure radio button checked ============================
        /// <summary>
        /// RadioButtonProcedureChecked follows the user's choice of the moist or dry procedure.
        /// </summary>
        /// <param name="sender"> sender is a Radiobutton but object used for VS requirements.</param>
        /// <param name="e"> RoutedEventArgs </param>
        private void RadioButtonProcedureChecked(object sender, RoutedEventArgs e)
        {
            ChangeFinalPage();
        }// End of Radio button checked
    }// End of class D2726UC
}
