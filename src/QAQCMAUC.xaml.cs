/*
 * Runs a tabbed QA/QC moving-average form that builds a project record in td from the Project page
 * and from QA/QC worksheet files. FillData pushes a stored td into the controls and re-parses its
 * saved worksheet paths. Edits flow back into td through the TextChanged handlers and
 * GetPage1Data, and SaveData writes td whenever the user moves between pages. ParseQAQC turns each
 * chosen worksheet into a QAQCtest and appends it to selQcs, which holds the test list and the
 * reference JMF taken from the first test, and which is also the DataContext. Selecting a test in
 * ListView1 colours its labels against that reference. RemoveTextChange and AddTextChange must
 * bracket any programmatic fill so the fill does not write back into td.
 */
namespace DordeVan
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Microsoft.Win32;

    public partial class QAQCMAUC : UserControl
    {
        /// <summary>
        /// Caps both the worksheet path slots saved from Sdata[12] (up to Sdata[41]) and the number
        /// of tests the file dialog adds.
        /// </summary>
        private readonly int MAX_TESTS = 30;
        private readonly decimal PbRatioLimit = (decimal).8;
        private readonly decimal PbRatioLimitS475A = (decimal)1.5;
        private readonly int NumGridCol = 8;
        private readonly double[] GridResWidths = { 104, 110, 85, 60, 79, 70, 50, 57 };
        /// <summary>
        /// Read once, when the control is built, and used as the file dialog's starting folder.
        /// </summary>
        private readonly string InitialDirectory = DordeVan.Properties.Settings1.Default.AppDir;

        /// <summary>
        /// The project record: Sdata holds text fields and worksheet paths, Fdata holds targets and
        /// limits, and Idata[5] holds the open tab, so FillData can reopen the same page.
        /// </summary>
        public TestData td;
        private readonly System.Windows.Media.Brush I2Blue = new SolidColorBrush(Color.FromArgb(255, 34, 64, 131));
        /// <summary>
        /// Set when the project name, project number or customer differs from td. It is passed to
        /// SaveTestData and cleared only after a save, so a change seen on page 0 survives until
        /// the next SaveData.
        /// </summary>
        private bool changed;
        private MainWindow mw;
        private bool T329loaded = false;
        private List<TextBox> gridBoxes = new();
        private readonly RowDefinition GridRowTotal = new();
        private Utils u = new();
        private bool GridLoaded;
        private CircleProgressBar CirProgBar;
        /// <summary>
        /// Holds the loaded tests plus the reference mix type, JMF number, JMF values and limits
        /// that every later test is checked against.
        /// </summary>
        private SelectedQAQCs selQcs = new();

        public QAQCMAUC(MainWindow MW, CircleProgressBar cb)
        {
            // The same type number 13 is passed to mw.CheckAll and used for the repeat test.
            td = new TestData(13);
            // td's strings are cleared and its 321 floats set to -1 before the controls exist, so
            // handlers that compare or write td.Sdata while text is being set find empty strings
            // rather than null. Fdata slots up to 320 are read later, after TargetsLimits fills
            // them.
            for (int i = 0; i < 72; i++)
            {
                td.Sdata[i] = "";
            }
            for (int i = 0; i < 321; i++)
            {
                td.Fdata[i] = -1;
            }
            InitializeComponent();
            mw = MW;
            CirProgBar = cb;
            // On the first tab, Back acts as Cancel and is shown in red. The tab handler and
            // FillData restore this same look whenever page 0 is shown.
            BtnBack.Content = "Cancel";
            BtnBack.Foreground = System.Windows.Media.Brushes.Red;
            BtnBack.BorderBrush = System.Windows.Media.Brushes.Red;

            TabControlQAQCMATest.SelectedIndex = 0;
            // Company, customer and technician start from the last values kept in settings.
            // GetPage1Data updates PrevCustomer, so the next new form shows the customer used
            // last.
            CompanyInfoTextBox.Text = DordeVan.Properties.Settings1.Default.CoInfo;
            CustomerInfoTextBox.Text = DordeVan.Properties.Settings1.Default.PrevCustomer;
            TechTextBox.Text = DordeVan.Properties.Settings1.Default.Tech;

            BtnNext.Content = "Next";
            // Bindings in the view read the test list and the reference JMF from selQcs.
            DataContext = selQcs;
        }

        /// <summary>
        /// Checks a test's six JMF values, its mix type and its JMF number against selQcs, filling
        /// valValid per slot, and returns true only when all eight match. The loop leaves i at 6,
        /// so the mix type goes in slot 6 and the JMF number in slot 7. Slots 8 and 9 stay false,
        /// and ValidateValues reads only slots 0-5. The floats are compared for exact equality, so
        /// 5.2 and 5.2001 do not match.
        /// </summary>
        public bool MatchesJMF(float[] t, string mix, string jmfNo, out bool[] valValid)
        {
            valValid = new bool[10];
            // With no test loaded yet, ParseQAQC has just made this test the reference, so every
            // slot is marked as matching.
            if (selQcs.QAQCTests.Count == 0)
            {
                Array.Fill(valValid, true);
                return true;
            }

            bool ret = true;
            int i = 0;
            for (; i < 6; i++)
            {
                valValid[i] = selQcs.JMF_Values[i] == t[i];
                if (!valValid[i]) valValid.ToString();
                ret = ret && valValid[i];
            }
            valValid[i] = selQcs.JMF_MixType.Equals(mix);
            ret &= valValid[i++];
            valValid[i] = selQcs.JMF_No.Equals(jmfNo);
            ret &= valValid[i];

            return ret;
        }

        /// <summary>
        /// Loads a worksheet through u.GetTd and derives per-sieve percentages from it. It also
        /// builds the worksheet's JMF values and limits and ten test values, then appends a
        /// QAQCtest to selQcs whether or not the test matches the reference. A file whose Idata[3]
        /// is not 12 only shows a message.
        /// </summary>
        private void ParseQAQC(string path)
        {
            TestData tdd = u.GetTd(path);

            if (tdd.Idata[3] == 12)
            {
                int stop = 30;
                float[] massGrams = new float[stop];
                float[] massPerc = new float[stop];
                float[] PerPass = new float[stop];
                float[] PerRet = new float[stop];
                // Two ways of working out PerPass. When Idata[7] is positive, each sieve is taken
                // on its own: with Fdata[59] = 1000 and masses 50 and 100, massPerc is 5 and 10,
                // giving PerPass 95 and 90. Otherwise each sieve subtracts from the last positive
                // PerPass, so the same masses give 95 and then 85.
                if (tdd.Idata[7] > 0)
                {
                    for (int i = 0; i < massGrams.Length; i++)
                    {
                        // A negative mass sets all four derived values for that sieve to -1.
                        if (tdd.Fdata[4 + i] < 0)
                        {
                            massGrams[i] = massPerc[i] = PerPass[i] = PerRet[i] = -1;
                        }
                        else
                        {
                            massGrams[i] = tdd.Fdata[4 + i];
                            // Fdata[59] is the divisor for every sieve. A zero gives infinity or
                            // NaN under float rules rather than an exception.
                            massPerc[i] = (massGrams[i] / tdd.Fdata[59]) * 100;
                            PerPass[i] = 100 - massPerc[i];
                            // PerRet is PerPass plus the matching Fdata[92 + i] entry. Test_Values
                            // reads these sums.
                            PerRet[i] = PerPass[i] + tdd.Fdata[92 + i];
                        }
                    }
                }
                else
                {
                    float prevPass = 100;
                    // This loop stops one short of the array end, so slot 29 keeps its default 0
                    // in this branch. None of the slots Test_Values reads (10, 13, 15, 17 and 27)
                    // is affected.
                    for (int i = 0; i < massGrams.Length - 1; i++)
                    {
                        if (tdd.Fdata[4 + i] < 0)
                        {
                            massGrams[i] = massPerc[i] = PerPass[i] = PerRet[i] = -1;
                        }
                        else
                        {
                            massGrams[i] = tdd.Fdata[4 + i];
                            massPerc[i] = (massGrams[i] / tdd.Fdata[59]) * 100;
                            if (i > 0)
                            {
                                // Walks back to the nearest earlier sieve with a positive PerPass,
                                // skipping sieves marked -1 or at 0. If none is found, prevPass
                                // keeps the value it held before (100 at the start), because it is
                                // declared outside the loop.
                                for (int j = i - 1; j > -1; j--)
                                {
                                    if (PerPass[j] > 0)
                                    {
                                        prevPass = PerPass[j];
                                        break;
                                    }
                                }
                            }
                            PerPass[i] = prevPass - massPerc[i];
                            PerRet[i] = PerPass[i] + tdd.Fdata[92 + i];
                        }
                    }
                }

                QAQCtest qaqcTest = new();
                float[] jmf_values = new float[10];
                // Slots 0-5 come from the worksheet itself. Slots 6-9 come from the targets that
                // TargetsLimits writes into this control's own td.Fdata.
                jmf_values[0] = tdd.Fdata[132];
                jmf_values[1] = tdd.Fdata[135];
                jmf_values[2] = tdd.Fdata[137];
                jmf_values[3] = tdd.Fdata[139];
                jmf_values[4] = tdd.Fdata[149];
                jmf_values[5] = tdd.Fdata[90];
                qaqcTest.TestMixType = tdd.Sdata[7];
                qaqcTest.TestJMFNo = tdd.Sdata[8];
                // TargetsLimits overwrites td.Fdata with the targets and limits for this
                // worksheet's corrected mix type. Each parse replaces them, so td holds those of
                // the last worksheet parsed.
                u.TargetsLimits(u.CorrectType(qaqcTest.TestMixType), ref td.Fdata);
                jmf_values[6] = td.Fdata[306];
                // Slot 9 is the sum of two td.Fdata entries, 309 and 319. Entry 319 is also slot
                // 9's limit.
                jmf_values[9] = td.Fdata[309] + td.Fdata[319];
                jmf_values[7] = td.Fdata[307];
                jmf_values[8] = td.Fdata[308];

                // These are the per-slot tolerances that ValidateValues checks |JMF value - test
                // value| against.
                float[] jmf_limits = new float[10];
                jmf_limits[0] = td.Fdata[311];
                jmf_limits[1] = td.Fdata[312];
                jmf_limits[2] = td.Fdata[313];
                jmf_limits[3] = td.Fdata[314];
                jmf_limits[4] = td.Fdata[315];
                jmf_limits[5] = td.Fdata[316];
                jmf_limits[6] = td.Fdata[318];
                jmf_limits[9] = td.Fdata[319];
                jmf_limits[7] = td.Fdata[317];
                jmf_limits[8] = td.Fdata[320];

                // Only the first test sets the reference. Every test keeps its own copies in
                // Test_JmfValues and Test_LimitValues, so BtnRemovePrevTest_Click can promote a
                // later test when the first is removed.
                if (selQcs.QAQCTests.Count == 0)
                {
                    selQcs.JMF_MixType = qaqcTest.TestMixType;
                    selQcs.JMF_No = qaqcTest.TestJMFNo;
                    selQcs.JMF_Values = jmf_values;
                    selQcs.JMF_Limits = jmf_limits;
                }

                qaqcTest.Test_JmfValues = jmf_values;
                qaqcTest.Test_LimitValues = jmf_limits;

                // The slot order here matches the label order in ValidateValues: slots 0-4 are
                // PerRet at sieves 10, 13, 15, 17 and 27, and slot 5 is Fdata[79].
                qaqcTest.Test_Values[0] = PerRet[10];
                qaqcTest.Test_Values[1] = PerRet[13];
                qaqcTest.Test_Values[2] = PerRet[15];
                qaqcTest.Test_Values[3] = PerRet[17];
                qaqcTest.Test_Values[4] = PerRet[27];
                qaqcTest.Test_Values[5] = tdd.Fdata[79];
                // Three specimens, each stored 6 floats apart starting at Fdata[64]. For example,
                // 1200, 1210 and 700 with Gse 2.5 give denom 510, num/denom 2.353, and (2.5 -
                // 2.353) / 2.5 * 100 = 5.88. A zero divisor gives 0, and that 0 still counts in
                // the average.
                float[] gmb = new float[3];
                for (int i = 0; i < 3; i++)
                {
                    int d = i * 6;
                    float num = tdd.Fdata[64 + d];
                    float denom = tdd.Fdata[65 + d];
                    float Gmm = tdd.Fdata[66 + d];
                    denom -= Gmm;
                    float Gse = tdd.Fdata[41];
                    gmb[i] = (denom == 0 || Gse == 0) ? 0 : (Gse - (num / denom)) / Gse * 100;
                }
                qaqcTest.Test_Values[6] = gmb.Average();
                qaqcTest.Test_Values[7] = tdd.Fdata[36];
                // Slot 9 is filled before slot 8. Only the index matters, not the order of the
                // statements.
                qaqcTest.Test_Values[9] = tdd.Fdata[37];
                qaqcTest.Test_Values[8] = tdd.Fdata[39];

                // TestEnabled and TestValid both take the overall match, while Value_Valid keeps
                // the per-slot flags for ValidateValues.
                qaqcTest.TestEnabled = qaqcTest.TestValid = MatchesJMF(jmf_values, qaqcTest.TestMixType, qaqcTest.TestJMFNo, out bool[] b);
                qaqcTest.Value_Valid = b;
                qaqcTest.TestFilePath = path;
                selQcs.QAQCTests.Add(qaqcTest);
            }
            else
            { System.Windows.MessageBox.Show("the file at:\n\n" + path + "\n\nIs not a valid QA/QC Worksheet!", "Incorrect File Type"); }
        }

        private void CalcResults()
        {
        }

        /// <summary>
        /// Copies td into the controls and re-parses the stored worksheets, then returns the
        /// company text. Handlers are detached first so the fill neither writes back into td nor
        /// sets changed.
        /// </summary>
        public string FillData()
        {
            RemoveTextChange();
            CompanyInfoTextBox.Text = td.Sdata[0];
            CustomerInfoTextBox.Text = td.customer.Sdata[0];
            ProjNumTextBox.Text = td.Sdata[9];
            ProjNameTextBox.Text = td.Sdata[2];
            TechTextBox.Text = td.Sdata[1];
            // Reopens the tab saved in Idata[5]. Setting it also raises the tab handler, which
            // writes the same index back.
            TabControlQAQCMATest.SelectedIndex = td.Idata[5];
            // On the last tab, Next becomes FINISHED, matching what BtnNext_Click shows there.
            if (td.Idata[5] == TabControlQAQCMATest.Items.Count - 1)
            {
                BtnNext.Content = "FINISHED";
            }
            else
            {
                BtnNext.Content = "Next";
                if (td.Idata[5] == 0)

                {
                    BtnBack.Content = "Cancel";
                    BtnBack.Foreground = System.Windows.Media.Brushes.Red;
                    BtnBack.BorderBrush = System.Windows.Media.Brushes.Red;
                }
            }
            TxBxPlantLocation.Text = td.Sdata[3];
            TxBxPlantCertification.Text = td.Sdata[4];
            TxBxQcSampleDate.Text = td.Sdata[5];
            TxBxQcSampleNumber.Text = td.Sdata[6];
            TxBxMixtype.Text = td.Sdata[7];
            TxBxJMFNumber.Text = td.Sdata[8];
            // The loaded QA/QC worksheets' paths follow the slots in use, from Sdata[12].
            for (int i = 0; i < MAX_TESTS && td.Sdata[12 + i].Length > 0; i++)
                ParseQAQC(td.Sdata[12 + i]);
            // Selecting the first test raises ListView1_SelectionChanged, so its labels are
            // coloured as soon as the data appears.
            if (ListView1.Items.Count > 0 && ListView1.SelectedIndex < 0)
                ListView1.SelectedIndex = 0;
            // Reattaches the handlers removed above. This call must pair with RemoveTextChange, or
            // each change would run TextBox_TextChanged twice.
            AddTextChange();
            return td.Sdata[0];
        }

        /// <summary>
        /// Copies the Project page into td. Returns true once any project field or the customer has
        /// changed since the last save.
        /// </summary>
        private bool GetPage1Data()
        {
            // Company and technician are copied without touching changed, so only project name,
            // project number and customer mark the project as changed.
            td.Sdata[0] = CompanyInfoTextBox.Text;
            td.Sdata[1] = TechTextBox.Text;
            if (!td.customer.Sdata[0].Equals(CustomerInfoTextBox.Text))
            {
                changed = true;
                td.customer.Sdata[0] = CustomerInfoTextBox.Text;
            }
            // The settings value is saved whenever it differs, even when the project's own
            // customer did not change.
            if (!td.customer.Sdata[0].Equals(DordeVan.Properties.Settings1.Default.PrevCustomer))
            {
                DordeVan.Properties.Settings1.Default.PrevCustomer = CustomerInfoTextBox.Text;
                DordeVan.Properties.Settings1.Default.Save();
            }
            if (!td.Sdata[2].Equals(ProjNameTextBox.Text))
            {
                changed = true;
                td.Sdata[2] = ProjNameTextBox.Text;
            }
            if (!td.Sdata[9].Equals(ProjNumTextBox.Text))
            {
                changed = true;
                td.Sdata[9] = ProjNumTextBox.Text;
            }
            return changed;
        }

        /// <summary>
        /// Rewrites all MAX_TESTS path slots from the current list, then saves td along with the
        /// result of GetPage1Data.
        /// </summary>
        public void SaveData()
        {
            for (int i = 0; i < MAX_TESTS; i++)
                td.Sdata[12 + i] = i < selQcs.QAQCTests.Count ? selQcs.QAQCTests[i].TestFilePath : "";
            // GetPage1Data runs as an argument, before SaveTestData, so td already holds the
            // latest Project page when it is written.
            u.SaveTestData(ref td, GetPage1Data());
            changed = false;
            // Refreshes the box from td.Sdata[2], which SaveTestData receives by reference.
            ProjNameTextBox.Text = td.Sdata[2].ToString();
        }

        public bool CheckFinished()
        {
            return true;
        }

        private void SetText(TextBox tb, string text)
        {
            // Assigns only when the text differs, so an unchanged value raises no TextChanged.
            if (tb != null && !tb.Text.Equals(text))
            {
                tb.Text = text;
            }
        }

        /// <summary>
        /// Writes f to the label with the given format, defaulting to "0.000" (2.5 shows as
        /// "2.500"). NaN shows as blank, and a null label is ignored.
        /// </summary>
        private void SL(Label l, float f, string format)
        {
            if (l != null)
            {
                if (format.Length == 0)
                {
                    format = "0.000";
                }
                l.Content = float.IsNaN(f) ? "" : f.ToString(format);
            }
        }

        /// <summary>
        /// Marks a label bold red when red is true, and regular black otherwise.
        /// </summary>
        private void CL(Label l, bool red)
        {
            if (red)
            {
                l.Foreground = Brushes.Red;
                l.FontWeight = FontWeights.Bold;
            }
            else
            {
                l.Foreground = Brushes.Black;
                l.FontWeight = FontWeights.Regular;
            }
        }

        private void CheckCustomer(string s, string test)
        {
            // Both texts are normalised the same way before comparing: the whole text is trimmed
            // and split on newlines, the first line is kept as is, and each later line is trimmed
            // and followed by a newline. "ABC\n  Road " becomes "ABCRoad\n", so differences in
            // spacing at line ends do not raise the warning.
            string[] sArray = s.Trim().Split("\n");
            string sTest = sArray[0];
            for (int i = 1; i < sArray.Length; i++)
            {
                sTest += sArray[i].Trim() + '\n';
            }
            sArray = CustomerInfoTextBox.Text.Trim().Split("\n");
            string pTest = sArray[0];
            for (int i = 1; i < sArray.Length; i++)
            {
                pTest += sArray[i].Trim() + '\n';
            }
            if (sTest != pTest)
            {
                MessageBox.Show("Warning customer of test "+ test + " does not\nmatch the customer of this project.\n\n" +
                    "Test Customer:\n\n" + sTest + "\n" + "Project Customer:\n\n" +pTest , "Possible Incorrect Customer!");
            }
        }

        /// <summary>
        /// Shows the selected test's mix type and JMF number in red bold when they differ from the
        /// reference, then colours its ten values. With nothing selected, such as after the last
        /// test is removed, it does nothing.
        /// </summary>
        private void SetListViewValues()
        {
            int i = ListView1.SelectedIndex;
            if (i < 0)
            {
                return;
            }
            LblTstMix.Content = selQcs.QAQCTests[i].TestMixType;
            System.Windows.Media.Brush b;
            if (selQcs.QAQCTests[i].TestMixType == selQcs.JMF_MixType)
            {
                LabMix.Foreground = LblTstMix.Foreground = b = Brushes.Black;
                LabMix.ToolTip = LblTstMix.ToolTip = "Test 'Mix Type' matches the JMF value";
                LabMix.FontWeight = LblTstMix.FontWeight = FontWeights.Regular;
            }
            else
            {
                LabMix.Foreground = LblTstMix.Foreground = b = Brushes.Red;
                LabMix.ToolTip = LblTstMix.ToolTip = "Test 'Mix Type' does NOT match the JMF value";
                LabMix.FontWeight = LblTstMix.FontWeight = FontWeights.Bold;
            }
            LblTstJmfNo.Content = selQcs.QAQCTests[i].TestJMFNo;
            if (selQcs.QAQCTests[i].TestJMFNo == selQcs.JMF_No)
            {
                LabJmf.Foreground = LblTstJmfNo.Foreground = b = Brushes.Black;
                LabJmf.ToolTip = LblTstJmfNo.ToolTip = "Test 'JMF No.' matches the JMF value";
                LabJmf.FontWeight = LblTstJmfNo.FontWeight = FontWeights.Regular;
            }
            else
            {
                LabJmf.Foreground = LblTstJmfNo.Foreground = b = Brushes.Red;
                LabJmf.ToolTip = LblTstJmfNo.ToolTip = "Test 'JMF No.' does NOT match the JMF value";
                LabJmf.FontWeight = LblTstJmfNo.FontWeight = FontWeights.Bold;
            }
            ValidateValues(selQcs.QAQCTests[i].Test_Values, selQcs.QAQCTests[i].Value_Valid);
        }

        /// <summary>
        /// Maps each of the ten slots to a pair of labels: the test value and its JMF label. Slot 8
        /// has no case of its own, so it takes the default PP labels.
        /// </summary>
        private void ValidateValues(float[] v, bool[] ba)
        {
            for (int i = 0; i < 10; i++)
            {
                Label lblTest;
                Label lblJMF;
                switch (i)
                {
                    case 0:
                        lblTest = LblTst125;
                        lblJMF = Lab125;
                        break;
                    case 1:
                        lblTest = LblTst475;
                        lblJMF = Lab475;
                        break;
                    case 2:
                        lblTest = LblTst236;
                        lblJMF = Lab236;
                        break;
                    case 3:
                        lblTest = LblTst118;
                        lblJMF = Lab118;
                        break;
                    case 4:
                        lblTest = LblTst075;
                        lblJMF = Lab075;
                        break;
                    case 5:
                        lblTest = LblTstBind;
                        lblJMF = LabBind;
                        break;
                    case 6:
                        lblTest = LblTstVTM;
                        lblJMF = LabVtm;
                        break;
                    case 7:
                        lblTest = LblTstVMA;
                        lblJMF = LabVma;
                        break;
                    case 9:
                        lblTest = LblTstVFA;
                        lblJMF = LabVfa;
                        break;
                    default:
                        lblTest = LblTstPP;
                        lblJMF = LabPp;
                        break;
                }

                lblTest.Content = v[i].ToString("0.0");
                // Values are compared as decimals, with the difference and the limit both rounded
                // to two places, so a difference exactly at the limit counts as within it. With a
                // JMF of 5.2 and a limit of 0.4, 5.6 stays black and 5.65 (a difference of 0.45)
                // turns red.
                decimal jmf_value = (decimal)selQcs.JMF_Values[i];
                decimal jmf_limit = Math.Round((decimal)selQcs.JMF_Limits[i], 2);
                decimal testValue = (decimal)v[i];
                if (Math.Round(Math.Abs(jmf_value - testValue), 2) > jmf_limit)
                {
                    lblTest.Foreground = Brushes.Red;
                    lblTest.ToolTip = "Value is outside the range required for the moving average";
                    lblTest.FontWeight = FontWeights.Bold;
                }
                else
                {
                    lblTest.Foreground = Brushes.Black;
                    lblTest.ToolTip = "Value is within the range required for the moving average";
                    lblTest.FontWeight = FontWeights.Regular;
                }
                // Only the first six slots carry per-value JMF flags from MatchesJMF, so only
                // their JMF labels are recoloured.
                if (i < 6)
                {
                    if (ba[i])
                    {
                        lblJMF.Foreground = Brushes.Black;
                        lblJMF.ToolTip = "Test JMF Value is Valid";
                        lblJMF.FontWeight = FontWeights.Regular;
                    }
                    else
                    {
                        lblJMF.Foreground = Brushes.Red;
                        lblJMF.ToolTip = "Test JMF Value is NOT Valid";
                        lblJMF.FontWeight = FontWeights.Bold;
                    }
                }
            }
        }

        //----------------------------------------------------Text Changed-Events----

        private void LimitNumLInes_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            // When an edit pushes the line count past MaxLines, Undo is queued through the
            // dispatcher rather than called here, so it runs after this change event has finished.
            if (tb.LineCount > tb.MaxLines)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(delegate
                {
                    tb.Undo();
                }));
                e.Handled = true;
            }
            // The text is stored even when it is over the limit. The Undo then raises TextChanged
            // again, which stores the restored text.
            switch (tb.Tag.ToString())
            {
                case "CI":
                    td.Sdata[0] = tb.Text.Trim();
                    break;
                case "CU":
                    td.customer.Sdata[0] = tb.Text.Trim();
                    break;
            }
        }

        /// <summary>
        /// Copies a tagged box's trimmed text into its td.Sdata slot. The tag is trimmed and
        /// upper-cased before matching. Only the project name (LN) and project number (PI) also set
        /// changed, and any other tag leaves td untouched.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (tb != null && tb.Tag != null)
            {
                string tg = tb.Tag.ToString()!.Trim().ToUpper();
                string v = tb.Text.Trim();
                _ = float.TryParse(v.Trim(), out _);
                switch (tg)
                {
                    case "LN":
                        // A new project name or number re-paths the file on the next save.
                        changed |= !td.Sdata[2].Equals(v);
                        td.Sdata[2] = v;
                        break;
                    case "PI":
                        changed |= !td.Sdata[9].Equals(v);
                        td.Sdata[9] = v;
                        break;
                    case "TK":
                        td.Sdata[1] = v;
                        break;
                    case "PL":
                        td.Sdata[3] = v;
                        break;
                    case "PC":
                        td.Sdata[4] = v;
                        break;
                    case "QD":
                        td.Sdata[5] = v;
                        break;
                    case "QN":
                        td.Sdata[6] = v;
                        break;
                    case "JN":
                        td.Sdata[8] = v;
                        break;
                    case "MX":
                        td.Sdata[7] = v;
                        break;
                }
            }
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves focus to the box that SetFocus pairs with the sender's Tag. The key is
            // not marked handled, so the box still receives it.
            if (e.Key == Key.Enter)
            {
                string s = ((TextBox)sender).Tag.ToString();
                if (s != null)
                {
                    SetFocus(s);
                }
            }
        }

        private void CompanyInfoTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            // In this multi-line box, Enter inserts a new line until the line count reaches
            // MaxLines, and only then moves focus on.
            if (e.Key == Key.Enter && tb.LineCount >= tb.MaxLines)
            {
                string s = tb.Tag.ToString();
                if (s != null)
                {
                    SetFocus(s);
                }
            }
        }

        private void TextBoxFloat_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Blocks any typed text containing characters other than digits, '.' or '-'. It does
            // not check their order, so "1-2." is accepted.
            System.Text.RegularExpressions.Regex NotFloatRegex = new("[^0-9.-]+");  //regex that matches disallowed text
            e.Handled = NotFloatRegex.IsMatch(e.Text);
        }

        /// <summary>
        /// Detaches TextBox_TextChanged from the listed boxes so FillData can set their text
        /// without writing into td. AddTextChange restores the same list.
        /// </summary>
        private void RemoveTextChange()
        {
            TbMoistA.TextChanged -= TextBox_TextChanged;
            TbMoistB.TextChanged -= TextBox_TextChanged;
            TbIgnitionMb.TextChanged -= TextBox_TextChanged;
            TbIgnitionMV.TextChanged -= TextBox_TextChanged;
            TbIgnitionMbs1.TextChanged -= TextBox_TextChanged;
            TbIgnitionMbs2.TextChanged -= TextBox_TextChanged;
            AdjBinderConTextBox.TextChanged -= TextBox_TextChanged;
            TxBxPlantLocation.TextChanged -= TextBox_TextChanged;
            TxBxPlantCertification.TextChanged -= TextBox_TextChanged;
            TxBxQcSampleDate.TextChanged -= TextBox_TextChanged;
            TxBxQcSampleNumber.TextChanged -= TextBox_TextChanged;
            TxBxJMFNumber.TextChanged -= TextBox_TextChanged;
            TxBxMixtype.TextChanged -= TextBox_TextChanged;
            TxBxJMFPba.TextChanged -= TextBox_TextChanged;
            TxBxJMFGse.TextChanged -= TextBox_TextChanged;
            TxBxJMFGsb.TextChanged -= TextBox_TextChanged;
            TxBxMDGb.TextChanged -= TextBox_TextChanged;
            TxBxJMFBinder.TextChanged -= TextBox_TextChanged;
            Tb209A.TextChanged -= TextBox_TextChanged;
            Tb209B.TextChanged -= TextBox_TextChanged;
            Tb209C.TextChanged -= TextBox_TextChanged;
            Tb209D.TextChanged -= TextBox_TextChanged;
        }

        private void AddTextChange()
        {
            TbMoistA.TextChanged += new(TextBox_TextChanged);
            TbMoistB.TextChanged += new(TextBox_TextChanged);
            TbIgnitionMb.TextChanged += new(TextBox_TextChanged);
            TbIgnitionMV.TextChanged += new(TextBox_TextChanged);
            TbIgnitionMbs1.TextChanged += new(TextBox_TextChanged);
            TbIgnitionMbs2.TextChanged += new(TextBox_TextChanged);
            AdjBinderConTextBox.TextChanged += new(TextBox_TextChanged);
            TxBxPlantLocation.TextChanged += new(TextBox_TextChanged);
            TxBxPlantCertification.TextChanged += new(TextBox_TextChanged);
            TxBxQcSampleDate.TextChanged += new(TextBox_TextChanged);
            TxBxQcSampleNumber.TextChanged += new(TextBox_TextChanged);
            TxBxJMFNumber.TextChanged += new(TextBox_TextChanged);
            TxBxMixtype.TextChanged += new(TextBox_TextChanged);
            TxBxJMFPba.TextChanged += new(TextBox_TextChanged);
            TxBxJMFGse.TextChanged += new(TextBox_TextChanged);
            TxBxJMFGsb.TextChanged += new(TextBox_TextChanged);
            TxBxMDGb.TextChanged += new(TextBox_TextChanged);
            TxBxJMFBinder.TextChanged += new(TextBox_TextChanged);
            Tb209A.TextChanged += new(TextBox_TextChanged);
            Tb209B.TextChanged += new(TextBox_TextChanged);
            Tb209C.TextChanged += new(TextBox_TextChanged);
            Tb209D.TextChanged += new(TextBox_TextChanged);
        }

        /// <summary>
        /// Maps a Tag to the next box in Enter order, then selects its text so typing replaces it.
        /// Unknown tags do nothing. The Y grid moves along a row (S, A to E), then to the next row,
        /// and wraps from Y2E to Y0S. The BP, CF and PS boxes run in one loop back to BP1.
        /// </summary>
        private void SetFocus(string s)
        {
            TextBox tb;
            switch (s)
            {
                default:
                    return;
                case "LN":
                    tb = ProjNumTextBox;
                    break;
                case "PI":
                    tb = TechTextBox;
                    break;
                case "TK":
                    tb = ProjNameTextBox;
                    break;
                case "PL":
                    tb = TxBxPlantCertification;
                    break;
                case "PC":
                    tb = TxBxQcSampleDate;
                    break;
                case "QD":
                    tb = TxBxQcSampleNumber;
                    break;
                case "QN":
                    tb = TxBxJMFNumber;
                    break;
                case "JN":
                    tb = TxBxMixtype;
                    break;
                case "MX":
                    tb = TxBxJMFPba;
                    break;
                case "JP":
                    tb = TxBxJMFGse;
                    break;
                case "GE":
                    tb = TxBxJMFGsb;
                    break;
                case "JG":
                    tb = TxBxMDGb;
                    break;
                case "MD":
                    tb = TxBxJMFBinder;
                    break;
                case "JB":
                    tb = TxBxPlantLocation;
                    break;
                case "MoistA":
                    tb = TbMoistB;
                    break;
                case "MoistB":
                    tb = TbMoistA;
                    break;
                case "Mb":
                    tb = TbIgnitionMbs1;
                    break;
                case "MV":
                    tb = TbIgnitionMbs2;
                    break;
                case "Mbs1":
                    tb = TbIgnitionMV;
                    break;
                case "Mbs2":
                    tb = AdjBinderConTextBox;
                    break;
                case "ABCF":
                    tb = TbIgnitionMb;
                    break;
                case "MT255":
                    // The grid case requires gridBoxes to hold at least two boxes when it is
                    // reached.
                    gridBoxes[1].Focus();
                    return;
                case "A209":
                    tb = Tb209B;
                    break;
                case "B209":
                    tb = Tb209C;
                    break;
                case "C209":
                    tb = Tb209D;
                    break;
                case "D209":
                    tb = Tb209A;
                    break;
                case "Y0S":
                    tb = Y0A;
                    break;
                case "Y1S":
                    tb = Y1A;
                    break;
                case "Y2S":
                    tb = Y2A;
                    break;
                case "Y0A":
                    tb = Y0B;
                    break;
                case "Y1A":
                    tb = Y1B;
                    break;
                case "Y2A":
                    tb = Y2B;
                    break;
                case "Y0B":
                    tb = Y0C;
                    break;
                case "Y1B":
                    tb = Y1C;
                    break;
                case "Y2B":
                    tb = Y2C;
                    break;
                case "Y0C":
                    tb = Y0D;
                    break;
                case "Y1C":
                    tb = Y1D;
                    break;
                case "Y2C":
                    tb = Y2D;
                    break;
                case "Y0D":
                    tb = Y0E;
                    break;
                case "Y1D":
                    tb = Y1E;
                    break;
                case "Y2D":
                    tb = Y2E;
                    break;
                case "Y0E":
                    tb = Y1S;
                    break;
                case "Y1E":
                    tb = Y2S;
                    break;
                case "Y2E":
                    tb = Y0S;
                    break;
                case "BP1":
                    tb = BP2;
                    break;
                case "BP2":
                    tb = BP3;
                    break;
                case "BP3":
                    tb = BP4;
                    break;
                case "BP4":
                    tb = BP5;
                    break;
                case "BP5":
                    tb = CF1;
                    break;
                case "CF1":
                    tb = CF2;
                    break;
                case "CF2":
                    tb = CF3;
                    break;
                case "CF3":
                    tb = CF4;
                    break;
                case "CF4":
                    tb = CF5;
                    break;
                case "CF5":
                    tb = PS1;
                    break;
                case "PS1":
                    tb = PS2;
                    break;
                case "PS2":
                    tb = PS3;
                    break;
                case "PS3":
                    tb = PS4;
                    break;
                case "PS4":
                    tb = PS5;
                    break;
                case "PS5":
                    tb = BP1;
                    break;
            }
            tb.Focus();
            tb.SelectAll();
        }



        //--------------events-----------------------------------------------------------

        private void BtnAddPrevTest_Click(object sender, RoutedEventArgs e)
        {
            // Several files can be picked at once. Each is parsed in dialog order, and a failed
            // parse adds nothing.
            OpenFileDialog dlg = new()
            {
                // Set filter for file extension and default file extension 
                Filter = "QAQC Project (QAQC*.xml)|QAQC*.xml",
                Title = "I2 EMMA - Select a QAQC Project",
                InitialDirectory = InitialDirectory,
                FileName = "QAQC*.xml",
                Multiselect = true
            };
            // Display OpenFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();
            if (result == true)
            {
                foreach (string fileName in dlg.FileNames)
                {
                    if (fileName.ToLower().EndsWith(".xml"))
                        ParseQAQC(fileName);
                    // The count is checked after each parse, so parsing stops once the list
                    // reaches MAX_TESTS.
                    if (selQcs.QAQCTests.Count >= MAX_TESTS)
                        break;
                }
            }
            // Selecting the first test colours its labels through ListView1_SelectionChanged.
            if (ListView1.Items.Count > 0 && ListView1.SelectedIndex < 0)
                ListView1.SelectedIndex = 0;
        }

        private void BtnRemovePrevTest_Click(object sender, RoutedEventArgs e)
        {
            int i = ListView1.SelectedIndex;
            if (i < 0)
                return;
            // The post-decrement leaves i on the previous test, so the selection moves up one row.
            // If that leaves i at -1 with tests remaining, the new first test is selected instead.
            selQcs.QAQCTests.RemoveAt(i--);
            if (i < 0 && selQcs.QAQCTests.Count > 0)
            {
                i = 0;
                // When the new first test differs in mix type or JMF number, it becomes the
                // reference with its own JMF values and limits. The others are then re-flagged by
                // mix type and JMF number alone, and their Value_Valid arrays keep the values set
                // at parse time.
                if (selQcs.QAQCTests[0].TestMixType != selQcs.JMF_MixType ||
                    selQcs.QAQCTests[0].TestJMFNo != selQcs.JMF_No)
                {
                    selQcs.JMF_MixType = selQcs.QAQCTests[0].TestMixType;
                    selQcs.JMF_No = selQcs.QAQCTests[0].TestJMFNo;
                    selQcs.JMF_Values = selQcs.QAQCTests[0].Test_JmfValues;
                    selQcs.JMF_Limits = selQcs.QAQCTests[0].Test_LimitValues;
                    selQcs.QAQCTests[0].TestEnabled = selQcs.QAQCTests[0].TestValid = true;
                    for (int j = 1; j < selQcs.QAQCTests.Count; j++)
                    {
                        bool b = selQcs.QAQCTests[j].TestMixType == selQcs.JMF_MixType &&
                            selQcs.QAQCTests[j].TestJMFNo == selQcs.JMF_No;
                        selQcs.QAQCTests[j].TestEnabled = selQcs.QAQCTests[j].TestValid = b;
                    }
                }
            }
            // When the list is now empty, i is -1, so nothing is selected and SetListViewValues
            // returns at once.
            ListView1.SelectedIndex = i;
            SetListViewValues();
        }

        private void BtnLoadPrevTest_Click(object sender, RoutedEventArgs e)
        {

        }

        private void TabControlQAQCMATest_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabControl tc = (TabControl)sender;
            // The event can fire while InitializeComponent is still building the control, before
            // BtnBack exists.
            if (BtnBack == null) return;
            if (TabControlQAQCMATest.SelectedIndex == 0)
            {
                BtnBack.Content = "Cancel";
                System.Windows.Media.Brush b = BtnBack.BorderBrush = Brushes.Red;
                BtnBack.Foreground = b;
            }
            else if (TabControlQAQCMATest.SelectedIndex == TabControlQAQCMATest.Items.Count)
            {
                BtnBack.Content = "Back";
                BtnBack.Foreground = BtnBack.BorderBrush = I2Blue;
            }
            else
            {
                BtnBack.Content = "Back";
                BtnBack.Foreground = BtnBack.BorderBrush = I2Blue;
            }
            // Storing the tab in Idata[5] lets FillData reopen the same page.
            td.Idata[5] = TabControlQAQCMATest.SelectedIndex;
            LabelPage.Content = "Page " + (TabControlQAQCMATest.SelectedIndex + 1) + " of " + TabControlQAQCMATest.Items.Count + " For Project QAQCMA " + td.Sdata[2];
            // Progress is the tab index over the last index, times 100. With 5 tabs, tab 2 shows
            // 50.
            CirProgBar.Value = (int)(((float)(TabControlQAQCMATest.SelectedIndex) / (TabControlQAQCMATest.Items.Count - 1)) * 100d);
        }

        private void QAQCMAUC_Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double h = ActualHeight;
            if (ListView1 != null)
            {
                // Keeps the list 200 units shorter than the control as it resizes.
                ListView1.Height = h - 200;
            }
        }

        private void ButtonSkipToEnd_Click(object sender, RoutedEventArgs e)
        {
            // Saves before jumping, so the last page works from stored data.
            SaveData();
            TabControlQAQCMATest.SelectedIndex = TabControlQAQCMATest.Items.Count - 1;
            BtnNext.Content = "FINISHED";
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            BtnNext.Content = "Next";
            int selInd = TabControlQAQCMATest.SelectedIndex;
            switch (selInd)
            {
                case 0:
                    // On the first page Back acts as Cancel: it deletes the file at Sdata[11] and
                    // closes the form only if u.DeleteFile returns true.
                    if (u.DeleteFile(td.Sdata[11]))
                        mw.EndRemoveTest(this);
                    break;
                case 1:
                    TabControlQAQCMATest.SelectedIndex = 0;
                    break;
                case 2:
                    TabControlQAQCMATest.SelectedIndex = 1;
                    break;
                default:
                    TabControlQAQCMATest.SelectedIndex--;
                    break;
            }
        }

        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            BtnNext.Content = "Next";
            int selInd = TabControlQAQCMATest.SelectedIndex;
            // The second-to-last and last tabs are mapped to the sentinels 3000 and 3001 so that
            // they take priority over case 0. With only two tabs, page 0 becomes 3000 and the case
            // 0 branch is skipped.
            if (selInd == TabControlQAQCMATest.Items.Count - 2)
            {
                selInd = 3000;
            }
            else if (selInd == TabControlQAQCMATest.Items.Count - 1)
            {
                selInd = 3001;
            }
            switch (selInd)
            {
                case 0:
                    TabControlQAQCMATest.SelectedIndex = 1;
                    // Leaving page 0 copies the Project page into td but returns before SaveData.
                    // changed stays set until the next save.
                    GetPage1Data();
                    return;
                case 3000:
                    TabControlQAQCMATest.SelectedIndex++;
                    BtnNext.Content = "FINISHED";
                    break;
                case 3001:
                    // The last page saves and closes the form.
                    SaveData();
                    mw.EndRemoveTest(this);
                    return;
                default:
                    TabControlQAQCMATest.SelectedIndex++;
                    break;
            }
            SaveData();
        }

        private void BtnCreatePdf_Click(object sender, RoutedEventArgs e)
        {
            SaveData();
            // Saves first, then passes type 13, the file path in Sdata[11] and the project name to
            // mw.CheckAll.
            mw.CheckAll(this, 13, td.Sdata[11], td.Sdata[2]);
        }

        private void BtnRepeatTest_Click(object sender, RoutedEventArgs e)
        {
            SaveData();
            // A repeat starts from a blank test of the same type, prepared as the constructor
            // prepares its own (keeping the company and technician it shows), that carries only
            // the customer text.
            TestData tData = new(13);
            for (int i = 2; i < 72; i++) tData.Sdata[i] = "";
            for (int i = 0; i < 321; i++) tData.Fdata[i] = -1;
            tData.customer.Sdata[0] = td.customer.Sdata[0];
            mw.RepeatTest(this, tData);
        }

        private void ListView1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetListViewValues();
        }

        private void CkBx_KeyDown(object sender, KeyEventArgs e)
        {
            CheckBox CkBx = (CheckBox)sender;
            if (e.Key == Key.Enter)
            {
                // IsChecked is a bool?, so negating null gives null, and an indeterminate box
                // stays indeterminate.
                CkBx.IsChecked = !CkBx.IsChecked;
            }
        }

        private void ComboBoxSV_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            if (cb != null && e.Key == Key.Enter)
            {
                string s = cb.Tag.ToString();
                if (s != null)
                {
                    // Enter steps through the items and, on the last one, moves focus by Tag. With
                    // three items, Enter goes from 0 to 1 to 2, and the next Enter moves focus.
                    // With nothing selected, Enter picks item 0.
                    if (cb.SelectedIndex < cb.Items.Count - 1)
                    {
                        cb.SelectedIndex++;
                    }
                    else
                    {
                        SetFocus(s);
                    }
                }
                // Always handled, so the ComboBox never processes Enter itself.
                e.Handled = true;
            }
        }
    }
}
