/*
 * Drives a tabbed entry form for one test: the first page collects project, sample and company
 * text, the later pages collect three masses A, B and C, typed or read from the scale through mw,
 * and the last page shows the result. Typed and scale masses both go through GetWeight, which
 * writes the value into td.Fdata and copies it into the paired text box. CalcAll then checks the
 * masses and computes A / (A - (B - C)). Tab changes record the page in td.Idata[5] and move the
 * progress bar, and most navigation ends in SaveData, which copies page-one fields into td before
 * passing td to Utils.SaveTestData; FillData does the reverse.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using PdfSharp.Pdf;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;

namespace DordeVan
{
    /// <summary>
    /// Interaction logic for T209UC.xaml
    /// </summary>
    public partial class T209UC : UserControl
    {
        /// <summary>
        /// Set when the customer, sample number or project ID differs from td. It is cleared only
        /// by SaveData, so GetPage1Data reports any such change since the last save, not just the
        /// current one.
        /// </summary>
        bool changed;
        /// <summary>
        /// Holds every value shown on the form. Sdata holds the text fields, Fdata the masses (0 =
        /// A, 1 = B, 8 = C) and results (11, 12), DtData[1] the sample date, and Idata[5] the
        /// current tab index.
        /// </summary>
        public TestData td;
        private MainWindow mw;
        CircleProgressBar CirProgBar;
        /// <summary>
        /// Colour used for the Back button on every page except the first, which uses red for
        /// Cancel.
        /// </summary>
        private readonly Brush I2Blue = new SolidColorBrush(Color.FromArgb(255, 34, 64, 131));

        public T209UC(MainWindow MW, CircleProgressBar cb)
        {
            InitializeComponent();
            mw = MW;
            CirProgBar = cb;
            
            BtnBack.Content = "Cancel";
            BtnBack.Foreground = BtnBack.BorderBrush = Brushes.Red;
            // Starts from a fresh td. FillData later overwrites both td's values and the controls
            // when an existing test is loaded.
            td = new TestData(1);
            
            TabControlT209Test.SelectedIndex = 0;
            // Page-one boxes are pre-filled from the saved application settings, so a new test
            // starts with the previous customer, technician and lab number.
            CompanyInfoTextBox.Text = DordeVan.Properties.Settings1.Default.CoInfo;
            CustomerInfoTextBox.Text = DordeVan.Properties.Settings1.Default.PrevCustomer;
            TechTextBox.Text = DordeVan.Properties.Settings1.Default.Tech;
            LabNumTextBox.Text = DordeVan.Properties.Settings1.Default.LabNumber;
            lblT209Warn1.Visibility = BtnCreatePdf.Visibility = Visibility.Hidden;
            SampleDatePicker.SelectedDate = DateTime.Now;
            // Closing the calendar moves focus on through SetFocus("DP") rather than leaving it on
            // the picker.
            SampleDatePicker.CalendarClosed += SampleDatePicker_CalendarClosed;
            BtnNext.Content = "Next";
            ButtonSkipToEnd.Visibility = Visibility.Collapsed;
            BtnZeroScaleFinal.Visibility = Visibility.Collapsed;


        }
        /// <summary>
        /// Pushes every value in td into the controls and restores the saved tab and its button
        /// states. It returns td.Sdata[0], the company info text.
        /// </summary>
        public string FillData() //Fill the UC data fields based on the <T209UC> t209data
        {
            CompanyInfoTextBox.Text = td.Sdata[0];
            ContainerTextBox.Text = td.Sdata[5];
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
            // Each mass is written to both of its paired boxes with one decimal place. If the mass
            // handlers are attached, this text change also runs GetWeight and CalcAll.
            TextBoxMassA.Text = TextBoxMassAF.Text = td.Fdata[0].ToString("0.0");
            TextBoxMassB.Text = TextBoxMassBF.Text = td.Fdata[1].ToString("0.0");
            TextBoxMassC.Text = TextBoxMassCF.Text = td.Fdata[8].ToString("0.0");
            TechTextBox.Text = td.Sdata[1];
            // Same formula as CalcAll, clamped so a negative result shows 0.000. For example, A =
            // 500, B = 800 and C = 500 give 500 / (500 - 300) = 2.500.
            float densityValue = td.Fdata[0] / (td.Fdata[0] - (td.Fdata[1] - td.Fdata[8]));
            if (densityValue <= 0.0f)
                densityValue = 0.0f;
            LabelGmm.FontSize = 26;
            LabelGmm.Foreground = Brushes.Black;
            LabelGmm.Content = densityValue.ToString("0.000");


            // Restores the page stored in Idata[5]. Setting SelectedIndex fires
            // TabControlT209Test_SelectionChanged, which writes the same index back and updates
            // the progress bar.
            TabControlT209Test.SelectedIndex = td.Idata[5]; //set the current page
            if (td.Idata[5] == TabControlT209Test.Items.Count - 1) //if on the last page
            {
                // The last page turns Next into FINISHED and hides Skip To End. These are the same
                // states that BtnNext_Click and ButtonSkipToEnd_Click set on arrival.
                BtnNext.Content = "FINISHED";
                ButtonSkipToEnd.Visibility = Visibility.Collapsed;
                BtnZeroScaleFinal.Visibility = Visibility.Visible;
            }
            else
            {
                BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
                BtnNext.Content = "Next";
                ButtonSkipToEnd.Visibility = Visibility.Visible;

                if (td.Idata[5] == 0) //if on the first page
                {
                    ButtonSkipToEnd.Visibility = Visibility.Collapsed;
                    BtnBack.Content = "Cancel";
                    BtnBack.Foreground = BtnBack.BorderBrush = Brushes.Red;
                }
                else if (td.Idata[5] == 2) //if on the Mass A page
                    BtnNext.Content = "Guided Mode";
            }
            // Runs after the label is set above, so CalcAll's check messages or rounded result
            // replace the value computed here.
            CalcAll(); //recalculate everything
            return td.Sdata[0];
        }
        public bool CheckFinished()
        {
            // True only when CalcAll reaches a positive result. As a side effect, it also
            // refreshes the result labels and the PDF button.
            return (CalcAll()); //Recalculates everything and returns if it was able to complete all tests or not
        }

        public void CreatePDF(PdfDocument document, bool open, int pageNo, int totalPages, string savePath)
        {
        }

        /// <summary>
        /// Copies td back into the page-one controls. BtnBack_Click uses it when returning to page
        /// one, so the boxes show what was last stored in td.
        /// </summary>
        void LoadPage1Data() //Load the data from page 1 tk209data
        {
            TechTextBox.Text = td.Sdata[1]; //Technition ID
            CustomerInfoTextBox.Text = td.customer.Sdata[0]; // Cust info
            CompanyInfoTextBox.Text = td.Sdata[0]; //Co. Info
            MixtypeTextBox.Text = td.Sdata[7];// mix type
            ProjIdTextBox.Text = td.Sdata[2];//proj info
            LabNumTextBox.Text = td.Sdata[6];//lab num
            SourceTextBox.Text = td.Sdata[8];//loc
            SampleSizeTextBox.Text = td.Sdata[4];//weight
            SampleNumTextBox.Text = td.Sdata[9];//sample num
            SampledByTextBox.Text = td.Sdata[10];//sampled by
            SampleDatePicker.Text = td.DtData[1].ToShortDateString();// prelim datas
            SampleDatePicker.SelectedDate = td.DtData[1];
            ContainerTextBox.Text = td.Sdata[5];//container ID
        }
        /// <summary>
        /// Copies the page-one controls into td. Customer, sample number and project ID are
        /// compared before they are written, so edits to them set `changed`.
        /// </summary>
        bool GetPage1Data() //Save the data from page 1 to tk209data
        {
            Utils u = new Utils();
            td.Sdata[0] = CompanyInfoTextBox.Text;
            td.Sdata[7] = MixtypeTextBox.Text;
            td.Sdata[6] = LabNumTextBox.Text;
            td.Sdata[8] = SourceTextBox.Text;
            td.Sdata[4] = SampleSizeTextBox.Text;
            td.Sdata[10] = SampledByTextBox.Text;
            // If the picker text does not parse, the out argument becomes DateTime.MinValue. The
            // next two lines then write that value back into the picker.
            DateTime.TryParse(SampleDatePicker.Text, out td.DtData[1]);
            SampleDatePicker.Text = td.DtData[1].ToShortDateString();
            SampleDatePicker.SelectedDate = td.DtData[1];
            td.Sdata[5] = ContainerTextBox.Text;
            td.Sdata[1] = TechTextBox.Text;
            if (!td.customer.Sdata[0].Equals(CustomerInfoTextBox.Text)) //if the customer field has changed
            {
                changed = true;
                td.customer.Sdata[0] = CustomerInfoTextBox.Text;
            }
            // Saves the customer as the default for the next new test whenever it differs from the
            // stored setting.
            if (!td.customer.Sdata[0].Equals(DordeVan.Properties.Settings1.Default.PrevCustomer)) //if the customer field has changed
            {
                DordeVan.Properties.Settings1.Default.PrevCustomer = CustomerInfoTextBox.Text;
                DordeVan.Properties.Settings1.Default.Save();
            }
            if (!td.Sdata[9].Equals(SampleNumTextBox.Text)) //if the sample number field has changed
            {
                changed = true;
                td.Sdata[9] = SampleNumTextBox.Text;
            }
            if (!td.Sdata[2].Equals(ProjIdTextBox.Text)) //if the Project ID field has changed
            {
                changed = true;
                td.Sdata[2] = ProjIdTextBox.Text;
            }
            // Returns the field, so the result stays true if any earlier handler flagged a change
            // that has not yet been saved.
            return changed; // Return if one of the ids has changed
        }
        public void SaveData() //Sace the data from the UC into a .T209 file
        {
            Utils u = new Utils();
            // The page-one data is gathered first, and its change flag goes to SaveTestData.
            // Because td is passed by ref, the call may replace td, so the project box below is
            // refreshed from whatever td holds afterwards.
            u.SaveTestData(ref td, GetPage1Data()); //Get all the data from the T209UC and store in t209data and .T209 file
            changed = false;
            ProjIdTextBox.Text = td.Sdata[2].ToString();
        }
        /// <summary>
        /// Checks the three masses in order and shows the first problem found. If none fails, it
        /// stores A / (A - (B - C)) in Fdata[11] and that value times 0.997 in Fdata[12]. It
        /// returns true only in that success case.
        /// </summary>
        public bool CalcAll() //this function will recalculate all values and print them, and also verify everything has been entered
        {
            bool passed = false;
            // -1 marks "no valid result", so a failed check never leaves an earlier result in
            // Fdata[11].
            td.Fdata[11] = -1.0f;

            // The handlers that call this can fire before the XAML elements are created. In that
            // case it returns false without touching the UI.
            if (LabelGmm == null)
                return false;

            float volMassTop = td.Fdata[1] - td.Fdata[8];
            // The warning shows whenever B - C is not positive, even when an earlier check
            // supplies the main message.
            lblT209Warn1.Visibility = volMassTop <= 0.0f ? Visibility.Visible : Visibility.Hidden;

            // The result grid and PDF button start hidden, and only the success branch shows them
            // again.
            GridDens.Visibility = Visibility.Hidden;
            LabelGmm.Content = "";
            BtnCreatePdf.Visibility = Visibility.Hidden;
            LabelGmm.FontSize = 16.0f;

            if (td.Fdata[0] <= 0.0f)
                LabelGmm.Content = "You must have a valid Dry Mass!";
            else if (td.Fdata[1] <= 0.0f)
                LabelGmm.Content = "You must have a valid Submerged Mass!";
            else if (td.Fdata[8] <= 0.0f)
                LabelGmm.Content = "You must have a valid Submerged Bowl Mass!";
            else if (volMassTop <= 0.0f)
            {
                LabelGmm.FontSize = 12.0f;
                LabelGmm.Content = "The Mass 'B' must be greater than Mass 'C'.";
            }
            else
            {
                // Example: A = 500, B = 800 and C = 500 give 500 / 200 = 2.5. If B - C were 600,
                // it would be 500 / -100 = -5, which fails the check below.
                float divisor = (td.Fdata[0] / (td.Fdata[0] - volMassTop));

                if (divisor > 0.0f)
                {
                    GridDens.Visibility = Visibility.Visible;
                    LabelGmm.FontSize = 26.0f;
                    LabelGmm.Foreground = Brushes.Black;
                    td.Fdata[11] = divisor;
                    // Rounded half away from zero to three places, so 2.4995 shows as 2.500.
                    LabelGmm.Content = Math.Round(td.Fdata[11], 3, MidpointRounding.AwayFromZero).ToString("0.000");
                    Utils u = new Utils();
                    // Fdata[12] is the result scaled by 0.997. SigDig formats it to four
                    // significant digits for the density label.
                    td.Fdata[12] = td.Fdata[11] * 0.997f;
                    DensityLabel.Content = (u.SigDig(4, td.Fdata[12])) + " g/cm³";
                    BtnCreatePdf.Visibility = Visibility.Visible;
                    passed = true;

                }
                else
                    LabelGmm.Content = "Gmm cannot be <= 0!";
            }
            return passed;
        }
        /// <summary>
        /// Detaches the mass handler from all six mass boxes. GetWeight does this so that its own
        /// text writes do not call it again.
        /// </summary>
        void RemoveTextChange()
        {
            TextBoxMassAF.TextChanged -= TextBox_TextChanged;
            TextBoxMassBF.TextChanged -= TextBox_TextChanged;
            TextBoxMassCF.TextChanged -= TextBox_TextChanged;

            TextBoxMassA.TextChanged -= TextBox_TextChanged;
            TextBoxMassB.TextChanged -= TextBox_TextChanged;
            TextBoxMassC.TextChanged -= TextBox_TextChanged;
        }
        void AddTextChange()
        {
            TextBoxMassAF.TextChanged += TextBox_TextChanged;
            TextBoxMassBF.TextChanged += TextBox_TextChanged;
            TextBoxMassCF.TextChanged += TextBox_TextChanged;

            TextBoxMassA.TextChanged += TextBox_TextChanged;
            TextBoxMassB.TextChanged += TextBox_TextChanged;
            TextBoxMassC.TextChanged += TextBox_TextChanged;
        }
        /// <summary>
        /// Rewrites the box only when its parsed value differs from v. This way, typed text such as
        /// "12." that already equals 12 is not replaced while the user is typing. Unparseable text
        /// counts as 0.
        /// </summary>
        private void StTxt(TextBox t, float v)
        {
            float tmpV;
            float.TryParse(t.Text, out tmpV);
            if (tmpV != v)
                t.Text = v.ToString();
        }
        /// <summary>
        /// Stores a mass by tag. AM/BM/CM and AF/BF/CF are the two boxes for the same slot, and
        /// each writes the same Fdata index and updates both boxes. Unknown tags change nothing.
        /// </summary>
        void GetWeight(float Mass, string tag)
        {
            RemoveTextChange();
            // Tags are matched after trimming and converting to upper case, so " am" is treated as
            // "AM".
            tag = tag.Trim().ToUpper();

            switch (tag)
            {
                case "AM":
                    td.Fdata[0] = Mass;
                    StTxt(TextBoxMassA, Mass);
                    StTxt(TextBoxMassAF, Mass);
                    break;
                case "BM":
                    td.Fdata[1] = Mass;
                    StTxt(TextBoxMassB, Mass);
                    StTxt(TextBoxMassBF, Mass);
                    break;
                case "CM":
                    td.Fdata[8] = Mass;
                    StTxt(TextBoxMassC, Mass);
                    StTxt(TextBoxMassCF, Mass);
                    break;
                //------
                case "AF":
                    td.Fdata[0] = Mass;
                    StTxt(TextBoxMassAF, Mass);
                    StTxt(TextBoxMassA, Mass);
                    break;
                case "BF":
                    td.Fdata[1] = Mass;
                    StTxt(TextBoxMassBF, Mass);
                    StTxt(TextBoxMassB, Mass);
                    break;
                case "CF":
                    td.Fdata[8] = Mass;
                    StTxt(TextBoxMassCF, Mass);
                    StTxt(TextBoxMassC, Mass);
                    break;
            }
            // The handlers are re-attached even when the tag matched no case.
            AddTextChange();
        }
        //-----------------------------------------------------------------------------------
        //UI CONTROLS-----------------------------------------------------------------------------------------
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// The DatePicker automatically selected today's date, this function sets the focus to the Page Tab so the user is aware what they need to input
        /// </summary>
        void SampleDatePicker_CalendarClosed(object sender, RoutedEventArgs e)
        {
            SetFocus("DP");
        }
        /// <summary>
        /// Moves focus to the next control in a fixed order, chosen by the tag of the control just
        /// left. A tag with no case leaves focus where it is.
        /// </summary>
        void SetFocus(string s)
        {
            switch (s)
            {
                case "AF":
                    TextBoxMassBF.Focus();
                    break;
                case "BF":
                    TextBoxMassCF.Focus();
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
                    ContainerTextBox.Focus();
                    break;
                case "CT":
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
                case "CF":
                    // After C, focus goes to the second sample number box only if CalcAll
                    // succeeded and made GridDens visible. Otherwise it loops back to mass A.
                    if(GridDens.Visibility == Visibility.Visible)
                        SampleNumTextBox2.Focus();
                    else
                        TextBoxMassAF.Focus();
                    break;
                case "SN2":
                    TextBoxMassAF.Focus();
                    break;
            }
        }
        /// <summary>
        /// Enter moves to the next field, using the sender's Tag as the key into SetFocus.
        /// </summary>
        void TextBoxMass_PreviewKeyDown(object sender, KeyEventArgs e)         //go onto the next texbox when they hit Enter
        {
            if (e.Key == Key.Enter)
            {
                string tag = ((TextBox)sender).Tag.ToString();
                if (tag != null)
                    SetFocus(tag);
            }
        }
        void TextBoxFloat_PreviewTextInput(object sender, TextCompositionEventArgs e) //Make it so only numbers can be put into the textbox
        {
            // Rejects any input chunk containing a character other than a digit, '.' or '-'. Text
            // that still fails to parse is ignored by TextBox_TextChanged.
            Regex regex = new Regex("[^0-9.-]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text);
        }
        void CoInfoTextBox_PreviewKeyDown(object sender, KeyEventArgs e) //Keep the Comp Info box to 5 lines
        {
            TextBox tb = (TextBox)sender;
            // Once the box holds MaxLines lines, Enter is swallowed so no further line can be
            // started. Pasted text is handled by LimitNumLInes_TextChanged.
            if (tb.LineCount >= tb.MaxLines && e.Key == Key.Enter)
                e.Handled = true;
        }
        void TabControlT209Test_SelectionChanged(object sender, SelectionChangedEventArgs e) //Updates the back button, the page label and the progress
        {
            // Can fire during InitializeComponent, before BtnBack exists.
            if (BtnBack == null)
                return;
            if (TabControlT209Test.SelectedIndex == 0) //if the page is the cancel page, turn the back button red and change the text to cancel
            {
                BtnBack.Content = "Cancel";
                BtnBack.Foreground = BtnBack.BorderBrush = Brushes.Red;
            }
            else if (TabControlT209Test.SelectedIndex == TabControlT209Test.Items.Count) //if its the final page
            {
                BtnBack.Content = "Back";
                BtnBack.Foreground = BtnBack.BorderBrush = I2Blue;
            }
            else
            {
                BtnBack.Content = "Back";
                BtnBack.Foreground = BtnBack.BorderBrush = I2Blue;
            }
            // Stored so FillData can reopen the test on the same page.
            td.Idata[5] = TabControlT209Test.SelectedIndex; //store the current page
            LabelPage.Content = "Page "   + (TabControlT209Test.SelectedIndex + 1).ToString() + " of " + TabControlT209Test.Items.Count.ToString() + " For Project T209 " + td.Sdata[2];
            // The first tab maps to 0 and the last to 100, and the value is truncated. For
            // example, with four tabs, index 2 gives 2 / 3 * 100 = 66.
            CirProgBar.Value = (int)((float)TabControlT209Test.SelectedIndex / (float)(TabControlT209Test.Items.Count - 1) * 100d);
        }
        /// <summary>
        /// Saves first, then jumps to the last tab and sets the same button states that a normal
        /// arrival there sets.
        /// </summary>
        void ButtonSkipToEnd_Click(object sender, RoutedEventArgs e) //skips to the last page and sets it up
        {
            SaveData();
            BtnNext.Content = "FINISHED";
            BtnZeroScaleFinal.Visibility = Visibility.Visible;
            ButtonSkipToEnd.Visibility = Visibility.Collapsed;
            TabControlT209Test.SelectedIndex = TabControlT209Test.Items.Count - 1;
            CalcAll();
        }
        /// <summary>
        /// The whole control is disabled while mw.ZeroScale is awaited, so no other input is taken
        /// until it returns.
        /// </summary>
        async void BtnZeroScale_Click(object sender, RoutedEventArgs e)
        {
            this.IsEnabled = false; //disable the UC while waiting on the scale
            System.Windows.Controls.Button b = (System.Windows.Controls.Button)sender;
            await mw.ZeroScale();
            this.IsEnabled = true;
        }

        private async void BtnReadScale_Click(object sender, RoutedEventArgs e)
        {
            this.IsEnabled = false; //disable the UC while waiting on the scale
            System.Windows.Controls.Button b = (System.Windows.Controls.Button)sender;
            // float.MinValue means no usable reading, and then nothing is stored. Otherwise the
            // button's Tag picks the mass slot, as in GetWeight.
            float w = await mw.ReadScaleValue();
            if (b.Tag != null && w != float.MinValue)
            {
                string tag = b.Tag.ToString();
                if (tag != null)
                {
                    GetWeight(w, tag);
                    CalcAll();
                }
            }
            this.IsEnabled = true;
        }

        /// <summary>
        /// A typed mass is stored only if it parses as a float. Text such as "-" or "" leaves the
        /// stored mass unchanged.
        /// </summary>
        void TextBox_TextChanged(object sender, TextChangedEventArgs e) //if the Mass has been changed manually
        {
            TextBox tb = (TextBox)sender;
            string tag = tb.Tag as string;
            float v;
            if (tag != null && float.TryParse(tb.Text, out v))
            {
                GetWeight(v, tag);
                CalcAll();
            }
        }
        void ComboBoxBags_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CalcAll();
        }


        //-----------------------------------------------------------------------------------
        //NAV CONTROLS---------------------------------------------------------------
        //-----------------------------------------------------------------------------------


        void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            // Each Back press first resets Next to its default label and shows Skip To End. The
            // cases below then adjust these for the page being left.
            Utils u = new Utils();
            this.BtnNext.Content = "Next";
            BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
            ButtonSkipToEnd.Visibility = Visibility.Visible;
            switch (TabControlT209Test.SelectedIndex)
            {
                case 0:
                    // On the first page this acts as Cancel. The form is closed only when deleting
                    // the file named in td.Sdata[11] returns true.
                    if(u.DeleteFile(td.Sdata[11]))
                        mw.EndRemoveTest(this);
                    ButtonSkipToEnd.Visibility = Visibility.Hidden;
                    break;
                case 1:
                    // Restores page-one controls from td before showing page one again.
                    LoadPage1Data();
                    ButtonSkipToEnd.Visibility = Visibility.Collapsed;
                    TabControlT209Test.SelectedIndex = 0;
                    break;
                case 2:
                    // Going back to page one shows the same label that Next sets on arrival there.
                    this.BtnNext.Content = "Guided Mode";
                    TabControlT209Test.SelectedIndex -= 1;
                    break;
                default:
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    TabControlT209Test.SelectedIndex -= 1;
                    break;
            }
        }
        /// <summary>
        /// The last two pages are mapped to 3000 and 3001 so the switch can handle them by value.
        /// These numbers must never equal a real tab index.
        /// </summary>
        void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            this.BtnNext.Content = "Next";
            int idx = TabControlT209Test.SelectedIndex;
            if (idx == TabControlT209Test.Items.Count - 2) //if on the page before the last
            {
                idx = 3000;
            }
            else if (idx == TabControlT209Test.Items.Count-1) //if on the last page
            {
                idx = 3001;
            }
            switch (idx)
            {
                case 3000: //If we just finished the density, go to the last page.
                    TabControlT209Test.SelectedIndex += 1;
                    CalcAll();
                    BtnZeroScaleFinal.Visibility = Visibility.Visible;
                    ButtonSkipToEnd.Visibility = Visibility.Collapsed;
                    BtnNext.Content = "FINISHED";
                    break;
                // Leaving page one stores its fields in td but returns before SaveData. Any change
                // flag from GetPage1Data stays set until the next save.
                case 0:
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
                    TabControlT209Test.SelectedIndex = 1;
                    GetPage1Data();
                    this.BtnNext.Content = "Guided Mode";
                    return;
                case 3001:
                    // FINISHED recalculates and saves before the form is closed through
                    // mw.EndRemoveTest.
                    CalcAll();
                    SaveData();
                    mw.EndRemoveTest(this);
                    return;
                default:
                    TabControlT209Test.SelectedIndex += 1;
                    BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    break;
            }
            // Reached by the 3000 and default cases, so every forward move between the later pages
            // is saved.
            SaveData();
        }

        private void BtnCreatePdf_Click(object sender, RoutedEventArgs e)
        {
            CalcAll();
            SaveData();
            // Saves first so that mw.CheckAll receives the current file name (Sdata[11]) and
            // project ID (Sdata[2]).
            mw.CheckAll(this, 1, td.Sdata[11], td.Sdata[2]);
        }

        /// <summary>
        /// Keeps the two sample number boxes in step. A tag of "SN" marks the first box, and any
        /// other tag copies the text the other way.
        /// </summary>
        private void SamNumTxBx2_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if(tb == null)
                return;
            string tag = tb.Tag.ToString();

            if(tag == null)
                return;

            // Both handlers are detached before the copy, so writing to the other box does not
            // trigger this handler again.
            SampleNumTextBox2.TextChanged -= SamNumTxBx2_TextChanged;
            SampleNumTextBox.TextChanged -= SamNumTxBx2_TextChanged;
            string newSampleNumber = tb.Text;
            if (!td.Sdata[9].Equals(tb.Text)) //if the sample number has changed
            {
                changed = true;
            }
            if (tag.Equals("SN"))
                SampleNumTextBox2.Text = newSampleNumber;
            else
                SampleNumTextBox.Text = newSampleNumber;
            // The new number is stored directly in td. `changed` was set above if it differed, so
            // the next SaveData passes that flag on.
            td.Sdata[9] = newSampleNumber;
            SampleNumTextBox2.TextChanged += SamNumTxBx2_TextChanged;
            SampleNumTextBox.TextChanged += SamNumTxBx2_TextChanged;
        }

        private void BtnRepeatTest_Click(object sender, RoutedEventArgs e)
        {
            CalcAll();
            SaveData();
            mw.RepeatTest(this, td);
        }
        /// <summary>
        /// Undoes an edit, such as a paste, that takes the box past MaxLines.
        /// </summary>
        private void LimitNumLInes_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            var lineCount = textBox.LineCount; // 1-based
            if (lineCount > textBox.MaxLines)
            {
                // The Undo is queued at Input priority so it runs after this text change finishes,
                // not inside its own TextChanged event.
                Dispatcher.BeginInvoke(
                   DispatcherPriority.Input,
                   new Action(() => textBox.Undo()));
            }
        }
    }
}
