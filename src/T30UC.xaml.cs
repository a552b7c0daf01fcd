/*
 * Runs a multi-tab WPF form for one sieve-analysis test and keeps its values in the TestData td.
 * Page-one text goes into Sdata, masses and sieve results go into Fdata by T30FDATA index, and
 * mode, tab and sieve selection go into Idata. Typed or scale-read masses reach GetWeight, which
 * writes the Fdata slot named by the sender's Tag and runs ReCalcPr to refresh the percent
 * columns. CalcAll then runs the mass-verification and check-sum tests that decide whether the PDF
 * button shows. Grid_Loaded builds the results grid and sieve combo from the SieveCheckBoxes
 * bitmask, and gridLbls, sieveIndexes and the per-sieve arrays must stay in step with that build.
 * FillData loads a saved test with the mass handlers detached, and SaveData copies page-one fields
 * back before saving through Utils.
 */
using Microsoft.Win32;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Properties = DordeVan.Properties;

namespace DordeVan
{
    public partial class T30UC : UserControl
    {
        /// <summary>
        /// Index names for td.Fdata. Each sieve position has three mass slots in blocks of equal
        /// size (M1, M2 and M3), so M2S0 - M1S0 is the stride used to reach a sieve's second or
        /// third slot. A correction Cn follows for each sieve, then Cpan, then the computed totals.
        /// </summary>
        public enum T30FDATA
        {
            /// <summary>
            /// MT308 and MT30 are entered masses; MV is computed from them by
            /// MassVerificationWarning.
            /// </summary>
            MT308, MT30, MV,
            MT255,
            /// <summary>
            /// First mass slot per sieve position; sieveIndexes stores these indexes, and
            /// subtracting M1S0 gives the sieve position used by TotMass and the other arrays.
            /// </summary>
            M1S0, M1S1, M1S2, M1S3, M1S4, M1S5, M1S6, M1S7, M1S8,
            M1S9, M1S10, M1S11, M1S12, M1S13, M1S14, M1S15, M1S16, M1S17, M1S18,
            M1S19, M1S20, M1S21, M1S22, M1S23, M1S24, M1S25, M1S26, M1S27, M1S28,
            /// <summary>
            /// Second mass slot per sieve, reached as the M1 index plus one stride when
            /// ComboExtraSieve index 1 is selected.
            /// </summary>
            M2S0, M2S1, M2S2, M2S3, M2S4, M2S5, M2S6, M2S7, M2S8,
            M2S9, M2S10, M2S11, M2S12, M2S13, M2S14, M2S15, M2S16, M2S17, M2S18,
            M2S19, M2S20, M2S21, M2S22, M2S23, M2S24, M2S25, M2S26, M2S27, M2S28,
            /// <summary>
            /// Third mass slot per sieve, reached with ComboExtraSieve index 2 (two strides past
            /// the M1 index).
            /// </summary>
            M3S0, M3S1, M3S2, M3S3, M3S4, M3S5, M3S6, M3S7, M3S8,
            M3S9, M3S10, M3S11, M3S12, M3S13, M3S14, M3S15, M3S16, M3S17, M3S18,
            M3S19, M3S20, M3S21, M3S22, M3S23, M3S24, M3S25, M3S26, M3S27, M3S28,
            Mpan,
            /// <summary>
            /// Per-sieve corrections, addressed as C0 plus the sieve position; GetWeight writes
            /// them for the "ACF" tag and ReCalcPr adds them to percent passing.
            /// </summary>
            C0,C1,C2,C3,C4,C5,C6,C7,C8,C9,C10,C11,C12,C13,C14,C15,C16,C17,C18,
            C19,C20,C21,C22,C23,C24,C25,C26,C27,C28, Cpan,
            /// <summary>
            /// Results written by ReCalcPr and SetSieveMass, plus MinMat, which is entered through
            /// TbMinMat.
            /// </summary>
            TotMassRet, TotPerRet, TotPerPass, TotCorPerPass, MinMat,
            MassPass75, SieveLoss, Constant,
            end
        };

        /// <summary>
        /// Index names for td.Idata; isCumulative holds 1 for cumulative mode and 0 for individual,
        /// and TabIndx holds the current tab so FillData can reopen on it.
        /// </summary>
        public enum T30IDATA
        {
            unid, wsCoId, CuId, TestType, isCumulative, TabIndx, NumberOfSamples, SieveCheckBoxes, end
        };

        /// <summary>
        /// Bit j set means sieve position j gets a row in the grid, an entry in ComboSieveSizes and
        /// a checked box; it is persisted in settings and in Idata.
        /// </summary>
        private uint SieveCheckBoxes;

        /// <summary>
        /// Set when customer, sample number or project ID differs from what td held; it is passed
        /// to SaveTestData and cleared only by SaveData.
        /// </summary>
        private bool changed = false;
        /// <summary>
        /// Lets Grid_Loaded skip rebuilding; any change to mode or sieve selection clears it so the
        /// next Grid_Loaded call rebuilds.
        /// </summary>
        private bool GridLoaded = false;
        private bool GridCheckBoxesLoaded = false;
        /// <summary>
        /// When set, the next T308 mass written through AddT308Mass keeps the stored T308 file name
        /// instead of clearing it.
        /// </summary>
        private bool T308loaded;
        /// <summary>
        /// Same role as T308loaded, for the T255 mass and its file name.
        /// </summary>
        private bool T255loaded;
        private readonly Brush I2Blue = new SolidColorBrush(Color.FromArgb(255, 34, 64, 131));
        public TestData td;
        private MainWindow mw;
        /// <summary>
        /// Grid labels excluding the sieve-name column, so each row has five in order: mass
        /// retained, percent retained, percent passing, correction, corrected percent passing. Row
        /// r's labels start at r * 5.
        /// </summary>
        private List<Label> gridLbls = new();
        /// <summary>
        /// One entry per ComboSieveSizes item, in the same order: the Fdata index of the sieve's
        /// first mass slot, then Mpan for the final Pan entry.
        /// </summary>
        private List<int> sieveIndexes = new();
        /// <summary>
        /// Indexed by sieve position (Fdata index minus M1S0), with the pan in the last slot, 29.
        /// PerRet is percent of MT30 retained, PerPass is percent passing, and RepPerPass is
        /// PerPass plus the sieve's correction.
        /// </summary>
        private decimal[] TotMass = new decimal[30], PerRet = new decimal[30], PerPass = new decimal[30], RepPerPass = new decimal[30];
        /// <summary>
        /// The Total row; Grid_Loaded replaces it on each rebuild, and the radio handlers set its
        /// height to 0 in cumulative mode and Auto in individual mode.
        /// </summary>
        private RowDefinition GridRowTotal = new RowDefinition();
        private CircleProgressBar CirProgBar;

        public T30UC(MainWindow MW, CircleProgressBar cb)
        {
            InitializeComponent();

            RadioButtonIndividual.Tag = cb.Name;
            // Starts from the last saved selection; FillData replaces it with the test's own mask
            // when one is stored.
            SieveCheckBoxes = Properties.Settings1.Default.SieveCkBx;
            this.mw = MW; CirProgBar = cb;
            BtnBack.Content = "Cancel";
            BtnBack.Foreground = BtnBack.BorderBrush = Brushes.Red;
            td = new TestData((int)TestData.TestTypes.SieveWithT30);
            TabControlT30Test.SelectedIndex = 0;
            LabNumTextBox.Text = Properties.Settings1.Default.LabNumber;
            CompanyInfoTextBox.Text = Properties.Settings1.Default.CoInfo;
            CustomerInfoTextBox.Text = Properties.Settings1.Default.PrevCustomer;
            TechTextBox.Text = Properties.Settings1.Default.Tech;
            this.BtnCreatePdf.Visibility = Visibility.Hidden;
            this.SampleDatePicker.SelectedDate = DateTime.Now;
            this.SampleDatePicker.CalendarClosed += SampleDatePicker_CalendarClosed;
            BtnNext.Content = "Next";
            this.ButtonSkipToEnd.Visibility = Visibility.Collapsed;
            this.BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
            // The mode comes from settings; td gets the same value so the first recalculation uses
            // it.
            this.RadioButtonCumulative.IsChecked = Properties.Settings1.Default.IsCumulative;
            this.RadioButtonIndividual.IsChecked = !Properties.Settings1.Default.IsCumulative;
            td.Idata[(int)T30IDATA.isCumulative] = Properties.Settings1.Default.IsCumulative ? 1 : 0;
            // The handlers are attached only after IsChecked is set, so the initial values do not
            // run RadBtnChanged, which would save settings and recalculate.
            RadioButtonCumulative.Checked += RadioButtonCumulative_Checked;
            RadioButtonIndividual.Checked += RadioButtonIndividual_Checked;
            // The result labels exist from the start, so the first mass typed can be shown.
            Grid_Loaded(this.gridRes, new RoutedEventArgs());
        }

        /// <summary>
        /// Copies a loaded td into the controls and rebuilds the grid and totals, returning the
        /// company info. Mass TextChanged handlers stay detached until the end, so filling the
        /// boxes does not write back into Fdata.
        /// </summary>
        public string FillData()
        {
            RemoveTextChange();
            // A stored file name marks each mass as loaded from another test, so the first later
            // write keeps that name.
            T308loaded = td.Sdata[(int)TestData.SDATA.MassT308File].Length > 0;
            T255loaded = td.Sdata[(int)TestData.SDATA.MassT255File].Length > 0;
            CompanyInfoTextBox.Text = td.Sdata[(int)TestData.SDATA.wsCompanyInfo];
            CustomerInfoTextBox.Text = td.customer.Sdata[0];
            LabNumTextBox.Text = td.Sdata[(int)TestData.SDATA.wsLabNumber];
            MixtypeTextBox.Text = td.Sdata[(int)TestData.SDATA.wsMixType];
            ProjIdTextBox.Text = td.Sdata[(int)TestData.SDATA.wsID];
            SampledByTextBox.Text = td.Sdata[(int)TestData.SDATA.wsSampleBy];
            this.SampleDatePicker.SelectedDate = td.DtData[1];
            this.SampleDatePicker.Text = td.DtData[1].ToShortDateString();
            this.SampleNumTextBox.Text = this.SampleNumTextBox2.Text = td.Sdata[(int)TestData.SDATA.wsSampleNumber];
            SampleSizeTextBox.Text = td.Sdata[(int)TestData.SDATA.wsSampleSize];
            SourceTextBox.Text = td.Sdata[(int)TestData.SDATA.wsSource];
            TechTextBox.Text = td.Sdata[(int)TestData.SDATA.wsTechnician];
            TbMinMat.Text = td.Fdata[(int)T30FDATA.MinMat].ToString("0.##");
            // A stored mask of 0 means the test has none yet, so it takes the current selection;
            // otherwise the test's mask replaces the current one.
            if (td.Idata[(int)T30IDATA.SieveCheckBoxes] == 0)
                td.Idata[(int)T30IDATA.SieveCheckBoxes] = (int)SieveCheckBoxes;
            else
                SieveCheckBoxes = (uint)td.Idata[(int)T30IDATA.SieveCheckBoxes];
            TabControlT30Test.SelectedIndex = td.Idata[(int)T30IDATA.TabIndx];
            // The last tab shows FINISHED and the final zero button; tab 0 shows Cancel in red;
            // tab 2 labels Next as "Guided Mode".
            if (td.Idata[(int)T30IDATA.TabIndx] == TabControlT30Test.Items.Count - 1)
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

                if (td.Idata[(int)T30IDATA.TabIndx] == 0)
                {
                    ButtonSkipToEnd.Visibility = Visibility.Collapsed;

                    BtnBack.Content = "Cancel";
                    BtnBack.Foreground = BtnBack.BorderBrush = Brushes.Red;
                }
                else if (td.Idata[(int)T30IDATA.TabIndx] == 2)
                {
                    BtnNext.Content = "Guided Mode";
                }
            }

            Utils u = new Utils();
            int j = 0;
            // Rebuilds retained mass per sieve from the stored slots; the pan goes into the slot
            // right after the last sieve.
            for (; j < u.Svmm.Length; j++)
                TotMass[j] = u.GetSumSieves(td.Fdata, j + (int)T30FDATA.M1S0);
            TotMass[j] = (decimal)td.Fdata[(int)T30FDATA.Mpan];

            // Forces Grid_Loaded to rebuild with the loaded values and mask.
            GridLoaded = false;
            // The radio handlers are detached so setting the saved mode does not save it to
            // settings or trigger an early recalculation.
            RadioButtonCumulative.Checked -= RadioButtonCumulative_Checked;
            RadioButtonIndividual.Checked -= RadioButtonIndividual_Checked;
            if (td.Idata[(int)T30IDATA.isCumulative] == 0)
            {
                this.RadioButtonCumulative.IsChecked = false;
                this.RadioButtonIndividual.IsChecked = true;
            }
            else
            {
                this.RadioButtonIndividual.IsChecked = false;
                this.RadioButtonCumulative.IsChecked = true;
            }
            RadioButtonCumulative.Checked += RadioButtonCumulative_Checked;
            RadioButtonIndividual.Checked += RadioButtonIndividual_Checked;

            // The check-box grid builds only once, because its own flag stops later calls.
            this.GridCheckBoxes_Loaded(this.GridSieveCheckBoxes, new RoutedEventArgs());
            Grid_Loaded(this.gridRes, new RoutedEventArgs());
            try
            {
                j = 0;
                // Index 0 is MT308, so both T308 boxes show that value.
                string s = td.Fdata[j].ToString();
                TxtBxMfT308f.Text = TextBoxMfT308.Text = s;
                TxtBxMT30f.Text = TextBoxMT30.Text = td.Fdata[(int)T30FDATA.MT30].ToString();
                TxtBxMT255f.Text = TextBoxMT255.Text = td.Fdata[(int)T30FDATA.MT255].ToString();
            }
            catch (Exception ex) { ex.ToString(); }

            // The percent columns and warnings are computed before the handlers return, so the
            // form opens with current results.
            ReCalcPr();
            CalcAll();
            AddTextChange();
            return td.Sdata[(int)TestData.SDATA.wsCompanyInfo];
        }

        public bool CheckFinished()
        {
            return CalcAll();
        }

        public static void CreatePDF(PdfDocument document, bool open, int pageNo, int totalPages, string savePath)
        {
        }

        /// <summary>
        /// Restores page-one fields from td, discarding edits made since the last GetPage1Data;
        /// BtnBack_Click uses it when leaving tab 1.
        /// </summary>
        private void LoadPage1Data()
        {
            this.TechTextBox.Text = td.Sdata[(int)TestData.SDATA.wsTechnician];
            this.CustomerInfoTextBox.Text = td.customer.Sdata[0];
            this.CompanyInfoTextBox.Text = td.Sdata[(int)TestData.SDATA.wsCompanyInfo];
            this.MixtypeTextBox.Text = td.Sdata[(int)TestData.SDATA.wsMixType];
            this.ProjIdTextBox.Text = td.Sdata[(int)TestData.SDATA.wsID];
            this.LabNumTextBox.Text = td.Sdata[(int)TestData.SDATA.wsLabNumber];
            this.SourceTextBox.Text = td.Sdata[(int)TestData.SDATA.wsSource];
            this.SampleSizeTextBox.Text = td.Sdata[(int)TestData.SDATA.wsSampleSize];
            this.SampleNumTextBox.Text = td.Sdata[(int)TestData.SDATA.wsSampleNumber];
            this.SampledByTextBox.Text = td.Sdata[(int)TestData.SDATA.wsSampleBy];
            this.SampleDatePicker.Text = td.DtData[1].ToShortDateString();
            this.SampleDatePicker.SelectedDate = td.DtData[1];
        }

        /// <summary>
        /// Copies page-one fields into td and reports whether customer, sample number or project ID
        /// changed.
        /// </summary>
        private bool GetPage1Data()
        {
            Utils u = new Utils();

            td.Sdata[(int)TestData.SDATA.wsCompanyInfo] = this.CompanyInfoTextBox.Text;
            td.Sdata[(int)TestData.SDATA.wsMixType] = this.MixtypeTextBox.Text;
            td.Sdata[(int)TestData.SDATA.wsLabNumber] = this.LabNumTextBox.Text;
            td.Sdata[(int)TestData.SDATA.wsSource] = this.SourceTextBox.Text;
            td.Sdata[(int)TestData.SDATA.wsSampleSize] = this.SampleSizeTextBox.Text;
            td.Sdata[(int)TestData.SDATA.wsSampleBy] = this.SampledByTextBox.Text;
            // When the picker text does not parse, TryParse sets DtData[1] to DateTime.MinValue,
            // and that value is then written back to the picker.
            _ = DateTime.TryParse(this.SampleDatePicker.Text, out td.DtData[1]);
            SampleDatePicker.Text = td.DtData[1].ToShortDateString();
            SampleDatePicker.SelectedDate = td.DtData[1];
            td.Sdata[(int)TestData.SDATA.wsTechnician] = this.TechTextBox.Text;
            // A null stored customer counts as a change; a changed customer is also saved as the
            // default for the next new test.
            if (td.customer.Sdata[0] == null || !td.customer.Sdata[0].Equals(this.CustomerInfoTextBox.Text))
            {
                changed = true;
                td.customer.Sdata[0] = this.CustomerInfoTextBox.Text;
                Properties.Settings1.Default.PrevCustomer = CustomerInfoTextBox.Text;
                Properties.Settings1.Default.Save();
            }
            if (!td.Sdata[(int)TestData.SDATA.wsSampleNumber].Equals(this.SampleNumTextBox.Text))
            {
                changed = true;
                td.Sdata[(int)TestData.SDATA.wsSampleNumber] = this.SampleNumTextBox.Text;
            }
            if (!td.Sdata[(int)TestData.SDATA.wsID].Equals(this.ProjIdTextBox.Text))
            {
                changed = true;
                td.Sdata[(int)TestData.SDATA.wsID] = this.ProjIdTextBox.Text;
            }
            // The changed field is not cleared here; it stays set until SaveData finishes a save.
            return changed;
        }

        /// <summary>
        /// Saves td through Utils and then shows the project ID td holds after the save.
        /// </summary>
        public void SaveData()
        {
            Utils u = new Utils();
            // An empty sample number becomes "1" in both td and the box.
            if (td.Sdata[(int)TestData.SDATA.wsSampleNumber].Length == 0)
                td.Sdata[(int)TestData.SDATA.wsSampleNumber] = this.SampleNumTextBox.Text = "1";
            // GetPage1Data runs before the save and copies the form into td; its result tells
            // SaveTestData whether the identifying fields changed.
            u.SaveTestData(ref td, GetPage1Data());
            changed = false;
            this.ProjIdTextBox.Text = td.Sdata[(int)TestData.SDATA.wsID].ToString();
        }

        /// <summary>
        /// Each -= removes only one subscription, so repeating it ten times strips up to ten
        /// stacked copies of the handler from each box. TextBoxSieveACF is handled separately by
        /// GetSieveMass.
        /// </summary>
        private void RemoveTextChange()
        {
            for (int i = 0; i < 10; ++i)
            {
                TextBoxMfT308.TextChanged -= TextBox_TextChanged;
                TxtBxMfT308f.TextChanged -= TextBox_TextChanged;
                TextBoxMT30.TextChanged -= TextBox_TextChanged;
                TxtBxMT30f.TextChanged -= TextBox_TextChanged;
                TextBoxMT255.TextChanged -= TextBox_TextChanged;
                TextBoxSieveMass.TextChanged -= TextBox_TextChanged;
                TbMinMat.TextChanged -= TextBox_TextChanged;
                TxtBxMT255f.TextChanged -= TextBox_TextChanged;
            }
        }

        /// <summary>
        /// Each call adds one more subscription, so it must follow a RemoveTextChange; GetWeight
        /// and FillData pair them this way.
        /// </summary>
        private void AddTextChange()
        {
            TextBoxMfT308.TextChanged += TextBox_TextChanged;
            TxtBxMfT308f.TextChanged += TextBox_TextChanged;
            TextBoxMT30.TextChanged += TextBox_TextChanged;
            TxtBxMT30f.TextChanged += TextBox_TextChanged;
            TextBoxMT255.TextChanged += TextBox_TextChanged;
            TextBoxSieveMass.TextChanged += TextBox_TextChanged;
            TxtBxMT255f.TextChanged += TextBox_TextChanged;
            TbMinMat.TextChanged += TextBox_TextChanged;
        }

        /// <summary>
        /// Clears the warning labels and MV boxes, then reports a non-positive T308 or T30 mass. It
        /// returns true only when both masses are positive and MV is within 0.1 percent.
        /// </summary>
        private bool MassVerificationWarning()
        {
            bool retVal = false;
            this.Warn1.Content = this.Warn2.Content = this.LblMvWarn.Content = this.TextBoxMV.Text = this.TxtBxMVf.Text = "";
            this.Warn1.Foreground = this.Warn2.Foreground = this.LblMvWarn.Foreground = Brushes.Red;

            // A zero mass with an empty box is not reported, so an unfilled field shows no
            // warning.
            if (td.Fdata[(int)T30FDATA.MT308] <= 0f && this.TextBoxMfT308.Text.Length > 0)
            {
                this.LblMvWarn.Content = "Mass T 308 cannot be less than or equal to 0!";
                this.Warn1.Content = "Mass T 308 cannot be";
                this.Warn2.Content = "less than or equal to 0!";
            }
            else if (td.Fdata[(int)T30FDATA.MT30] <= 0f && this.TextBoxMT30.Text.Length > 0)
            {
                this.LblMvWarn.Content = "Mass T 30 cannot be less than or equal to 0!";
                this.Warn1.Content = "Mass T 30 cannot be";
                this.Warn2.Content = "less than or equal to 0!";
            }

            // Example: MT308 1000 and MT30 999.5 give (1000 - 999.5) / 1000 * 100 = 0.05, which
            // passes; MT30 998 gives 0.2, which warns and returns false.
            if (td.Fdata[(int)T30FDATA.MT308] > 0f && td.Fdata[(int)T30FDATA.MT30] > 0f)
            {
                td.Fdata[(int)T30FDATA.MV] = (td.Fdata[(int)T30FDATA.MT308] - td.Fdata[(int)T30FDATA.MT30]) / td.Fdata[(int)T30FDATA.MT308] * 100f;
                string s; this.TxtBxMVf.Text = this.TextBoxMV.Text = s = Math.Round(td.Fdata[(int)T30FDATA.MV], 2, MidpointRounding.AwayFromZero).ToString();
                if (Math.Abs(td.Fdata[(int)T30FDATA.MV]) > .1)
                {
                    this.LblMvWarn.Content = "Warning: Mass Verification exceeds 0.1% and the Sample cannot be used!";
                    this.Warn1.Content = "Warning: Mass Verification exceeds 0.1%";
                    this.Warn2.Content = "and the Sample Cannot be Used!";
                }
                else retVal = true;
            }
            else
                td.Fdata[(int)T30FDATA.MV] = 0f;
            return retVal;
        }

        /// <summary>
        /// Compares MT255 with the retained total: Mpan in cumulative mode, TotMassRet in
        /// individual mode. It returns true when the difference is within 0.2 percent of MT30.
        /// </summary>
        private bool CheckSumVerificationWarning()
        {
            bool retVal = false;
            this.Warn1.Content = this.Warn2.Content = this.LblMvWarn.Content = "";
            this.Warn1.Foreground = this.Warn2.Foreground = this.LblMvWarn.Foreground = Brushes.Red;

            if (td.Fdata[(int)T30FDATA.MT255] <= 0f && this.TxtBxMT255f.Text.Length > 0)
            {
                this.LblMvWarn.Content = "Mass T 255 cannot be less than or equal to 0!";
                this.Warn1.Content = "Mass T 255 cannot be";
                this.Warn2.Content = "less than or equal to 0!";
            }
            else if (td.Fdata[(int)T30FDATA.MT30] <= 0f && this.TextBoxMT30.Text.Length > 0)
            {
                this.LblMvWarn.Content = "Mass T 30 cannot be less than or equal to 0!";
                this.Warn1.Content = "Mass T 30 cannot be";
                this.Warn2.Content = "less than or equal to 0!";
            }

            // When MT255 or the chosen total is not positive, it returns false and TxtBxCSf keeps
            // its previous text.
            if (td.Fdata[(int)T30FDATA.MT255] > 0)
            {
                float f = 0f;
                if (RadioButtonCumulative.IsChecked.GetValueOrDefault())
                    f = td.Fdata[(int)T30FDATA.Mpan];
                else
                    f = td.Fdata[(int)T30FDATA.TotMassRet];
                if (f > 0f)
                {
                    // Example: MT255 999, total 1000 and MT30 1000 give -0.1, which passes; a
                    // difference of 3 g on 1000 g gives 0.3, which warns.
                    double d = (double)td.Fdata[(int)T30FDATA.MT255] - (double)f;
                    d /= td.Fdata[(int)T30FDATA.MT30];
                    d *= 100;
                    string s; this.TxtBxCSf.Text = s = Math.Round(d, 2, MidpointRounding.AwayFromZero).ToString();
                    if (Math.Abs(d) > .2)
                    {
                        this.Warn1.Content = "Warning: Check Sum exceeds exceeds 0.2%";
                        this.Warn2.Content = "and the Sample Cannot be Used!";
                    }
                    else retVal = true;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Runs both checks and shows the summary and PDF button only when both pass;
        /// CheckFinished, the buttons and every mass edit use its result.
        /// </summary>
        public bool CalcAll()
        {
            Utils u = new Utils();
            bool retVal = false;
            float MassPassingPan = 0f;
            for (int i = (int)T30FDATA.C0; i < (int)T30FDATA.C10; ++i)
                MassPassingPan += td.Fdata[i];
            // The check-sum runs only after mass verification passes, so MT30 is positive when
            // CheckSumVerificationWarning divides by it.
            retVal = MassVerificationWarning();
            if (retVal)
                retVal = CheckSumVerificationWarning();

            if (retVal)
            {
                this.BtnCreatePdf.Visibility = Visibility.Visible;
                // The warning labels are reused for the summary and turned black; the checks set
                // them back to red on the next run.
                this.Warn1.Foreground = this.Warn2.Foreground = Brushes.Black;
                this.Warn1.Content = "Total Mass Passing " + u.GetSieveStr(27) + " Sieve = " + td.Fdata[(int)T30FDATA.MassPass75].ToString("0.0") + " g";
                this.Warn2.Content = "% Loss From Sieve = " + td.Fdata[(int)T30FDATA.SieveLoss].ToString("0.00") + "%    Constant = " + td.Fdata[(int)T30FDATA.Constant];
            }
            else
            {
                this.BtnCreatePdf.Visibility = Visibility.Collapsed;
            }
            return retVal;
        }

        /// <summary>
        /// Stores the T308 mass. With T308loaded set, this write keeps the stored file name and
        /// clears the flag; any other write empties the file name.
        /// </summary>
        private void AddT308Mass(float Mass)
        {
            td.Fdata[(int)T30FDATA.MT308] = Mass;
            if (!T308loaded)
                td.Sdata[(int)TestData.SDATA.MassT308File] = "";
            else
                T308loaded = false;
        }

        /// <summary>
        /// Same as AddT308Mass, for MT255, its file name and T255loaded.
        /// </summary>
        private void AddT255Mass(float Mass)
        {
            td.Fdata[(int)T30FDATA.MT255] = Mass;
            if (!T255loaded)
                td.Sdata[(int)TestData.SDATA.MassT255File] = "";
            else
                T255loaded = false;
        }

        /// <summary>
        /// Rewrites the box only when its parsed value differs. Partial input such as "12." parses
        /// to 12 and is left alone, which keeps the caret and the typed text.
        /// </summary>
        private void StTxt(TextBox t, float v) {
            float f; _ = float.TryParse(t.Text, out f);
            if (f != v) t.Text = v.ToString();
        }

        /// <summary>
        /// Routes a mass to the Fdata slot named by tag, mirrors it to the paired box and
        /// recomputes the percentages. The tag is the sender's Tag, compared upper-cased and
        /// trimmed.
        /// </summary>
        private void GetWeight(float Mass, string tag)
        {
            tag = tag.Trim().ToUpper();
            // Handlers stay off while the mirror boxes are written, or each write would re-enter
            // GetWeight.
            RemoveTextChange();

            switch (tag)
            {
                // Correction for the selected sieve. For sieve position 5, sieveIndexes holds
                // M1S5, so the index becomes M1S5 - M1S0 + C0 = C5; the last combo item is the pan
                // and uses Cpan.
                case "ACF":
                    if (this.ComboSieveSizes.SelectedIndex < this.ComboSieveSizes.Items.Count - 1)
                    {
                        int index = sieveIndexes[this.ComboSieveSizes.SelectedIndex] - (int)T30FDATA.M1S0 + (int)T30FDATA.C0;
                        td.Fdata[index] = Mass;
                    }
                    else
                    {
                        td.Fdata[(int)T30FDATA.Cpan] = Mass;
                    }
                    // The label at offset 3 in the row is the correction column.
                    gridLbls[this.ComboSieveSizes.SelectedIndex * 5 + 3].Content = Math.Round(Mass, 1, MidpointRounding.AwayFromZero).ToString();
                    break;

                // The page-three box and the final-page box for each mass mirror each other, and
                // both tag spellings update the same Fdata slot.
                case "MFT308":
                    AddT308Mass(Mass);
                    StTxt(TxtBxMfT308f, Mass);
                    StTxt(TextBoxMfT308, Mass);
                    break;

                case "MT30":
                    td.Fdata[(int)T30FDATA.MT30] = Mass;
                    StTxt(TxtBxMT30f, Mass);
                    StTxt(TextBoxMT30, Mass);
                    ReCalcPr();
                    break;

                case "MT255":
                    AddT255Mass(Mass);
                    // This case copies the box text into the final-page mirror instead of using
                    // StTxt.
                    TxtBxMT255f.Text = TextBoxMT255.Text;

                    break;

                // Sieve masses go through SetSieveMass, which also keeps TotMass and TotMassRet
                // current.
                case "SV":
                    SetSieveMass(Mass);
                    break;

                case "MFT308F":
                    AddT308Mass(Mass);
                    StTxt(TextBoxMfT308, Mass);
                    StTxt(TxtBxMfT308f, Mass);
                    break;

                case "MT30F":
                    td.Fdata[(int)T30FDATA.MT30] = Mass;
                    StTxt(TextBoxMT30, Mass);
                    StTxt(TxtBxMT30f, Mass);
                    break;

                case "MT255F":
                    AddT255Mass(Mass);
                    StTxt(TextBoxMT255, Mass);
                    StTxt(TxtBxMT255f, Mass);
                    break;
                case "TBMINMAT":
                    td.Fdata[(int)T30FDATA.MinMat] = Mass;
                    break;
            }
            // Recalculation runs for every tag, including MinMat and the corrections, because
            // MassPass75 uses them.
            ReCalcPr();
            AddTextChange();
        }

        /// <summary>
        /// Recomputes percent retained, percent passing and corrected passing for each grid row,
        /// then the passing mass, sieve loss and constant. It writes the row labels through
        /// gridLbls, so it must run after Grid_Loaded.
        /// </summary>
        private void ReCalcPr()
        {
            Utils u = new Utils();
            if (td.Fdata == null)
                return;
            int i;
            float normalizer = 0f, WeightPN = td.Fdata[(int)T30FDATA.MT30];
            // With no MT30 there is nothing to divide by: PerRet is reset and the two percent
            // columns show zero.
            if (td.Fdata[(int)T30FDATA.MT30] == 0)
            {
                PerRet = new decimal[30];
                for (i = 0; i < sieveIndexes.Count; ++i)
                {
                    this.gridLbls[i * 5 + 1].Content = u.Rf(decimal.Zero, 1);
                    this.gridLbls[i * 5 + 2].Content = u.Rf(decimal.Zero, 1);
                }
            }
            else
            {
                // prev is the percent passing of the previous sieve; the first sieve starts from
                // 100.
                decimal prev = 100.0M; //individual %passing
                // The loop stops before the last row, which is the pan and is handled after it.
                for (i = 0; i < sieveIndexes.Count - 1; ++i)
                {
                    int j = sieveIndexes[i] - (int)T30FDATA.M1S0;

                    // Example: TotMass 125 and MT30 1000 give 12.5 percent retained.
                    PerRet[j] = TotMass[j] / (decimal)WeightPN * 100M;
                    gridLbls[i * 5 + 1].Content = u.Rf(PerRet[j], 1);

                    // In individual mode, percent passing falls by each sieve's share: 100 - 10 =
                    // 90, then 90 - 25 = 65. In cumulative mode prev stays 100, so retained 10 and
                    // 35 give 90 and 65.
                    PerPass[j] = prev - PerRet[j];
                    RepPerPass[j] = PerPass[j] + (decimal)td.Fdata[(int)T30FDATA.C0 + j];

                    // In cumulative mode the passing-mass normalizer is the retained mass at sieve
                    // position 27, used whether or not that sieve has a row. In individual mode it
                    // is the sum of retained masses of the shown sieves up to position 27.
                    if (RadioButtonCumulative.IsChecked.GetValueOrDefault())
                    {
                        prev = 100.0M;
                        normalizer = (float)TotMass[27];
                    }
                    else
                    {
                        if (j <= 27) normalizer += (float)TotMass[j];
                        prev = PerPass[j];
                    }
                    gridLbls[i * 5 + 2].Content = u.Rf(PerPass[j], 1);

                    // Sieves from position 23 on show corrected passing to one decimal; earlier
                    // sieves show none.
                    int k = sieveIndexes[i] >= (int)T30FDATA.M1S23 ? 1 : 0;
                    gridLbls[i * 5 + 4].Content = u.Rf(RepPerPass[j], k);
                }

                // After the loop, i is the pan's row, so its labels are written there using the
                // last array slot.
                PerRet[PerRet.Length - 1] = TotMass[PerRet.Length - 1] / (decimal)WeightPN * 100M;
                PerPass[PerRet.Length - 1] = prev - PerRet[PerRet.Length - 1];
                RepPerPass[PerRet.Length - 1] = PerPass[PerRet.Length - 1] + (decimal)td.Fdata[(int)T30FDATA.Cpan];
                gridLbls[i * 5 + 1].Content = u.Rf(PerRet[PerRet.Length - 1], 1);
                gridLbls[i * 5 + 2].Content = u.Rf(PerPass[PerRet.Length - 1], 1);
                gridLbls[i * 5 + 4].Content = u.Rf(RepPerPass[PerRet.Length - 1], 0);
            }

            // The retained total is Mpan in cumulative mode and the running TotMassRet in
            // individual mode, matching CheckSumVerificationWarning.
            float normalizerPl75 = RadioButtonCumulative.IsChecked.GetValueOrDefault() ? td.Fdata[(int)T30FDATA.Mpan] : td.Fdata[(int)T30FDATA.TotMassRet];
            // Example in individual mode: total 900, normalizer 850, MinMat 2, MT30 1000 and MT255
            // 905 give 900 - 850 + 2 + 1000 - 905 = 147 g.
            td.Fdata[(int)T30FDATA.MassPass75] = normalizerPl75 - normalizer + td.Fdata[(int)T30FDATA.MinMat] + td.Fdata[(int)T30FDATA.MT30] - td.Fdata[(int)T30FDATA.MT255];

            // These are float divisions, so a zero divisor gives infinity or NaN instead of
            // throwing.
            td.Fdata[(int)T30FDATA.SieveLoss] = 100f * (td.Fdata[(int)T30FDATA.MT255] - normalizerPl75) / normalizerPl75;
            td.Fdata[(int)T30FDATA.Constant] = 100f / (normalizerPl75 + td.Fdata[(int)T30FDATA.MT308] - td.Fdata[(int)T30FDATA.MT255]);
            SetPerRetTotal();
        }

        /// <summary>
        /// Refreshes the Total row after sieve values change: the percent-retained total is
        /// recomputed, and the passing, correction and corrected-passing totals are blanked.
        /// </summary>
        private void SetPerRetTotal()
        {
            Utils u = new Utils();
            // The last five labels belong to the Total row, so Count - 4 is its percent-retained
            // column.
            gridLbls[this.gridLbls.Count - 4].Content = u.Gs(PerRet, SieveCheckBoxes, 1);
            gridLbls[this.gridLbls.Count - 1].Content =
            gridLbls[this.gridLbls.Count - 2].Content =
            gridLbls[this.gridLbls.Count - 3].Content = "";
        }

        /// <summary>
        /// Stores a mass in the selected sieve's chosen slot, or in Mpan for the pan, and updates
        /// that row's mass and percent retained. TotMassRet changes by the sieve's old-to-new
        /// difference instead of being re-summed.
        /// </summary>
        private void SetSieveMass(float Mass)
        {
            decimal Msm = (decimal)Mass;
            int index, index2;
            decimal pm, pm2;
            // The last combo item is the pan, which has only one slot, so the extra-slot combo is
            // hidden.
            if (ComboSieveSizes.SelectedIndex == ComboSieveSizes.Items.Count - 1)//Pan
            {
                LblExSieve.Visibility = ComboExtraSieve.Visibility = Visibility.Hidden;
                index = (int)T30FDATA.Mpan;
                pm = (decimal)td.Fdata[(int)T30FDATA.Mpan];
                td.Fdata[index] = Mass;
                pm2 = Msm;
                index2 = TotMass.Length - 1;
            }
            else
            {
                Utils u = new Utils();
                // The second combo picks the slot: for sieve position 5 with extra index 1, the
                // index is M1S5 plus one stride, which is M2S5.
                int j = sieveIndexes[ComboSieveSizes.SelectedIndex];
                index2 = j - (int)T30FDATA.M1S0;
                LblExSieve.Visibility = ComboExtraSieve.Visibility = Visibility.Visible;
                index = j + ComboExtraSieve.SelectedIndex * ((int)T30FDATA.M2S0 - (int)T30FDATA.M1S0);
                // The sieve total is read before and after the write; if GetSumSieves gives 100
                // and then 115, TotMassRet rises by 15.
                pm = u.GetSumSieves(td.Fdata, j);
                td.Fdata[index] = Mass;
                pm2 = u.GetSumSieves(td.Fdata, j);
            }
            StTxt(TextBoxSieveMass, Mass);
            TotMass[index2] = pm2;
            td.Fdata[(int)T30FDATA.TotMassRet] -= (float)pm;
            td.Fdata[(int)T30FDATA.TotMassRet] += (float)pm2;
            // The label at Items.Count * 5 is the first label of the Total row, just after the
            // last sieve or pan row.
            gridLbls[ComboSieveSizes.Items.Count * 5].Content = Math.Round(td.Fdata[(int)T30FDATA.TotMassRet], 1, MidpointRounding.AwayFromZero).ToString();

            // Without MT30 the row shows 0 percent, avoiding a division by zero.
            if (td.Fdata[(int)T30FDATA.MT30] == 0)
                PerRet[index2] = 0.00M;
            else
                PerRet[index2] = TotMass[index2] / (decimal)(td.Fdata[(int)T30FDATA.MT30]) * 100.00M;
            gridLbls[ComboSieveSizes.SelectedIndex * 5].Content = Math.Round(TotMass[index2], 1, MidpointRounding.AwayFromZero).ToString();
            gridLbls[ComboSieveSizes.SelectedIndex * 5 + 1].Content = Math.Round(PerRet[index2], 1, MidpointRounding.AwayFromZero).ToString();
            SetPerRetTotal();
        }

        /// <summary>
        /// Shows the stored mass and correction for the current combo choices, with zero shown as
        /// an empty box. A cleared combo has index -1 and is ignored.
        /// </summary>
        private void GetSieveMass()
        {
            if (this.td.Fdata != null && this.ComboSieveSizes.SelectedIndex > -1)
            {
                // Handlers are removed so filling the boxes does not write the same values back
                // through GetWeight.
                TextBoxSieveMass.TextChanged -= TextBox_TextChanged;
                TextBoxSieveACF.TextChanged -= TextBox_TextChanged;
                int j = sieveIndexes[ComboSieveSizes.SelectedIndex];
                int k = 0;
                float s;
                if (ComboSieveSizes.SelectedIndex == ComboSieveSizes.Items.Count - 1)
                {
                    LblExSieve.Visibility = ComboExtraSieve.Visibility = Visibility.Hidden;
                }
                else
                {
                    LblExSieve.Visibility = ComboExtraSieve.Visibility = Visibility.Visible;
                    k = ComboExtraSieve.SelectedIndex * ((int)T30FDATA.M2S0 - (int)T30FDATA.M1S0);
                }
                // For the pan, j is Mpan and k stays 0.
                s = td.Fdata[j + k];
                if (s == 0.0f)
                    TextBoxSieveMass.Text = "";
                else
                    TextBoxSieveMass.Text = s.ToString();
                if (ComboSieveSizes.SelectedIndex == ComboSieveSizes.Items.Count - 1)
                {
                    s = td.Fdata[(int)T30FDATA.Cpan];
                }
                else
                {
                    // The correction is addressed by sieve position, whichever of the three mass
                    // slots is shown.
                    s = td.Fdata[j - (int)T30FDATA.M1S0 + (int)T30FDATA.C0];
                }
                if (s == 0.0f)
                    TextBoxSieveACF.Text = "";
                else
                    TextBoxSieveACF.Text = s.ToString();
                TextBoxSieveMass.TextChanged += TextBox_TextChanged;
                TextBoxSieveACF.TextChanged += TextBox_TextChanged;
            }
        }

        /// <summary>
        /// Adds one bordered, centred label to gridRes at the given cell. Column 0 holds the sieve
        /// names and is kept out of gridLbls, so each row contributes five list entries.
        /// </summary>
        private void GetLabel(string s, int row, int column, double[] w)
        {
            Label l = new Label();
            l.Content = s;
            l.FontSize = 13.5;
            l.Padding = new Thickness(0);
            l.HorizontalAlignment = HorizontalAlignment.Center;
            l.BorderThickness = new Thickness(1);
            l.BorderBrush = Brushes.Black;
            l.HorizontalContentAlignment = HorizontalAlignment.Center;
            l.Width = w[column];
            if (column != 0)
                this.gridLbls.Add(l);
            Grid.SetRow(l, row);
            Grid.SetColumn(l, column);
            this.gridRes.Children.Add(l);
        }

        /// <summary>
        /// Moves focus to the next field for an Enter key, keyed by the Tag of the field just left.
        /// Matches are case-sensitive, unlike GetWeight's.
        /// </summary>
        private void SetFocus(string s)
        {
            switch (s)
            {
                case "CI":
                    this.ProjIdTextBox.Focus();
                    break;
                case "PI":
                    this.MixtypeTextBox.Focus();
                    break;
                case "LN":
                    this.TechTextBox.Focus();
                    break;
                case "MI":
                    this.SourceTextBox.Focus();
                    break;
                case "DP":
                    this.SourceTextBox.Focus();
                    break;
                case "SI":
                    this.SampleNumTextBox.Focus();
                    break;
                case "SN":
                    this.SampleSizeTextBox.Focus();
                    break;
                case "SS":
                    this.SampledByTextBox.Focus();
                    break;
                case "SB":
                    this.SampleDatePicker.Focus();
                    break;
                case "TK":
                    this.CustomerInfoTextBox.Focus();
                    break;
                case "MfT308":
                    this.TextBoxMT30.Focus();
                    break;
                case "MT30":
                    this.TextBoxMfT308.Focus();
                    break;
                case "MfT308F":
                    this.TxtBxMT30f.Focus();
                    break;
                case "MT30F":
                    this.TxtBxMT255f.Focus();
                    break;
                case "MT255F":
                    this.TbMinMat.Focus();
                    break;
                case "TbMinMat":
                    this.ComboSieveSizes.Focus();
                    break;
                case "CMBS":
                    this.ComboExtraSieve.Focus();
                    break;
                case "CMBES":
                    this.TextBoxSieveMass.Focus();
                    break;
                case "SV":
                    this.TextBoxSieveACF.Focus();
                    break;
                case "ACF":
                    this.SampleNumTextBox2.Focus();
                    break;
                case "SN2":
                    this.TxtBxMfT308f.Focus();
                    break;
            }
        }

        /// <summary>
        /// Saves the new mode to settings and to td, sets both radios to match and recomputes. The
        /// grid itself is only rebuilt at the next Grid_Loaded, because GridLoaded is cleared.
        /// </summary>
        private void RadBtnChanged(bool b)
        {
            // Setting IsChecked on the other radio would otherwise raise Checked again and
            // re-enter this method.
            this.RadioButtonCumulative.Checked -= RadioButtonCumulative_Checked;
            this.RadioButtonIndividual.Checked -= RadioButtonIndividual_Checked;
            Properties.Settings1.Default.IsCumulative = b;
            Properties.Settings1.Default.Save();
            
            if (td.Idata != null)
            {
                this.RadioButtonCumulative.IsChecked = b;
                this.RadioButtonIndividual.IsChecked = !b;
                td.Idata[(int)T30IDATA.isCumulative] = b ? 1 : 0;
                GridLoaded = false;
                ReCalcPr();
            }
            RadioButtonCumulative.Checked += RadioButtonCumulative_Checked;
            RadioButtonIndividual.Checked += RadioButtonIndividual_Checked;
        }

        private void SampleDatePicker_CalendarClosed(object sender, RoutedEventArgs e)
        {
            SetFocus("DP");
        }

        /// <summary>
        /// Enter moves focus along the chain in SetFocus using the box's Tag.
        /// </summary>
        private void TextBoxMass_PreviewKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Enter) {
                var foc = ((TextBox)sender).Tag.ToString();
                if (foc is string t) SetFocus(t);
            }
        }

        /// <summary>
        /// The input is blocked whenever the Utils helper returns true for the typed text.
        /// </summary>
        private void TextBoxFloat_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            e.Handled = Utils.TextBoxFloat_PreviewTextInput(sender, e.Text);
        }

        /// <summary>
        /// An Enter key is swallowed once the box holds MaxLines lines, so no further line can
        /// start.
        /// </summary>
        private void CoInfoTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var t = (TextBox)sender;
            if (t.LineCount >= t.MaxLines && e.Key == Key.Enter)
                e.Handled = true;
        }

        /// <summary>
        /// Updates the Back button style, stores the tab index in td, and refreshes the page label
        /// and progress bar.
        /// </summary>
        private void TabControlT30Test_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The event can fire during InitializeComponent, before BtnBack is assigned.
            if (BtnBack == null) return;
            if (TabControlT30Test.SelectedIndex == 0)
            {
                BtnBack.Content = "Cancel";
                BtnBack.Foreground = BtnBack.BorderBrush = Brushes.Red;
            }
            else if (TabControlT30Test.SelectedIndex == TabControlT30Test.Items.Count)
            {
                BtnBack.Content = "Back";
                BtnBack.Foreground = BtnBack.BorderBrush = I2Blue;
            }
            else
            {
                BtnBack.Content = "Back";
                BtnBack.Foreground = BtnBack.BorderBrush = I2Blue;
            }

            td.Idata[(int)T30IDATA.TabIndx] = this.TabControlT30Test.SelectedIndex;

            LabelPage.Content = "Page " + (this.TabControlT30Test.SelectedIndex + 1).ToString() + " of " +
                this.TabControlT30Test.Items.Count.ToString() + " For Project T30 " + td.Sdata[(int)TestData.SDATA.wsID];
            // Progress is the index over the last index: with seven tabs, index 3 gives 3 / 6 *
            // 100 = 50.
            this.CirProgBar.Value = (int)((float)this.TabControlT30Test.SelectedIndex / (this.TabControlT30Test.Items.Count - 1) * 100);
        }

        /// <summary>
        /// Saves first and then jumps to the last tab, so the final summary reflects the saved
        /// values.
        /// </summary>
        private void ButtonSkipToEnd_Click(object sender, RoutedEventArgs e)
        {
            this.SaveData();
            this.BtnNext.Content = "FINISHED";
            this.BtnZeroScaleFinal.Visibility = Visibility.Visible;
            this.ButtonSkipToEnd.Visibility = Visibility.Collapsed;
            this.TabControlT30Test.SelectedIndex = this.TabControlT30Test.Items.Count - 1;
            CalcAll();
        }

        /// <summary>
        /// The whole control is disabled while the scale zeroes, so no input arrives mid-operation.
        /// </summary>
        private async void BtnZeroScale_Click(object sender, RoutedEventArgs e)
        {
            IsEnabled = false;
            Button btn = (Button)sender;
            Task z = mw.ZeroScale();
            await z;
            IsEnabled = true;
        }

        /// <summary>
        /// Reads the scale and passes the value to GetWeight under the button's Tag. float.MinValue
        /// is treated as a failed read and changes nothing.
        /// </summary>
        private async void BtnReadScale_Click(object sender, RoutedEventArgs e)
        {
            IsEnabled = false;

            var b = (Button)sender;
            float m = await mw.ReadScaleValue();
            if (b.Tag != null && m != float.MinValue)
            {
                var t = b.Tag.ToString();
                if (t != null)
                {
                    GetWeight(m, t);
                    CalcAll();
                }
            }

            IsEnabled = true;
        }

        /// <summary>
        /// Takes a mass from another saved test chosen by the user. The button's Tag names the
        /// TestTypes member to open, and Enum.Parse throws when it is not one.
        /// </summary>
        private void BtnLoadPrevTest_Click(object sender, RoutedEventArgs e)
        {
            Utils u = new Utils();
            string file;
            var b = (Button)sender;
            string s = b.Tag.ToString();
            if (b.Name != null && s != null)
            {
                _ = int.TryParse(b.Name.Substring(b.Name.Length - 1), out int ButtonIndex);
                int ButtonTestType = (int)Enum.Parse<TestData.TestTypes>(s);
                TestData t = u.OpenXml(ButtonTestType, out file);
                // An empty file name leaves td and the boxes unchanged.
                if (file.Length > 0)
                {
                    if (ButtonTestType == (int)TestData.TestTypes.WaterAbsorption)
                    {
                        td.Fdata[(int)T30FDATA.MT308] = t.Fdata[(int)T308UC.TFDATA308.FinalMass];
                        // The text is set before the file name and flag, so any TextChanged it
                        // raises runs AddT308Mass first; the name and flag written afterward then
                        // stand.
                        this.TextBoxMfT308.Text = td.Fdata[(int)T30FDATA.MT308].ToString("0.###");
                        td.Sdata[(int)TestData.SDATA.MassT308File] = file;
                        T308loaded = true;
                    }
                    else
                    {
                        // The mass taken from that test is its final mass minus its container
                        // mass.
                        float tempM = t.Fdata[(int)T255UC.T255FDATA.FinalMass] - t.Fdata[(int)T255UC.T255FDATA.ConMass];
                        td.Fdata[(int)T30FDATA.MT255] = tempM;
                        TextBoxMT255.Text = Math.Round(tempM, 2, MidpointRounding.AwayFromZero).ToString();
                        td.Sdata[(int)TestData.SDATA.MassT255File] = file;
                        T255loaded = true;
                    }
                }
            }
        }

        /// <summary>
        /// Any box whose Tag is a string feeds its parsed value to GetWeight; text that does not
        /// parse, including an empty box, records 0.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var t = (TextBox)sender;
            string s = t.Tag as string;
            if (s != null)
            {
                _ = float.TryParse(t.Text, out float f);
                GetWeight(f, s);
                CalcAll();
            }
        }

        private void ComboExtraSieve_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GetSieveMass();
        }

        private void ComboSieveSizes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each new sieve starts on its first slot; resetting the extra combo can itself run
            // GetSieveMass before the explicit call.
            ComboExtraSieve.SelectedIndex = 0;
            GetSieveMass();
        }

        /// <summary>
        /// Steps back one tab, with page-specific handling. On tab 0 it acts as Cancel and deletes
        /// the test's file, and the test is closed only when the delete succeeds.
        /// </summary>
        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            Utils u = new Utils();
            BtnNext.Content = "Next";
            BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
            ButtonSkipToEnd.Visibility = Visibility.Visible;

            switch (TabControlT30Test.SelectedIndex)
            {
                case 0:
                    if (u.DeleteFile(td.Sdata[(int)TestData.SDATA.FileName]))
                        mw.EndRemoveTest(this);
                    ButtonSkipToEnd.Visibility = Visibility.Hidden;
                    break;

                case 1:
                    // Leaving tab 1 reloads page one from td, so edits there that were never saved
                    // are dropped.
                    LoadPage1Data();
                    ButtonSkipToEnd.Visibility = Visibility.Collapsed;
                    TabControlT30Test.SelectedIndex = 0;
                    break;

                case 2:
                    BtnNext.Content = "Guided Mode";
                    TabControlT30Test.SelectedIndex = 1;
                    break;

                // Tab 4 differs from the default only in showing the final zero button; tab 6
                // matches the default.
                case 4:
                    BtnZeroScaleFinal.Visibility = Visibility.Visible;
                    this.ButtonSkipToEnd.Visibility = Visibility.Visible;
                    TabControlT30Test.SelectedIndex = this.TabControlT30Test.SelectedIndex - 1;
                    break;

                case 6:
                    this.ButtonSkipToEnd.Visibility = Visibility.Visible;
                    TabControlT30Test.SelectedIndex = this.TabControlT30Test.SelectedIndex - 1;
                    break;

                default:
                    this.ButtonSkipToEnd.Visibility = Visibility.Visible;
                    TabControlT30Test.SelectedIndex = this.TabControlT30Test.SelectedIndex - 1;
                    break;
            }
        }

        /// <summary>
        /// Advances one tab and saves, except on the first and last tabs. The last two tabs are
        /// mapped to 3000 and 3001 before the switch, so they take those cases even when their
        /// index matches a fixed case.
        /// </summary>
        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            BtnNext.Content = "Next";
            int j = TabControlT30Test.SelectedIndex;
            BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
            if (j == TabControlT30Test.Items.Count - 2)
                j = 3000;
            if (j == TabControlT30Test.Items.Count - 1)
                j = 3001;

            switch (j)
            {
                // Leaving tab 0 only copies page one into td and returns before SaveData runs.
                case 0:
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    TabControlT30Test.SelectedIndex = 1;
                    this.GetPage1Data();
                    BtnNext.Content = "Guided Mode";
                    return;

                case 2:
                    BtnZeroScaleFinal.Visibility = Visibility.Visible;
                    this.TabControlT30Test.SelectedIndex = this.TabControlT30Test.SelectedIndex + 1;
                    this.ButtonSkipToEnd.Visibility = Visibility.Visible;
                    break;

                case 4:
                    this.TabControlT30Test.SelectedIndex = this.TabControlT30Test.SelectedIndex + 1;
                    this.ButtonSkipToEnd.Visibility = Visibility.Visible;
                    break;

                default:
                    this.TabControlT30Test.SelectedIndex = this.TabControlT30Test.SelectedIndex + 1;
                    BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    break;

                // Entering the last tab recalculates so the summary is current.
                case 3000:
                    this.TabControlT30Test.SelectedIndex = this.TabControlT30Test.SelectedIndex + 1;
                    CalcAll();
                    BtnZeroScaleFinal.Visibility = Visibility.Visible;
                    this.ButtonSkipToEnd.Visibility = Visibility.Collapsed;
                    this.BtnNext.Content = "FINISHED";
                    break;

                // On the last tab, Next finishes: it recalculates, saves and closes the test, then
                // returns so it does not save twice.
                case 3001:
                    CalcAll();
                    this.SaveData();
                    mw.EndRemoveTest(this);
                    return;
            }
            // Every other step saves on leaving a tab.
            this.SaveData();
        }

        /// <summary>
        /// Recalculates and saves before handing the test type, file name and project ID to the
        /// main window.
        /// </summary>
        private void BtnCreatePdf_Click(object sender, RoutedEventArgs e)
        {
            CalcAll();
            this.SaveData();
            mw.CheckAll(this, (int)TestData.TestTypes.SieveWithT30, td.Sdata[(int)TestData.SDATA.FileName], td.Sdata[(int)TestData.SDATA.wsID]);
        }

        /// <summary>
        /// Text that exceeds MaxLines is rolled back with Undo.
        /// </summary>
        private void LimitNumLInes_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (textBox.LineCount > textBox.MaxLines)
            {
                // The undo is queued on the dispatcher so it runs after this TextChanged handler
                // has returned.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, (Action)(() =>
                {
                    textBox.Undo();
                }));
            }
        }

        /// <summary>
        /// Boxes tagged H1 and H2 write their parsed value, or 0 when the text does not parse,
        /// straight into fixed Fdata slots.
        /// </summary>
        private void Height_TextChanged(object sender, TextChangedEventArgs e)
        {
            var t = (TextBox)sender;
            float.TryParse(t.Text, out float f);
            string s = t.Tag.ToString();
            switch (s)
            {
                case "H1":
                    td.Fdata[17] = f;
                    break;
                case "H2":
                    td.Fdata[18] = f;
                    break;
            }
        }

        /// <summary>
        /// Keeps the two sample-number boxes identical and writes the value into td. A box tagged
        /// SN copies into SampleNumTextBox2; any other tag copies into SampleNumTextBox.
        /// </summary>
        private void SamNumTxBx2_TextChanged(object sender, TextChangedEventArgs e)
        {
            var t = (TextBox)sender;
            if (t == null) return;
            var s = t.Tag.ToString();
            if (s == null) return;

            // Both handlers are removed so the copy into the other box does not trigger this
            // method again.
            SampleNumTextBox2.TextChanged -= SamNumTxBx2_TextChanged;
            SampleNumTextBox.TextChanged -= SamNumTxBx2_TextChanged;
            string ans = t.Text;
            // Only a difference from the stored number sets changed, which SaveData then passes to
            // SaveTestData.
            if (!td.Sdata[(int)TestData.SDATA.wsSampleNumber].Equals(t.Text))
            {
                changed = true;
            }
            if (s.Equals("SN"))
            {
                SampleNumTextBox2.Text = ans;
            }
            else
            {
                SampleNumTextBox.Text = ans;
            }
            td.Sdata[(int)TestData.SDATA.wsSampleNumber] = ans;
            SampleNumTextBox2.TextChanged += SamNumTxBx2_TextChanged;
            SampleNumTextBox.TextChanged += SamNumTxBx2_TextChanged;
        }

        /// <summary>
        /// Cumulative mode hides the Total row by giving it zero height.
        /// </summary>
        private void RadioButtonCumulative_Checked(object sender, RoutedEventArgs e)
        {
            GridRowTotal.Height = new GridLength(0);
            RadBtnChanged(true);
        }

        private void RadioButtonIndividual_Checked(object sender, RoutedEventArgs e)
        {
            GridRowTotal.Height = GridLength.Auto;
            RadBtnChanged(false);
        }

        /// <summary>
        /// The current test is recalculated and saved before the main window switches to the
        /// repeat.
        /// </summary>
        private void BtnRepeatTest_Click(object sender, RoutedEventArgs e)
        {
            CalcAll();
            SaveData();
            // A repeat test copies only the customer, project, source, sample details, sample
            // date, mode and sieve selection. All masses start empty.
            TestData n = new TestData((int)TestData.TestTypes.SieveWithT30);
            n.customer.Sdata[0] = td.customer.Sdata[0];
            n.Idata[(int)T30IDATA.isCumulative] = td.Idata[(int)T30IDATA.isCumulative];
            n.Idata[(int)T30IDATA.SieveCheckBoxes] = (int)SieveCheckBoxes;
            n.Sdata[(int)TestData.SDATA.wsID] = td.Sdata[(int)TestData.SDATA.wsID];
            n.Sdata[(int)TestData.SDATA.wsSource] = td.Sdata[(int)TestData.SDATA.wsSource];
            n.Sdata[(int)TestData.SDATA.wsSampleNumber] = td.Sdata[(int)TestData.SDATA.wsSampleNumber];
            n.Sdata[(int)TestData.SDATA.wsSampleBy] = td.Sdata[(int)TestData.SDATA.wsSampleBy];
            n.Sdata[(int)TestData.SDATA.wsSampleSize] = td.Sdata[(int)TestData.SDATA.wsSampleSize];
            n.DtData[1] = td.DtData[1];
            mw.RepeatTest(this, n);
        }

        /// <summary>
        /// Enter on a combo moves focus by its Tag and is marked handled, so the combo does not act
        /// on it.
        /// </summary>
        private void ComboBoxSV_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var c = (ComboBox)sender;
            if (c != null && e.Key == Key.Enter)
            {
                var t = c.Tag.ToString();
                if (t != null) SetFocus(t);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Rebuilds the results grid, the sieve combo and sieveIndexes from SieveCheckBoxes unless
        /// GridLoaded is set. Example: mask 0b101 gives rows for positions 0 and 2, then Pan and
        /// Total; sieveIndexes becomes M1S0, M1S2 and Mpan, and gridLbls holds 20 labels.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            Utils u = new Utils();
            if (GridLoaded)
                return;
            // The mask used for this layout is stored in td so it is saved with the test.
            td.Idata[(int)T30IDATA.SieveCheckBoxes] = (int)SieveCheckBoxes;
            this.gridRes.Children.Clear();
            this.gridRes.ColumnDefinitions.Clear();
            this.gridRes.RowDefinitions.Clear();
            RowDefinition r;
            // Column widths in pixels for sieve name, mass retained, percent retained, percent
            // passing, correction and corrected passing.
            double[] w = { 104, 110, 85, 60, 79, 70 };
            for (int i = 0; i < w.Length; i++)
            {
                ColumnDefinition x = new ColumnDefinition();
                x.Width = new GridLength(w[i]);
                this.gridRes.ColumnDefinitions.Add(x);
            }
            int n = 0;
            this.gridLbls = new List<Label>();
            // Clearing the combo raises SelectionChanged with index -1, which GetSieveMass
            // ignores.
            ComboSieveSizes.Items.Clear();
            sieveIndexes = new List<int>();
            int j;
            for (j = 0; j < u.Svmm.Length; ++j)
            {
                // Bit j selects sieve position j; positions run up to the length of Utils' sieve
                // list.
                if ((SieveCheckBoxes & (1 << j)) != 0)
                {
                    sieveIndexes.Add(j + (int)T30FDATA.M1S0);
                    r = new RowDefinition();
                    this.gridRes.RowDefinitions.Add(r);
                    string s = u.GetSieveStr(j);
                    GetLabel(s, n, 0, w);//Sieve Size Column
                    this.ComboSieveSizes.Items.Add(s);
                    GetLabel(u.Rf(TotMass[j], 1), n, 1, w);//Mass Retained Column
                    GetLabel(u.Rf(PerRet[j], 1), n, 2, w);//Percent Retained Column
                    GetLabel(u.Rf(PerPass[j], 1), n, 3, w);//Percent Passing Column
                    GetLabel(u.Rf((decimal)(td.Fdata[(int)T30FDATA.C0 + j]), 2), n, 4, w);//Sieve Correction Column
                    GetLabel(u.Rf(RepPerPass[j], 1), n, 5, w);//Normalized Percent Passing Column
                    n++;
                }
            }
            // After the loop, j equals the sieve count, so the pan row reads the array slot after
            // the last sieve and the correction at C0 plus that count.
            r = new RowDefinition();
            this.gridRes.RowDefinitions.Add(r);
            GetLabel("Pan", n, 0, w);//Pan
            this.ComboSieveSizes.Items.Add("Pan");
            sieveIndexes.Add((int)T30FDATA.Mpan);
            GetLabel(u.Rf(TotMass[j], 1), n, 1, w);//Mass Retained Column
            GetLabel(u.Rf(PerRet[j], 1), n, 2, w);//Percent Retained Column
            GetLabel(u.Rf(PerPass[j], 1), n, 3, w);//Percent Passing Column
            GetLabel(u.Rf((decimal)(td.Fdata[(int)T30FDATA.C0 + j]), 2), n, 4, w);//Sieve Correction Column
            GetLabel(u.Rf(RepPerPass[j], 1), n, 5, w);//Normalized Percent Passing Column
            n++;
            // A new row object is created on each rebuild, so the field always refers to the row
            // currently in the grid for the radio handlers.
            GridRowTotal = new RowDefinition()
            {
                Name = "GridRowTotal"
            };
            this.gridRes.RowDefinitions.Add(GridRowTotal);
            GetLabel("Total", n, 0, w);//Total Row
            GetLabel(u.Gs(TotMass, SieveCheckBoxes, 1), n, 1, w);//Mass Retained Column
            GetLabel(u.Gs(PerRet, SieveCheckBoxes, 1), n, 2, w);//Percent Retained Column
            GetLabel(u.Gs(PerPass, SieveCheckBoxes, 1), n, 3, w);//Percent Passing Column
            GetLabel("", n, 4, w);//Sieve Correction Column
            GetLabel(u.Gs(RepPerPass, SieveCheckBoxes, 1), n, 5, w);//Normalized Percent Passing Column
            // Selecting the first sieve fills the mass and correction boxes through GetSieveMass.
            ComboSieveSizes.SelectedIndex = 0;
            GridLoaded = true;
            if (RadioButtonCumulative.IsChecked.GetValueOrDefault())
                GridRowTotal.Height = new GridLength(0);
        }

        /// <summary>
        /// Creates one check box per sieve once, filling each column top to bottom. Example: with
        /// three row definitions, positions 0 to 2 go in column 0 and position 3 starts column 1.
        /// </summary>
        private void GridCheckBoxes_Loaded(object sender, RoutedEventArgs e)
        {
            if (GridCheckBoxesLoaded)
                return;
            Utils u = new Utils();
            uint tempU = this.SieveCheckBoxes;
            int j = 0, p = 0;
            for (int i = 0; i < u.Svmm.Length; ++i)
            {
                CheckBox c = new()
                {
                    Content = u.GetSieveStr(i),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Tag = i.ToString(),
                    IsChecked = (tempU & (1 << i)) != 0
                };
                c.Checked += SieveCkBx_Checked;
                c.Unchecked += SieveCkBx_UnChecked;
                c.KeyDown += CkBx_KeyDown;
                Grid.SetRow(c, p);
                Grid.SetColumn(c, j);
                this.GridSieveCheckBoxes.Children.Add(c);
                if (p == this.GridSieveCheckBoxes.RowDefinitions.Count - 1)
                {
                    p = 0;
                    ++j;
                }
                else p++;
            }
            GridCheckBoxesLoaded = true;
        }

        /// <summary>
        /// Enter toggles the box, so the list can be set from the keyboard.
        /// </summary>
        private void CkBx_KeyDown(object sender, KeyEventArgs e)
        {
            var cb = (CheckBox)sender;
            if (e.Key == Key.Enter)
                cb.IsChecked = !cb.IsChecked;
        }

        /// <summary>
        /// The Tag holds the sieve position; the bit is set, saved as the default selection, and
        /// the grid is marked for rebuild at the next Grid_Loaded.
        /// </summary>
        private void SieveCkBx_Checked(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(((CheckBox)sender).Tag.ToString(), out int i))
            {
                SieveCheckBoxes |= (uint)(1 << i);
                Properties.Settings1.Default.SieveCkBx = SieveCheckBoxes;
                Properties.Settings1.Default.Save();
                GridLoaded = false;
            }
        }

        private void SieveCkBx_UnChecked(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(((CheckBox)sender).Tag.ToString(), out int i))
            {
                // Clears the sieve's bit with the same save and rebuild flag as the Checked
                // handler.
                SieveCheckBoxes &= ~(uint)(1 << i);
                Properties.Settings1.Default.SieveCkBx = SieveCheckBoxes;
                Properties.Settings1.Default.Save();
                GridLoaded = false;
            }
        }
    }
}
