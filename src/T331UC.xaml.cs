/*
 * Runs a multi-tab data-entry form for one sample and computes a result from masses A, B, C, E and
 * factor F as A / (C + B - E - B/F), with a density of that result times 0.997. All values live in
 * the shared TestData td: Fdata[0], [1], [8], [5] and [10] hold A, B, C, E and F, Fdata[11] and
 * [12] hold the result and density, and Idata[4] and Idata[5] hold the bag choice and the current
 * tab. Masses come from typed text or scale reads. Both paths go through GetWeight, which writes
 * td and mirrors the value into the paired text boxes, and then CalcAll, which validates the
 * inputs and redraws the result. The Next, Back, skip and finish buttons move between tabs and
 * persist td through SaveData.
 */
using PdfSharp.Drawing;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Text.RegularExpressions;


namespace DordeVan
{
    public partial class T331UC : UserControl
    {

        /// <summary>
        /// Set when the customer, project id or sample number differs from td; SaveData passes it
        /// to Utils.SaveTestData and then clears it.
        /// </summary>
        private bool changed;
        /// <summary>
        /// Source and target of every widget value; FillData copies it into the form and
        /// GetPage1Data and GetWeight copy the form back into it.
        /// </summary>
        public TestData td;
        
        /// <summary>
        /// Border and text colour of the Back button on every tab but the first.
        /// </summary>
        private readonly Brush I2Blue = new SolidColorBrush(Color.FromArgb(0xff, 0x22, 0x40, 0x83));

        private readonly MainWindow mw;
        private readonly CircleProgressBar CirProgBar;
        public T331UC(MainWindow MW, CircleProgressBar cb)
        {
            // Created before InitializeComponent because CalcAll writes td.Fdata[11] before its
            // LabelGmb null check, and XAML handlers that call CalcAll can fire while the
            // components are still being built.
            td = new TestData(0);
            InitializeComponent();
            mw = MW;
            CirProgBar = cb;
            BtnBack.Content = "Cancel";
            BtnBack.Foreground = Brushes.Red;
            BtnBack.BorderBrush = Brushes.Red;
            TabControlT331Test.SelectedIndex = 0;
            // Page-one defaults come from saved application settings; FillData overwrites them
            // when an existing test is loaded.
            LabNumTextBox.Text = DordeVan.Properties.Settings1.Default.LabNumber;
            CompanyInfoTextBox.Text = DordeVan.Properties.Settings1.Default.CoInfo;
            CustomerInfoTextBox.Text = DordeVan.Properties.Settings1.Default.PrevCustomer;
            // The warnings, the density grid and the PDF button stay hidden until CalcAll finds
            // the inputs valid.
            lblT331Warn1.Visibility = lblT331Warn2.Visibility = GridDens.Visibility = BtnCreatePdf.Visibility = Visibility.Hidden;
            SampleDatePicker.SelectedDate = DateTime.Now;
            BtnNext.Content = "Next";
            ButtonSkipToEnd.Visibility = Visibility.Collapsed;
            BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Pushes every stored value in td into the widgets, selects the saved tab and sets the
        /// buttons for that tab, then runs CalcAll. It returns td.Sdata[0], the text placed in the
        /// company box.
        /// </summary>
        public string FillData()
        {
            // Same denominator as in CalcAll. With A=1000, B=20, C=1000, E=560 and F=0.8 it is
            // 1000+20-560-25 = 435, giving 1000/435 = 2.299; CalcAll at the end replaces this
            // display.
            float Hdry = td.Fdata[8] + td.Fdata[1] - td.Fdata[5] - (td.Fdata[1] / td.Fdata[10]);
            if (Hdry != 0)
            {
                LabelGmb.FontSize = 26;
                LabelGmb.Foreground = Brushes.Black;
                LabelGmb.Content = (td.Fdata[0] / Hdry).ToString("0.000");
            }
            AirVoidsTextBox.Text = td.Fdata[15].ToString("0.###");
            // Raises TabControlT331Test_SelectionChanged, which updates the page label and the
            // progress bar for the restored tab.
            TabControlT331Test.SelectedIndex = td.Idata[5];
            // This raises the bag handler, which syncs ComboBoxBags2 and runs CalcAll on td's
            // current values; with "Enter F manually" that clears F, so the stored F is kept in f.
            float f = td.Fdata[10];
            ComboBoxBags.SelectedIndex = td.Idata[4];
            ComboBoxBags.SelectedIndex = td.Idata[4];
            CompanyInfoTextBox.Text = td.Sdata[0];
            // These mass boxes may raise TextBox_TextChanged, which parses the text back into td,
            // so the one-decimal formatting used here can become the stored value.
            CustomerInfoTextBox.Text = td.customer.Sdata[0];
            DiameterTextBox.Text = td.Fdata[16].ToString("0.###");
            LabNumTextBox.Text = td.Sdata[6];
            MixtypeTextBox.Text = td.Sdata[7];
            ProjIdTextBox.Text = td.Sdata[2];
            SampledByTextBox.Text = td.Sdata[10];
            SampleDatePicker.SelectedDate = td.DtData[1];
            SampleDatePicker.Text = td.DtData[1].ToShortDateString();
            SampleNumTextBox.Text = SampleNumTextBox2.Text = td.Sdata[9];
            SampleSizeTextBox.Text = td.Sdata[4];
            SourceTextBox.Text = td.Sdata[8];
            TextBoxMassA.Text = TextBoxMassAF.Text = td.Fdata[0].ToString("0.0");
            TextBoxMassB.Text = TextBoxMassBF.Text = td.Fdata[1].ToString("0.0");
            TextBoxMassC.Text = TextBoxMassCF.Text = td.Fdata[8].ToString("0.0");
            TextBoxMassE.Text = TextBoxMassEF.Text = td.Fdata[5].ToString("0.0");
            TextBoxMassFF.Text = f.ToString("0.###");
            TextBoxSumMassAB.Text = (td.Fdata[1] + td.Fdata[0]).ToString("0.0");
            TechTextBox.Text = td.Sdata[1];
            ThicknessTextBox.Text = td.Fdata[17].ToString("0.###");
            // The button states must match those set by BtnNext_Click and BtnBack_Click for the
            // same tab: the last tab shows FINISHED and the final zero button, tab 0 shows a red
            // Cancel, and tab 2 shows Guided Mode.
            if (td.Idata[5] == TabControlT331Test.Items.Count - 1)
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
                if(td.Idata[5] == 0)
                {
                    ButtonSkipToEnd.Visibility = Visibility.Collapsed;
                    BtnBack.Content = "Cancel";
                    BtnBack.Foreground = Brushes.Red;
                    BtnBack.BorderBrush = Brushes.Red;
                }
                else if(td.Idata[5] == 2)
                {
                    BtnNext.Content = "Guided Mode";
                }
            }
            CalcAll();

            return td.Sdata[0];
        }

        /// <summary>
        /// Restores the page-one widgets from td and discards any edits not yet copied by
        /// GetPage1Data; BtnBack_Click calls it when leaving tab 1.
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
            DiameterTextBox.Text = td.Fdata[16].ToString("0.####");
            ThicknessTextBox.Text = td.Fdata[17].ToString("0.####");
            AirVoidsTextBox.Text = td.Fdata[15].ToString("0.####");
        }
        /// <summary>
        /// Copies the page-one widgets into td and returns the changed flag, which may already be
        /// true from an earlier edit.
        /// </summary>
        private bool GetPage1Data()
        {
            Utils u = new Utils();
            td.Sdata[0] = CompanyInfoTextBox.Text;
            td.Sdata[7] = MixtypeTextBox.Text;
            td.Sdata[6] = LabNumTextBox.Text;
            td.Sdata[8] = SourceTextBox.Text;
            td.Sdata[4] = SampleSizeTextBox.Text;
            td.Sdata[10] = SampledByTextBox.Text;          
            // A date that fails to parse leaves DateTime.MinValue in td, and the next two lines
            // show that value, so the picker always matches what is stored.
            _ = DateTime.TryParse(SampleDatePicker.Text, out td.DtData[1]);
            SampleDatePicker.Text = td.DtData[1].ToShortDateString();
            SampleDatePicker.SelectedDate = td.DtData[1];
            // A failed parse stores 0.
            _ = float.TryParse(DiameterTextBox.Text, out td.Fdata[16]);
            _ = float.TryParse(ThicknessTextBox.Text, out td.Fdata[17]);
            _ = float.TryParse(AirVoidsTextBox.Text, out td.Fdata[15]);
            td.Sdata[1] = TechTextBox.Text;
            // Only the customer, sample number and project id set changed; the other page-one
            // fields are copied without marking the test as changed.
            if (!td.customer.Sdata[0].Equals(CustomerInfoTextBox.Text))
            {
                changed = true;
                td.customer.Sdata[0] = CustomerInfoTextBox.Text;
            }
            // The customer is saved to settings so the next new test starts with it as the
            // constructor's default.
            if(!td.customer.Sdata[0].Equals(DordeVan.Properties.Settings1.Default.PrevCustomer))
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
            return changed;
            
        }
        /// <summary>
        /// Collects page one, saves td with the changed flag, then clears the flag so the next save
        /// reports only newer edits.
        /// </summary>
        public void SaveData()
        {
            Utils u = new Utils();
            u.SaveTestData(ref td, GetPage1Data());
            changed = false;
            ProjIdTextBox.Text = td.Sdata[2].ToString();
        }

        /// <summary>
        /// Gets F from the ratio C/B through a linear formula chosen by the bag combo. With C=1000
        /// and B=20 the ratio is 50, and index 0 gives -0.000566*50+0.8121 = 0.7838. Any other
        /// index parses TextBoxMassFF instead. It returns false when the text does not parse, or
        /// when B=0 turns the ratio into infinity or NaN.
        /// </summary>
        private bool CalculateI2BagF(float FinalMass, float BagMass, out float R)
        {
            R = FinalMass / BagMass;
            switch (ComboBoxBags.SelectedIndex)
            {
                case 0:
                    R = (-0.000566F * R) + 0.8121F;
                    break;
                case 1:
                    R = (-0.00166F * R) + 0.8596F;
                    break;
                case 2:
                    R = (-0.0022448F * R) + 0.81518F;
                    break;
                default:
                    return float.TryParse(TextBoxMassFF.Text, out R);
            }
            return !float.IsNaN(R) && !float.IsInfinity(R);
        }
       
        /// <summary>
        /// Validates the inputs and computes the result and density. It returns true only when the
        /// result is computed, and that is the only case in which Fdata[11] holds something other
        /// than -1.
        /// </summary>
        public bool CalcAll()
        {
            // -1 marks that there is no valid result; it is reset on every call, before any early
            // return.
            td.Fdata[11] = -1.0f;
            if (LabelGmb == null) return false;
            bool retval = false;
            TextBoxSumMassAB.Text = (td.Fdata[0] + td.Fdata[1]).ToString();
            // d is the absolute difference between A and C, and p is d as a fraction of A. With
            // A=1000 and C=1000.3, d=0.3 and p=0.0003 (0.03%), so neither warning shows, since the
            // limits are 5 g and 0.0004.
            float d = Math.Abs(td.Fdata[0] - td.Fdata[8]);
            float p = Math.Abs(d / td.Fdata[0]);
            lblT331Warn1.Visibility =  d > 5.0F ? Visibility.Visible : Visibility.Hidden;
            lblT331Warn2.Visibility =  p > .0004F ? Visibility.Visible : Visibility.Hidden;
            lblDifPercent.Content = $"Difference in mass = {d:0.###} grams.  Percent weight gain/loss = {(p * 100f):0.##}%";           
            LabelGmb.Content = "";
            GridDens.Visibility = BtnCreatePdf.Visibility = Visibility.Hidden;
            LabelGmb.FontSize = 16;
            // Indexes 0 to 2 compute F and write it into TextBoxMassFF. Any other index, including
            // no selection, leaves the box alone and takes F from its text.
            bool manualF = ComboBoxBags.SelectedIndex < 0 || ComboBoxBags.SelectedIndex > 2;
            if (CalculateI2BagF(td.Fdata[8], td.Fdata[1], out td.Fdata[10]) && !manualF)
            {
                TextBoxMassFF.Text = td.Fdata[10].ToString("0.###"); 
            }
            else if (!manualF) TextBoxMassFF.Text = "";
            // The first check that fails sets the message and blocks the calculation, so a missing
            // mass is reported before any tolerance problem.
            if (td.Fdata[0] <= 0.0f) LabelGmb.Content = "You must have a valid Dry Mass value!";
            else if (td.Fdata[1] <= 0.0f) LabelGmb.Content = "You must have a valid Bag Mass value!";
            else if (td.Fdata[8] <= 0.0f) LabelGmb.Content = "You must have a valid Final Mass value!";
            else if (td.Fdata[5] <= 0.0f) LabelGmb.Content = "You must have a valid Submerged Mass value!";
            else if (td.Fdata[10] <= 0.0f) LabelGmb.Content = "You must have a valid Apparent Specific Gravity value!";
            else if (d > 5.0F)
            {
                LabelGmb.FontSize = 12;
                LabelGmb.Content = "The initial mass 'A' must be within ±5 grams of the final mass for the results to be accurate.";
            }
            else if (p > 0.0004F)
            {
                LabelGmb.FontSize = 12;
                LabelGmb.Content = "There cannot be more than a difference of ±0.04% of weight loss/gain.";
            }
            else
            {          
                // Hdry is the denominator C + B - E - B/F. F is positive at this point, but the
                // sum can still be zero.
                float Hdry = td.Fdata[8] + td.Fdata[1] - td.Fdata[5] - (td.Fdata[1] / td.Fdata[10]);
                if (Hdry != 0)
                {
                    LabelGmb.FontSize = 26;
                    LabelGmb.Foreground = Brushes.Black;
                    td.Fdata[11] = td.Fdata[0] / Hdry;
                    // Rounded to three places with midpoints away from zero before display; td
                    // keeps the unrounded value.
                    LabelGmb.Content = Math.Round(td.Fdata[11], 3, MidpointRounding.AwayFromZero).ToString("0.000");
                    Utils u = new Utils();
                    // Density is the result times 0.997; a result of 2.299 gives about 2.292,
                    // passed to SigDig with 4 for display.
                    td.Fdata[12] = td.Fdata[11] * .997F;
                    DensityLabel.Content = u.SigDig(4, td.Fdata[12]) + " g/cm³";
                    retval = true;
                }
                else
                {
                    LabelGmb.Content = "The value of C + B - E - (B/F) cannot be 0!";
                }
                // The density grid and the PDF button appear whenever validation passes, even when
                // Hdry is zero.
                GridDens.Visibility = BtnCreatePdf.Visibility = Visibility.Visible;

            }

            return retval;
        }

        // remove event binding from text box array to prevent going into an endless loop when text is changed
        private void RemoveTextChange()
        {
            TextBoxMassAF.TextChanged -= new TextChangedEventHandler(TextBox_TextChanged);
            TextBoxMassBF.TextChanged -= new TextChangedEventHandler(TextBox_TextChanged);
            TextBoxMassCF.TextChanged -= new TextChangedEventHandler(TextBox_TextChanged);
            TextBoxMassEF.TextChanged -= new TextChangedEventHandler(TextBox_TextChanged);

            TextBoxMassA.TextChanged -= new TextChangedEventHandler(TextBox_TextChanged);
            TextBoxMassB.TextChanged -= new TextChangedEventHandler(TextBox_TextChanged);
            TextBoxMassC.TextChanged -= new TextChangedEventHandler(TextBox_TextChanged);
            TextBoxMassE.TextChanged -= new TextChangedEventHandler(TextBox_TextChanged);
        }

        /// <summary>
        /// Removing a handler that is not attached does nothing, so a RemoveTextChange followed by
        /// AddTextChange leaves exactly one subscription on each box.
        /// </summary>
        private void AddTextChange()
        {
            TextBoxMassAF.TextChanged += new TextChangedEventHandler(TextBox_TextChanged);
            TextBoxMassBF.TextChanged += new TextChangedEventHandler(TextBox_TextChanged);
            TextBoxMassCF.TextChanged += new TextChangedEventHandler(TextBox_TextChanged);
            TextBoxMassEF.TextChanged += new TextChangedEventHandler(TextBox_TextChanged);

            TextBoxMassA.TextChanged += new TextChangedEventHandler(TextBox_TextChanged);
            TextBoxMassB.TextChanged += new TextChangedEventHandler(TextBox_TextChanged);
            TextBoxMassC.TextChanged += new TextChangedEventHandler(TextBox_TextChanged);
            TextBoxMassE.TextChanged += new TextChangedEventHandler(TextBox_TextChanged);
        }

        /// <summary>
        /// Writes v only when the box's parsed value differs. Typing "12." parses to 12, so it is
        /// left alone and the user can go on entering decimals; writing "12" back would erase the
        /// point.
        /// </summary>
        private void StTxt(TextBox t,float v)
        {
            float.TryParse(t.Text,out float tmp);
            if(tmp != v)
            {
                t.Text = v.ToString();
            }
        }

        /// <summary>
        /// Stores a mass in the td slot chosen by its tag and mirrors it into both boxes for that
        /// mass. R tags and F tags map to the same slots, so either box of a pair feeds the other.
        /// FF stores only F, and an unknown tag stores nothing.
        /// </summary>
        private void GetWeight(float Mass, string tag)
        {
            // this is called to remove the event handling.  Removing just prevents going into an endless loop when widgets are updated
            RemoveTextChange();                        
            // Tags are trimmed and upper-cased, so a tag such as " af" from a button still
            // matches.
            tag = tag.Trim().ToUpper();
            switch (tag)
            {
                case "RA":
                    td.Fdata[0] = Mass;
                    StTxt(TextBoxMassAF, Mass);
                    StTxt(TextBoxMassA, Mass);
                    break;
                case "RB":
                    td.Fdata[1] = Mass;
                    StTxt(TextBoxMassBF, Mass);
                    StTxt(TextBoxMassB, Mass);
                    break;
                case "RE":
                    td.Fdata[5] = Mass;
                    StTxt(TextBoxMassEF, Mass);
                    StTxt(TextBoxMassE, Mass);
                    break;
                case "RC":
                    td.Fdata[8] = Mass;
                    StTxt(TextBoxMassCF, Mass);
                    StTxt(TextBoxMassC, Mass);
                    break;
                case "AF":
                    td.Fdata[0] = Mass;
                    StTxt(TextBoxMassA, Mass);
                    StTxt(TextBoxMassAF, Mass);
                    break;
                case "BF":
                    td.Fdata[1] = Mass;
                    StTxt(TextBoxMassB, Mass);
                    StTxt(TextBoxMassBF, Mass);
                    break;
                case "EF":
                    td.Fdata[5] = Mass;
                    StTxt(TextBoxMassE, Mass);
                    StTxt(TextBoxMassEF, Mass);
                    break;
                case "CF":
                    td.Fdata[8] = Mass;
                    StTxt(TextBoxMassC, Mass);
                    StTxt(TextBoxMassCF, Mass);
                    break;
                case "FF":
                    td.Fdata[10] = Mass;
                    break;
            }
            AddTextChange();
        }

        /// <summary>
        /// Reports whether a complete result can be computed from the current inputs.
        /// </summary>
        public bool CheckFinished()
        {
            return CalcAll();
        }
        public void CreatePDF(PdfSharp.Pdf.PdfDocument document, bool open, int pageNo, int totalPages, string savePath)
        {
        }

        

        // set focus based on code without user clicking in desired text field
        private void TextBoxMass_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Enter)
            {
                TextBox t = (TextBox)sender;
                // Enter moves focus along a fixed chain keyed by the box's tag. From FF, focus
                // goes to the second sample-number box only once a result is shown, and otherwise
                // back to mass A; tags that are not listed leave focus where it is.
                switch(t.Tag.ToString())
                {
                    case "AF":
                        TextBoxMassBF.Focus();
                        break;
                    case "BF":
                        TextBoxMassEF.Focus();
                        break;
                    case "EF":
                        TextBoxMassCF.Focus();
                        break;
                    case "CF":
                        TextBoxMassFF.Focus();
                        break;
                    case "FF":
                        if (GridDens.Visibility == Visibility.Visible)
                        {
                            SampleNumTextBox2.Focus();
                        }
                        else
                        {
                            TextBoxMassAF.Focus();
                        }
                        break;
                    case "SN2":
                        TextBoxMassAF.Focus();
                        break;
                    case "CI":
                        ProjIdTextBox.Focus();
                        break;
                    case "PI":
                        MixtypeTextBox.Focus();
                        break;
                    case "MI":
                        SourceTextBox.Focus();
                        break;
                    case "SS":
                        SampledByTextBox.Focus();
                        break;
                    case "SB":
                        SampleDatePicker.Focus();
                        break;
                    case "SI":
                        DiameterTextBox.Focus();
                        break;
                    case "DI":
                        ThicknessTextBox.Focus();
                        break;
                    case "TI":
                        AirVoidsTextBox.Focus();
                        break;
                    case "VI":
                        SampleNumTextBox.Focus();
                        break;
                    case "SN":
                        SampleSizeTextBox.Focus();
                        break;
                    case "TK":
                        CustomerInfoTextBox.Focus();
                        break;
                    case "RA":
                        TextBoxMassB.Focus();
                        break;
                    case "RB":
                        TextBoxMassA.Focus();
                        break;
                    case "LN":
                        TechTextBox.Focus();
                        break;
                }
            }
            
        }

        

        /// <summary>
        /// Blocks any typed chunk that contains a character other than digits, '.' or '-'.
        /// Placement is not checked, so text such as "1.2.3" can still be entered; it fails
        /// float.TryParse and TextBox_TextChanged then ignores it.
        /// </summary>
        private void TextBoxFloat_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex T = new Regex("[^0-9.-]+");
            e.Handled = T.IsMatch(e.Text);
        }

        private void CoInfoTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            // only permit the number of lines in the text box as defined in the xaml code
            if (textBox.LineCount >= textBox.MaxLines && e.Key == Key.Enter) e.Handled = true;
        }

        /// <summary>
        /// Fires during InitializeComponent before BtnBack exists, hence the null check.
        /// </summary>
        private void TabControlT331Test_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (BtnBack == null) return;
            if (TabControlT331Test.SelectedIndex == 0)
            {
                BtnBack.Content = "Cancel";
                BtnBack.Foreground = BtnBack.BorderBrush = Brushes.Red;
            }
            else if(TabControlT331Test.SelectedIndex == this.TabControlT331Test.Items.Count - 1)
            {
                BtnBack.Content = "Back";
                BtnBack.Foreground = BtnBack.BorderBrush = I2Blue;
            }
            else
            {
                BtnBack.Content = "Back";
                BtnBack.Foreground = BtnBack.BorderBrush = I2Blue;
            }
            // The tab is stored in td so FillData can reopen the test on the same page.
            td.Idata[5] = TabControlT331Test.SelectedIndex;
            
            LabelPage.Content = "Page " + (TabControlT331Test.SelectedIndex+1).ToString() + " of " + this.TabControlT331Test.Items.Count.ToString() + " For Project T331 " + td.Sdata[2];
            // Progress is index/(count-1)*100, truncated; with 4 tabs, index 2 gives 66.
            CirProgBar.Value = (int)((float)TabControlT331Test.SelectedIndex / (float)(TabControlT331Test.Items.Count - 1) * 100);
        }

        /// <summary>
        /// Saves before jumping so the page-one fields are stored, then sets the finished state
        /// that FillData shows for the last tab.
        /// </summary>
        private void ButtonSkipToEnd_Click(object sender, RoutedEventArgs e)
        {
            SaveData();
            TabControlT331Test.SelectedIndex = TabControlT331Test.Items.Count - 1;
            BtnNext.Content = "FINISHED";
            BtnZeroScaleFinal.Visibility = Visibility.Visible;
            ButtonSkipToEnd.Visibility = Visibility.Collapsed;
            CalcAll();
        }

        private async void BtnZeroScale_Click(object sender, RoutedEventArgs e)
        {
            // The whole control is disabled while awaiting the scale, so no other input can arrive
            // before the call finishes.
            this.IsEnabled = false;
            Button b = (Button)sender;
            await mw.ZeroScale();
            this.IsEnabled = true;
        }

        // this function read the mass on the scale and puts it in the appropriate window based on the button's tag
        private async void BtnReadScale_Click(object sender, RoutedEventArgs e)
        {
            // Disabled for the same reason as in BtnZeroScale_Click until the reading is applied.
            this.IsEnabled = false;
            Button b = (Button)sender;
            float ScaleValue = await mw.ReadScaleValue();
            // float.MinValue from ReadScaleValue is treated as a failed read and changes nothing.
            if (b.Tag != null && ScaleValue != float.MinValue)
            {
                string tag = b.Tag.ToString();
                if (tag != null)
                {
                    GetWeight(ScaleValue, tag);
                    CalcAll();
                }

            }
            this.IsEnabled = true;

        }

        /// <summary>
        /// Only text that parses updates td, so an empty box or a lone "-" keeps the previous
        /// value.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox t = (TextBox)sender;
            if (t.Tag is string tag && float.TryParse(t.Text, out float rv))
            {
                GetWeight(rv, tag);
                CalcAll();
            }
        }

        /// <summary>
        /// Mirrors the choice into the second combo and into td.Idata[4]. Setting the other combo
        /// raises its handler, which writes back the same index without a further change event, so
        /// CalcAll runs twice with no loop.
        /// </summary>
        private void ComboBoxBags_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ComboBoxBags == null || ComboBoxBags2 == null) return;
            td.Idata[4] = ComboBoxBags2.SelectedIndex = ComboBoxBags.SelectedIndex;
            CalcAll();
        }

        /// <summary>
        /// Mirror of ComboBoxBags_SelectionChanged for the second combo.
        /// </summary>
        private void ComboBoxBags_SelectionChanged2(object sender, SelectionChangedEventArgs e)
        {
            if (ComboBoxBags == null || ComboBoxBags2 == null) return;
            td.Idata[4] = ComboBoxBags.SelectedIndex = ComboBoxBags2.SelectedIndex;
            CalcAll();
        }

        /// <summary>
        /// On tab 0, Back acts as Cancel. The test file in td.Sdata[11] is deleted, and the control
        /// is removed only if DeleteFile returns true. On the other tabs it steps back one page and
        /// resets the buttons.
        /// </summary>
        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {           
            Utils u = new Utils();
            // change button to next mode
            BtnNext.Content = "Next";
            BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
            ButtonSkipToEnd.Visibility = Visibility.Visible;
            
            switch(TabControlT331Test.SelectedIndex)
            {
                case 0:
                    {
                        if(u.DeleteFile(td.Sdata[11])) mw.EndRemoveTest(this);
                        ButtonSkipToEnd.Visibility = Visibility.Hidden;
                    }
                    break;
                case 1:
                    // Reloading first discards edits made on page one since the last GetPage1Data.
                    LoadPage1Data();
                    ButtonSkipToEnd.Visibility = Visibility.Collapsed;
                    TabControlT331Test.SelectedIndex = 0;
                    break;
                case 2:
                    BtnNext.Content = "Guided Mode";
                    TabControlT331Test.SelectedIndex = 1;
                    break;
                default:
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    --TabControlT331Test.SelectedIndex;
                    break;
            }
            
        }

        /// <summary>
        /// Numbers the second-to-last tab 3000 and the last 3001 so the switch can use constant
        /// cases. With 5 tabs, index 3 becomes 3000, index 4 becomes 3001, and indexes 0 to 2 keep
        /// their own values.
        /// </summary>
        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            BtnNext.Content = "Next";
            int i = TabControlT331Test.SelectedIndex;
            if (i == this.TabControlT331Test.Items.Count - 2) i = 3000;
            else if (i == this.TabControlT331Test.Items.Count - 1) i = 3001;
            switch (i)
            {
                case 0:
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
                    // The tab changes before GetPage1Data runs, so the SelectionChanged handler
                    // builds the page label from the project id stored before this step.
                    TabControlT331Test.SelectedIndex = 1;
                    GetPage1Data();
                    BtnNext.Content = "Guided Mode";
                    // Returns without SaveData; page one is only copied into td here, and it is
                    // saved on the next step.
                    return;

                default:
                    ++TabControlT331Test.SelectedIndex;
                    BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    break;
                case 3000:
                    ++TabControlT331Test.SelectedIndex;
                    CalcAll();
                    BtnZeroScaleFinal.Visibility = Visibility.Visible;
                    ButtonSkipToEnd.Visibility = Visibility.Collapsed;
                    BtnNext.Content = "FINISHED";
                    break;
                // Finishing recomputes, saves and then asks the main window to remove this
                // control; the Back and Next states are not reset because the control is leaving.
                case 3001: // finished
                    CalcAll();
                    SaveData();
                    mw.EndRemoveTest(this);
                    return;
            }
            SaveData();            
        }

        /// <summary>
        /// Recomputes and saves first so CheckAll receives td's file path and project id as they
        /// are now.
        /// </summary>
        private void BtnCreatePdf_Click(object sender, RoutedEventArgs e)
        {
            CalcAll();
            SaveData();
            mw.CheckAll(this, 0, td.Sdata[11], td.Sdata[2]);
            
        }

        // keep both sample number text boxes in sync
        private void SamNumTxBx2_TextChanged(object sender, TextChangedEventArgs e)
        {
            
            TextBox t = (TextBox)sender;
            if (t == null) return;
            // "SN" identifies the first box; any other tag is treated as the second box.
            string Tag = t.Tag.ToString();
            if (Tag == null) return;
            SampleNumTextBox.TextChanged -= new TextChangedEventHandler(SamNumTxBx2_TextChanged);
            SampleNumTextBox2.TextChanged -= new TextChangedEventHandler(SamNumTxBx2_TextChanged);
            //Because the other textBox uses the same Event as this one, this stops recursion.
            string value = t.Text;
            // Any edit that differs from the stored number sets changed, so the next SaveData
            // reports it.
            if (!td.Sdata[9].Equals(t.Text)) changed = true;
            if (Tag.Equals("SN")) SampleNumTextBox2.Text = value;
            else SampleNumTextBox.Text = value;
            td.Sdata[9] = value;
            //Switching the event back on.
            SampleNumTextBox.TextChanged += new TextChangedEventHandler(SamNumTxBx2_TextChanged);
            SampleNumTextBox2.TextChanged += new TextChangedEventHandler(SamNumTxBx2_TextChanged);


        }    

        /// <summary>
        /// Recomputes and saves, then passes this control and td to the main window's RepeatTest.
        /// </summary>
        private void BtnRepeatTest_Click(object sender, RoutedEventArgs e)
        {
            CalcAll();
            SaveData();
            mw.RepeatTest(this, td);
        }

        // limit the number of lines displayed in the multi-line text boxes
        private void LimitNumLInes_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            
            // If we already have the number of lines we want, undo the last change.
            if (textBox.LineCount > textBox.MaxLines) this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input,
                    new Action(() => { textBox.Undo(); }));
            

        }
    }
}
