/*
 * Drives a multi-tab WPF control that takes a technician through a moisture test by repeated
 * drying. Header fields come from the saved settings or from td. Masses arrive from the MainWindow
 * scale calls or from typed text boxes, and a control's Tag string routes each one through
 * GetWeight into td.Fdata. Each dry reading is compared with the one before it in the interval
 * list: a loss of at most 0.05 % shows the final-mass grid, and a larger loss shows a warning and
 * a Continue button that opens another 30-minute interval. The test counts as finished once a
 * final mass above zero is stored, which shows the PDF button. Next (past the first tab) and
 * Skip-to-end call SaveData, which copies the header boxes back into td and hands it to
 * Utils.SaveTestData.
 */
using DordeVan.Properties;
using PdfSharp.Fonts;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace DordeVan
{
    /// <summary>
    /// Interaction logic for T329UC.xaml
    /// </summary>
    public partial class T329UC : UserControl
    {
        /// <summary>
        /// Set when the customer info, project ID or sample number differs from what td holds.
        /// SaveData passes it to SaveTestData and then clears it.
        /// </summary>
        bool changed = false;

        /// <summary>
        /// Holds the test's values: Sdata for text, Idata indexed by T329IDATA, Fdata indexed by
        /// T329FDATA and DtData for the sample date. FillData reads it into the controls and
        /// SaveData writes the header fields back.
        /// </summary>
        public TestData td;
        MainWindow mw;
        CircleProgressBar CirProgBar;

        /// <summary>
        /// Colour of the Back button on every tab after the first.
        /// </summary>
        private readonly Brush I2Blue = new SolidColorBrush(Color.FromArgb(255, 34, 64, 131));
        /// <summary>
        /// Starts a fresh test on the first tab with numCycles 0, an empty extra column heading,
        /// today's date, and lab number, company and customer taken from the saved settings.
        /// FillData may later overwrite all of this from a loaded test.
        /// </summary>
        public T329UC(MainWindow MW, CircleProgressBar cb)
        {
            InitializeComponent();
            mw = MW;

            CirProgBar = cb;

            BtnBack.Content = "Cancel";
            BtnBack.Foreground = Brushes.Red;
            BtnBack.BorderBrush = Brushes.Red;
            td = new TestData(8);
            td.Sdata[(int)TestData.SDATA.AdditionalColumnHeading] = "";
            td.Idata[(int)T329IDATA.numCycles] = 0;
            TabControlT329Test.SelectedIndex = 0;
            LabNumTextBox.Text = Settings1.Default.LabNumber;
            CompanyInfoTextBox.Text = Settings1.Default.CoInfo;
            CustomerInfoTextBox.Text = Settings1.Default.PrevCustomer;
            BtnCreatePdf.Visibility = Visibility.Hidden;
            SampleDatePicker.SelectedDate = DateTime.Now;
            // Closing the calendar moves focus to the project ID box, the same target SetFocus
            // gives for tag DP.
            SampleDatePicker.CalendarClosed += SampleDatePicker_CalendarClosed;
            BtnNext.Content = "Next";
            ButtonSkipToEnd.Visibility = Visibility.Collapsed;
            BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Copies a loaded td into every control, restores the saved tab and button state, and
        /// rebuilds the interval list through DryMassChanged. Returns the company info string.
        /// </summary>
        public string FillData()
        {
            CompanyInfoTextBox.Text = td.Sdata[(int)TestData.SDATA.weCoInfo];
            CustomerInfoTextBox.Text = td.customer.Sdata[(int)CSDATA.CustomerInfo];
            LabNumTextBox.Text = td.Sdata[(int)TestData.SDATA.LabNum];
            MixtypeTextBox.Text = td.Sdata[(int)TestData.SDATA.MixType];
            ProjIdTextBox.Text = td.Sdata[(int)TestData.SDATA.pId];
            SampledByTextBox.Text = td.Sdata[(int)TestData.SDATA.SamBy];
            SampleDatePicker.SelectedDate = td.DtData[(int)TDTDATA.sampleDate];

            SampleDatePicker.Text = td.DtData[(int)TDTDATA.sampleDate].ToShortDateString();

            SampleNumTextBox.Text = SampleNumTextBox2.Text = td.Sdata[(int)TestData.SDATA.SamNumb];
            SampleSizeTextBox.Text = td.Sdata[(int)TestData.SDATA.SamSize];
            SourceTextBox.Text = td.Sdata[(int)TestData.SDATA.Source];
            TechTextBox.Text = td.Sdata[(int)TestData.SDATA.weTechInit];
            TxBxPanId.Text = td.Sdata[(int)TestData.SDATA.AdditionalColumnHeading];

            // A saved tab index past the last tab is clamped and written back. For example, 9 with
            // six tabs selects tab 5 and stores 5.
            if (td.Idata[(int)T329IDATA.TabIndx] < TabControlT329Test.Items.Count)
            {
                TabControlT329Test.SelectedIndex = td.Idata[(int)T329IDATA.TabIndx];
            }
            else
            {
                TabControlT329Test.SelectedIndex = TabControlT329Test.Items.Count - 1;
                td.Idata[(int)T329IDATA.TabIndx] = TabControlT329Test.SelectedIndex;
            }
            // On the last tab Next reads FINISHED and the final zero button shows. On the first
            // tab Back becomes a red Cancel.
            if (td.Idata[(int)T329IDATA.TabIndx] == TabControlT329Test.Items.Count - 1)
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
                if (td.Idata[(int)T329IDATA.TabIndx] == 0)
                {
                    ButtonSkipToEnd.Visibility = Visibility.Collapsed;
                    BtnBack.Content = "Cancel";
                    BtnBack.Foreground = Brushes.Red;
                    BtnBack.BorderBrush = Brushes.Red;
                }
                else if (td.Idata[(int)T329IDATA.TabIndx] == 2)
                {
                    BtnNext.Content = "Guided Mode";
                }
            }

            TextBoxTestTemp.Text = td.Fdata[(int)T329FDATA.SamTemp].ToString();
            TextBoxMassB.Text = TextBoxMassBF.Text = td.Fdata[(int)T329FDATA.Mp0].ToString();
            TextBoxMassAF.Text = TextBoxMassA.Text = td.Fdata[(int)T329FDATA.ConMass].ToString();
            // i is Mp0 + numCycles, so TextBoxMassI2 gets the previous reading and TextBoxMassC
            // the current one. With numCycles 2, i is 4 (Mp2) and i + 1 is Mp3.
            int i = 2 + td.Idata[(int)T329IDATA.numCycles];
            TextBoxMassI2.Text = td.Fdata[i].ToString();
            TextBoxMassC.Text = td.Fdata[i + 1].ToString();
            // Writes the same value back to its slot, builds the list if it is empty, and sets the
            // warning or final panels for that reading.
            DryMassChanged(td.Fdata[i + 1]);
            TextBoxMassD.Text = td.Fdata[(int)T329FDATA.FinalMass].ToString();

            CalcAll();
            
            return td.Sdata[(int)TestData.SDATA.weCoInfo];
        }
        /// <summary>
        /// Finished means a final mass above zero, the same test CalcAll makes.
        /// </summary>
        public bool CheckFinished()
        { return CalcAll(); }

        public void CreatePDF(PdfSharp.Pdf.PdfDocument document, bool open, int pageNo, int totalPages, string savePath)
        {
        }
        /// <summary>
        /// Writes the header boxes into td, then passes td by ref to Utils.SaveTestData together
        /// with the changed flag. The project ID box is refreshed afterwards from whatever pId td
        /// then holds.
        /// </summary>
        public void SaveData()
        {
            // If the picker text does not parse, TryParse leaves DateTime.MinValue in the date
            // slot.
            _ = DateTime.TryParse(SampleDatePicker.Text, out td.DtData[(int)TDTDATA.sampleDate]);
            td.Sdata[(int)TestData.SDATA.weCoInfo] = CompanyInfoTextBox.Text;
            td.Sdata[(int)TestData.SDATA.LabNum] = LabNumTextBox.Text;
            td.Sdata[(int)TestData.SDATA.weTechInit] = TechTextBox.Text;

            if (!td.customer.Sdata[(int)CSDATA.CustomerInfo].Equals(CustomerInfoTextBox.Text))
            {
                changed = true;
                td.customer.Sdata[(int)CSDATA.CustomerInfo] = CustomerInfoTextBox.Text;
            }
            // Runs after the update above, so the settings are saved only when the customer
            // differs from the one already remembered there. A later new test starts with that
            // customer.
            if (!td.customer.Sdata[(int)CSDATA.CustomerInfo].Equals(Settings1.Default.PrevCustomer))
            {
                Settings1.Default.PrevCustomer = CustomerInfoTextBox.Text;
                Settings1.Default.Save();
            }
            if (!td.Sdata[(int)TestData.SDATA.pId].Equals(ProjIdTextBox.Text))
            {
                changed = true;
                td.Sdata[(int)TestData.SDATA.pId] = ProjIdTextBox.Text;
            }
            td.Sdata[(int)TestData.SDATA.MixType] = MixtypeTextBox.Text;
            td.Sdata[(int)TestData.SDATA.Source] = SourceTextBox.Text;

            // An empty stored sample number defaults to 1 in both td and the box. The comparison
            // below then checks the box against that value.
            if (td.Sdata[(int)TestData.SDATA.SamNumb].Length == 0)
            {
                td.Sdata[(int)TestData.SDATA.SamNumb] = SampleNumTextBox.Text = "1";
            }
            if (!td.Sdata[(int)TestData.SDATA.SamNumb].Equals(SampleNumTextBox.Text))
            {
                changed = true;
                td.Sdata[(int)TestData.SDATA.SamNumb] = SampleNumTextBox.Text;
            }

            td.Sdata[(int)TestData.SDATA.SamSize] = SampleSizeTextBox.Text;
            td.Sdata[(int)TestData.SDATA.SamBy] = SampledByTextBox.Text;

            Utils f = new Utils();
            f.SaveTestData(ref td, changed);
            changed = false;
            ProjIdTextBox.Text = td.Sdata[(int)TestData.SDATA.pId].ToString();
        }
        /// <summary>
        /// Detaches the shared mass handler from all eight mass boxes, so GetWeight can write
        /// mirrored boxes without those writes re-entering it. AddTextChange reattaches the
        /// handler. Removing a handler that is not attached does nothing.
        /// </summary>
        void RemoveTextChange()
        {
            TextBoxMassA.TextChanged -= TextBox_TextChanged;
            TextBoxMassB.TextChanged -= TextBox_TextChanged;
            TextBoxMassC.TextChanged -= TextBox_TextChanged;
            TextBoxMassI2.TextChanged -= TextBox_TextChanged;

            TextBoxMassAF.TextChanged -= TextBox_TextChanged;
            TextBoxMassBF.TextChanged -= TextBox_TextChanged;
            TextBoxMassCF.TextChanged -= TextBox_TextChanged;
            TextBoxMassD.TextChanged -= TextBox_TextChanged;
        }
        void AddTextChange()
        {
            TextBoxMassA.TextChanged += TextBox_TextChanged;
            TextBoxMassB.TextChanged += TextBox_TextChanged;
            TextBoxMassC.TextChanged += TextBox_TextChanged;
            TextBoxMassI2.TextChanged += TextBox_TextChanged;

            TextBoxMassAF.TextChanged += TextBox_TextChanged;
            TextBoxMassBF.TextChanged += TextBox_TextChanged;
            TextBoxMassCF.TextChanged += TextBox_TextChanged;
            TextBoxMassD.TextChanged += TextBox_TextChanged;
        }

        /// <summary>
        /// Hides the PDF button, then shows it and returns true only when FinalMass is above zero.
        /// A zero or negative final mass leaves the button hidden.
        /// </summary>
        public bool CalcAll()
        {
            BtnCreatePdf.Visibility = Visibility.Hidden;
            if (td.Fdata[(int)T329FDATA.FinalMass] > 0)
            {
                BtnCreatePdf.Visibility = Visibility.Visible;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Clears the list and puts a title row at index 0, so reading rows start at index 1. Shows
        /// the net initial mass: 2500 g less a 500 g container gives 2000. Before any 30-minute
        /// cycle, the gross initial mass is shown as the previous reading.
        /// </summary>
        void AddLiTitle()
        {
            Utils u = new Utils();
            TextBoxMassI.Text = u.Rf((decimal)(td.Fdata[(int)T329FDATA.Mp0] - td.Fdata[(int)T329FDATA.ConMass]), 1);
            if (td.Idata[(int)T329IDATA.numCycles] == 0)
            { TextBoxMassI2.Text = u.Rf((decimal)td.Fdata[(int)T329FDATA.Mp0], 1); }

            IntervalListBox.Items.Clear();
            ListBoxItem li;
            TextBlock tbL = new TextBlock();
            tbL.TextDecorations = TextDecorations.Underline;
            // The limit of 50 matches the cap: one 90-minute row plus at most 49 30-minute rows.
            tbL.Text = "Intervals (50 max)";
            li = new ListBoxItem();
            li.Content = tbL;
            li.HorizontalContentAlignment = HorizontalAlignment.Center;
            IntervalListBox.Items.Add(li);

            float fcon;
            float.TryParse(TextBoxMassC.Text, out fcon);
        }
        void CalcMoisture()
        {
            Utils u = new Utils();
            // Moisture is the loss on drying relative to the dry net mass. A 500 g container, 2500
            // g initial and 2470 g final give (2000 - 1970) / 1970 * 100 = 1.52 %; 0 until the final mass is entered.
            decimal pdif = (decimal)(td.Fdata[(int)T329FDATA.Mp0] - td.Fdata[(int)T329FDATA.ConMass]);
            decimal ndif = (decimal)(td.Fdata[(int)T329FDATA.FinalMass] - td.Fdata[(int)T329FDATA.ConMass]);
            // ndif must not be zero because decimal division by zero throws. A final mass equal to
            // the container mass therefore gives 0.
            pdif = ndif != 0 && td.Fdata[(int)T329FDATA.FinalMass] != 0 ? (pdif - ndif) / ndif * 100 : 0;
            td.Fdata[(int)T329FDATA.MOISTURE] = (float)pdif;
            TextBoxMassMoist.Text = u.Rf(pdif, 2);
        }
  

        /// <summary>
        /// Percentage lost from P to N relative to P. For example, P 2000 and N 1990 give 0.5. P of
        /// 0 returns 0 instead of dividing, and a gain gives a negative result.
        /// </summary>
        decimal CalCPercent(decimal P, decimal N)
        {
            if (P != 0)
            {
                return ((P - N) / P * 100);
            }
            return 0;
        }
        /// <summary>
        /// Builds one row's text comparing Fdata[i] with Fdata[i + 1], each less the container
        /// mass, and returns the loss through percent. s is the interval length in minutes placed
        /// at the start.
        /// </summary>
        string GetLiStr(string s, int i, out decimal percent)
        {
            Utils u = new Utils();
            decimal pdif = (decimal)td.Fdata[i];
            decimal ndif = (decimal)td.Fdata[i + 1];
            pdif = pdif - (decimal)td.Fdata[(int)T329FDATA.ConMass];
            ndif = ndif - (decimal)td.Fdata[(int)T329FDATA.ConMass];
            percent = CalCPercent(pdif, ndif);
            s += " Min: P:" + u.Rf(pdif, 1) + "g N:" + u.Rf(ndif, 1) + "g %:" + u.Rf(percent, 2);
            return s;
        }
        /// <summary>
        /// A row's position must match its slot, because DryMassChanged later replaces item
        /// NumCycles + 1 in place.
        /// </summary>
        void AddLi(string s, int i)
        {
            ListBoxItem li = new ListBoxItem();
            decimal percent;
            li.Content = GetLiStr(s, i, out percent);
            IntervalListBox.Items.Add(li);
        }
        /// <summary>
        /// Rebuilds every row: the title, the 90-minute row comparing Mp0 with Mp1, then one
        /// 30-minute row per cycle comparing Mp(i) with Mp(i + 1).
        /// </summary>
        void CalcInitialMass()
        {
            AddLiTitle();
            AddLi("90", 2);

            // Capping at 49 keeps the last compared slot at Mp50. With numCycles 49 the last row
            // reads Mp49 and Mp50.
            if (td.Idata[(int)T329IDATA.numCycles] > 49) { td.Idata[(int)T329IDATA.numCycles] = 49; }
            for (int i = 1; i <= (int)td.Idata[(int)T329IDATA.numCycles]; i++)
            {
                AddLi("30", (int)T329FDATA.Mp0 + i);
            }
        }
        /// <summary>
        /// Stores Mass as the current reading in Mp0 + numCycles + 1 and rewrites that reading's
        /// row against the previous reading. The first interval is labelled 90 minutes and later
        /// ones 30.
        /// </summary>
        void DryMassChanged(float Mass)
        {
            td.Fdata[(int)T329FDATA.Mp0 + td.Idata[(int)T329IDATA.numCycles] + 1] = Mass;

            string cyStr;
            int NumCycles = (int)td.Idata[(int)T329IDATA.numCycles];
            cyStr = NumCycles == 0 ? "90" : "30";
            // Builds the list first when it is empty, so item NumCycles + 1 exists to be replaced.
            if (IntervalListBox.Items.Count < 1) CalcInitialMass();
            decimal dP;
            // Item NumCycles + 1 is the last row: the title is at 0, the 90-minute row at 1 and
            // the 30-minute rows after it.
            ListBoxItem li = (ListBoxItem)IntervalListBox.Items[NumCycles + 1];
            li.Content = GetLiStr(cyStr, (int)T329FDATA.Mp0 + NumCycles, out dP);


            TextBoxPerDif.Text = dP.ToString("0.00");
            // A zero reading, such as an empty or unparsable box, hides both outcomes.
            if (Mass == 0)
            {
                GridFinal.Visibility = WarnBorder.Visibility = BtnContinue.Visibility = Visibility.Collapsed;
            }
            else
            {
                // A loss of at most 0.05 % ends drying and shows the final grid. For example, 1970
                // g to 1969.5 g is about 0.025 %. A larger loss shows the warning and Continue. A
                // gain is negative and also passes.
                if (dP <= 0.05M)
                {
                    WarnBorder.Visibility = BtnContinue.Visibility = Visibility.Collapsed;
                    GridFinal.Visibility = Visibility.Visible;
                }
                else
                {
                    GridFinal.Visibility = Visibility.Collapsed;
                    WarnBorder.Visibility = BtnContinue.Visibility = Visibility.Visible;
                }
            }

        }
        /// <summary>
        /// Every row subtracts the container mass, so all rows are rebuilt.
        /// </summary>
        void ContainerMassChanged(float Mass)
        {
            td.Fdata[(int)T329FDATA.ConMass] = Mass;
            CalcInitialMass();
        }
        /// <summary>
        /// Every row compares against the chain that starts at Mp0, so all rows are rebuilt.
        /// </summary>
        void InitialMassChanged(float Mass)
        {
            td.Fdata[(int)T329FDATA.Mp0] = Mass;
            CalcInitialMass();
        }

        /// <summary>
        /// Writes v only when the box's parsed value differs. A box showing 2500.0 for 2500
        /// therefore keeps its text and caret. Unparsable text reads as 0, so the box is
        /// overwritten.
        /// </summary>
        private void StTxt(TextBox t, float v)
        {
            float f;
            float.TryParse(t.Text, out f);
            if (v != f)
            {
                t.Text = v.ToString();
            }
        }

        /// <summary>
        /// Slot indexes into td.Fdata: container mass, sample temperature, Mp0 for the initial
        /// mass, Mp1 to Mp50 for successive dry readings, then the final mass and the computed
        /// moisture. end equals the number of slots before it. Code computes Mp0 + n, so the Mp
        /// members must stay consecutive.
        /// </summary>
        public enum T329FDATA
        {
            ConMass,
            SamTemp,
            Mp0,
            Mp1,
            Mp2,
            Mp3,
            Mp4,
            Mp5,
            Mp6,
            Mp7,
            Mp8,
            Mp9,
            Mp10,
            Mp11,
            Mp12,
            Mp13,
            Mp14,
            Mp15,
            Mp16,
            Mp17,
            Mp18,
            Mp19,
            Mp20,
            Mp21,
            Mp22,
            Mp23,
            Mp24,
            Mp25,
            Mp26,
            Mp27,
            Mp28,
            Mp29,
            Mp30,
            Mp31,
            Mp32,
            Mp33,
            Mp34,
            Mp35,
            Mp36,
            Mp37,
            Mp38,
            Mp39,
            Mp40,
            Mp41,
            Mp42,
            Mp43,
            Mp44,
            Mp45,
            Mp46,
            Mp47,
            Mp48,
            Mp49,
            Mp50,
            FinalMass,
            MOISTURE,
            end
        }
        /// <summary>
        /// Slot indexes into td.Idata. The tab handler also writes TabIndx as the literal 5, so its
        /// position matters.
        /// </summary>
        public enum T329IDATA
        {
            unid,           //0
            wsCoId,         //1
            CuId,           //2
            TestType,       //3
            numCycles,      //4
            TabIndx,        //5
            NumberOfSamples,//6
            SieveCheckBoxes,        //7
            end
        }
        /// <summary>
        /// Routes a mass, or a temperature for TT, to the field named by tag, which comes from a
        /// text box or a scale button. The container, initial and final masses each have two boxes,
        /// and both are kept equal. Moisture is recomputed for any tag, including an unknown one,
        /// which changes nothing else.
        /// </summary>
        private void GetWeight(float Mass, string tag)
        {
            // Handlers are detached first so the StTxt writes below do not call back into
            // GetWeight.
            RemoveTextChange();
            // A later Clear reads the selection, so clearing it stops Clear from acting on a row
            // picked before this reading.
            IntervalListBox.SelectedIndex = -1;
            tag = tag.Trim().ToUpper();
            switch (tag)
            {
                case "AM":
                    StTxt(TextBoxMassAF, Mass);
                    StTxt(TextBoxMassA, Mass);
                    ContainerMassChanged(Mass);
                    break;
                case "AF":
                    StTxt(TextBoxMassA, Mass);
                    StTxt(TextBoxMassAF, Mass);
                    ContainerMassChanged(Mass);
                    break;
                case "TT":
                    // TT is a temperature: it is stored in SamTemp and echoed into the cooling
                    // step's labels.
                    td.Fdata[(int)T329FDATA.SamTemp] = Mass;
                    Label30.Content = "7) Cool the sample to ± 9°C (15°F) of " + Mass.ToString("0.#") + "°C";
                    Label30b.Content = "temperature determined in Step 4 (" + Mass.ToString("0.#") + "°C).";
                    break;
                case "BM":
                    StTxt(TextBoxMassBF, Mass);
                    StTxt(TextBoxMassB, Mass);
                    InitialMassChanged(Mass);
                    break;
                case "BF":
                    StTxt(TextBoxMassB, Mass);
                    StTxt(TextBoxMassBF, Mass);
                    InitialMassChanged(Mass);
                    break;
                case "CM":
                    // CM is the current dry reading and has a single box, so no mirror is written.
                    DryMassChanged(Mass);
                    StTxt(TextBoxMassC, Mass);
                    break;
                case "DM":
                    StTxt(TextBoxMassCF, Mass);
                    StTxt(TextBoxMassD, Mass);
                    td.Fdata[(int)T329FDATA.FinalMass] = Mass;
                    break;
                case "CF":
                    StTxt(TextBoxMassD, Mass);
                    StTxt(TextBoxMassCF, Mass);
                    td.Fdata[(int)T329FDATA.FinalMass] = Mass;
                    break;

            }
            // Runs for every tag, so moisture follows any change to the container, initial or
            // final mass.
            CalcMoisture();

            AddTextChange();
        }

        /// <summary>
        /// Enter in a control passes that control's Tag here, and focus moves to the next field.
        /// For example, CI moves to lab number and CU to company info. Unknown tags do nothing.
        /// </summary>
        void SetFocus(string s)
        {
            switch (s)
            {
                case "CI":
                    LabNumTextBox.Focus();
                    break;
                case "LN":
                    TechTextBox.Focus();
                    break;
                case "TK":
                    CustomerInfoTextBox.Focus();
                    break;
                case "CU":
                    CompanyInfoTextBox.Focus();
                    break;
                case "PI":
                    MixtypeTextBox.Focus();
                    break;
                case "MI":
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
                case "DP":
                    ProjIdTextBox.Focus();
                    break;
                case "AM":
                    TextBoxTestTemp.Focus();
                    break;
                case "TT":
                    TextBoxMassB.Focus();
                    break;
                case "BM":
                    TextBoxMassA.Focus();
                    break;
                case "AF":
                    TextBoxMassBF.Focus();
                    break;
                case "BF":
                    TextBoxMassCF.Focus();
                    break;
                case "CF":
                    SampleNumTextBox2.Focus();
                    break;
                case "SN2":
                    TxBxPanId.Focus();
                    break;
                case "PN":
                    TextBoxMassAF.Focus();
                    break;
            }
        }

        /// <summary>
        /// Accepts the current reading and opens the next 30-minute interval. The counter advances,
        /// the accepted reading becomes the previous value, and a new row compares it with the
        /// next, still empty, slot.
        /// </summary>
        void NewReadingEntered()
        {
            Utils u = new Utils();
            td.Idata[(int)T329IDATA.numCycles]++;
            // Capped at 49 so that Mp0 + numCycles + 1 stays within Mp50.
            if (td.Idata[(int)T329IDATA.numCycles] > 49)
            { td.Idata[(int)T329IDATA.numCycles] = 49; }

            TextBoxMassI2.Text = u.Rf((decimal)td.Fdata[(int)(T329FDATA.Mp0 + td.Idata[(int)T329IDATA.numCycles])], 1);

            AddLi("30", (int)(T329FDATA.Mp0 + td.Idata[(int)T329IDATA.numCycles]));
            WarnBorder.Visibility = BtnContinue.Visibility = Visibility.Collapsed;
            TextBoxPerDif.Text = TextBoxMassC.Text = "";
        }
        void ClearAll()
        {
            int selected = IntervalListBox.SelectedIndex;
            GridFinal.Visibility = WarnBorder.Visibility = BtnContinue.Visibility = Visibility.Collapsed;
            TextBoxPerDif.Text = TextBoxMassC.Text = "";
            int i;
            // With nothing selected, the title selected or the first interval selected, drying
            // restarts from the 90-minute interval. Mp0, the initial mass, is kept because
            // clearing starts at Mp1. Item s is the reading in Mp0 + s.
            if (selected < 2)
            {
                td.Idata[(int)T329IDATA.numCycles] = 0;
                i = (int)T329FDATA.Mp1;
            }
            else
            {
                // For example, selected 3 clears Mp3 onward and sets numCycles to 2, so Mp2
                // becomes the previous reading and row 3's reading is entered again.
                i = (int)T329FDATA.Mp0 + selected;
                td.Idata[(int)T329IDATA.numCycles] = selected - 1;
            }
            for (int j = i; j <= (int)T329FDATA.Mp50; j++)
                td.Fdata[j] = 0;
            // Shows the reading just before the first cleared slot as the previous value.
            TextBoxMassI2.Text = new Utils().Rf((decimal)td.Fdata[(int)T329FDATA.Mp0 + td.Idata[(int)T329IDATA.numCycles]], 1);
            CalcInitialMass();
        }
        #region EventHandlers
        /// <summary>
        /// Enter moves focus to the field that SetFocus maps from the picker's Tag.
        /// </summary>
        private void SampleDatePicker_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            { SetFocus(((DatePicker)sender).Tag.ToString()); }
        }

        /// <summary>
        /// Same Enter-to-next-field step for the mass and header boxes, keyed by each box's Tag.
        /// </summary>
        private void TextBoxMass_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            { SetFocus(((TextBox)sender).Tag.ToString()); }
        }


        /// <summary>
        /// Blocks typed input containing anything but digits, '.' and '-'. Only the typed
        /// characters are checked, so text like 1-2 can still form, and TextBox_TextChanged then
        /// reads it as 0.
        /// </summary>
        private void TextBoxFloat_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9.-]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Once the box has reached MaxLines, Enter is swallowed so no new line is added. Other
        /// keys pass through.
        /// </summary>
        private void CoInfoTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox f = (TextBox)sender;

            if (f.LineCount >= f.MaxLines)
            {
                if (e.Key == Key.Enter)
                {
                    e.Handled = true;
                }
            }

        }
        #endregion
        private void TabControlT329Test_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // BtnBack is still null while InitializeComponent builds the control, and this event
            // can already fire then.
            if (BtnBack == null) return;
            if (TabControlT329Test.SelectedIndex == 0)
            {
                BtnBack.Content = "Cancel";
                BtnBack.Foreground = BtnBack.BorderBrush = Brushes.Red;
            }
            else
            if (TabControlT329Test.SelectedIndex == TabControlT329Test.Items.Count)
            {
                BtnBack.Content = "Back";
                BtnBack.Foreground = BtnBack.BorderBrush = I2Blue;
            }
            else
            {
                BtnBack.Content = "Back";
                BtnBack.Foreground = BtnBack.BorderBrush = I2Blue;
            }
            // Index 5 is TabIndx, so FillData can reopen this tab.
            td.Idata[5] = TabControlT329Test.SelectedIndex;
            LabelPage.Content = "Page " + (TabControlT329Test.SelectedIndex + 1).ToString() + " of " + TabControlT329Test.Items.Count + " For Project T329 " + td.Sdata[(int)TestData.SDATA.pId];

            // Progress runs from 0 on the first tab to 100 on the last. For example, tab index 2
            // of 6 gives 2 / 5 * 100 = 40.
            CirProgBar.Value = (int)((float)TabControlT329Test.SelectedIndex / (float)(TabControlT329Test.Items.Count - 1) * 100.0);

        }
        #region ButtonEvents

        /// <summary>
        /// Saves, then jumps straight to the last tab with Next set to FINISHED.
        /// </summary>
        private void ButtonSkipToEnd_Click(object sender, RoutedEventArgs e)
        {
            SaveData();
            BtnNext.Content = "FINISHED";
            BtnZeroScaleFinal.Visibility = Visibility.Visible;
            ButtonSkipToEnd.Visibility = Visibility.Collapsed;
            TabControlT329Test.SelectedIndex = TabControlT329Test.Items.Count - 1;
            CalcAll();
        }

        private async void BtnZeroScale_Click(object sender, RoutedEventArgs e)
        {
            // The whole control is disabled while the scale is zeroed, so no other input runs
            // during the await.
            IsEnabled = false;
            Button but = (Button)sender;
            await mw.ZeroScale();
            IsEnabled = true;
        }

        private async void BtnReadScale_Click(object sender, RoutedEventArgs e)
        {
            IsEnabled = false;
            Button but = (Button)sender;
            float Mass = await mw.ReadScaleValue();
            // float.MinValue from ReadScaleValue means no reading, and nothing is stored.
            // Otherwise the button's Tag picks the field, just as a text box Tag does.
            if (but.Tag != null && Mass != float.MinValue)
            { GetWeight(Mass, but.Tag.ToString()); CalcAll(); }
            IsEnabled = true;
        }

        /// <summary>
        /// Typed masses take the same path as scale readings. Text that does not parse counts as 0,
        /// and a box without a string Tag is ignored.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            string? tag = tb.Tag as string;
            if (tag is not null)
            {
                float Mass;
                float.TryParse(tb.Text, out Mass);
                GetWeight(Mass, tag);
                CalcAll();
            }
        }

        private void ComboBoxBags_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CalcAll();
        }
        /// <summary>
        /// Back never saves. On the first tab it acts as Cancel: the test's file is deleted, and
        /// MainWindow removes this test only if DeleteFile returns true.
        /// </summary>
        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            Utils u = new();

            BtnNext.Content = "Next";
            BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
            ButtonSkipToEnd.Visibility = Visibility.Visible;

            switch (TabControlT329Test.SelectedIndex)
            {
                case 0:

                    if (u.DeleteFile(td.Sdata[(int)TestData.SDATA.CompleteFileName]))
                        mw.EndRemoveTest(this);
                    ButtonSkipToEnd.Visibility = Visibility.Hidden;
                    break;
                case 1:
                    ButtonSkipToEnd.Visibility = Visibility.Collapsed;
                    TabControlT329Test.SelectedIndex = 0;
                    break;
                case 5:
                    ButtonSkipToEnd.Visibility = BtnZeroScaleFinal.Visibility = Visibility.Visible;
                    TabControlT329Test.SelectedIndex--;
                    break;
                case 4:
                    ButtonSkipToEnd.Visibility = BtnZeroScaleFinal.Visibility = Visibility.Visible;
                    TabControlT329Test.SelectedIndex--;
                    break;
                case 2:
                    // Tab 1 shows Guided Mode on Next, matching what Next sets when it leaves tab
                    // 0.
                    BtnNext.Content = "Guided Mode";
                    TabControlT329Test.SelectedIndex = 1;
                    break;
                default:
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    TabControlT329Test.SelectedIndex--;
                    break;
            }

        }


        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {

            BtnNext.Content = "Next";
            int i = TabControlT329Test.SelectedIndex;

            // The last two tabs are remapped to 3000 and 3001 before the switch, so those cases
            // win over the numbered ones whatever the tab count.
            if (i == TabControlT329Test.Items.Count - 2)   //page before end
            {
                i = 3000;
            }
            else

            if (i == TabControlT329Test.Items.Count - 1)
            {
                i = 3001;
            }
            switch (i)
            {
                // Leaving the first tab returns without saving. Every other step, except the
                // last-page case, saves after moving.
                case 0:
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
                    TabControlT329Test.SelectedIndex = 1;
                    BtnNext.Content = "Guided Mode";
                    return;
                case 2:
                    TabControlT329Test.SelectedIndex++;
                    ButtonSkipToEnd.Visibility = BtnZeroScaleFinal.Visibility = Visibility.Visible;
                    break;
                case 3:
                    TabControlT329Test.SelectedIndex++;
                    ButtonSkipToEnd.Visibility = BtnZeroScaleFinal.Visibility = Visibility.Visible;
                    break;
                default:
                    TabControlT329Test.SelectedIndex++;
                    BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    break;
                case 3000:                                                       //before last page
                    TabControlT329Test.SelectedIndex++;
                    CalcAll();
                    BtnZeroScaleFinal.Visibility = Visibility.Visible;
                    ButtonSkipToEnd.Visibility = Visibility.Collapsed;
                    BtnNext.Content = "FINISHED";
                    break;
                case 3001:                                                      //last page
                    // FINISHED on the last tab saves and then has MainWindow close this test.
                    CalcAll();
                    SaveData();
                    mw.EndRemoveTest(this);
                    return;
            }
            SaveData();
        }

        private void BtnCreatePdf_Click(object sender, RoutedEventArgs e)
        {
            // Saves first so CheckAll gets the current file name and project ID.
            CalcAll();
            SaveData();

            mw.CheckAll(this, 8, td.Sdata[(int)TestData.SDATA.CompleteFileName], td.Sdata[(int)TestData.SDATA.pId]);
        }
        private void LimitNumLInes_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            string s = (((TextBox)sender).Tag.ToString());

            // When the edit pushes the box past MaxLines, the undo is queued on the dispatcher so
            // it runs after this TextChanged handler returns. Focus then moves on according to the
            // Tag.
            if (textBox.LineCount > textBox.MaxLines)
            {
                // Undo changes if the maximum number of lines is exceeded
                Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(delegate ()
                {
                    textBox.Undo();
                    if (s != null)
                        SetFocus(s);
                }));
            }
        }


        /// <summary>
        /// Keeps the two sample number boxes equal. The edited box's Tag decides which partner is
        /// written: SN writes SampleNumTextBox2, any other tag writes SampleNumTextBox. Both
        /// handlers are removed meanwhile, so that write does not re-enter here.
        /// </summary>
        private void SamNumTxBx2_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox f = (TextBox)sender;
            if (f == null) return;
            string s = ((TextBox)sender).Tag.ToString();
            if (s == null) return;
            SampleNumTextBox2.TextChanged -= SamNumTxBx2_TextChanged;
            SampleNumTextBox.TextChanged -= SamNumTxBx2_TextChanged;
            string z = f.Text;
            if (!td.Sdata[(int)TestData.SDATA.SamNumb].Equals(f.Text))
                changed = true;
            if (s.Equals("SN"))
            {
                SampleNumTextBox2.Text = z;
            }
            else
            {
                SampleNumTextBox.Text = z;
            }
            td.Sdata[(int)TestData.SDATA.SamNumb] = z;
            SampleNumTextBox2.TextChanged += SamNumTxBx2_TextChanged;
            SampleNumTextBox.TextChanged += SamNumTxBx2_TextChanged;
        }

        private void TxBxPanID_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox f = (TextBox)sender;
            // Checks TxBxPanId for null because this event can fire while InitializeComponent is
            // still running.
            if (TxBxPanId == null) return;

            td.Sdata[(int)TestData.SDATA.AdditionalColumnHeading] = TxBxPanId.Text;

        }
        #endregion
        private void BtnRepeatTest_Click(object sender, RoutedEventArgs e)
        {
            // Current entries are saved before every Fdata slot of a copy, including container
            // mass and temperature, is zeroed for the repeated test.
            SaveData();
            TestData t = td;
            // The arrays are cloned, so the zeroing below writes into new arrays rather than the
            // ones td held before.
            t.Fdata = (float[])td.Fdata.Clone(); t.Idata = (int[])td.Idata.Clone();
            t.Idata[(int)T329IDATA.unid] = 0;
            t.Fdata[(int)T329FDATA.FinalMass] = 0;
            t.Idata[(int)T329IDATA.numCycles] = 0;
            for (int i = 0; i <= (int)T329FDATA.end; i++)
                t.Fdata[i] = 0;

            // The header strings carry over unchanged into the repeat.
            mw.RepeatTest(this, t);
        }

        private void BtnContinue_Click(object sender, RoutedEventArgs e)
        {
            NewReadingEntered();
        }

        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            ClearAll();
        }

        private void SampleDatePicker_CalendarClosed(object sender, RoutedEventArgs e)
        {
            SetFocus("DP");
        }
    }
}
