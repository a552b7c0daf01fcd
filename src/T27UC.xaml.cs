/*
 * Runs a paged WPF form for a sieve analysis: masses typed or read from a scale go into named
 * slots of td.Fdata, and each change updates a result grid of mass, percent retained and percent
 * passing per chosen sieve. Input goes TextBox_TextChanged or BtnReadScale_Click to GetWeight,
 * which mirrors the value to twin boxes, routes sieve masses through SetSieveMass, then runs
 * ReCalcPr, SetPerRetTotal and finally CalcAll with its sieved-mass check. The grid is built from
 * the SieveCheckBoxes bit mask by GridRes_Loaded, which fills gridLbls and sieveIndexes; ReCalcPr
 * and SetSieveMass index both by position, so the grid must exist before any calculation. Text and
 * check handlers are detached around every programmatic write so filling a box does not run
 * GetWeight again. BtnNext, BtnBack and the skip button move between pages, saving td through
 * SaveData.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using System.Linq;
using Properties = DordeVan.Properties;

namespace DordeVan {
    /// <summary>
    /// Interaction logic for T27UC.xaml
    /// T27UC provides an interactive way to do and record the sieve analysis test T27
    /// </summary>
    /// 
    public partial class T27UC : UserControl {

        /// <summary>
        /// Brush for the Back button on every page but the first, where the button reads Cancel in
        /// red.
        /// </summary>
        readonly Brush I2Blue = new SolidColorBrush(Color.FromArgb(255, 34, 64, 131));

        /// <summary>
        /// Sieve choice as a bit mask: bit i set means sieve position i (Fdata slot M1S0 + i) gets
        /// a grid row and a ComboSieveSizes entry. Taken from settings in the constructor, replaced
        /// by a test's stored mask in FillData, and changed by the sieve checkboxes.
        /// </summary>
        uint SieveCheckBoxes;

        /// <summary>
        /// Grid labels of columns 1 to 3 only, three per row in the order mass, percent retained,
        /// percent passing, so row r uses r*3, r*3+1 and r*3+2; sieve rows come first, then the pan
        /// row, then the total row. ReCalcPr, SetSieveMass and RadBtnChanged depend on this layout.
        /// </summary>
        private List<Label> gridLbls = [];
        /// <summary>
        /// Set when customer, sample number or project id differ from the stored values;
        /// GetPage1Data returns it and SaveData clears it.
        /// </summary>
        private bool changed = false;
        /// <summary>
        /// While true GridRes_Loaded returns at once; clearing it makes the next call rebuild the
        /// grid.
        /// </summary>
        private bool GridLoaded;
        public CheckBox[] gridCkBxs = [];
        private bool GridCheckBoxesLoaded;
        /// <summary>
        /// Fdata index for each grid row, in the same order as the rows and ComboSieveSizes items:
        /// one M1 slot per chosen sieve, then Mpan as the last entry.
        /// </summary>
        private List<int> sieveIndexes = [];
        /// <summary>
        /// Thirty working slots, one per sieve position (Fdata index minus M1S0) with the pan after
        /// them; ReCalcPr and SetSieveMass address the pan as the final slot.
        /// </summary>
        private decimal[] TotMass = new decimal[30];
        private decimal[] PerRet = new decimal[30];
        private decimal[] PerPass = new decimal[30];
        /// <summary>
        /// Percent passing plus the matching C slot of Fdata, filled by ReCalcPr for each sieve and
        /// the pan.
        /// </summary>
        private decimal[] RepPerPass = new decimal[30];
        /// <summary>
        /// Replaced on every grid rebuild; the radio handlers set its height to 0 or Auto to hide
        /// or show the total row.
        /// </summary>
        RowDefinition GridRowTotal = new();

        /// <summary>
        /// The test being edited; all input handlers write into its Fdata, Idata and Sdata arrays,
        /// and SaveData stores it.
        /// </summary>
        public TestData td;
        private MainWindow mw;
        private readonly CircleProgressBar CirProgBar;
        /// <summary>
        /// Column-0 caption of the total row, set through GetLabel's name argument; shown only in
        /// individual mode.
        /// </summary>
        private Label labTotalSeiveWeight;

        #region enums
        /// <summary>
        /// Slot names for td.Fdata. MBW to WV take 0 to 3, so M1S0 is 4; each mass series M1, M2
        /// and M3 has 29 slots, so the same sieve in the next series is 29 further on (M1S2 = 6,
        /// M2S2 = 35, M3S2 = 64) and Mpan is 91. C0 to Cpan hold one value per sieve and pan that
        /// ReCalcPr adds to percent passing; the following entries hold results, and end gives the
        /// count.
        /// </summary>
        public enum T27FDATA {
            MBW, MT27, MAW, WV,
            M1S0, M1S1, M1S2, M1S3, M1S4, M1S5, M1S6, M1S7, M1S8, M1S9, M1S10,
            M1S11, M1S12, M1S13, M1S14, M1S15, M1S16, M1S17, M1S18, M1S19, M1S20,
            M1S21, M1S22, M1S23, M1S24, M1S25, M1S26, M1S27, M1S28,
            M2S0, M2S1, M2S2, M2S3, M2S4, M2S5, M2S6, M2S7, M2S8, M2S9, M2S10,
            M2S11, M2S12, M2S13, M2S14, M2S15, M2S16, M2S17, M2S18, M2S19, M2S20,
            M2S21, M2S22, M2S23, M2S24, M2S25, M2S26, M2S27, M2S28,
            M3S0, M3S1, M3S2, M3S3, M3S4, M3S5, M3S6, M3S7, M3S8, M3S9, M3S10,
            M3S11, M3S12, M3S13, M3S14, M3S15, M3S16, M3S17, M3S18, M3S19, M3S20,
            M3S21, M3S22, M3S23, M3S24, M3S25, M3S26, M3S27, M3S28, Mpan,
            C0, C1, C2, C3, C4, C5, C6, C7, C8, C9, C10,
            C11, C12, C13, C14, C15, C16, C17, C18, C19, C20,
            C21, C22, C23, C24, C25, C26, C27, C28, Cpan,
            TotMassRet, TotPerRet, TotPerPass, FinenessModulus, MinMat,
            MassPass75, SieveLoss, Constant,
            end
        };

        /// <summary>
        /// Slot names for td.Idata: isCumulative and UsedT11 hold 0 or 1, TabIndx the page to
        /// reopen on, and SieveCheckBoxes the sieve mask, where 0 means none stored yet.
        /// </summary>
        public enum T27IDATA {
            unid, wsCoId, CuId, TestType, isCumulative,
            TabIndx, NumberOfSamples, SieveCheckBoxes, UsedT11,
            end
        };
        #endregion

        /// <summary>
        /// T27UC provides an interactive way to do and record the test T27
        /// it has a constructor that takes (MainWindow MW). The MainWindow has 
        /// methods and vars that can be accessed from the T27 Test Control window
        /// </summary>
        /// <param name="MW"> A MainWindow</param>
        public T27UC(MainWindow MW, CircleProgressBar cb) {
            InitializeComponent();
            RadioButtonIndividual.Tag = cb.Name;
            // Default sieve mask for a new test.
            SieveCheckBoxes = Properties.Settings1.Default.SieveCkBx;
            mw = MW;
            CirProgBar = cb;
            BtnBack.Content = "Cancel";
            BtnBack.Foreground = Brushes.Red;
            BtnBack.BorderBrush = Brushes.Red;
            // A fresh test; FillData later shows whatever td holds when it is called.
            td = new(11);
            TabControlT27Test.SelectedIndex = 0;
            CompanyInfoTextBox.Text = Properties.Settings1.Default.CoInfo;
            CustomerInfoTextBox.Text = Properties.Settings1.Default.PrevCustomer;
            LabNumTextBox.Text = Properties.Settings1.Default.LabNumber;
            TechTextBox.Text = Properties.Settings1.Default.Tech;
            BtnCreatePdf.Visibility = Visibility.Hidden;
            SampleDatePicker.SelectedDate = System.DateTime.Now;
            SampleDatePicker.CalendarClosed += SampleDatePicker_CalendarClosed;
            BtnNext.Content = "Next";
            ButtonSkipToEnd.Visibility = Visibility.Collapsed;
            this.BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
            // The radio buttons are set before their Checked handlers are attached, so this
            // start-up state does not run RadBtnChanged or save the setting again.
            RadioButtonCumulative.IsChecked = Properties.Settings1.Default.IsCumulative;
            RadioButtonIndividual.IsChecked = !Properties.Settings1.Default.IsCumulative;
            td.Idata[(int)T27IDATA.isCumulative] = Properties.Settings1.Default.IsCumulative ? 1 : 0;
            RadioButtonCumulative.Checked += RadioButtonCumulative_Checked;
            RadioButtonIndividual.Checked += RadioButtonIndividual_Checked;
            // New tests start as washed, with both check boxes showing it.
            CheckCheckBox(true);
            // The result labels exist from the start, so the first mass typed can be shown.
            GridRes_Loaded(GridRes, new());
        }


        /// <summary>
        /// Called by MainWindow to enter a test. Fills all the form fields 
        /// </summary>
        public string FillData() {
            Utils u = new();
            // Handlers are off while the boxes are filled, so each assignment does not run
            // GetWeight against half-filled fields; AddTextChange restores them near the end.
            this.RemoveTextChange();
            //Page 1
            CompanyInfoTextBox.Text = td.Sdata[0];
            CustomerInfoTextBox.Text = td.customer.Sdata[0];//Customer Info
            LabNumTextBox.Text = td.Sdata[6];//Lab Num
            MixtypeTextBox.Text = td.Sdata[7];
            ProjIdTextBox.Text = td.Sdata[2];
            SampledByTextBox.Text = td.Sdata[10];
            SampleDatePicker.SelectedDate = td.DtData[1];
            SampleDatePicker.Text = td.DtData[1].ToShortDateString();
            SampleNumTextBox.Text = SampleNumTextBox2.Text = td.Sdata[9];
            SampleSizeTextBox.Text = td.Sdata[4];
            SourceTextBox.Text = td.Sdata[8];
            TechTextBox.Text = td.Sdata[1];

            // Page6
            if (td.Idata[(int)T27IDATA.SieveCheckBoxes] == 0) {
                td.Idata[(int)T27IDATA.SieveCheckBoxes] = (int)SieveCheckBoxes;
            } else {
                SieveCheckBoxes = (uint)td.Idata[(int)T27IDATA.SieveCheckBoxes];
            }
            // Reopens the saved page and sets the buttons as the page buttons would leave them
            // there: FINISHED and the zero button on the last page, Cancel with no skip on page
            // one, and the Guided Mode label on the third page.
            TabControlT27Test.SelectedIndex = td.Idata[(int)T27IDATA.TabIndx];
            if (td.Idata[(int)T27IDATA.TabIndx] == TabControlT27Test.Items.Count - 1) {
                BtnNext.Content = "FINISHED";
                ButtonSkipToEnd.Visibility = Visibility.Collapsed;
                this.BtnZeroScaleFinal.Visibility = Visibility.Visible;
            } else {
                this.BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
                BtnNext.Content = "Next";
                ButtonSkipToEnd.Visibility = Visibility.Visible;
                if (td.Idata[(int)T27IDATA.TabIndx] == 0) {
                    ButtonSkipToEnd.Visibility = Visibility.Collapsed;
                    BtnBack.Content = "Cancel";
                    BtnBack.Foreground = Brushes.Red;
                    BtnBack.BorderBrush = Brushes.Red;
                } else if (td.Idata[(int)T27IDATA.TabIndx] == 2)
                    BtnNext.Content = "Guided Mode";
            }

            // Rebuilds the per-sieve totals from Fdata: position i reads from slot i + 4 (M1S0 +
            // i), and the pan mass goes into the slot after the last sieve.
            for (int i = 0; i < u.Svmm.Length; ++i) {
                TotMass[i] = u.GetSumSieves(td.Fdata, i + 4);
            }
            TotMass[u.Svmm.Length] = (decimal)td.Fdata[(int)T27FDATA.Mpan];

            // Forces the GridRes_Loaded call below to rebuild rows and labels for this test's
            // mask.
            this.GridLoaded = false;//Set up Grid with data in fcn
            // The Checked handlers are detached while the saved mode is applied, so RadBtnChanged
            // does not run and overwrite the saved default.
            RadioButtonCumulative.Checked -= RadioButtonCumulative_Checked;
            RadioButtonIndividual.Checked -= RadioButtonIndividual_Checked;
            if (td.Idata[(int)T27IDATA.isCumulative] == 0) {
                RadioButtonCumulative.IsChecked = false;
                RadioButtonIndividual.IsChecked = true;
            } else {
                RadioButtonIndividual.IsChecked = false;
                RadioButtonCumulative.IsChecked = true;
            }
            RadioButtonCumulative.Checked += RadioButtonCumulative_Checked;
            RadioButtonIndividual.Checked += RadioButtonIndividual_Checked;

            // Creates the sieve checkboxes only when they do not exist yet.
            GridCheckBoxes_Loaded(GridSieveCheckBoxes, new());


            //Page5
            this.GridRes_Loaded(GridRes, new());

            //Page2
            TbT11MI.Text = TbMassBeforeWash.Text = td.Fdata[(int)T27FDATA.MBW].ToString("0.0#");
            // Values show at least one and at most two decimals, e.g. 950 shows as 950.0 and
            // 950.125 as 950.13.
            TbT11MF.Text = TbMassAfterWash.Text = td.Fdata[(int)T27FDATA.MAW].ToString("0.0#");
            TbWv.Text = td.Fdata[(int)T27FDATA.WV].ToString("0.0#");

            //Page3
            TxtBxMT27f.Text = TextBoxMT27.Text = td.Fdata[(int)T27FDATA.MT27].ToString();

            //Page4
            CkBxWashed2.IsChecked = CkBxWashed.IsChecked = td.Idata[(int)T27IDATA.UsedT11] == 1;

            // ReCalcPr needs the rebuilt gridLbls and sieveIndexes, so it runs after
            // GridRes_Loaded; CalcAll then reads the results ReCalcPr left in Fdata.
            ReCalcPr();
            CalcAll();
            this.AddTextChange();
            SetT11Values();

            //Page1
            return td.Sdata[0];     //Returnin company Name to set Title Bar
        }

        /// <summary>
        /// Recalculates all values
        /// </summary>
        /// <returns>True if final calculation is within tolerance</returns>
        public bool CheckFinished() {
            return CalcAll();
        }

        /// <summary>
        /// Loads info to fill the page 1 data control fields
        /// Called from button back to refresh data
        /// </summary>
        private void LoadPage1Data() {
            this.TechTextBox.Text = td.Sdata[1];
            this.CustomerInfoTextBox.Text = td.customer.Sdata[0];
            this.CompanyInfoTextBox.Text = td.Sdata[0];
            this.MixtypeTextBox.Text = td.Sdata[7];
            this.ProjIdTextBox.Text = td.Sdata[2];
            this.LabNumTextBox.Text = td.Sdata[6];
            this.SourceTextBox.Text = td.Sdata[8];
            this.SampleSizeTextBox.Text = td.Sdata[4];
            this.SampleNumTextBox.Text = td.Sdata[9];
            this.SampledByTextBox.Text = td.Sdata[10];
            this.SampleDatePicker.Text = td.DtData[1].ToShortDateString();
            this.SampleDatePicker.SelectedDate = td.DtData[1];
        }

        /// <summary>
        /// Reads the page 1 fields into the test data
        /// </summary>
        /// <returns>bool true if changed</returns>
        private bool GetPage1Data() {
            // These fields are written without tracking; only customer, sample number and project
            // id below set changed.
            td.Sdata[0] = this.CompanyInfoTextBox.Text;
            td.Sdata[7] = this.MixtypeTextBox.Text;
            td.Sdata[6] = this.LabNumTextBox.Text;
            td.Sdata[8] = this.SourceTextBox.Text;
            td.Sdata[4] = this.SampleSizeTextBox.Text;
            td.Sdata[10] = this.SampledByTextBox.Text;
            // If parsing fails, TryParse stores DateTime.MinValue; the picker is then set from the
            // stored value so it shows what will be saved.
            DateTime.TryParse(SampleDatePicker.Text, out td.DtData[1]);

            SampleDatePicker.Text = td.DtData[1].ToShortDateString();
            SampleDatePicker.SelectedDate = td.DtData[1];
            td.Sdata[1] = this.TechTextBox.Text;

            // The null test comes first because Equals is called on the stored value. A new
            // customer is also saved as the default for the next test.
            if (td.customer.Sdata[0] == null || !td.customer.Sdata[0].Equals(this.CustomerInfoTextBox.Text)) {
                changed = true;
                td.customer.Sdata[0] = this.CustomerInfoTextBox.Text;
                Properties.Settings1.Default.PrevCustomer = this.CustomerInfoTextBox.Text;
                Properties.Settings1.Default.Save();
            }
            if (!td.Sdata[9].Equals(this.SampleNumTextBox.Text)) {
                changed = true;
                td.Sdata[9] = this.SampleNumTextBox.Text;
            }
            if (!td.Sdata[2].Equals(this.ProjIdTextBox.Text)) {
                changed = true;
                td.Sdata[2] = this.ProjIdTextBox.Text;
            }
            return changed;
        }

        /// <summary>
        /// Saves Data
        /// </summary>
        public void SaveData() {
            Utils u = new();
            // An empty sample number becomes "1" in both the data and the box before saving.
            if (td.Sdata[9].Length == 0) {
                td.Sdata[9] = this.SampleNumTextBox.Text = "1";
            }
            // Stores the current mask in the test so reopening it restores the same sieves.
            td.Idata[(int)T27IDATA.SieveCheckBoxes] = (int)SieveCheckBoxes;
            // GetPage1Data runs as the argument, so page-one fields are read into td before
            // SaveTestData receives it, together with the changed result.
            u.SaveTestData(ref td, GetPage1Data());
            changed = false;
            this.ProjIdTextBox.Text = td.Sdata[2].ToString();
        }

        /// <summary>
        /// Removes Text Chang event handlers from specified TextBox t
        /// </summary>
        /// <param name="t">Textbox</param>
        private void RemoveTextChange(TextBox t) {
            if (t != null) {
                t.TextChanged -= TextBox_TextChanged;
            }
        }

        /// <summary>
        /// Add Text Chang event handlers from specified TextBox t
        /// </summary>
        /// <param name="t">Textbox</param>
        private void AddTextChange(TextBox t) {
            if (t != null) {
                t.TextChanged += TextBox_TextChanged;
            }
        }

        /// <summary>
        /// Removes Text Change Event Handlers From all Textboxs
        /// </summary>
        private void RemoveTextChange() {
            // Each -= takes off one attached copy of the delegate, so repeating it three times
            // clears the handler even when it was attached more than once; boxes that do not exist
            // yet are skipped by the helper's null test.
            for (int i = 0; i < 3; i++) {
                TextBoxMT27.TextChanged -= TextBox_TextChanged;
                RemoveTextChange(TxtBxMT27f);
                RemoveTextChange(TextBoxSieveMass);
                RemoveTextChange(TbT11MI);
                RemoveTextChange(TbT11MF);
                RemoveTextChange(TbMassBeforeWash);
                RemoveTextChange(TbMassAfterWash);
            }
        }

        /// <summary>
        /// Add Text Change Event Handlers From all Textboxs
        /// </summary>
        private void AddTextChange() {
            // Attaches one copy per box; every call must pair with a RemoveTextChange, or a box
            // would run TextBox_TextChanged twice per edit.
            TextBoxMT27.TextChanged += TextBox_TextChanged;
            AddTextChange(TxtBxMT27f);
            AddTextChange(TextBoxSieveMass);
            AddTextChange(TbT11MI);
            AddTextChange(TbT11MF);
            AddTextChange(TbMassBeforeWash);
            AddTextChange(TbMassAfterWash);
        }

        /// <summary>
        /// Checks the sieved total mass against the initial mass and shows warnings
        /// </summary>
        /// <returns></returns>
        private bool MassVerificationWarning() {
            // Clears both messages and makes the first red again, since CalcAll may have left them
            // black with result text.
            Warn1.Content = Warn2.Content = "";
            Warn1.Foreground = Brushes.Red;
            string s = "";
            // With no initial mass typed the check passes; once one is typed, a value of 0 or less
            // fails at once.
            if (TextBoxMT27.Text.Length > 0) {
                if (td.Fdata[(int)T27FDATA.MT27] <= 0) {
                    Warn1.Content = "Initial Mass Mi cannot be less than or equal to 0!";
                    return false;
                }
                double cp;
                // Compares with the pan reading in cumulative mode and with the sum of retained
                // masses in individual mode.
                if (RadioButtonCumulative.IsChecked == true) cp = td.Fdata[(int)T27FDATA.Mpan];
                else cp = td.Fdata[(int)T27FDATA.TotMassRet];
                // Worked example: initial 500 g and sieved total 501.2 g give (501.2 − 500) / 500
                // × 100 = 0.24 %, which passes; 502 g gives 0.4 % and fails. A sieved total of 0
                // or less fails with no message.
                if (cp > 0) {
                    double ip = td.Fdata[(int)T27FDATA.MT27];  //mass initial
                    cp -= ip;                       //Cp = change in Pan
                    cp /= ip;                       //Cp = Cp/Initial Wt
                    cp *= 100;
                    cp = Math.Round(cp, 2, MidpointRounding.AwayFromZero);
                    TxtBxCSf.Text = TxtBxCSf.Text = cp.ToString();
                    if (Math.Abs(cp) > .3) {
                        Warn1.Content = "Warning: Sieved Total Mass exceeds 0.3% of the initial mass.";
                        // s stays empty, so the second message appears whenever the first one
                        // does.
                        if (s.Length < 10) {
                            Warn2.Content = "This Sample Cannot be Used!";
                        }
                        return false;
                    }
                } else return false;
            }
            return true;
        }

        /// <summary>
        /// Calculates Everything needed from the data
        /// </summary>
        /// <returns>True if final calculation is within tolerance</returns>
        public bool CalcAll() {
            // Runs the mass check first; only a passing check shows the PDF button and puts the
            // result lines into the warning labels.
            if (td.Fdata == null) return false;
            bool b = MassVerificationWarning();
            if (b == true) { //Mass is within bonds, calculate al
                BtnCreatePdf.Visibility = Visibility.Visible;

                // A fineness modulus of exactly 0 counts as not computed and hides the line.
                if (td.Fdata[(int)T27FDATA.FinenessModulus] != 0) {
                    Warn1.Foreground = Brushes.Black;
                    Warn1.Visibility = Visibility.Visible;
                    Warn1.Content = ("Fineness Modulus = " + Math.Round(td.Fdata[(int)T27FDATA.FinenessModulus], 2, MidpointRounding.AwayFromZero).ToString());
                } else {
                    Warn1.Content = "Fineness Modulus Not Available";
                    Warn1.Visibility = Visibility.Collapsed;
                }
                // With Constant at 0 the second label keeps what MassVerificationWarning left,
                // which is empty after a pass.
                if (td.Fdata[(int)T27FDATA.Constant] != 0) {
                    Warn2.Foreground = Brushes.Black;
                    Warn2.Visibility = Visibility.Visible;
                    Warn2.Content = ("Constant = " + td.Fdata[(int)T27FDATA.Constant].ToString());
                }
            } else BtnCreatePdf.Visibility = Visibility.Collapsed;

            return b;
        }

        /// <summary>
        /// Method to check textbox text and change value
        /// </summary>
        /// <param name="t">specified Text Box</param>
        /// <param name="v">float value</param>
        private static void StTxt(TextBox t, float v) {
            // Writes only when the parsed number differs. Typing "12." parses to 12, so with v =
            // 12 the text stays and the user can go on typing decimals; unparsable text parses to
            // 0 and is replaced unless v is 0.
            float w;
            float.TryParse(t.Text, out w);
            if (w != v)
                t.Text = v.ToString();
        }

        /// <summary>
        /// Sets weights from form 
        /// </summary>
        /// <param name="Mass">mass value</param>
        /// <param name="tag">tag of the field the mass belongs to</param>
        private void GetWeight(float Mass, string tag) {
            if (td.Fdata == null) return;
            // Tags are trimmed and upper-cased, so tags such as TbMassBeforeWash match the
            // upper-case cases here.
            tag = tag.Trim().ToUpper();
            // Detached so the StTxt writes to twin boxes do not come back through
            // TextBox_TextChanged into this method.
            this.RemoveTextChange();

            switch (tag) {
                // Each mass has boxes on two pages, and setting one copies the value to the other.
                // The mass after washing is also the initial mass for sieving, so both after-wash
                // cases copy into MT27 and its boxes.
                case "MT27":
                    td.Fdata[(int)T27FDATA.MT27] = Mass;
                    StTxt(TextBoxMT27, Mass);
                    StTxt(TxtBxMT27f, Mass);
                    ReCalcPr();
                    break;
                // Every sieve mass entry saves the whole test.
                case "SV":
                    SetSieveMass(Mass);
                    this.SaveData();
                    break;
                case "MT27F":
                    td.Fdata[(int)T27FDATA.MT27] = Mass;
                    StTxt(TextBoxMT27, Mass);
                    StTxt(TxtBxMT27f, Mass);
                    break;
                case "TBMASSBEFOREWASH":
                    td.Fdata[(int)T27FDATA.MBW] = Mass;
                    StTxt(TbT11MI, Mass);
                    break;
                case "TBMASSAFTERWASH":
                    td.Fdata[(int)T27FDATA.MAW] = Mass;
                    td.Fdata[(int)T27FDATA.MT27] = Mass;
                    StTxt(TextBoxMT27, Mass);
                    StTxt(TxtBxMT27f, Mass);
                    StTxt(TbT11MF, Mass);
                    break;
                case "TBT11MI":
                    td.Fdata[(int)T27FDATA.MBW] = Mass;
                    StTxt(TbMassBeforeWash, Mass);
                    break;
                case "TBT11MF":
                    td.Fdata[(int)T27FDATA.MAW] = Mass;
                    td.Fdata[(int)T27FDATA.MT27] = Mass;
                    StTxt(TextBoxMT27, Mass);
                    StTxt(TxtBxMT27f, Mass);
                    StTxt(TbMassAfterWash, Mass);
                    break;
            }
            // Runs for every tag, including ones that match no case and change no data.
            ReCalcPr();
            SetT11Values();

            AddTextChange();
        }


        /// <summary>
        /// Shows the wash result only when washing is on and both masses are positive. Example:
        /// 1000 g before and 950 g after give 50 g washed out and 50 / 1000 × 100 = 5.0 %. With
        /// washing on but a mass missing, the labels stay as they were; with washing off, the boxes
        /// show NA.
        /// </summary>
        private void SetT11Values() {
            float MBW = td.Fdata[(int)T27FDATA.MBW];
            float MAW = td.Fdata[(int)T27FDATA.MAW];
            float Mv;

            if (CkBxWashed2.IsChecked == true) {
                if (MBW > 0 && MAW > 0) {
                    Mv = MBW - MAW;
                    TbWv.Text = Math.Round(Mv, 2, MidpointRounding.AwayFromZero).ToString();
                    td.Fdata[(int)T27FDATA.WV] = Mv;
                    Mv = (Mv / td.Fdata[(int)T27FDATA.MBW]) * 100;
                    string S = Math.Round(Mv, 1, MidpointRounding.AwayFromZero).ToString("0.0");
                    LbMWO.Content = "Mass Washed Out " + S + "%";
                    LbT11Pass.Content = "Mass Passing 75 µm (#200) sieve: " + TbWv.Text + " grams ("
                            + S + "%)";
                    return;
                }
            } else {
                LbMWO.Content = "";
                TbWv.Text = TbMassBeforeWash.Text = TbMassAfterWash.Text = "NA";
            }

            return;
        }


        /// <summary>
        /// Recalculates Percentages
        /// </summary>
        private void ReCalcPr() {
            // Needs gridLbls and sieveIndexes from GridRes_Loaded; row i shows percent retained at
            // i*3+1 and percent passing at i*3+2.
            if (td.Fdata == null) return;
            float perRetTot = 0;
            Utils u = new();
            decimal e100 = 100;

            // With no initial mass there is no percentage to take, so all percents reset to 0 and
            // every row, the pan included, shows zero.
            if (td.Fdata[(int)T27FDATA.MT27] == 0) { //Division By 0??    
                this.PerRet = new decimal[30];
                for (int i = 0; i < sieveIndexes.Count; i++) {
                    this.gridLbls[i * 3 + 1].Content = u.Rf(0, 1);
                    this.gridLbls[i * 3 + 2].Content = u.Rf(0, 1);
                }
            } else {
                // Covers the sieve rows only; the last sieveIndexes entry is the pan, handled
                // after the loop. j turns an Fdata slot into a sieve position, e.g. M1S2 = 6 gives
                // 2.
                for (int i = 0; i < sieveIndexes.Count - 1; ++i) {
                    int j = sieveIndexes[i] - 4;
                    this.PerRet[j] = u.CalPerRetT27(this.TotMass[j], td);
                    this.gridLbls[i * 3 + 1].Content = u.Rf(this.PerRet[j], 1);
                    // e100 is the passing figure this sieve subtracts from. Cumulative mode resets
                    // it to 100, so 12 % retained gives 88 % passing; individual mode carries it
                    // down, so 10 % then 20 % retained give 90 % and then 70 % passing.
                    this.PerPass[j] = e100 - this.PerRet[j];
                    this.RepPerPass[j] = this.PerPass[j] + (decimal)td.Fdata[(int)T27FDATA.C0 + j];

                    // perRetTot is TotMass slot 27 in cumulative mode and the running sum of sieve
                    // masses in individual mode; it feeds MassPass75 below.
                    if (RadioButtonCumulative.IsChecked == true) {
                        e100 = 100;
                        perRetTot = (float)this.TotMass[27];
                    } else {
                        e100 = PerPass[j];
                        if (j <= 27) perRetTot += (float)this.TotMass[j];
                    }

                    this.gridLbls[i * 3 + 2].Content = u.Rf(this.PerPass[j], 1);
                }
                // The pan uses the final slot and whatever e100 the loop left: 100 in cumulative
                // mode, the last sieve's passing in individual mode. Its labels are the last two
                // of the pan row, just before the three total-row labels.
                this.PerRet[this.PerRet.Length - 1] = u.CalPerRetT27(this.TotMass[PerRet.Length - 1], td);
                this.PerPass[this.PerRet.Length - 1] = e100 - this.PerRet[this.PerRet.Length - 1];
                this.RepPerPass[this.PerRet.Length - 1] = this.PerPass[this.PerRet.Length - 1] + (decimal)td.Fdata[(int)T27FDATA.Cpan];
                gridLbls[sieveIndexes.Count * 3 - 2].Content = u.Rf(this.PerRet[this.PerRet.Length - 1], 1);
                gridLbls[sieveIndexes.Count * 3 - 1].Content = u.Rf(this.PerPass[this.PerRet.Length - 1], 1);
            }

            // tw is the sieved total: the pan reading in cumulative mode, the retained sum in
            // individual mode.
            float tw = (RadioButtonCumulative.IsChecked == true) ? td.Fdata[(int)T27FDATA.Mpan] : td.Fdata[(int)T27FDATA.TotMassRet];
            td.Fdata[(int)T27FDATA.MassPass75] = tw - perRetTot + td.Fdata[(int)T27FDATA.MinMat]
                                                    + td.Fdata[(int)T27FDATA.MT27] - td.Fdata[(int)T27FDATA.MAW];
            // Example: MAW 500 g and tw 498 g give 100 × 2 / 498 ≈ 0.40.
            td.Fdata[(int)T27FDATA.SieveLoss] = 100 * (td.Fdata[(int)T27FDATA.MAW] - tw) / tw;
            // The divisor is tw plus the washed-out mass, e.g. tw 498, MBW 1000 and MAW 500 give
            // 100 / 998.
            td.Fdata[(int)T27FDATA.Constant] = 100 / (tw + td.Fdata[(int)T27FDATA.MBW] - td.Fdata[(int)T27FDATA.MAW]);
            SetPerRetTotal();
        }


        /// <summary>
        /// called to Set Percent Retained Totals
        /// </summary>
        private void SetPerRetTotal() {
            //Calculate Percent Reatained Total
            Utils u = new();

            // gridLbls.Count − 2 is the total row's percent-retained label. The fineness modulus
            // goes into Fdata, where CalcAll reads it.
            gridLbls[gridLbls.Count - 2].Content = u.Gs(PerRet, SieveCheckBoxes, 1);
            decimal fm = u.FinenessModulus(td, SieveCheckBoxes, RadioButtonCumulative.IsChecked == true, sieveIndexes);
            td.Fdata[(int)T27FDATA.FinenessModulus] = (float)fm;

        }

        /// <summary>
        /// Sets Mass into Fdata and sets percentage calculation on Grid
        /// pan float value with value in sieve box
        /// </summary>
        private void SetSieveMass(float Mass) {
            // Updates one row and the running total without rebuilding the grid: exMass is the
            // row's value before the write, Ex the value after, and TotMassRet moves by their
            // difference. Example: a row at 120 g rewritten to 130 g adds 10 g to the total.
            decimal PanWeightDec = (decimal)Mass;
            int k;
            decimal exMass, Ex;

            // The last combo item is the pan: it has one slot, so the series combo is hidden, and
            // its totals use the final TotMass slot.
            if (ComboSieveSizes.SelectedIndex == (ComboSieveSizes.Items.Count - 1)) { //Pan
                this.LblExSieve.Visibility = this.ComboExtraSieve.Visibility = Visibility.Hidden;
                int i = (int)T27FDATA.Mpan;
                exMass = (decimal)td.Fdata[(int)T27FDATA.Mpan];
                td.Fdata[i] = Mass;//Pan
                Ex = PanWeightDec;
                //we know this pan is who we selected in the combobox
                k = this.TotMass.Length - 1;

            } else {

                Utils u = new();

                int SeiveIndx = sieveIndexes[ComboSieveSizes.SelectedIndex];     //Get index of selected sieve
                k = SeiveIndx - (int)T27FDATA.M1S0;    //Index of pass retained percents
                this.LblExSieve.Visibility = this.ComboExtraSieve.Visibility = Visibility.Visible;
                //We know our Mess we also know if we have repeat masses, if we do know which and compute one value
                int j = SeiveIndx + (ComboExtraSieve.SelectedIndex * 29);
                // The row value is read through GetSumSieves before and after the write, so the
                // total can move by the difference.
                exMass = u.GetSumSieves(this.td.Fdata, SeiveIndx);
                td.Fdata[j] = Mass;
                Ex = u.GetSumSieves(this.td.Fdata, SeiveIndx);
            }

            //At same time set masses into form and change percentages on form
            StTxt(TextBoxSieveMass, Mass);

            TotMass[k] = Ex;
            td.Fdata[(int)T27FDATA.TotMassRet] -= (float)exMass;
            td.Fdata[(int)T27FDATA.TotMassRet] += (float)Ex;

            // Items.Count equals sieveIndexes.Count, so Items.Count * 3 is the first total-row
            // label, the total retained mass.
            gridLbls[this.ComboSieveSizes.Items.Count * 3].Content =
                                Math.Round(td.Fdata[(int)T27FDATA.TotMassRet], 1, MidpointRounding.AwayFromZero).ToString();

            // Takes mass divided by initial mass × 100 directly, e.g. 50 g of 500 g gives 10.0;
            // GetWeight runs ReCalcPr afterwards for the passing column.
            if (td.Fdata[(int)T27FDATA.MT27] == 0) {
                PerRet[k] = 0;
            } else {
                PerRet[k] = this.TotMass[k] / (decimal)td.Fdata[(int)T27FDATA.MT27] * 100;
            }

            gridLbls[this.ComboSieveSizes.SelectedIndex * 3].Content =
                        Math.Round(this.TotMass[k], 1, MidpointRounding.AwayFromZero).ToString();

            gridLbls[this.ComboSieveSizes.SelectedIndex * 3 + 1].Content =
                        Math.Round(this.PerRet[k], 1, MidpointRounding.AwayFromZero).ToString();

            SetPerRetTotal();
        }


        /// <summary>
        /// Activated when the user changes the selected sieve on page 3 and or 
        /// changes pass to pass to pass value
        /// sets the values on the form
        /// </summary>
        private void GetSieveMass() {
            // Shows the stored mass for the selected row and series, with 0 shown as an empty box.
            // Only this box's handler is detached, so filling it does not write the value back at
            // once.
            if (td.Fdata != null && this.ComboSieveSizes.SelectedIndex > -1) {
                this.TextBoxSieveMass.TextChanged -= TextBox_TextChanged;

                float fl;
                int SeiveIndx = this.sieveIndexes[this.ComboSieveSizes.SelectedIndex];
                int j = 0;
                if (this.ComboSieveSizes.SelectedIndex == this.ComboSieveSizes.Items.Count - 1) {
                    this.LblExSieve.Visibility = this.ComboExtraSieve.Visibility = Visibility.Hidden;
                } else {
                    this.LblExSieve.Visibility = this.ComboExtraSieve.Visibility = Visibility.Visible;
                    // Same series offset as SetSieveMass: 29 slots per series; the pan row always
                    // reads its single slot.
                    j = this.ComboExtraSieve.SelectedIndex * 29;
                }

                fl = td.Fdata[SeiveIndx + j];
                if (fl == 0) TextBoxSieveMass.Text = "";
                else TextBoxSieveMass.Text = fl.ToString();

                this.TextBoxSieveMass.TextChanged += TextBox_TextChanged;
            }
        }

        /// <summary>
        /// Utility to add labels and set parameters on the Result Grid
        /// </summary>
        /// <param name="s">string label</param>
        /// <param name="row">position of label</param>
        /// <param name="column">position of label</param>
        /// <param name="w">width of label</param>
        /// <param name="visibility">visibility of the label</param>
        private void GetLabel(string s, int row, int column, double[] w, Visibility visibility, string name) {
            // Only labels in columns 1 to 3 go into gridLbls, so its order follows the calls in
            // GridRes_Loaded; a column-0 label is kept only when it has a name, which is how the
            // total-row caption becomes labTotalSeiveWeight.
            Label myLabel = new() {
                Content = s,
                FontSize = 13.5,
                Padding = new System.Windows.Thickness(0),
                HorizontalAlignment = HorizontalAlignment.Center,
                BorderThickness = new Thickness(1),
                BorderBrush = Brushes.Black,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                Width = w[column],
                Visibility = visibility
            };

            if (column != 0) {
                gridLbls.Add(myLabel); // Needed for calculations
            } else if (name.Length > 0) {
                this.labTotalSeiveWeight = myLabel;
            }

            Grid.SetRow(myLabel, row);
            Grid.SetColumn(myLabel, column);

            this.GridRes.Children.Add(myLabel);
        }

        /// <summary>
        /// Sets focus to specified page Text Box
        /// </summary>
        /// <param name="s"></param>
        private void SetFocus(string s) {
            // Enter moves focus by the tag of the field just left; the cases form the field order
            // of the pages, and an unknown tag leaves focus where it is.
            switch (s) {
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
                case "SDP":
                    ProjIdTextBox.Focus();
                    break;
                case "TK":
                    CustomerInfoTextBox.Focus();
                    break;
                case "MT27":
                    TbT11MI.Focus();
                    break;
                case "TbMassBeforeWash":
                    TbMassAfterWash.Focus();
                    break;
                case "TbMassAfterWash":
                    TxtBxMT27f.Focus();
                    break;
                case "MT27F":
                    ComboSieveSizes.Focus();
                    break;
                case "CMBS":
                    ComboExtraSieve.Focus();
                    break;
                case "CMBES":
                    TextBoxSieveMass.Focus();
                    break;
                case "SV":
                    SampleNumTextBox2.Focus();
                    break;
                case "SN2":
                    TbMassBeforeWash.Focus();
                    break;
                case "TbT11MI":
                    TbT11MF.Focus();
                    break;
                case "TbT11MF":
                    TbT11MI.Focus();
                    break;
            }
        }

        /// TextBox_TextChanged Methods

        /// <summary>
        /// Fires after a correct date has been inserted, sets Fcous to next box 
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void SampleDatePicker_CalendarClosed(object? sender, RoutedEventArgs? e) {
            SetFocus("DP");
        }

        /// <summary>
        /// Allows moving around form textboxes with the Enter key
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void TextBoxMass_PreviewKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Enter) {
                // Tag.ToString() is called with no null test, so each box using this handler needs
                // a Tag.
                string? tag = ((TextBox)sender).Tag.ToString();
                if (tag is not null) SetFocus(tag);
            }
        }

        private void TextBoxFloat_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            // Rejects any typed text that holds a character other than a digit, a point or a
            // minus.
            Regex regex = new("[^0-9.-]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Blocks the Enter key once the textbox has reached its line limit
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void CoInfoTextBox_PreviewKeyDown(object sender, KeyEventArgs e) {
            var t = (TextBox)sender;
            if (((t.LineCount >= t.MaxLines)) && e.Key == Key.Enter) e.Handled = true;
        }

        /// <summary>
        /// Changes selected index. Can cause calculation of all in certain cases
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void TabControlT27Test_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // The handler can run while the XAML is still loading, before BtnBack exists, so it
            // returns then.
            if (BtnBack == null) return;
            if (TabControlT27Test.SelectedIndex == 0) {
                BtnBack.Content = "Cancel";
                BtnBack.Foreground = BtnBack.BorderBrush = Brushes.Red;
            } else if (TabControlT27Test.SelectedIndex == TabControlT27Test.Items.Count) {
                BtnBack.Content = "Back";
                BtnBack.Foreground = BtnBack.BorderBrush = I2Blue;
            } else {
                BtnBack.Content = "Back";
                BtnBack.Foreground = BtnBack.BorderBrush = I2Blue;
            }
            // Stores the page so FillData reopens it; progress maps the first page to 0 and the
            // last to 100, e.g. index 3 of 7 tabs gives 3 / 6 × 100 = 50.
            td.Idata[(int)T27IDATA.TabIndx] = TabControlT27Test.SelectedIndex;
            LabelPage.Content = "Page " + (TabControlT27Test.SelectedIndex + 1).ToString() + " of " + TabControlT27Test.Items.Count.ToString() + " For Project T27 " + td.Sdata[2] ;
            CirProgBar.Value = (int)(((float)TabControlT27Test.SelectedIndex / (float)(TabControlT27Test.Items.Count - 1) * 100d));
        }

        /// <summary>
        /// Jumps to the last tab and changes data where needed
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void ButtonSkipToEnd_Click(object sender, RoutedEventArgs e) {
            // Saves before the jump so page-one fields are read in; CalcAll then refreshes the
            // results on the last page.
            this.SaveData();
            BtnNext.Content = "FINISHED";
            this.BtnZeroScaleFinal.Visibility = Visibility.Visible;
            ButtonSkipToEnd.Visibility = Visibility.Collapsed;
            TabControlT27Test.SelectedIndex = TabControlT27Test.Items.Count - 1;
            this.CalcAll();
        }

        /// <summary>
        /// Calls the MainWindow Method to Zero the connected balance
        /// disables and enables calling form
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private async void BtnZeroScale_Click(object sender, RoutedEventArgs e) {
            // The whole control is disabled while the scale call runs, so no other edit or read
            // can start meanwhile.
            IsEnabled = false;
            await mw.ZeroScale();
            IsEnabled = true;
        }

        /// <summary>
        /// Button Click fills in specified weight
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private async void BtnReadScale_Click(object sender, RoutedEventArgs? e) {
            this.IsEnabled = false;
            Button button = (Button)sender;
            float Mass = await mw.ReadScaleValue();
            // float.MinValue from ReadScaleValue means no reading, and nothing is written.
            if (button.Tag is not null && Mass != float.MinValue) {
                string? tag = button.Tag.ToString();
                if (tag is not null) {
                    GetWeight(Mass, tag);
                    this.CalcAll();
                }
            }
            this.IsEnabled = true;
        }

        /// <summary>
        /// Textbox text Changed Event Handler, allows correct data entry to form fields
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e) {
            TextBox textBox = (TextBox)sender;
            // Only boxes with a string Tag take part, and the tag picks the Fdata slot in
            // GetWeight. Text that does not parse, such as empty text or a lone "-", is stored as
            // 0.
            if (textBox.Tag is not string) return;
            var s = (string)textBox.Tag;
            float fl;
            float.TryParse(textBox.Text, out fl);
            GetWeight(fl, s);
            this.CalcAll();
        }

        /// <summary>
        /// Button extra sieve combobox index changed Event Handler, causes mass display to update on form
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void ComboExtraSieve_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            GetSieveMass();
        }

        /// <summary>
        /// Button select sieve combobox index changed Event Handler, causes extra sieve index to change to 0
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void ComboSieveSizes_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Resets the series choice before reading, so a newly picked sieve shows its M1 value
            // first.
            ComboExtraSieve.SelectedIndex = 0;
            GetSieveMass();
        }

        /// <summary>
        /// Back button clicked, Functionality varies by tab
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void BtnBack_Click(object sender, RoutedEventArgs e) {
            Utils u = new();
            BtnNext.Content = "Next";
            this.BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
            ButtonSkipToEnd.Visibility = Visibility.Visible;
            // Buttons are reset to their mid-form state first, then changed per page below.
            int i = TabControlT27Test.SelectedIndex;

            switch (i) {
                case 0:
                    // Cancel on page one drops the test only when DeleteFile on Sdata[11] returns
                    // true.
                    if (u.DeleteFile(td.Sdata[11]))
                        mw.EndRemoveTest(this);
                    ButtonSkipToEnd.Visibility = Visibility.Hidden;
                    break;
                case 1:
                    // Page one is refilled from td, so it shows what was read into td when it was
                    // left.
                    LoadPage1Data();
                    ButtonSkipToEnd.Visibility = Visibility.Collapsed;
                    TabControlT27Test.SelectedIndex = 0;
                    break;
                case 2:
                    BtnNext.Content = "Guided Mode";
                    TabControlT27Test.SelectedIndex = 1;
                    break;
                case 4://Page 3
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    TabControlT27Test.SelectedIndex = TabControlT27Test.SelectedIndex - 1;
                    break;
                case 6://Page 5
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    TabControlT27Test.SelectedIndex = TabControlT27Test.SelectedIndex - 1;
                    break;
                case 5:
                    TabControlT27Test.SelectedIndex = TabControlT27Test.SelectedIndex - 1;
                    this.BtnZeroScaleFinal.Visibility = Visibility.Visible;
                    break;
                default:
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    TabControlT27Test.SelectedIndex = TabControlT27Test.SelectedIndex - 1;
                    break;
            }
        }

        /// <summary>
        /// Next button pressed
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void BtnNext_Click(object sender, RoutedEventArgs e) {
            BtnNext.Content = "Next";
            int i = TabControlT27Test.SelectedIndex;
            this.BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
            // The last two pages are mapped to 3000 and 3001 so their own cases catch them
            // whatever the page count; with 7 tabs, index 5 becomes 3000 and 6 becomes 3001. These
            // checks run before the switch, so they win over the numbered cases.
            if (i == TabControlT27Test.Items.Count - 2) i = 3000;
            else if (i == TabControlT27Test.Items.Count - 1) i = 3001;
            switch (i) {
                case 0:
                    // Page one reads its fields into td and returns before the SaveData at the
                    // end.
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    TabControlT27Test.SelectedIndex = 1;
                    GetPage1Data();
                    BtnNext.Content = "Guided Mode";
                    return;
                case 2:
                    TabControlT27Test.SelectedIndex = TabControlT27Test.SelectedIndex + 1;
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    break;
                case 3://Page 4
                    TabControlT27Test.SelectedIndex = TabControlT27Test.SelectedIndex + 1;
                    this.BtnZeroScaleFinal.Visibility = Visibility.Visible;
                    break;
                case 4:
                    TabControlT27Test.SelectedIndex = TabControlT27Test.SelectedIndex + 1;
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    break;
                default:
                    TabControlT27Test.SelectedIndex = TabControlT27Test.SelectedIndex + 1;
                    this.BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    break;
                case 3000:
                    // Entering the last page calculates the results and changes Next to FINISHED.
                    TabControlT27Test.SelectedIndex = TabControlT27Test.SelectedIndex + 1;
                    CalcAll();
                    this.BtnZeroScaleFinal.Visibility = Visibility.Visible;
                    ButtonSkipToEnd.Visibility = Visibility.Collapsed;
                    BtnNext.Content = "FINISHED";
                    break;
                case 3001:
                    // FINISHED calculates, saves and hands the control back to MainWindow,
                    // returning before the save below.
                    CalcAll();
                    this.SaveData();
                    mw.EndRemoveTest(this);
                    return;
            }
            // Every other page move saves the test.
            this.SaveData();
        }


        /// <summary>
        /// Called when the Create PDF Button is Clicked
        /// starts the test on the mainWindow
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void BtnCreatePdf_Click(object sender, RoutedEventArgs e) {
            // Calculates and saves first, so the call works on the current stored test with its
            // Sdata[11] and project id.
            this.CalcAll();
            this.SaveData();
            mw.CheckAll(this, 6, td.Sdata[11], td.Sdata[2]);
        }

        /// <summary>
        /// Limits number of text lines events for the two large text boxes headings
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void LimitNumLInes_TextChanged(object sender, TextChangedEventArgs e) {
            TextBox textBox = (TextBox)sender;
            if (textBox.LineCount > textBox.MaxLines) {
                // Undo is queued at Input priority rather than run inside TextChanged, so it takes
                // back the change that pushed the box past MaxLines once that change has finished.
                Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => textBox.Undo()));
            }
        }

        /// <summary>
        /// Pans height changed events Not Used 
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void Height_TextChanged(object sender, TextChangedEventArgs e) {
            float fl;
            TextBox textBox = (TextBox)sender;
            // Unparsable text is stored as 0; tags other than H1 and H2 change nothing.
            float.TryParse(textBox.Text, out fl);
            var s = textBox.Tag.ToString();
            switch (s) {
                case "H1":
                    td.Fdata[17] = fl;
                    break;
                case "H2":
                    td.Fdata[18] = fl;
                    break;
            }
        }

        /// <summary>
        /// Textbox for Sample Num lost focus or changed text
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void SamNumTxBx2_TextChanged(object sender, TextChangedEventArgs e) {
            TextBox textBox = (TextBox)sender;
            if (textBox == null) return;
            string? s = textBox.Tag.ToString();
            if (s == null) return;
            // Both boxes share this handler; detaching it from both keeps the copy into the twin
            // box from firing back here.
            SampleNumTextBox2.TextChanged -= SamNumTxBx2_TextChanged;
            SampleNumTextBox.TextChanged -= SamNumTxBx2_TextChanged;
            var newN = textBox.Text;
            // changed is set only when the number differs, but the new number is stored either
            // way.
            if (!td.Sdata[9].Equals(textBox.Text))
                changed = true;
            if (s.Equals("SN"))
                SampleNumTextBox2.Text = newN;
            else
                SampleNumTextBox.Text = newN;
            td.Sdata[9] = newN;
            SampleNumTextBox2.TextChanged += SamNumTxBx2_TextChanged;
            SampleNumTextBox.TextChanged += SamNumTxBx2_TextChanged;
        }

        /// <summary>
        /// Radiobutton Cumulative checked or Individual checked common method changes the
        /// page 0 info data
        /// radbtn   true=cumulative false is individual
        /// </summary>
        /// <param name="radbtn">true is cumulative, false is individual</param>
        private void RadBtnChanged(bool radbtn) {
            // Handlers are off while both radio buttons are set here, so setting one does not call
            // this method again.
            this.RadioButtonCumulative.Checked -= RadioButtonCumulative_Checked;
            this.RadioButtonIndividual.Checked -= RadioButtonIndividual_Checked;

            // The mode is saved as the default for new tests even when no test data exists.
            Properties.Settings1.Default.IsCumulative = radbtn;
            Properties.Settings1.Default.Save();
            if (td.Idata != null) {

                this.RadioButtonCumulative.IsChecked = radbtn;
                this.RadioButtonIndividual.IsChecked = !radbtn;

                td.Idata[(int)T27IDATA.isCumulative] = radbtn ? 1 : 0;

                // The next GridRes_Loaded call rebuilds the grid for this mode; ReCalcPr meanwhile
                // updates the current labels in place.
                GridLoaded = false;
                ReCalcPr();
                if (radbtn) {
                    // gridLbls.Count − 3 is the total-row mass label; it and the caption are
                    // hidden in cumulative mode and shown in individual mode.
                    this.gridLbls[this.gridLbls.Count - 3].Visibility = Visibility.Collapsed;
                    this.labTotalSeiveWeight.Visibility = Visibility.Collapsed;
                } else {
                    this.gridLbls[this.gridLbls.Count - 3].Visibility = Visibility.Visible;
                    this.labTotalSeiveWeight.Visibility = Visibility.Visible;
                }
            }
            this.RadioButtonCumulative.Checked += RadioButtonCumulative_Checked;
            this.RadioButtonIndividual.Checked += RadioButtonIndividual_Checked;
        }

        /// <summary>
        /// Called when Cumulative is checked
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEvent</param>
        private void RadioButtonCumulative_Checked(object sender, RoutedEventArgs e) {
            // A height of 0 hides the total row and Auto, in the Individual handler, shows it;
            // since GridRes_Loaded replaces GridRowTotal, this applies to the row the grid has at
            // the time.
            this.GridRowTotal.Height = new GridLength(0);
            RadBtnChanged(true);
        }

        /// <summary>
        /// Called when Individual is checked
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEvent</param>
        private void RadioButtonIndividual_Checked(object sender, RoutedEventArgs e) {
            this.GridRowTotal.Height = GridLength.Auto;
            RadBtnChanged(false);
        }

        /// <summary>
        /// Key pressed in the sample date picker
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void SampledByTextBox_PreviewKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Enter) {
                SetFocus("SDP");//Sample Date Picker
            }
        }

        /// <summary>
        /// Repeat Button Clicked Runs After Calcs Done and Data Saved
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void BtnRepeatTest_Click(object sender, RoutedEventArgs e) {
            // Calculates and saves the current test before a new one is made from it.
            this.CalcAll();
            this.SaveData();
            // The new test copies the header fields and the mode, sieve and wash settings; Fdata
            // is a new zeroed array of the same length, so no masses carry over.
            TestData t = new(11);
            t.customer.Sdata[0] = td.customer.Sdata[0];
            t.Sdata[6] = td.Sdata[6];
            t.Sdata[7] = td.Sdata[7];
            t.Sdata[2] = td.Sdata[2];
            t.Sdata[8] = td.Sdata[8];
            t.Sdata[9] = td.Sdata[9];
            t.Sdata[10] = td.Sdata[10];
            t.Sdata[4] = td.Sdata[4];
            t.DtData[1] = td.DtData[1];
            t.Idata[(int)T27IDATA.isCumulative] = td.Idata[(int)T27IDATA.isCumulative];
            t.Idata[(int)T27IDATA.SieveCheckBoxes] = td.Idata[(int)T27IDATA.SieveCheckBoxes];
            t.Idata[(int)T27IDATA.UsedT11] = td.Idata[(int)T27IDATA.UsedT11];
            t.Fdata = new float[td.Fdata.Length];
            mw.RepeatTest(this, t);
        }

        /// <summary>
        /// Both Sieve Combos preview keydown event handler looks for Enter key
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void ComboBoxSV_PreviewKeyDown(object sender, KeyEventArgs e) {
            ComboBox? c = sender as ComboBox;
            // Enter moves on by the combo's Tag and is marked handled so the key goes no further.
            if (c != null && e.Key == Key.Enter) {
                string? s = c.Tag.ToString();
                if (s != null)
                    this.SetFocus(s);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Called when one of the washed checkboxes is checked or unchecked
        /// causes the wash data fields to change
        /// </summary>
        /// <param name="ischecked"></param>
        private void CheckCheckBox(bool ischecked) {
            // All text and checkbox handlers are detached: writing the mass boxes would run
            // GetWeight, and setting IsChecked on both boxes would call back into this method.
            this.RemoveTextChange();
            this.CkBxWashed.Checked -= CkBxWashed_Checked;
            this.CkBxWashed.Unchecked -= CkBxWashed_Unchecked;
            this.CkBxWashed2.Checked -= CkBxWashed_Checked;
            this.CkBxWashed2.Unchecked -= CkBxWashed_Unchecked;

            if (ischecked) {
                // Washed: the before and after boxes become editable and show the stored masses
                // with one decimal, then the wash result is recomputed.
                td.Idata[(int)T27IDATA.UsedT11] = 1;

                this.TbWv.Foreground = this.TbMassBeforeWash.Foreground = this.TbMassAfterWash.Foreground = Brushes.Black;
                this.TbMassBeforeWash.IsReadOnly = this.TbMassAfterWash.IsReadOnly = false;
                this.TbMassBeforeWash.IsEnabled = this.TbMassAfterWash.IsEnabled = true;
                TbMassBeforeWash.Text = td.Fdata[(int)T27FDATA.MBW].ToString("0.0");
                TbMassAfterWash.Text = td.Fdata[(int)T27FDATA.MAW].ToString("0.0");
                this.SetT11Values();
            } else {
                // Not washed: the boxes are greyed, locked and show NA; the masses in Fdata stay
                // as stored.
                td.Idata[(int)T27IDATA.UsedT11] = 0;
                this.TbWv.Foreground = this.TbMassBeforeWash.Foreground = this.TbMassAfterWash.Foreground = Brushes.Gray;
                this.TbMassBeforeWash.IsReadOnly = this.TbMassAfterWash.IsReadOnly = true;
                this.TbMassBeforeWash.IsEnabled = this.TbMassAfterWash.IsEnabled = false;
                TbMassBeforeWash.Text = TbWv.Text = TbMassAfterWash.Text = "NA";
                this.LbMWO.Content = "";
            }
            // Keeps the two washed checkboxes, on different pages, in step.
            this.CkBxWashed.IsChecked = this.CkBxWashed2.IsChecked = ischecked;
            this.CkBxWashed.Checked += CkBxWashed_Checked;
            this.CkBxWashed.Unchecked += CkBxWashed_Unchecked;
            this.CkBxWashed2.Checked += CkBxWashed_Checked;
            this.CkBxWashed2.Unchecked += CkBxWashed_Unchecked;
            this.AddTextChange();
        }


        /// <summary>
        /// CheckBox Checked Event handler
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void CkBxWashed_Checked(object sender, RoutedEventArgs? e) {
            CheckBox? c = (CheckBox)sender;
            // Checked can fire during XAML loading, before the mass boxes exist, so nothing runs
            // until they do.
            if (this.TbMassBeforeWash != null && this.TbMassAfterWash != null)
                this.CheckCheckBox(true);

        }

        /// <summary>
        /// CheckBox Unchecked Event handler
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void CkBxWashed_Unchecked(object sender, RoutedEventArgs e) {
            // Same guard as the Checked handler, for the Unchecked event.
            CheckBox? c = (CheckBox)sender;
            if (TbMassBeforeWash != null && TbMassAfterWash != null)
                CheckCheckBox(false);
        }


        /// <summary>
        /// Loads Result Grid by clearing and re adding rows from Utility class
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void GridRes_Loaded(object sender, RoutedEventArgs e) {
            Utils u = new();
            // Returns when already built; FillData, RadBtnChanged and the sieve checkboxes clear
            // GridLoaded to force a rebuild.
            if (GridLoaded) return;
            // The current mask is stored in the test before rows are made from it.
            td.Idata[(int)T27IDATA.SieveCheckBoxes] = (int)SieveCheckBoxes;
            GridRes.Children.Clear();
            GridRes.ColumnDefinitions.Clear();
            GridRes.RowDefinitions.Clear();

            RowDefinition myRowDefinition = new();
            // Widths of the caption, mass, percent retained and percent passing columns; GetLabel
            // sizes each label from this array.
            double[] w = { 104, 110, 85, 60 }; //Widths of the columns
            for (int i = 0; i < w.Length; ++i) {
                ColumnDefinition myColumnDefinition = new() {
                    Width = new GridLength(w[i])
                };
                GridRes.ColumnDefinitions.Add(myColumnDefinition);
            }
            this.gridLbls = [];
            ComboSieveSizes.Items.Clear();

            this.sieveIndexes = [];

            int i2 = 0;
            // One row per set bit: mask 0b101 gives rows for positions 0 and 2 with sieveIndexes 4
            // and 6, followed by the pan row with Mpan 91.
            for (int i = 0; i < u.Svmm.Length; i++) {
                if ((SieveCheckBoxes & (1 << i)) != 0) {
                    sieveIndexes.Add(i + 4);
                    myRowDefinition = new RowDefinition();
                    GridRes.RowDefinitions.Add(myRowDefinition);
                    string s = u.GetSieveStr(i);
                    GetLabel(s, i2, 0, w, Visibility.Visible, "");
                    this.ComboSieveSizes.Items.Add(s);
                    // Columns 1 to 3 are added in this order, giving the row*3 layout of gridLbls
                    // used elsewhere.
                    GetLabel(u.Rf(TotMass[i], 1), i2, 1, w, Visibility.Visible, "");
                    GetLabel(u.Rf(PerRet[i], 1), i2, 2, w, Visibility.Visible, "");
                    GetLabel(u.Rf(PerPass[i], 1), i2, 3, w, Visibility.Visible, "");
                    i2++;
                }
            }

            myRowDefinition = new RowDefinition();
            GridRes.RowDefinitions.Add(myRowDefinition);

            GetLabel("Pan", i2, 0, w, Visibility.Visible, "");
            this.ComboSieveSizes.Items.Add("Pan");
            sieveIndexes.Add((int)T27FDATA.Mpan);

            // The pan's values sit in slot Svmm.Length; its percent labels exist but start hidden.
            GetLabel(u.Rf(TotMass[u.Svmm.Length], 1), i2, 1, w, Visibility.Visible, "");
            GetLabel(u.Rf(PerRet[u.Svmm.Length], 1), i2, 2, w, Visibility.Collapsed, "");
            GetLabel(u.Rf(PerPass[u.Svmm.Length], 1), i2, 3, w, Visibility.Collapsed, "");

            i2++;
            this.GridRowTotal = new RowDefinition {
                Name = "GridRowTotal"
            };
            GridRes.RowDefinitions.Add(this.GridRowTotal);

            // Total row: all hidden in cumulative mode; in individual mode the caption and mass
            // show while the percent labels stay hidden.
            if (RadioButtonCumulative.IsChecked == true) {
                GetLabel("Total", i2, 0, w, Visibility.Collapsed, "labTotalSeiveWeight");
                GetLabel(u.Gs(TotMass, SieveCheckBoxes, 1), i2, 1, w, Visibility.Collapsed, "");
                GetLabel(u.Gs(PerRet, SieveCheckBoxes, 1), i2, 2, w, Visibility.Collapsed, "");
                GetLabel(u.Gs(PerPass, SieveCheckBoxes, 1), i2, 3, w, Visibility.Collapsed, "");
            } else {
                GetLabel("Total", i2, 0, w, Visibility.Visible, "labTotalSeiveWeight");
                GetLabel(u.Gs(TotMass, SieveCheckBoxes, 1), i2, 1, w, Visibility.Visible, "");
                GetLabel(u.Gs(PerRet, SieveCheckBoxes, 1), i2, 2, w, Visibility.Collapsed, "");
                GetLabel(u.Gs(PerPass, SieveCheckBoxes, 1), i2, 3, w, Visibility.Collapsed, "");
            }
            // Selects the first row so the mass entry box has a target.
            this.ComboSieveSizes.SelectedIndex = 0;
            this.GridLoaded = true;
            // Height 0 keeps the hidden total row from taking space.
            if (this.RadioButtonCumulative.IsChecked == true) this.GridRowTotal.Height = new GridLength(0);
        }

        /// <summary>
        /// Creates one checkbox for each sieve size and places them in the sieve grid
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void GridCheckBoxes_Loaded(object sender, RoutedEventArgs e) {
            // Built once; later calls return without updating checkbox states to a newer mask.
            if (GridCheckBoxesLoaded) return;

            Utils u = new();
            long sievecheckboxes = this.SieveCheckBoxes;
            int i2 = 0, r = 0;
            for (int i = 0; i < u.Svmm.Length; i++) {
                // Tag holds the sieve position as text, which the check handlers parse back into
                // the bit number.
                CheckBox myCkBx = new() {
                    Content = u.GetSieveStr(i),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Tag = i.ToString(),
                    IsChecked = (((sievecheckboxes & (1 << i)) != 0))
                };
                myCkBx.Checked += SieveCkBx_Checked;
                myCkBx.Unchecked += SieveCkBx_UnChecked;
                myCkBx.KeyDown += CkBx_KeyDown;
                Grid.SetRow(myCkBx, r);
                Grid.SetColumn(myCkBx, i2);
                GridSieveCheckBoxes.Children.Add(myCkBx);
                // Fills down a column and then moves to the next: with 5 row definitions,
                // positions 0 to 4 go in column 0 and position 5 starts column 1.
                if (r == GridSieveCheckBoxes.RowDefinitions.Count - 1) {
                    r = 0;
                    i2++;
                } else r++;

            }
            GridCheckBoxesLoaded = true;
        }

        /// <summary>
        /// Toggles box on Enter key down
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void CkBx_KeyDown(object sender, KeyEventArgs e) {
            var c = (CheckBox)sender;
            if (e.Key == Key.Enter)
                c.IsChecked = !c.IsChecked;
        }

        /// <summary>
        /// Called when one of the sieves checkboxes has been checked or unchecked
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void SieveCkBx_Checked(object sender, RoutedEventArgs e) {
            CheckBox? c = sender as CheckBox;
            int i;

            // Tag "3" sets bit 1 << 3 = 8; the mask is saved as the new default and the grid is
            // marked to rebuild on the next GridRes_Loaded call.
            if (int.TryParse(c.Tag.ToString(), out i)) {
                this.SieveCheckBoxes |= (uint)(1 << i);
                Properties.Settings1.Default.SieveCkBx = this.SieveCheckBoxes;
                Properties.Settings1.Default.Save();
                this.GridLoaded = false;
            }
        }
        /// <summary>
        /// Called when one of the sieves checkboxes has been checked or unchecked
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void SieveCkBx_UnChecked(object sender, RoutedEventArgs e) {
            CheckBox? c = sender as CheckBox;
            int i;

            if (int.TryParse(c.Tag.ToString(), out i)) {
                // Clears the same bit, e.g. mask 13 with Tag "2" gives 13 & ~4 = 9.
                this.SieveCheckBoxes &= ~(uint)(1 << i);
                Properties.Settings1.Default.SieveCkBx = this.SieveCheckBoxes;
                Properties.Settings1.Default.Save();
                this.GridLoaded = false;
            }
        }
    }
}
