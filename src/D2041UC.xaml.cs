/*
 * Runs a multi-page test in which the operator records sample details and balance masses, then the
 * maximum specific gravity Gmm and a density are computed from them. Masses come from balance
 * reads (through MainWindow) or typed text, and both routes go through GetWeight. GetWeight writes
 * the value into td.Fdata and into every text box that mirrors it, after which CalcAll recomputes
 * and shows the result. Page-one text reaches td.Sdata through GetPage1Data, and SaveData persists
 * td. FillData rebuilds the screen from a saved td. SetTextChangeEvent detaches the TextChanged
 * handlers while code fills boxes, so those writes do not feed back into GetWeight.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Timers;
using static DordeVan.Utils;

namespace DordeVan
{
    /// <summary>
    /// Interaction logic for D2041UC.xaml
    /// </summary>
    public partial class D2041UC : UserControl
    {
        /// <summary>
        /// Set by GetPage1Data and SamNumTxBx2_TextChanged when the customer, sample number or
        /// project id differs from td, passed to SaveTestData, and cleared after each save.
        /// </summary>
        private bool changed = false;
        /// <summary>
        /// The test record shared by every method here. Fdata holds A (dry mass) at [0], B at [1],
        /// the three D readings at [2..4], their average D at [9], E at [5] with its two readings
        /// at [6] and [7], C at [8], Gmm at [11], density at [12] and temperature at [14].
        /// </summary>
        public TestData td = new (3);

        private MainWindow mw;

        private CircleProgressBar CirProgBar;

        /// <summary>
        /// Page-one fields start from stored settings (company info, previous customer, lab number)
        /// and today's date. The first page shows Cancel in red instead of Back.
        /// </summary>
        public D2041UC(MainWindow MW, CircleProgressBar cb)
        {
            InitializeComponent();
            
            mw = MW;
            CirProgBar = cb;

            BtnBack.Content = "Cancel";
            BtnBack.Foreground = BtnBack.BorderBrush = Brushes.Red;
            TabControlD2041Test.SelectedIndex = 0;
            CompanyInfoTextBox.Text = DordeVan.Properties.Settings1.Default.CoInfo;
            CustomerInfoTextBox.Text = DordeVan.Properties.Settings1.Default.PrevCustomer;
            LabNumTextBox.Text = DordeVan.Properties.Settings1.Default.LabNumber;
            BtnCreatePdf.Visibility = Visibility.Hidden;
            SampleDatePicker.SelectedDate = DateTime.Now;
            // When the calendar closes, focus moves on to the next field through SetFocus.
            SampleDatePicker.CalendarClosed += new RoutedEventHandler(SampleDatePicker_CalendarClosed);

            BtnNext.Content = "Next";
            ButtonSkipToEnd.Visibility = Visibility.Collapsed;
            BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
            // A new test starts on the bowl-in-water procedure.
            RadioButtonBowlWater.IsChecked = true;
        }

        /// <summary>
        /// Restores a saved test into the controls and reopens it on the page stored in Idata[5].
        /// The buttons are set for that page: the last page gets FINISHED and the final zero
        /// button, the first page gets a red Cancel and no skip button. Returns the company info
        /// string.
        /// </summary>
        public string FillData()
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
            TechTextBox.Text = td.Sdata[1];
            // Masses are loaded before the first CalcAll because LoadMasses also sets the
            // procedure radio buttons and labels that CalcAll's result display depends on.
            LoadMasses();
            CalcAll();

            TabControlD2041Test.SelectedIndex = td.Idata[5];   // restart at last page saved on disk

            if (td.Idata[5] == TabControlD2041Test.Items.Count - 1)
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
                    BtnBack.Foreground = BtnBack.BorderBrush = Brushes.Red;
                }
                else if (td.Idata[5] == 2)
                    BtnNext.Content = "Guided Mode";
            }
            // Recalculates after the page switch so the result grid's visibility matches the page
            // just selected.
            CalcAll();

            return td.Sdata[0];
        }

        /// <summary>
        /// Averages whichever of the three D readings parse to a non-zero value. A blank or
        /// unparseable box parses to 0 and counts as missing. For example, AD1=1000, AD2 blank and
        /// AD3=1002 give (1000+1002)/2 = 1001. With all three missing, the value is taken from
        /// TextBoxMassAD into Fdata[9] and returned.
        /// </summary>
        public float AverageAirMass()
        {
            // The parsed readings are written straight into Fdata[2..4], so calling this also
            // stores them.
            _ = float.TryParse(TextBoxMassAD1.Text, out td.Fdata[2]);
            _ = float.TryParse(TextBoxMassAD2.Text, out td.Fdata[3]);
            _ = float.TryParse(TextBoxMassAD3.Text, out td.Fdata[4]);

            if (td.Fdata[2] != 0 && td.Fdata[3] != 0 && td.Fdata[4] != 0)               // if all three are set then average the three
                return (td.Fdata[2] + td.Fdata[3] + td.Fdata[4]) / 3;

            else if (td.Fdata[2] != 0)
            {
                // Only the first reading is set here; pair it with whichever later reading exists,
                // or return it alone.
                if (td.Fdata[3] != 0)
                    return (td.Fdata[2] + td.Fdata[3]) / 2;
                else if (td.Fdata[4] != 0)
                    return (td.Fdata[2] + td.Fdata[4]) / 2;
                else
                    return td.Fdata[2];
            }
            else if (td.Fdata[3] != 0)
            {
                // The first reading is missing, so the second is averaged with the third when that
                // exists.
                if (td.Fdata[4] != 0)
                    return (td.Fdata[3] + td.Fdata[4]) / 2;
                else 
                    return td.Fdata[3];
            }
            else if (td.Fdata[4] != 0)
                return td.Fdata[4];
            else
                _ = float.TryParse(TextBoxMassAD.Text, out td.Fdata[9]);

            return td.Fdata[9];
        }

        /// <summary>
        /// Fills the mass boxes and switches the visible grids, labels and radio buttons to match
        /// the procedure name in Sdata[3]. Values of 0 show as blank through LoadValue. A procedure
        /// name outside the three cases leaves the screen unchanged.
        /// </summary>
        public void LoadMasses()
        {
            // The dry mass A appears in three boxes on different pages, so all three get the same
            // text.
            TextBoxMassSA.Text = TextBoxMassAF.Text = TextBoxMassA.Text = LoadValue(td.Fdata[0]);

            switch (td.Sdata[3].ToLower())
            {
                case "bowl in water":
                    LabelCalc.Content = calcStr1;
                    Label1.Content = label1Str1;
                    Label2.Content = label2Str1;
                    GridBowlAir.Visibility = GridFlaskAir.Visibility = GridBowlAir2.Visibility = GridFlaskAir2.Visibility = Visibility.Collapsed;
                    GridBowlWater.Visibility = GridBowlWater2.Visibility = Visibility.Visible;
                    TextBoxMassBF.Text = TextBoxMassWB.Text = LoadValue(td.Fdata[1]);
                    TextBoxMassCF.Text = TextBoxMassC.Text = LoadValue(td.Fdata[8]);
                    TextBoxTempA.Text = LoadValue(td.Fdata[14]);
                    RadioButtonBowlAir.IsChecked = RadioButtonFlask.IsChecked = false;
                    RadioButtonBowlWater.IsChecked = true;
                    break;

                case "bowl in air":
                    LabelCalc.Content = calcStr2;
                    Label1.Content = label1Str2;
                    Label2.Content = label2Str2;
                    GridBowlWater.Visibility = GridFlaskAir.Visibility = GridBowlWater2.Visibility = GridFlaskAir2.Visibility = Visibility.Collapsed;
                    GridBowlAir.Visibility = GridBowlAir2.Visibility = Visibility.Visible;
                                        
                    // The readings are copied to locals before the boxes are filled, so the values
                    // shown are the ones loaded from td.
                    float x = td.Fdata[3];
                    float y = td.Fdata[4];
                    TextBoxMassAD1.Text = LoadValue(td.Fdata[2]);
                    TextBoxMassAD2.Text = LoadValue(x);
                    TextBoxMassAD3.Text = LoadValue(y);
                    x = td.Fdata[6];
                    y = td.Fdata[7];
                    // If either E reading is missing, both are seeded from the stored average. For
                    // example, E1=2900, E2=0 and Fdata[5]=2899 make both readings 2899, so the
                    // recomputed average stays 2899 instead of dropping to 1450.
                    if (x == 0 || y == 0)
                        x = y = td.Fdata[6] = td.Fdata[7] = td.Fdata[5];
                    TextBoxMassE1.Text = LoadValue(x);
                    TextBoxMassE2.Text = LoadValue(y);
                    td.Fdata[5] = (td.Fdata[6] + td.Fdata[7]) / 2f;
                    TextBoxMassCF.Text = TextBoxMassEavg.Text = LoadValue(td.Fdata[5]);
                    TextBoxTempB.Text = LoadValue(td.Fdata[14]);

                    // D is shown as the average of the stored readings, and AverageAirMass
                    // re-parses the three boxes that were just filled.
                    TextBoxMassBF.Text = TextBoxMassAD.Text = LoadValue(AverageAirMass());
                    RadioButtonFlask.IsChecked = RadioButtonBowlWater.IsChecked = false;
                    RadioButtonBowlAir.IsChecked = true;
                    break;

                case "flask":
                    LabelCalc.Content = calcStr2;
                    Label1.Content = label1Str3;
                    Label2.Content = label2Str3;
                    GridBowlWater.Visibility = GridBowlAir.Visibility = GridBowlWater2.Visibility = GridBowlAir2.Visibility = Visibility.Collapsed;
                    GridFlaskAir2.Visibility = GridFlaskAir.Visibility = Visibility.Visible;
                    TextBoxMassBF.Text = TextBoxMassFD.Text = LoadValue(td.Fdata[9]);
                    TextBoxTempC.Text = LoadValue(td.Fdata[14]);
                    TextBoxMassCF.Text = TextBoxMassEF.Text = LoadValue(td.Fdata[5]);
                    RadioButtonBowlWater.IsChecked = RadioButtonBowlAir.IsChecked = false;
                    RadioButtonFlask.IsChecked = true;
                    break;
            };
        }

        /// <summary>
        /// The test counts as finished exactly when CalcAll produces a valid Gmm.
        /// </summary>
        public bool CheckFinished()
        {            
            return CalcAll();
        }

        public void CreatePDF(PdfSharp.Pdf.PdfDocument document, bool open, int pageNo, int totalPages, string savePath)
        {

        }

        /// <summary>
        /// Copies td's page-one strings and sample date back into the page-one controls. BtnBack
        /// uses it so page one reflects td when the operator returns to it.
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
            ContainerTextBox.Text = td.Sdata[5];
        }

        /// <summary>
        /// Copies page-one controls into td.Sdata and works out the procedure name from the radio
        /// buttons. Returns whether any identifying field changed.
        /// </summary>
        private bool GetPage1Data()
        {
            _ = new Utils();

            td.Sdata[1] = TechTextBox.Text;
            td.Sdata[0] = CompanyInfoTextBox.Text;
            td.Sdata[7] = MixtypeTextBox.Text;
            td.Sdata[6] = LabNumTextBox.Text;
            td.Sdata[8] = SourceTextBox.Text;
            td.Sdata[4] = SampleSizeTextBox.Text;
            td.Sdata[10] = SampledByTextBox.Text;
            // One procedure radio is always checked, so Sdata[3] always holds one of the three
            // names LoadMasses and CalcAll switch on.
            if (RadioButtonBowlAir.IsChecked.GetValueOrDefault())
                td.Sdata[3] = "Bowl in Air";
            else if (RadioButtonBowlWater.IsChecked.GetValueOrDefault())
                td.Sdata[3] = "Bowl in Water";
            else
                td.Sdata[3] = "Flask";

            // An unparseable date leaves DtData[1] at DateTime's default. The picker is then
            // rewritten from DtData[1], so it always shows the stored value.
            DateTime.TryParse(SampleDatePicker.Text, out td.DtData[1]);
            SampleDatePicker.Text = td.DtData[1].ToShortDateString();
            SampleDatePicker.SelectedDate = td.DtData[1];

            td.Sdata[5] = ContainerTextBox.Text;
            // A customer change marks the test as changed and is also remembered in settings, so
            // the next new test starts with this customer.
            if (!td.customer.Sdata[0].Equals(CustomerInfoTextBox.Text))
            {
                changed = true;
                td.customer.Sdata[0] = CustomerInfoTextBox.Text;
            }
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
            return changed;
        }
        
        /// <summary>
        /// Persists td and clears the changed flag. td is passed by ref, so SaveTestData may
        /// replace the instance, and the project id box is refreshed from whatever td holds
        /// afterwards.
        /// </summary>
        public void SaveData()
        {
            Utils ut = new ();
            _ = ut.SaveTestData(ref td, GetPage1Data());
            changed = false;
            ProjIdTextBox.Text = td.Sdata[2].ToString();
        }
        
        /// <summary>
        /// Computes Gmm = A / t and returns true only when every input is positive and the result
        /// is positive. Bowl in water uses t = A-(C-B): A=1500, B=900 and C=1800 give t=600 and
        /// Gmm=2.500. Bowl in air and flask use t = A+D-E: A=1500, D=2000 and E=2900 give the same
        /// 2.500. On failure the first failing check's message is shown.
        /// </summary>
        public bool CalcAll()
        {
            bool good = false;
            float dry = td.Fdata[0], wb, cb, t;

            string msg1 = "You must have a valid Mass 'D'!";
            string msg2 = "You must have a valid Mass 'E'!";
            string msg3 = "A+D-E cannot be less than or equal to 0";

            // Both the D/E branches take D from Fdata[9] and E from Fdata[5]. Any other procedure
            // name falls to the B/C formula.
            switch (td.Sdata[3].ToLower())
            {
                case "bowl in air":
                    wb = td.Fdata[9];
                    cb = td.Fdata[5];
                    t = dry + wb - cb;

                    break;

                case "flask":
                    wb = td.Fdata[9];
                    cb = td.Fdata[5];
                    t = dry + wb - cb;

                    break;

                default:

                    wb = td.Fdata[1];
                    cb = td.Fdata[8];
                    t = dry - (cb - wb);

                    msg1 = "You must have a valid Mass 'B'!";
                    msg2 = "You must have a valid Mass 'C'!";
                    msg3 = "A-(C-B) cannot be less than or equal to 0";

                    break;
            }
            
            // Gmm is stored as -1 until a valid result is reached, so a failed calculation never
            // leaves an older result in td.
            td.Fdata[11] = (float)-1;

            // Returns while LabelGmm is still unassigned. In that case only Fdata[11] has been
            // reset.
            if (LabelGmm == null)
                return false;

            LabelGmm.Content = "";

            // The result grid and PDF button are hidden first and shown again only on success.
            BtnCreatePdf.Visibility = Visibility.Hidden;
            GridDens.Visibility = Visibility.Hidden;
            LabelGmm.FontSize = 12;

            if (dry <= 0)
            {
                LabelGmm.Content = "You must have a valid Dry Mass!";
                return good;
            }
            else if (wb <= 0)
            {
                LabelGmm.Content = msg1;
                return good;
            }
            else if (cb <= 0)
            {
                LabelGmm.Content = msg2;
                return good;
            }
            else if (t <= 0)
            {
                LabelGmm.Content = msg3;
                return good;
            }
          
            float done = dry / t;
            if (done > 0)
            {
                LabelGmm.FontSize = 26;
                LabelGmm.Foreground = Brushes.Black;
                td.Fdata[11] = done;
                LabelGmm.Content = Math.Round(td.Fdata[11], 3, MidpointRounding.AwayFromZero).ToString("0.000");
                Utils ut = new ();
                // Density is Gmm times 0.997. For example, 2.5 gives 2.4925 before SigDig formats
                // it to four digits.
                td.Fdata[12] = td.Fdata[11] * (float)0.997;
                DensityLabel.Content = ut.SigDig(4, td.Fdata[12]) + " g/cm³";
                GridDens.Visibility = BtnCreatePdf.Visibility = Visibility.Visible;
                good = true;
            }
            return good;
        }
        /// <summary>
        /// Always detaches the shared handler from every mass and temperature box first, so
        /// enabling twice never attaches it twice. With enabled false the boxes stay detached,
        /// which lets code write into them without re-entering GetWeight.
        /// </summary>
        private void SetTextChangeEvent(bool enabled)
        {
            TextBoxMassAF.TextChanged -= TextBox_TextChanged;
            TextBoxMassBF.TextChanged -= TextBox_TextChanged;
            TextBoxMassCF.TextChanged -= TextBox_TextChanged;
            
            TextBoxMassWB.TextChanged -= TextBox_TextChanged;
            TextBoxMassFD.TextChanged -= TextBox_TextChanged;
            TextBoxMassAD1.TextChanged -= TextBox_TextChanged;
            TextBoxMassAD2.TextChanged -= TextBox_TextChanged;
            TextBoxMassAD3.TextChanged -= TextBox_TextChanged;
            TextBoxMassA.TextChanged -= TextBox_TextChanged;
            TextBoxMassC.TextChanged -= TextBox_TextChanged;
            TextBoxTempA.TextChanged -= TextBox_TextChanged;
            TextBoxMassE1.TextChanged -= TextBox_TextChanged;
            TextBoxTempB.TextChanged -= TextBox_TextChanged;
            TextBoxMassE2.TextChanged -= TextBox_TextChanged;
            TextBoxMassEavg.TextChanged -= TextBox_TextChanged;
            TextBoxTempC.TextChanged -= TextBox_TextChanged;
            TextBoxMassEF.TextChanged -= TextBox_TextChanged;
            TextBoxMassSA.TextChanged -= TextBox_TextChanged;
            TextBoxMassTF.TextChanged -= TextBox_TextChanged;
            if (enabled)
            {
                TextBoxMassAF.TextChanged += TextBox_TextChanged;
                TextBoxMassBF.TextChanged += TextBox_TextChanged;
                TextBoxMassCF.TextChanged += TextBox_TextChanged;
                
                TextBoxMassWB.TextChanged += TextBox_TextChanged;
                TextBoxMassFD.TextChanged += TextBox_TextChanged;
                TextBoxMassAD1.TextChanged += TextBox_TextChanged;
                TextBoxMassAD2.TextChanged += TextBox_TextChanged;
                TextBoxMassAD3.TextChanged += TextBox_TextChanged;
                TextBoxMassA.TextChanged += TextBox_TextChanged;
                TextBoxMassC.TextChanged += TextBox_TextChanged;
                TextBoxTempA.TextChanged += TextBox_TextChanged;
                TextBoxMassE1.TextChanged += TextBox_TextChanged;
                TextBoxTempB.TextChanged += TextBox_TextChanged;
                TextBoxMassE2.TextChanged += TextBox_TextChanged;
                TextBoxMassEavg.TextChanged += TextBox_TextChanged;
                TextBoxTempC.TextChanged += TextBox_TextChanged;
                TextBoxMassEF.TextChanged += TextBox_TextChanged;
                TextBoxMassSA.TextChanged += TextBox_TextChanged;
                TextBoxMassTF.TextChanged += TextBox_TextChanged;
            }
        }
        /// <summary>
        /// Rewrites the box only when its parsed value differs. A box showing "1500.0" for 1500
        /// keeps the operator's text, while 1500.12345 is written as "1500.123". An unparseable box
        /// parses as 0, so it is overwritten unless the new value is also 0.
        /// </summary>
        private void StTxt(TextBox t, float v)
        {
            _ = float.TryParse(t.Text, out float tv);    // if the text box value is the same then do not update it!
                                                   // the text box has already been formatted or parsed at least once and is OK.

            if (tv != v)                           // updated value
                t.Text = Math.Round(v, 3, MidpointRounding.AwayFromZero).ToString();
        }
        /// <summary>
        /// Stores one reading under the slot chosen by the button or box tag and mirrors it into
        /// every box that shows that slot. The tag is trimmed and upper-cased, so a "CTmp" tag
        /// matches the "CTMP" case. Handlers are detached for the whole update because each StTxt
        /// write would otherwise raise TextChanged and call back into this method.
        /// </summary>
        private void GetWeight(float Mass, string tag)
        {
            tag = tag.Trim().ToUpper();
            _ = new Utils();

            SetTextChangeEvent(false);

            switch (tag)
            {                
                case "ASM":
                    td.Fdata[0] = Mass;
                    StTxt(TextBoxMassSA, Mass);
                    StTxt(TextBoxMassA, Mass);
                    StTxt(TextBoxMassAF, Mass);
                    break;

                case "AF":
                    td.Fdata[0] = Mass;
                    StTxt(TextBoxMassSA, Mass);
                    StTxt(TextBoxMassA, Mass);
                    StTxt(TextBoxMassAF, Mass);
                    break;

                // The shared final-page D/B box means different slots depending on the checked
                // procedure.
                case "BF":
                    StTxt(TextBoxMassBF, Mass);
                    if (RadioButtonBowlWater.IsChecked.GetValueOrDefault())
                    {
                        td.Fdata[1] = Mass;
                        StTxt(TextBoxMassWB, Mass);
                    }
                    else if (RadioButtonBowlAir.IsChecked.GetValueOrDefault())
                    {             // here we have three balance readings but we put them all in the same slot
                        td.Fdata[9] = td.Fdata[2] = td.Fdata[3] = td.Fdata[4] = Mass;
                        StTxt(TextBoxMassAD1, Mass);
                        StTxt(TextBoxMassAD2, Mass);
                        StTxt(TextBoxMassAD3, Mass);
                        StTxt(TextBoxMassAD, Mass);
                    }
                    else
                    {
                        td.Fdata[9] = Mass;
                        StTxt(TextBoxMassFD, Mass);
                    }
                    break;

                // The shared final-page E/C box is mapped the same way: C for bowl in water, all E
                // slots for bowl in air, and the single E slot for flask.
                case "CF":
                    StTxt(TextBoxMassCF, Mass);
                    if (RadioButtonBowlWater.IsChecked.GetValueOrDefault())
                    {
                        td.Fdata[8] = Mass;
                        StTxt(TextBoxMassC, Mass);
                    }
                    else if (RadioButtonBowlAir.IsChecked.GetValueOrDefault())
                    {                     // here we have three balance readings but we put them all in the same slot
                        td.Fdata[5] = td.Fdata[6] = td.Fdata[7] = Mass;
                        StTxt(TextBoxMassE1, Mass);
                        StTxt(TextBoxMassE2, Mass);
                        StTxt(TextBoxMassEavg, Mass);
                    }
                    else
                    {
                        td.Fdata[5] = Mass;
                        StTxt(TextBoxMassEF, Mass);
                    }
                    break;

                case "AM":
                    td.Fdata[0] = Mass;
                    StTxt(TextBoxMassSA, Mass);
                    StTxt(TextBoxMassA, Mass);
                    StTxt(TextBoxMassAF, Mass);
                    break;

                case "MWB":
                    td.Fdata[1] = Mass;
                    StTxt(TextBoxMassBF, Mass);
                    StTxt(TextBoxMassWB, Mass);
                    break;

                case "CM":
                    td.Fdata[8] = Mass;
                    StTxt(TextBoxMassCF, Mass);
                    StTxt(TextBoxMassC, Mass);
                    break;

                case "AT":
                    td.Fdata[14] = Mass;
                    StTxt(TextBoxMassTF, Mass);
                    StTxt(TextBoxTempC, Mass);
                    break;

                // Each single D reading only updates its own box, and the average is then
                // recomputed from all three boxes into Fdata[9].
                case "MAD1":
                    StTxt(TextBoxMassAD1, Mass);
                    td.Fdata[9] = AverageAirMass();
                    StTxt(TextBoxMassAD, td.Fdata[9]);
                    StTxt(TextBoxMassBF, td.Fdata[9]);
                    break;

                case "MAD2":
                    StTxt(TextBoxMassAD2, Mass);
                    td.Fdata[9] = AverageAirMass();
                    StTxt(TextBoxMassAD, td.Fdata[9]);
                    StTxt(TextBoxMassBF, td.Fdata[9]);
                    break;

                case "MAD3":
                    StTxt(TextBoxMassAD3, Mass);
                    td.Fdata[9] = AverageAirMass();
                    StTxt(TextBoxMassAD, td.Fdata[9]);
                    StTxt(TextBoxMassBF, td.Fdata[9]);
                    break;

                case "EM1":
                    td.Fdata[6] = Mass;
                    StTxt(TextBoxMassE1, td.Fdata[6]);
                    // The other E reading is taken from its box so the average uses both current
                    // values. For example, E1=2900 and an E2 box holding 2902 store 2901 as E.
                    _ = float.TryParse(TextBoxMassE2.Text, out td.Fdata[7]);
                    td.Fdata[5] = (td.Fdata[7] + td.Fdata[6]) / 2;
                    StTxt(TextBoxMassEavg, td.Fdata[5]);
                    StTxt(TextBoxMassCF, td.Fdata[5]);
                    break;

                case "EM2":
                    td.Fdata[7] = Mass;
                    _ = float.TryParse(TextBoxMassE1.Text, out td.Fdata[6]);
                    StTxt(TextBoxMassE1, td.Fdata[6]);
                    StTxt(TextBoxMassE2, td.Fdata[7]);
                    td.Fdata[5] = (td.Fdata[7] + td.Fdata[6]) / 2;
                    StTxt(TextBoxMassEavg, td.Fdata[5]);
                    StTxt(TextBoxMassCF, td.Fdata[5]);
                    break;

                case "BT":
                    td.Fdata[14] = Mass;
                    StTxt(TextBoxTempA, Mass);
                    StTxt(TextBoxMassTF, Mass);
                    StTxt(TextBoxTempC, Mass);
                    break;

                case "MFD":
                    td.Fdata[9] = Mass;
                    StTxt(TextBoxMassBF, Mass);
                    StTxt(TextBoxMassFD, Mass);
                    break;

                case "EFM":
                    td.Fdata[5] = Mass;
                    StTxt(TextBoxMassEF, Mass);
                    StTxt(TextBoxMassCF, Mass);
                    break;

                case "CTMP":
                    td.Fdata[14] = Mass;
                    StTxt(TextBoxTempA, Mass);
                    StTxt(TextBoxTempB, Mass);
                    StTxt(TextBoxMassTF, Mass);
                    break;

                case "TF":
                    td.Fdata[14] = Mass;
                    StTxt(TextBoxTempA, Mass);
                    StTxt(TextBoxTempB, Mass);
                    StTxt(TextBoxTempC, Mass);
                    break;

            }
            SetTextChangeEvent(true);
        }
        /// <summary>
        /// Zero displays as an empty box, and other values show at most three decimals: 2.34567
        /// becomes "2.346" and 1500.5 becomes "1500.5".
        /// </summary>
        private string LoadValue(float v)
        {
            if (v == 0)
                return "";
            return v.ToString("0.###");
        }
        /// <summary>
        /// Moves the A, B/D and C/E rows of the final grid to the given Grid rows. Each procedure
        /// currently passes (1,0,2), so the B/D row comes first, which matches the tab order set in
        /// RadioButtonProcedureChecked.
        /// </summary>
        private void SetFinalGridRowProperties(int a, int b, int c)
        {
            StackPanelFinalA.SetValue(Grid.RowProperty, a);
            LabelFinalA.SetValue(Grid.RowProperty, a);
            BtnReadMassAF.SetValue(Grid.RowProperty, a);

            StackPanelFinalB.SetValue(Grid.RowProperty, b);
            Label1.SetValue(Grid.RowProperty, b);
            BtnReadMassBF.SetValue(Grid.RowProperty, b);

            StackPanelFinalC.SetValue(Grid.RowProperty, c);
            Label2.SetValue(Grid.RowProperty, c);
            BtnReadMassCF.SetValue(Grid.RowProperty, c);
        }
        private void SampleDatePicker_CalendarClosed(object sender, RoutedEventArgs e)
        {
            SetFocus("DP");
        }
        /// <summary>
        /// Defines the Enter-key order between fields, keyed by the tag of the field just left. The
        /// three D readings cycle back to the first, and the two E readings with the temperature
        /// form a loop. Unknown keys leave focus unchanged.
        /// </summary>
        private void SetFocus(string s)
        {
            switch (s) 
            {
                case "AF":
                    TextBoxMassCF.Focus();
                    break;

                case "BF":
                    TextBoxMassAF.Focus();
                    break;

                case "CF":
                    TextBoxMassTF.Focus();
                    break;

                // Once a result is showing, Enter on the temperature moves to the second sample
                // number instead of starting another reading.
                case "TF":
                    if (GridDens.Visibility == Visibility.Visible)
                        SampleNumTextBox2.Focus();
                    else
                        TextBoxMassBF.Focus();
                    break;

                case "SN2":
                    TextBoxMassBF.Focus();
                    break;

                case "CompI":
                    LabNumTextBox.Focus();
                    break;

                case "LN":
                    TechTextBox.Focus();
                    break;

                case "TK":
                    CustomerInfoTextBox.Focus();
                    break;

                case "CustI":
                    CompanyInfoTextBox.Focus();
                    break;

                case "PI":
                    MixtypeTextBox.Focus();
                    break;

                case "MI":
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

                case "MAD1":
                    TextBoxMassAD2.Focus();
                    break;

                case "MAD2":
                    TextBoxMassAD3.Focus();
                    break;

                case "MAD3":
                    TextBoxMassAD1.Focus();
                    break;

                case "EFM":
                    TextBoxTempC.Focus();
                    break;

                case "CTmp":
                    TextBoxMassEF.Focus();
                    break;

                case "CM":
                    TextBoxTempA.Focus();
                    break;

                case "AT":
                    TextBoxMassC.Focus();
                    break;

                case "EM1":
                    TextBoxTempB.Focus();
                    break;

                case "BT":
                    TextBoxMassE2.Focus();
                    break;

                case "EM2":
                    TextBoxMassE1.Focus();
                    break;
            }
        }

        /// <summary>
        /// Only Enter is handled, and each known tag is forwarded to SetFocus under the same key.
        /// Other keys pass through untouched.
        /// </summary>
        private void TextBoxMass_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                switch (((TextBox)sender).Tag.ToString())
                {
                    case "AF":
                        SetFocus("AF");
                        break;

                    case "BF":
                        SetFocus("BF");
                        break;

                    case "CF":
                        SetFocus("CF");
                        break;

                    case "TF":
                        SetFocus("TF");
                        break;

                    case "SN2":
                        SetFocus("SN2");
                        break;

                    case "CompI":
                        SetFocus("CompI");
                        break;

                    case "LN":
                        SetFocus("LN");
                        break;

                    case "TK":
                        SetFocus("TK");
                        break;

                    case "CustI":
                        SetFocus("CustI");
                        break;

                    case "PI":
                        SetFocus("PI");
                        break;

                    case "MI":
                        SetFocus("MI");
                        break;

                    case "SI":
                        SetFocus("SI");
                        break;

                    case "CT":
                        SetFocus("CT");
                        break;

                    case "SN":
                        SetFocus("SN");
                        break;

                    case "SS":
                        SetFocus("SS");
                        break;

                    case "SB":
                        SetFocus("SB");
                        break;

                    case "MAD1":
                        SetFocus("MAD1");
                        break;

                    case "MAD2":
                        SetFocus("MAD2");
                        break;

                    case "MAD3":
                        SetFocus("MAD3");
                        break;

                    case "EFM":
                        SetFocus("EFM");
                        break;

                    case "CTmp":
                        SetFocus("CTmp");
                        break;

                    case "CM":
                        SetFocus("CM");
                        break;

                    case "AT":
                        SetFocus("AT");
                        break;

                    case "EM1":
                        SetFocus("EM1");
                        break;

                    case "BT":
                        SetFocus("BT");
                        break;

                    case "EM2":
                        SetFocus("EM2");
                        break;
                };
            };
        }

        /// <summary>
        /// Drops any typed text containing a character other than a digit, '.' or '-'. Setting
        /// Handled stops the text from reaching the box.
        /// </summary>
        private void TextBoxFloat_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new ("[^0-9.-]+");
            _ = ((TextBox)sender).Name.ToString();
            e.Handled = regex.IsMatch(e.Text);
            
        }

        /// <summary>
        /// Only text that parses as a float updates td. A blank box or a lone "-" leaves the stored
        /// value as it was.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox t = (TextBox)sender;
            if (t.Tag is string tag && float.TryParse(t.Text, out float v))
            {
                GetWeight(v, tag);
                _ = CalcAll();
            }
        }
        private void CoInfoTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox txtBox = (TextBox)sender;
            // If the max. allowed number of line has been reached,
            // prevent user from pressing Enter to enter a new line.
            if (txtBox.LineCount >= txtBox.MaxLines && e.Key == Key.Enter)
                e.Handled = true;
        }
        /// <summary>
        /// Records the current page in Idata[5] so FillData can reopen on it, and updates the page
        /// label and progress. Progress is index/(count-1): page index 2 of four tabs gives
        /// 2/3*100, truncated to 66.
        /// </summary>
        private void TabControlD2041Test_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns while BtnBack is still unassigned, before any page state is recorded.
            if (BtnBack == null)
                return;
            
            if (TabControlD2041Test.SelectedIndex == 0)
            {
                BtnBack.Content = "Cancel";
                BtnBack.Foreground = BtnBack.BorderBrush = Brushes.Red;
            }
            else if (TabControlD2041Test.SelectedIndex == TabControlD2041Test.Items.Count)
            {
                BtnBack.Content = "Back";
                BtnBack.Foreground = BtnBack.BorderBrush = I2Blue;
            }
            else
            {
                BtnBack.Content = "Back";
                BtnBack.Foreground = BtnBack.BorderBrush = I2Blue;
            }

            td.Idata[5] = TabControlD2041Test.SelectedIndex;
            LabelPage.Content = $"Page {TabControlD2041Test.SelectedIndex + 1} of {TabControlD2041Test.Items.Count} For Project D2041 {td.Sdata[2]}";
            CirProgBar.Value = (int)((float)TabControlD2041Test.SelectedIndex / ((float)TabControlD2041Test.Items.Count - 1) * 100d);
        }

        /// <summary>
        /// Colour used for the Back button on every page after the first.
        /// </summary>
        private readonly SolidColorBrush I2Blue = new (new Color { A = 255, B = 131, G = 64, R = 34 });

        /// <summary>
        /// Saves first, then jumps to the last page and sets the finishing buttons the same way
        /// BtnNext does on reaching it.
        /// </summary>
        private void ButtonSkipToEnd_Click(object sender, RoutedEventArgs e)
        {
            SaveData();
            BtnNext.Content = "FINISHED";
            BtnZeroScaleFinal.Visibility = Visibility.Visible;
            ButtonSkipToEnd.Visibility = Visibility.Collapsed;
            TabControlD2041Test.SelectedIndex = TabControlD2041Test.Items.Count - 1;

            CalcAll();
        }
        /// <summary>
        /// LoadMasses assigns these captions per procedure: the *Str1 set for bowl in water, the
        /// *Str2 set for bowl in air, and label*Str3 with calcStr2 for flask.
        /// </summary>
        private readonly string calcStr1 = "9) Calculate the maximum specific gravity of the sample Gmm=A/(A-(C-B)) where:";
        private readonly string calcStr2 = "9) Calculate the maximum specific gravity of the sample Gmm=A/(A+D-E) where:";
        private readonly string label1Str1 = "B = Mass of Bowl Under Water (grams)";
        private readonly string label1Str2 = "D = Mass of Lid and Bowl with Water (grams)";
        private readonly string label1Str3 = "D = Mass of Plate and Flask Filled with Water (grams)";
        private readonly string label2Str1 = "C = Mass of Bowl and Sample Under Water (grams)";
        private readonly string label2Str2 = "E = Mass of Lid, Bowl, Sample, and Water (grams)";
        private readonly string label2Str3 = "E = Mass of Flask, Cover Plate, Sample, and Water , (grams)";

        /// <summary>
        /// The whole control stays disabled while the scale is zeroed, so no other button or edit
        /// can run alongside the await.
        /// </summary>
        private async void BtnZeroScale_Click(object sender, RoutedEventArgs e)
        {
            this.IsEnabled = false;
            Button button = (Button)sender;
            await mw.ZeroScale();
            this.IsEnabled = true;
        }

        /// <summary>
        /// The button's tag picks the GetWeight slot for the reading. A float.MinValue result is
        /// treated as no reading and stores nothing. The control is disabled until the read
        /// finishes.
        /// </summary>
        private async void BtnReadScale_Click(object sender, RoutedEventArgs e)
        {
            this.IsEnabled = false;
            Button button = (Button)sender;
            float mass = await mw.ReadScaleValue();
            if (button.Tag != null && mass != float.MinValue)
            {
                GetWeight(mass, button.Tag.ToString());
                _ = CalcAll();
            }
            this.IsEnabled = true;
        }

        private void ComboBoxBags_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _ = CalcAll();
        }

        /// <summary>
        /// On page one this is Cancel: the test's saved file is removed, and the test is closed
        /// only if that removal succeeds. Later pages step back one page, with page two returning
        /// to page one and reloading its fields from td.
        /// </summary>
        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            Utils ut = new ();
            BtnNext.Content = "Next";
            BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
            switch (TabControlD2041Test.SelectedIndex)
            {
                case 0:
                    if (ut.DeleteFile(td.Sdata[11]))            // this deletes the test data from disk
                        mw.EndRemoveTest(this);              // this calls remove test
                    ButtonSkipToEnd.Visibility = Visibility.Hidden;
                    break;

                case 1:
                    LoadPage1Data();
                    TabControlD2041Test.SelectedIndex = 0;
                    ButtonSkipToEnd.Visibility = Visibility.Hidden;
                    break;

                case 2:
                    BtnNext.Content = "Guided Mode";
                    TabControlD2041Test.SelectedIndex = 1;
                    break;

                default:
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    TabControlD2041Test.SelectedIndex--;
                    break;
            }
        }

        /// <summary>
        /// The last two page indices are mapped to 3000 and 3001 so the switch can name them with
        /// constant cases regardless of how many tabs exist. For example, with five tabs index 3
        /// becomes 3000 and index 4 becomes 3001.
        /// </summary>
        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            BtnNext.Content = "Next";
            BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
            int i = TabControlD2041Test.SelectedIndex;
            if (i == TabControlD2041Test.Items.Count - 2)
                i = 3000;
            else if (i == TabControlD2041Test.Items.Count - 1)
                i = 3001; 

            switch (i)
            {
                // Leaving page one copies its fields into td and returns before the trailing
                // SaveData, so nothing is saved here.
                case 0:
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    BtnNext.Content = "Guided Mode";
                    TabControlD2041Test.SelectedIndex = 1;
                    _ = GetPage1Data();
                    return;

                case 3000:                                  // one before the end
                    TabControlD2041Test.SelectedIndex++;
                    CalcAll();
                    BtnZeroScaleFinal.Visibility = Visibility.Visible;
                    ButtonSkipToEnd.Visibility = Visibility.Collapsed;
                    BtnNext.Content = "FINISHED";
                    break;

                case 3001:                                 // this is finished so do not advance the tab
                    _ = CalcAll();
                    SaveData();
                    // The final page saves and hands the control back to MainWindow to end the
                    // test, without moving the tab.
                    mw.EndRemoveTest(this);
                    return;

                default:
                    TabControlD2041Test.SelectedIndex++;
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    break;
            };
            SaveData();
        }

        private void BtnCreatePdf_Click(object sender, RoutedEventArgs e)
        {
            _ = CalcAll();              // do last calculations
            SaveData();                 // save final data 
            // Calculation and save run first so MainWindow receives td's final values.
            mw.CheckAll(this, 3, td.Sdata[11], td.Sdata[2]);
        }

        /// <summary>
        /// Keeps the two sample-number boxes and td.Sdata[9] in step. Both handlers are detached
        /// while the other box is written, because that write would otherwise raise this handler
        /// again. A tag of "SN" means the page-one box was edited, so the second box is updated,
        /// and any other tag updates the page-one box.
        /// </summary>
        private void SamNumTxBx2_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox == null)
                return;

            string tag = textBox.Tag.ToString();

            if (tag == null)
                return;

            SampleNumTextBox2.TextChanged -= SamNumTxBx2_TextChanged;
            SampleNumTextBox.TextChanged -= SamNumTxBx2_TextChanged;
            string str = textBox.Text;
            if (!td.Sdata[9].Equals(textBox.Text))
                changed = true;

            if (tag.Equals("SN"))
                SampleNumTextBox2.Text = str;
            else
                SampleNumTextBox.Text = str;
            td.Sdata[9] = str;

            SampleNumTextBox2.TextChanged += SamNumTxBx2_TextChanged;
            SampleNumTextBox.TextChanged += SamNumTxBx2_TextChanged;
        }

        /// <summary>
        /// Saves the finished data, then passes td to MainWindow to start a repeat test from it.
        /// </summary>
        private void BtnRepeatTest_Click(object sender, RoutedEventArgs e)
        {
            _ = CalcAll();              // do last calculations
            SaveData();                 // save final data 
            mw.RepeatTest(this, td);
        }
        /// <summary>
        /// Text that exceeds MaxLines is undone. The undo is queued on the dispatcher so it runs
        /// after the current text change has been processed, not inside it.
        /// </summary>
        private void LimitNumLInes_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox.LineCount > textBox.MaxLines)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input,
                     new Action(() =>
                     {
                         textBox.Undo();
                     }));
            }
        }

        /// <summary>
        /// Handles only a radio being checked, and ignores unchecking. The tag selects the
        /// procedure name stored in Sdata[3]; any tag other than "RBBA" or "RBF" means bowl in
        /// water. The read buttons are relabelled to the letters that procedure uses. LoadMasses
        /// then runs with handlers detached, so refilling the boxes for the new procedure does not
        /// store those values back through GetWeight.
        /// </summary>
        private void RadioButtonProcedureChecked(object sender, RoutedEventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            if (radioButton == null || !radioButton.IsChecked.HasValue || radioButton.Tag == null || !radioButton.IsChecked.Value)
                return;

            // Dry mass is shown before the procedure switch because it is the same for all three
            // procedures.
            TextBoxMassAF.Text = TextBoxMassA.Text = LoadValue(td.Fdata[0]);
            switch (radioButton.Tag.ToString())
            {
                case "RBBA":
                    td.Sdata[3] = "Bowl in Air";
                    BtnReadMassBF.Content = "Read Mass 'D'";
                    BtnReadMassCF.Content = "Read Mass 'E'";
                    TextBoxMassAF.TabIndex = 3;
                    BtnReadMassAF.TabIndex = 4;
                    TextBoxMassBF.TabIndex = 1;
                    BtnReadMassBF.TabIndex = 2;
                    TextBoxMassCF.TabIndex = 5;
                    BtnReadMassCF.TabIndex = 6;
                    TextBoxMassTF.TabIndex = 7;
                    SetFinalGridRowProperties(1, 0, 2);
                    break;

                case "RBF":
                    td.Sdata[3] = "Flask";
                    BtnReadMassBF.Content = "Read Mass 'D'";
                    BtnReadMassCF.Content = "Read Mass 'E'";
                    TextBoxMassAF.TabIndex = 3;
                    BtnReadMassAF.TabIndex = 4;
                    TextBoxMassBF.TabIndex = 1;
                    BtnReadMassBF.TabIndex = 2;
                    TextBoxMassCF.TabIndex = 5;
                    BtnReadMassCF.TabIndex = 6;
                    TextBoxMassTF.TabIndex = 7;
                    SetFinalGridRowProperties(1, 0, 2);
                    break;
                default:
                    BtnReadMassBF.Content = "Read Mass 'B'";
                    BtnReadMassCF.Content = "Read Mass 'C'";
                    td.Sdata[3] = "Bowl in Water";
                    TextBoxMassAF.TabIndex = 3;
                    BtnReadMassAF.TabIndex = 4;
                    TextBoxMassBF.TabIndex = 1;
                    BtnReadMassBF.TabIndex = 2;
                    TextBoxMassCF.TabIndex = 5;
                    BtnReadMassCF.TabIndex = 6;
                    TextBoxMassTF.TabIndex = 7;
                    SetFinalGridRowProperties(1, 0, 2);
                    break;
            };
            SetTextChangeEvent(false);
            LoadMasses();
            SetTextChangeEvent(true);
        }
    }
}
