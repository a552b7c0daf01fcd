/*
 * Runs a multi-page WPF form for one D6752 test. Sample details and the masses A (dry), B (bag), C
 * (final) and E (submerged) are typed in or read from a scale through MainWindow, and a factor F
 * is either worked out from C/B for the chosen bag type or typed in. From these it computes Gmb =
 * A / ((C + B) − E − B/F) and a density. Every value lives in the TestData object td at fixed
 * array positions. Most inputs show in two mirrored boxes. Each edit parses into td and then
 * reruns CalcAll, which validates, redraws the result area and sets Fdata[11]. Saving and leaving
 * the form go through Utils and MainWindow.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Drawing;
using DordeVan;

namespace DordeVan
{
    /// <summary>
    /// Interaction logic for D6752UC.xaml
    /// </summary>
    public partial class D6752UC : UserControl
    {
        /// <summary>
        /// True once the customer, sample number or project id differs from what td held.
        /// GetPage1Data and the sample-number handler set it; SaveData passes it to
        /// Utils.SaveTestData and then clears it.
        /// </summary>
        private bool changed = false;
        /// <summary>
        /// Slots used here: Fdata 0=A, 1=B, 5=E, 8=C, 10=F, 11=Gmb (−1 until a valid result),
        /// 12=density. Idata 4 is the bag type and Idata 5 the current tab. Sdata holds the page-1
        /// text fields, and Sdata[11] is the file path passed to DeleteFile and CheckAll.
        /// </summary>
        public TestData td;
        private MainWindow mw;
        private CircleProgressBar CirProgBar;
        /// <summary>
        /// Colour of the Back button on every tab after the first; the first tab uses red "Cancel"
        /// instead.
        /// </summary>
        private readonly Brush I2Blue = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 34, 64, 131));

        public D6752UC(MainWindow MW, CircleProgressBar cb)
        {
            // td is created before InitializeComponent because handlers wired in XAML (tab and
            // combo selection, text changes) can run while the XAML loads, and several of them
            // write into td.
            this.td = new TestData(5);
            InitializeComponent();
            this.mw = MW;
            CirProgBar = cb;
            BtnBack.Content = "Cancel";
            BtnBack.Foreground = Brushes.Red;
            BtnBack.BorderBrush = Brushes.Red;
            // The tab handler reads CirProgBar, which is why cb is stored before the index is set
            // here.
            TabControlD6752Test.SelectedIndex = 0;
            CompanyInfoTextBox.Text = DordeVan.Properties.Settings1.Default.CoInfo;
            CustomerInfoTextBox.Text = DordeVan.Properties.Settings1.Default.PrevCustomer;
            BtnCreatePdf.Visibility = lblD6752Warn1.Visibility = Visibility.Hidden;
            LabNumTextBox.Text = DordeVan.Properties.Settings1.Default.LabNumber;
            SampleDatePicker.SelectedDate = DateTime.Now;
            BtnNext.Content = "Next";
            BtnZeroScaleFinal.Visibility = ButtonSkipToEnd.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Pushes every stored value in td onto the controls and sets the button states for the
        /// saved tab. It returns the company info text. Callers should expect td to be rewritten
        /// during the load as the handlers fire.
        /// </summary>
        public String FillData()
        {
            // Each assignment below fires the box's TextChanged handler, which parses the text
            // back into td. So stored masses come back rounded to one decimal (1200.46 becomes
            // 1200.5) and F to three. CalcAll also runs after each of these steps, with the data
            // only partly loaded; with "Enter F manually" that clears F, so the stored F is kept in f.
            float f = td.Fdata[10];
            // Setting the tab first lets the selection handler write the same index back into
            // Idata[5], which the checks below then read.
            TabControlD6752Test.SelectedIndex = td.Idata[5];
            // The bag type must be in place before F is written, because CalcAll, run from the
            // combo handler, decides from it whether F is computed or taken from TextBoxMassFF.
            ComboBoxBags.SelectedIndex = td.Idata[4];
            CompanyInfoTextBox.Text = td.Sdata[0];
            CustomerInfoTextBox.Text = td.customer.Sdata[0];
            LabNumTextBox.Text = td.Sdata[6];
            MixtypeTextBox.Text = td.Sdata[7];
            ProjIdTextBox.Text = td.Sdata[2];
            SampledByTextBox.Text = td.Sdata[10];
            SampleDatePicker.SelectedDate = td.DtData[1];
            SampleDatePicker.Text = td.DtData[1].ToShortDateString();
            // Writing both sample-number boxes goes through SamNumTxBx2_TextChanged, which can
            // mark the test as changed.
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
            // CalcAll at the end sets Fdata[11] to −1 and recomputes it, so the value shown here
            // is replaced by the result or by a validation message.
            if (td.Fdata[11] <= 0) td.Fdata[11] = 0;// maxGmb
            LabelGmb.FontSize = 26;
            LabelGmb.Foreground = Brushes.Black;
            LabelGmb.Content = td.Fdata[11].ToString("0.000");
            // The last tab gets "FINISHED" and the final zero button. Tab 0 shows red Cancel, and
            // tab 2 labels Next as "Guided Mode", matching what BtnBack_Click and BtnNext_Click
            // set on those tabs.
            if (td.Idata[5]==TabControlD6752Test.Items.Count - 1)
            {
                BtnNext.Content = "FINISHED";
                ButtonSkipToEnd.Visibility = Visibility.Collapsed;
                BtnZeroScaleFinal.Visibility = Visibility.Visible;
            }else
            {
                ButtonSkipToEnd.Visibility = Visibility.Visible;
                BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
                BtnNext.Content = "Next";
                if (td.Idata[5]==0)
                {


                    ButtonSkipToEnd.Visibility = Visibility.Collapsed;
                    BtnBack.Content = "Cancel";
                    BtnBack.Foreground = Brushes.Red;
                    BtnBack.BorderBrush = Brushes.Red;
                }else if (td.Idata[5] == 2)
                {
                    BtnNext.Content = "Guided Mode";
                }
            }

            
    
            CalcAll();
            return td.Sdata[0];
        }

        /// <summary>
        /// Refills the page-1 fields from td, so a step back from tab 1 shows the stored values
        /// rather than anything typed later.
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
        }

        /// <summary>
        /// Copies the page-1 fields into td and returns the changed flag. The flag is raised only
        /// for customer, sample number and project id, and it may already be true from earlier
        /// edits. The stored customer, sample number and project id strings must not be null, since
        /// Equals is called on them.
        /// </summary>
        private Boolean GetPage1Data()
        {
            Utils U = new();
            td.Sdata[0] = CompanyInfoTextBox.Text ;   
            td.Sdata[7] = MixtypeTextBox.Text ;    
            td.Sdata[6] = LabNumTextBox.Text;    
            td.Sdata[8] = SourceTextBox.Text;   
            td.Sdata[4] = SampleSizeTextBox.Text;  
            td.Sdata[10] = SampledByTextBox.Text;  
            // If the picker text does not parse, TryParse stores DateTime.MinValue, and the two
            // lines after show that value in the picker.
            DateTime.TryParse(SampleDatePicker.Text, out td.DtData[1]);
            SampleDatePicker.Text = td.DtData[1].ToShortDateString();
            SampleDatePicker.SelectedDate = td.DtData[1];
            td.Sdata[1] = TechTextBox.Text;
            if (!td.customer.Sdata[0].Equals(CustomerInfoTextBox.Text ))
            {
                changed = true;
                td.customer.Sdata[0] = CustomerInfoTextBox.Text ;
            }
            // Remembers the latest customer in user settings so the next new test starts with it;
            // the setting is saved only when it actually differs.
            if (!td.customer.Sdata[0].Equals(DordeVan.Properties.Settings1.Default.PrevCustomer))
            {
                DordeVan.Properties.Settings1.Default.PrevCustomer = CustomerInfoTextBox.Text ;
                DordeVan.Properties.Settings1.Default.Save();
            }
            if (!td.Sdata[9].Equals(SampleNumTextBox.Text ))
            {
                changed = true;
                td.Sdata[9] = SampleNumTextBox.Text ;
            }
            if (!td.Sdata[2].Equals(ProjIdTextBox.Text ))
            {
                changed = true;
                td.Sdata[2] = ProjIdTextBox.Text; 
            }
            // The flag stays set until SaveData clears it.
            return changed;
        }

        public void SaveData()
        {
            Utils U = new();
            // Page-1 fields are read into td as part of the save, so a save from any tab also
            // stores them.
            U.SaveTestData(ref td, GetPage1Data());
            changed = false;
            // td is passed by reference, so the project id box is re-shown from td after the call.
            ProjIdTextBox.Text = td.Sdata[2];
        }

        /// <summary>
        /// Computes F into R and reports whether R is usable. For bag types 0 to 2, F is a straight
        /// line in the ratio C/B. For example, C=1200 and B=30 give a ratio of 40, and type 0 gives
        /// −0.000566·40 + 0.8121 = 0.78946. Any other index, including −1, parses TextBoxMassFF
        /// instead.
        /// </summary>
        private Boolean CalculateI2BagF( float FinalMass, float BagMass, out float R)
        {
            
            // With B = 0 the ratio is infinite, or NaN when C is also 0. The linear formulas carry
            // that through, so the check below returns false.
            R = FinalMass / BagMass;
            switch (ComboBoxBags.SelectedIndex)
            {
                case 0:
                    R= -0.000566f * R + 0.8121f;
                    break;
                case 1:
                    R = -0.00166f * R + 0.8596f;
                    break;
                case 2:
                    R = -0.0022448f * R + 0.81518f;
                    break;
                // In the manual case, a failed parse leaves R at 0, which CalcAll then reports as
                // an invalid Apparent Specific Gravity.
                default://other
                    return Single.TryParse(TextBoxMassFF.Text, out R);
            }
            if (Single.IsNaN(R) || Single.IsInfinity(R))
                return false;
            return true;
        }

        /// <summary>
        /// Recomputes everything shown in the result area from td and returns true only when a Gmb
        /// value was produced. Checks run in order A, B, C, E, F (each must be above 0), then the
        /// C−A limit, then a nonzero divisor. Only the first failure is shown. The PDF button
        /// appears whenever all five inputs are positive, even if a later check fails.
        /// </summary>
        public Boolean CalcAll()
        {
            // Marks the result invalid up front, so every early exit, including an exception,
            // leaves −1 unless a result is set below.
            td.Fdata[11] = -1;
            Boolean ok = false;
            try
            {
                // LabelGmb is null while InitializeComponent runs, and handlers can call this
                // method during that time.
                if(LabelGmb != null)
                {
                    GridDens.Visibility = Visibility.Hidden;
                    // The sum of A and B here comes from the stored floats, while SumAB formats
                    // the same total from the box text.
                    TextBoxSumMassAB2.Text = TextBoxSumMassAB.Text = (td.Fdata[0] + td.Fdata[1]).ToString("0.00");
                    // Computed before A is validated. With A = 0 the float division gives infinity
                    // or NaN rather than throwing, and the A check below then takes over the
                    // message.
                    float dif = td.Fdata[8] - td.Fdata[0];
                    float difper = Math.Abs(dif / td.Fdata[0]);
                    // The warning shows only when C exceeds A by more than 5 g. A loss in mass
                    // never triggers it.
                    lblD6752Warn1.Visibility = dif > 5 ? Visibility.Visible : Visibility.Hidden;
                    lblDifPercent.Content = "Difference in mass = " + dif.ToString("0.###") + " grams.  Percent weight gain/loss = %" + (difper*100).ToString("0.##");
                    LabelGmb.Content = "";
                    BtnCreatePdf.Visibility = Visibility.Hidden;
                    LabelGmb.FontSize = 16;
                    // Matches the default branch of CalculateI2BagF: any index outside 0 to 2
                    // means F is entered by hand.
                    bool manualF = ComboBoxBags.SelectedIndex < 0 || ComboBoxBags.SelectedIndex > 2;
                    // Fdata[10] is overwritten by every call. Writing the F box can raise
                    // TextBox_TextChanged, which stores the parsed text in Fdata[10] and runs
                    // CalcAll again. In manual mode the box is left as the user typed it.
                    if (CalculateI2BagF(td.Fdata[8], td.Fdata[1], out td.Fdata[10]) && !manualF)
                        TextBoxMassFF.Text = td.Fdata[10].ToString("0.###");
                    else if (!manualF) TextBoxMassFF.Text = "";
                    if(td.Fdata[0] <= 0)
                    {
                        LabelGmb.Content = "You must have a valid Dry Mass value!";
                    }
                    else if (td.Fdata[1] <= 0)
                    {
                        LabelGmb.Content = "You must have a valid Bag Mass value!";
                    }
                        
                    else if (td.Fdata[8] <= 0)
                    {
                        LabelGmb.Content = "You must have a valid Final Mass value!";
                    }
                        
                    else if (td.Fdata[5] <= 0)
                    {
                        LabelGmb.Content = "You must have a valid Submerged Mass value!";
                    }
                        
                    else if (td.Fdata[10] <= 0)
                    {
                        LabelGmb.Content = "You must have a valid Apparent Specific Gravity value!";
                    }
                        
                    else
                    {
                        // For example, A=1200 and C=1206 give dif=6, so no Gmb is computed and the
                        // sample has to be retested.
                        if (dif > 5)
                        {
                            LabelGmb.FontSize = 12;
                            LabelGmb.Content = "Mass 'C' cannot be greater than Mass 'A' by 5 grams, dry and retest the sample";
                        }
                        else
                        {
                            // Worked example: A=1200, B=30, C=1201, E=700, F=0.789 give B/F ≈
                            // 38.02 and gmbT ≈ 1231 − 700 − 38.02 = 492.98, so Gmb ≈ 2.434.
                            float gmbT = (td.Fdata[8] + td.Fdata[1]) - td.Fdata[5] - (td.Fdata[1] / td.Fdata[10]);
                            if (gmbT != 0)
                            {
                                LabelGmb.FontSize = 26;
                                LabelGmb.Foreground = Brushes.Black;
                                // Any nonzero gmbT is accepted, including a negative one, which
                                // gives a negative Gmb.
                                td.Fdata[11] = td.Fdata[0] / gmbT;// maxGmb
                                // Display rounds halves away from zero to three places, while
                                // Fdata[11] keeps full float precision.
                                LabelGmb.Content = Math.Round(td.Fdata[11], 3, MidpointRounding.AwayFromZero).ToString("0.000");
                                Utils U = new Utils();
                                // The density is Gmb scaled by 0.997. For example, 2.434 gives
                                // about 2.427 before SigDig formats it to four significant digits.
                                td.Fdata[12] = td.Fdata[11] * 0.997f;
                                DensityLabel.Content = U.SigDig(4, td.Fdata[12]) + " g/cm³";
                                GridDens.Visibility = Visibility.Visible;
                                ok = true;
                            }
                            else
                            {
                                LabelGmb.Content = "The value of C + B - E - (B/F) cannot be 0!";
                            }

                        }
                        // Also reached when C−A is over the limit or gmbT is 0, so the PDF button
                        // shows for those cases too.
                        BtnCreatePdf.Visibility = Visibility.Visible;
                    }
                }
            }
            catch { }
            return ok;

        }

        /// <summary>
        /// Detaches TextBox_TextChanged from all nine mass boxes and reattaches it when enabled.
        /// Removing first keeps each box at one subscription no matter how often this runs, and
        /// removing a handler that is not attached does nothing.
        /// </summary>
        private void SetTextChangeEvent(Boolean enabled)
        {
            TextBoxMassAF.TextChanged -= new TextChangedEventHandler(TextBox_TextChanged);
            TextBoxMassBF.TextChanged -= new TextChangedEventHandler(TextBox_TextChanged);
            TextBoxMassCF.TextChanged -= new TextChangedEventHandler(TextBox_TextChanged);
            TextBoxMassEF.TextChanged -= new TextChangedEventHandler(TextBox_TextChanged);
            TextBoxMassFF.TextChanged -= new TextChangedEventHandler(TextBox_TextChanged);
            TextBoxMassA.TextChanged -= new TextChangedEventHandler(TextBox_TextChanged);
            TextBoxMassB.TextChanged -= new TextChangedEventHandler(TextBox_TextChanged);
            TextBoxMassC.TextChanged -= new TextChangedEventHandler(TextBox_TextChanged);
            TextBoxMassE.TextChanged -= new TextChangedEventHandler(TextBox_TextChanged);
            if (enabled)
            {
                TextBoxMassAF.TextChanged += new TextChangedEventHandler(TextBox_TextChanged);
                TextBoxMassBF.TextChanged += new TextChangedEventHandler(TextBox_TextChanged);
                TextBoxMassCF.TextChanged += new TextChangedEventHandler(TextBox_TextChanged);
                TextBoxMassEF.TextChanged += new TextChangedEventHandler(TextBox_TextChanged);
                TextBoxMassFF.TextChanged += new TextChangedEventHandler(TextBox_TextChanged);
                TextBoxMassA.TextChanged += new TextChangedEventHandler(TextBox_TextChanged);
                TextBoxMassB.TextChanged += new TextChangedEventHandler(TextBox_TextChanged);
                TextBoxMassC.TextChanged += new TextChangedEventHandler(TextBox_TextChanged);
                TextBoxMassE.TextChanged += new TextChangedEventHandler(TextBox_TextChanged);
            }

        }

        /// <summary>
        /// Shows A+B from the two final-page boxes. Text that fails to parse counts as 0.
        /// </summary>
        private void SumAB()
        {
            Decimal Ai, Bi;
            Decimal.TryParse(TextBoxMassAF.Text, out Ai);
            Decimal.TryParse(TextBoxMassBF.Text, out Bi);
            TextBoxSumMassAB.Text = (Ai + Bi).ToString("0.00");
        }

        /// <summary>
        /// Writes v into the box only when the box's parsed value differs. For example, while "12."
        /// is being typed for v=12 the text is left alone, so partial input and the caret survive.
        /// Unparseable text counts as 0.
        /// </summary>
        private void StTxt(TextBox t,float v)
        {
            float i = 0;
            float.TryParse(t.Text, out i);
            if (i != v) t.Text = v.ToString();
        }

        /// <summary>
        /// Stores a mass in td by the tag of the box or button it came from and mirrors it into
        /// both boxes for that mass. "FF" only stores F. An unknown tag changes nothing. The text
        /// handler is detached meanwhile, so these writes do not re-enter this method.
        /// </summary>
        private void GetWeight(float Mass, string tag)
        {
            SetTextChangeEvent(false);
            // Tags are matched after trimming and upper-casing, so " af" and "AF" are the same.
            tag = tag.Trim().ToUpper();
            switch (tag)
            {
                case "RA":
                    td.Fdata[0] = Mass;
                    StTxt(TextBoxMassA, Mass);
                    StTxt(TextBoxMassAF, Mass);
                    SumAB();
                    break;
                case "RB":
                    td.Fdata[1] = Mass;
                    StTxt(TextBoxMassB, Mass);
                    StTxt(TextBoxMassBF, Mass);
                    SumAB();
                    break;
                case "RE":
                    td.Fdata[5] = Mass;
                    StTxt(TextBoxMassE, Mass);
                    StTxt(TextBoxMassEF, Mass);
                    break;
                case "RC":
                    td.Fdata[8] = Mass;
                    StTxt(TextBoxMassC, Mass);
                    StTxt(TextBoxMassCF, Mass);
                    break;
                case "AF":
                    td.Fdata[0] = Mass;
                    StTxt(TextBoxMassAF, Mass);
                    StTxt(TextBoxMassA, Mass);
                    SumAB();
                    break;
                case "BF":
                    td.Fdata[1] = Mass;
                    StTxt(TextBoxMassBF, Mass);
                    StTxt(TextBoxMassB, Mass);
                    SumAB();
                    break;
                case "EF":
                    td.Fdata[5] = Mass;
                    StTxt(TextBoxMassEF, Mass);
                    StTxt(TextBoxMassE, Mass);
                    break;
                case "CF":
                    td.Fdata[8] = Mass;
                    StTxt(TextBoxMassCF, Mass);
                    StTxt(TextBoxMassC, Mass);
                    break;
                case "FF":
                    td.Fdata[10] = Mass;// specGrav
                    break;
            }
            SetTextChangeEvent(true);
        }

        /// <summary>
        /// Same result as CalcAll: true only when a Gmb value exists.
        /// </summary>
        public Boolean CheckFinished()
        {
            return CalcAll();
        }

        public void CreatePDF(PdfDocument document, Boolean open, int pageNo, int totalPages, string savePath)
        {
        }

        /// <summary>
        /// Moves focus on Enter by the tag of the box just left. On the final page the order is A,
        /// B, E, C, F. From F it goes to the second sample-number box if a result is shown, or back
        /// to A if not. Tags with no case leave the focus where it is.
        /// </summary>
        private void SetFocus(string s)
        {
            switch (s)
            {
                case "AF":
                    TextBoxMassBF.Focus();
                    return;
                case "BF":
                    TextBoxMassEF.Focus();
                    return;
                case "EF":
                    TextBoxMassCF.Focus();
                    return;
                case "CF":
                    TextBoxMassFF.Focus();
                    return;
                // GridDens is shown only after CalcAll produced a result, so this branch follows
                // the last calculation.
                case "FF":
                    if (GridDens.Visibility == Visibility.Visible)
                    {
                        SampleNumTextBox2.Focus();
                    }
                    else
                        TextBoxMassAF.Focus();
                    return;
                case "SN2":
                        TextBoxMassAF.Focus();
                        return;
                case "CI":
                    ProjIdTextBox.Focus();
                    return;
                case "PI":
                    MixtypeTextBox.Focus();
                    return;
                case "MI":
                    SourceTextBox.Focus();
                    return;
                case "SI":
                    SampleNumTextBox.Focus();
                    return;
                case "SN":
                    SampleSizeTextBox.Focus();
                    return;
                case "SS":
                    SampledByTextBox.Focus();
                    return;
                case "SB":
                    SampleDatePicker.Focus();
                    return;
                case "VI":
                    TechTextBox.Focus();
                    return;
                case "LN":
                    TechTextBox.Focus();
                    return;
                case "TK":
                    CustomerInfoTextBox.Focus();
                    return;
                case "RA":
                    TextBoxMassB.Focus();
                    return;
                case "RB":
                    TextBoxMassA.Focus();
                    return;
            }
        }

        /// <summary>
        /// Every box wired to this needs a Tag set, since ToString is called on it before the null
        /// check.
        /// </summary>
        private void TextBoxMass_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                string s = ((TextBox)sender).Tag.ToString();
                if (s != null)
                {
                    SetFocus(s);
                }
            }
        }

        /// <summary>
        /// Rejects typed text holding any character other than digits, '.' or '-'. Only the
        /// characters are checked, not their order, so "1-.2" can still be typed.
        /// TextBox_TextChanged then ignores it because float.TryParse fails.
        /// </summary>
        private void TextBoxFloat_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9.-]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Stops Enter from adding a line once the box already holds MaxLines lines. Other keys
        /// still work.
        /// </summary>
        private void CoInfoTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox t = (TextBox)sender;
            if(t.LineCount >= t.MaxLines)
            {
                if (e.Key == Key.Enter) 
                    e.Handled = true;
            }
        }
        private void TabControlD6752Test_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // BtnBack is null while InitializeComponent runs.
            if (BtnBack is null)
                return;
            if (TabControlD6752Test.SelectedIndex == 0)
            {
                BtnBack.Content = "Cancel";
                Brush b;
                BtnBack.BorderBrush = b = BtnBack.Foreground = Brushes.Red;
            }
            else if (TabControlD6752Test.SelectedIndex == TabControlD6752Test.Items.Count)
            {
                BtnBack.Content = "Back";
                BtnBack.Foreground = BtnBack.BorderBrush = I2Blue;
            }
            else
            {
                BtnBack.Content = "Back";
                BtnBack.Foreground = BtnBack.BorderBrush = I2Blue;
            }
            // Keeps the current tab in td so FillData can reopen the test on the same page.
            td.Idata[5] = TabControlD6752Test.SelectedIndex;
            LabelPage.Content = "Page " + (TabControlD6752Test.SelectedIndex + 1).ToString() + " of " + TabControlD6752Test.Items.Count.ToString() + " For Project D6752 " + td.Sdata[2];
            // Progress is the tab index over the last index. For example, with 4 tabs, tab 2 gives
            // 2/3·100 = 66.67, which the int cast truncates to 66.
            CirProgBar.Value = (int)((float)TabControlD6752Test.SelectedIndex / (TabControlD6752Test.Items.Count - 1) * 100);
        }

        /// <summary>
        /// Saves first, then jumps to the last tab and sets the same button state FillData uses for
        /// that tab.
        /// </summary>
        private void ButtonSkipToEnd_Click(object sender, RoutedEventArgs e)
        {
            SaveData();
            TabControlD6752Test.SelectedIndex = TabControlD6752Test.Items.Count - 1;
            BtnZeroScaleFinal.Visibility = Visibility.Visible;

            ButtonSkipToEnd.Visibility = Visibility.Collapsed;

            BtnNext.Content = "FINISHED";
            CalcAll();
        }

        private async void BtnZeroScale_Click(object sender, RoutedEventArgs e)
        {
            // The whole control is disabled while the scale call is pending, so no other input can
            // interleave with it.
            this.IsEnabled = false;
            Button b = (Button)sender;
            await mw.ZeroScale();
            this.IsEnabled = true;
        }

        /// <summary>
        /// Reads one mass from the scale and routes it to the mass named by the button's Tag.
        /// float.MinValue from ReadScaleValue counts as a failed read and changes nothing.
        /// </summary>
        private async void BtnReadScale_Click(object sender, RoutedEventArgs e)
        {
            this.IsEnabled = false;
            Button b = (Button)sender;
            float mass = await mw.ReadScaleValue();

            if (b.Tag != null && mass != float.MinValue)
            {
                string s = b.Tag.ToString();
                if (s != null)
                {
                    GetWeight(mass, s);
                    CalcAll();
                }
            }
            this.IsEnabled = true;
        }

        /// <summary>
        /// Parses the edited box into td through its Tag and recalculates. Text that does not
        /// parse, empty text included, leaves the previous value in td.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox t = (TextBox)sender;
            string? s = t.Tag as string;
            float f = 0;
            if (s != null && float.TryParse(t.Text, out f))
            {
                GetWeight(f, s);
                CalcAll();
            }
        }

        /// <summary>
        /// Keeps the two bag-type combos in step and stores the choice in Idata[4]. Setting the
        /// other combo raises its own handler, so CalcAll runs twice per change. The null checks
        /// cover calls made during InitializeComponent.
        /// </summary>
        private void ComboBoxBags_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ComboBoxBags != null && ComboBoxBags2 != null)
            {
                td.Idata[4] = ComboBoxBags2.SelectedIndex = ComboBoxBags.SelectedIndex;
                CalcAll();
            }
        }
        private void ComboBoxBags_SelectionChanged2(object sender, SelectionChangedEventArgs e)
        {
            if (ComboBoxBags != null && ComboBoxBags2 != null)
            {
                td.Idata[4] = ComboBoxBags.SelectedIndex = ComboBoxBags2.SelectedIndex;
                CalcAll();
            }
        }

        /// <summary>
        /// On the first tab, Cancel deletes the test file at Sdata[11] and closes the test only if
        /// that delete returns true. On other tabs it steps back one page.
        /// </summary>
        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            Utils u = new Utils();
            BtnNext.Content = "Next";
            BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
            switch (TabControlD6752Test.SelectedIndex)
            {
                case 0:
                    if(u.DeleteFile(td.Sdata[11]))
                        mw.EndRemoveTest(this);
                    ButtonSkipToEnd.Visibility = Visibility.Hidden;
                    break;
                case 1:
                    BtnNext.Content = "Next";
                    // Refills page 1 from td before showing it, since page-1 edits reach td only
                    // through GetPage1Data.
                    LoadPage1Data();
                    TabControlD6752Test.SelectedIndex = 0;
                    ButtonSkipToEnd.Visibility = Visibility.Collapsed;
                    break;
                case 2:
                    BtnNext.Content = "Guided Mode";
                    TabControlD6752Test.SelectedIndex = 1;
                    break;
                default:
                    TabControlD6752Test.SelectedIndex--;
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    break;
            }       
           
        }

        /// <summary>
        /// Maps the second-to-last tab to 3000 and the last to 3001 so the switch can use
        /// constants. That mapping wins over case 0: with two tabs, tab 0 is the second-to-last and
        /// takes the finish path.
        /// </summary>
        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            BtnNext.Content = "Next";
            int i = TabControlD6752Test.SelectedIndex;
            if (i == TabControlD6752Test.Items.Count - 2) 
                i = 3000; 
            else if  (i == TabControlD6752Test.Items.Count - 1) 
                i = 3001;
            switch (i)
            {
              
                // Tab 0 advances, then reads page 1 into td, and returns without a save. The page
                // label the tab handler draws still shows the project id stored before this read.
                case 0:
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
                    TabControlD6752Test.SelectedIndex++;
                    GetPage1Data();
                    BtnNext.Content = "Guided Mode";
                    return;
                default:
                    TabControlD6752Test.SelectedIndex++;
                    BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    break;
                case 3000: //finish get data
                    TabControlD6752Test.SelectedIndex++;
                    CalcAll();
                    BtnZeroScaleFinal.Visibility = Visibility.Visible;
                    ButtonSkipToEnd.Visibility = Visibility.Collapsed;
                    BtnNext.Content = "FINISHED";
                    break;
                // Recalculates and saves before MainWindow removes the test.
                case 3001:// exit window
                    CalcAll();
                    SaveData();
                    mw.EndRemoveTest(this);
                    return;
            }            
            // Reached by the default and 3000 paths, so each ordinary page advance is saved.
            SaveData();            
        }

        /// <summary>
        /// Recalculates and saves so MainWindow.CheckAll works from the current data. It passes the
        /// file path and project id from td.
        /// </summary>
        private void BtnCreatePdf_Click(object sender, RoutedEventArgs e)
        {
            CalcAll();
            SaveData();
            mw.CheckAll(this, 1, td.Sdata[11], td.Sdata[2]);
        }

        /// <summary>
        /// Mirrors the two sample-number boxes and stores the text in Sdata[9]. The handler is
        /// detached from both boxes during the mirror write, which would otherwise call this
        /// handler back. Tag "SN" marks the first box; any other tag writes into the first box.
        /// </summary>
        private void SamNumTxBx2_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox? t = (TextBox)sender;
            if (t == null) return;
            string? s = t.Tag.ToString();
            if (s == null) return;
            SampleNumTextBox2.TextChanged -= new TextChangedEventHandler(SamNumTxBx2_TextChanged);
            SampleNumTextBox.TextChanged -= new TextChangedEventHandler(SamNumTxBx2_TextChanged);
            string txt = t.Text;
            // Compared before the store below, so the flag records a real change.
            if (td.Sdata[9] != t.Text) changed = true;
            if (s.Equals("SN"))
                SampleNumTextBox2.Text = txt;
            else
                SampleNumTextBox.Text = txt;
            td.Sdata[9] = txt;
            SampleNumTextBox2.TextChanged += new TextChangedEventHandler(SamNumTxBx2_TextChanged);
            SampleNumTextBox.TextChanged += new TextChangedEventHandler(SamNumTxBx2_TextChanged);
        }

        /// <summary>
        /// Recalculates and saves, then hands td to MainWindow.RepeatTest.
        /// </summary>
        private void BtnRepeatTest_Click(object sender, RoutedEventArgs e)
        {
            CalcAll();
            SaveData();
            mw.RepeatTest(this, td);

        }

        /// <summary>
        /// When an edit pushes the line count past MaxLines, the edit is undone.
        /// </summary>
        private void LimitNumLInes_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;

            if (textBox.LineCount > textBox.MaxLines)
            {
                
                // The undo is queued on the dispatcher at Input priority rather than run inside
                // TextChanged, so it takes effect after the current edit has finished.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() => {
                    textBox.Undo();
                } ));
            }
        }
    }
}
