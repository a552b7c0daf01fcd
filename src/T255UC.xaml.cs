/*
 * A WPF user control that walks a technician through a tabbed moisture test. The test is stored in
 * a TestData object, td, whose arrays are indexed by BHNDATA and the two enums below. Each mass,
 * whether read from the scale or typed in, is routed by its control's Tag into GetWeight.
 * GetWeight mirrors the value into paired boxes, stores it in td.Fdata, rebuilds the interval list
 * and recomputes moisture. Dry readings are compared one interval at a time: a loss under 0.10%
 * reveals the final grid, otherwise Continue adds another 30-minute interval. The navigation
 * buttons persist td through SaveData and hand the finished test back to MainWindow.
 */
using System;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using DordeVan.Properties;

namespace DordeVan
{
    /// <summary>
    /// Indexes into td.Sdata; sampleDate indexes td.DtData.
    /// </summary>
    public static class BHNDATA
    {
        /// <summary>
        /// Sdata slots run to 11 (FullName), and index 5 has no name here; sampleDate is the only
        /// DtData index.
        /// </summary>
        public const int wsCo = 0, Tester = 1, proj = 2, PanId = 3, bagSize = 4, labNum = 6, bns = 7, source = 8, bhn = 9, sampler = 10, FullName = 11, sampleDate = 1;
    }

    public partial class T255UC : UserControl
    {
        /// <summary>
        /// Builds a fresh test: td gets its arrays, the first tab is shown, and the lab, company,
        /// customer and tech boxes are prefilled from the saved user settings.
        /// </summary>
        public T255UC(MainWindow MW, CircleProgressBar cb)
        {
            InitializeComponent();

            mw = MW;
            CirProgBar = cb;
            BtnBack.Content = ("Cancel");
            BtnBack.Foreground = Brushes.Red;
            BtnBack.BorderBrush = Brushes.Red;
            // The same 9 is passed to mw.CheckAll when a PDF is requested.
            td = new TestData(9);
            // Starts with an empty pan id and no dry intervals, so the interval list first holds
            // only the 90-minute line.
            td.Sdata[BHNDATA.PanId] = "";
            td.Idata[(int)T255IDATA.numCycles] = 0;
            TabControlT255Test.SelectedIndex = 0;
            LabNumTextBox.Text = DordeVan.Properties.Settings1.Default.LabNumber;
            CompanyInfoTextBox.Text = DordeVan.Properties.Settings1.Default.CoInfo;
            CustomerInfoTextBox.Text = DordeVan.Properties.Settings1.Default.PrevCustomer;
            TechTextBox.Text = DordeVan.Properties.Settings1.Default.Tech;
            BtnCreatePdf.Visibility = Visibility.Hidden;
            SampleDatePicker.SelectedDate = DateTime.Now;
            SampleDatePicker.CalendarClosed += SampleDatePicker_CalendarClosed;//must cloe and open to getthis evennt
            BtnNext.Content = ("Next");
            ButtonSkipToEnd.Visibility = Visibility.Collapsed;
            BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// ConMass sits at 0 and Mp0 at 2, so reading Mp k lives at index k + 2. The code relies on
        /// this when it writes 2 + numCycles directly. Mp0 is the gross wet mass, and Mp1 to Mp50
        /// are successive gross dry readings. FinalMass is 53.
        /// </summary>
        public enum T255FDATA//float
        {
            ConMass,//container mass
            SamTemp, // temperature
            Mp0,//pan mass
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
        };

        /// <summary>
        /// TabIndx remembers the last shown tab so FillData can reopen a recalled test on the same
        /// page.
        /// </summary>
        public enum T255IDATA//integer
        {
            unid,
            wsCoId, // foreign keys for Customers table
            CuId, // 'CustomerID in Customers Table.			//foriegn key 1-4
            TestType, // foreign key for TestTypes table.		//this won't really be used as it is always T255 for DORDEVAN
            numCycles,		//this will be used	for deciding if the test is a CRD test and how many readings to take. 0-50
            TabIndx,
            NumberOfSamples,// number of smaples
            SieveCheckBoxes,
            end
        };
        /// <summary>
        /// Set when the customer, project or sample number is edited. SaveData passes it to
        /// SaveTestData and then resets it.
        /// </summary>
        bool changed;
        public TestData td;
        MainWindow mw;
        Brush I2Blue = new SolidColorBrush(Color.FromArgb(255, 34, 64, 131));
        CircleProgressBar CirProgBar;
        Regex regex = new Regex("[^0-9.-]+"); //regex that matches disallowed text
        
        //fill all the textboxes with the data if and of a recalled test

        public string FillData()
        {
            // Copies a recalled td into every box and restores the tab and button state; td must
            // already be loaded before this is called.
            CompanyInfoTextBox.Text = td.Sdata[BHNDATA.wsCo];
            CustomerInfoTextBox.Text = td.customer.Sdata[(int)CSDATA.CustomerInfo];
            LabNumTextBox.Text = td.Sdata[BHNDATA.labNum];
            MixtypeTextBox.Text = td.Sdata[BHNDATA.bns];
            ProjIdTextBox.Text = td.Sdata[BHNDATA.proj];
            SampledByTextBox.Text = td.Sdata[BHNDATA.sampler];
            SampleDatePicker.SelectedDate = td.DtData[BHNDATA.sampleDate];
            SampleDatePicker.Text = td.DtData[BHNDATA.sampleDate].ToShortDateString();
            SampleNumTextBox.Text = SampleNumTextBox2.Text = td.Sdata[BHNDATA.bhn];
            SampleSizeTextBox.Text = td.Sdata[BHNDATA.bagSize];
            SourceTextBox.Text = td.Sdata[BHNDATA.source];
            TechTextBox.Text = td.Sdata[BHNDATA.Tester];
            TxBxPanId.Text = td.Sdata[BHNDATA.PanId];
            // A stored tab index past the last tab is clamped to the last tab and written back
            // into td.
            if (td.Idata[(int)T255IDATA.TabIndx] < TabControlT255Test.Items.Count)
                TabControlT255Test.SelectedIndex = td.Idata[(int)T255IDATA.TabIndx];
            else
            {
                td.Idata[(int)T255IDATA.TabIndx] = TabControlT255Test.SelectedIndex = TabControlT255Test.Items.Count - 1;
            }

            // The last tab gets the FINISHED label and the final zero button. The first tab gets
            // Cancel in red. Tab 2 offers Guided Mode.
            if (td.Idata[(int)T255IDATA.TabIndx] == TabControlT255Test.Items.Count - 1)
            {
                BtnNext.Content = ("FINISHED");
                ButtonSkipToEnd.Visibility = Visibility.Collapsed;
                BtnZeroScaleFinal.Visibility = Visibility.Visible;
            }
            else
            {
                BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
                BtnNext.Content = ("Next");
                ButtonSkipToEnd.Visibility = Visibility.Visible;
                if (td.Idata[(int)T255IDATA.TabIndx] == 0)
                {
                    ButtonSkipToEnd.Visibility = Visibility.Collapsed;
                    BtnBack.Content = ("Cancel");
                    BtnBack.Foreground = Brushes.Red;
                    BtnBack.BorderBrush = Brushes.Red;
                }
                else if (td.Idata[(int)T255IDATA.TabIndx] == 2)
                {
                    BtnNext.Content = ("Guided Mode");
                }
            }
            TextBoxMassB.Text = TextBoxMassBF.Text = td.Fdata[(int)T255FDATA.Mp0].ToString();
            TextBoxMassAF.Text = TextBoxMassA.Text = td.Fdata[(int)T255FDATA.ConMass].ToString();
            // ndx points at the latest starting mass. Example: numCycles 2 gives ndx 4, which is
            // Mp2; I2 shows Mp2 and C shows Mp3.
            int ndx = 2 + td.Idata[(int)T255IDATA.numCycles];
            TextBoxMassI2.Text = td.Fdata[ndx].ToString();
            TextBoxMassC.Text = td.Fdata[ndx + 1].ToString();
            // Writes back the value just read, so nothing changes except that the interval list is
            // rebuilt if empty and the final/continue display is set from the percent.
            DryMassChanged(td.Fdata[ndx + 1]);
            TextBoxMassD.Text = td.Fdata[(int)T255FDATA.FinalMass].ToString();
            // Recomputes only the PDF button state; moisture itself is not recalculated here.
            CalcAll();
            return td.Sdata[BHNDATA.wsCo];
        }

        /// <summary>
        /// True once a final mass above zero is stored; as a side effect this shows or hides the
        /// PDF button.
        /// </summary>
        public bool CheckFinished()
        {
            return CalcAll();
        }

        //create a PDF of this T255 test.
        public void CreatePDF(PdfDocument document, bool open, int pageNo, int totalPages, string savePath)
        {
        }//end create PDF T255

        /// <summary>
        /// Copies every form box into td and then persists it through Utils.SaveTestData.
        /// </summary>
        public void SaveData()
        {
            // If the date text does not parse, TryParse leaves DateTime.MinValue in the
            // sample-date slot.
            _ = DateTime.TryParse(SampleDatePicker.Text, out td.DtData[BHNDATA.sampleDate]);
            td.Sdata[BHNDATA.wsCo] = CompanyInfoTextBox.Text;
            td.Sdata[BHNDATA.labNum] = LabNumTextBox.Text;
            td.Sdata[BHNDATA.Tester] = TechTextBox.Text;
            if (!td.customer.Sdata[(int)CSDATA.CustomerInfo].Equals(CustomerInfoTextBox.Text))//only instantiate new customer if customer name is different
            {
                changed = true;
                td.customer.Sdata[(int)CSDATA.CustomerInfo] = CustomerInfoTextBox.Text;
            }
            // The current customer is written to the settings only when it differs from the saved
            // one, which avoids a settings save on every call.
            if (!td.customer.Sdata[(int)CSDATA.CustomerInfo].Equals(DordeVan.Properties.Settings1.Default.PrevCustomer))//remember the last customer entered
            {
                DordeVan.Properties.Settings1.Default.PrevCustomer = CustomerInfoTextBox.Text;
                DordeVan.Properties.Settings1.Default.Save();
            }
            if (!td.Sdata[BHNDATA.proj].Equals(ProjIdTextBox.Text))
            {
                changed = true;
                td.Sdata[BHNDATA.proj] = ProjIdTextBox.Text;
            }
            td.Sdata[BHNDATA.bns] = MixtypeTextBox.Text;
            td.Sdata[BHNDATA.source] = SourceTextBox.Text;
            // The check reads td rather than the box, and SamNumTxBx2_TextChanged keeps the two
            // equal. A cleared box therefore becomes "1" both in td and on screen.
            if (td.Sdata[BHNDATA.bhn].Length == 0)//if filed blank set it back to 1 to avoid crash
                td.Sdata[BHNDATA.bhn] = SampleNumTextBox.Text = "1";
            // This usually finds them equal because the text-changed handler already stored the
            // new number; that handler's own changed flag carries the edit instead.
            if (!td.Sdata[BHNDATA.bhn].Equals(SampleNumTextBox.Text))
            {
                changed = true;
                td.Sdata[BHNDATA.bhn] = SampleNumTextBox.Text;
            }

            td.Sdata[BHNDATA.bagSize] = SampleSizeTextBox.Text;
            td.Sdata[BHNDATA.sampler] = SampledByTextBox.Text;
            Utils u = new Utils();
            // td is passed by ref, so the box is refreshed afterwards from whatever project id td
            // then holds.
            u.SaveTestData(ref td, changed);
            changed = false;
            ProjIdTextBox.Text = td.Sdata[BHNDATA.proj].ToString();
        }

        /// <summary>
        /// Detaches the shared mass handler so that GetWeight's own writes to the boxes do not
        /// re-enter it. Each call must be paired with AddTextChange, or handlers stack up.
        /// </summary>
        private void RemoveTextChange()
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

        private void AddTextChange()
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
        /// The PDF button is visible only when FinalMass is above zero, and the same test is
        /// returned.
        /// </summary>
        public bool CalcAll()
        {
            BtnCreatePdf.Visibility = Visibility.Hidden;
            if(td.Fdata[(int)T255FDATA.FinalMass]>0)
            {
                BtnCreatePdf.Visibility = Visibility.Visible;
                return true;
            }
            return false;

        }

        /// <summary>
        /// Rebuilds the interval list from scratch with an underlined title at item 0. It also
        /// shows the net initial mass, Mp0 minus the container, to one decimal.
        /// </summary>
        private void AddLiTitle()
        {
            Utils u = new Utils();
            TextBoxMassI.Text = u.Rf((decimal)(td.Fdata[(int)T255FDATA.Mp0] - td.Fdata[(int)T255FDATA.ConMass]), 1);
            // Before any 30-minute interval, the starting mass shown in I2 is the gross wet mass
            // Mp0.
            if(td.Idata[(int)T255IDATA.numCycles]==0)
                TextBoxMassI2.Text = u.Rf((decimal)(td.Fdata[(int)T255FDATA.Mp0]), 1);

            IntervalListBox.Items.Clear();
            ListBoxItem lbi;
            TextBlock tb = new TextBlock();
            tb.TextDecorations = TextDecorations.Underline;
            tb.Text = "Intervals (50 max)";

            lbi = new ListBoxItem();
            lbi.Content = tb;
            lbi.HorizontalContentAlignment = HorizontalAlignment.Center;
            IntervalListBox.Items.Add(lbi);
            float val;
            float.TryParse(TextBoxMassC.Text, out val);
        }

        /// <summary>
        /// Moisture is a percent of the dry sample mass, with both masses taken net of the
        /// container. Example: container 100 g, container and wet 600 g, final dry 550 g gives (500
        /// - 450) / 450 × 100 = 11.11.
        /// </summary>
        private void CalcMoisture()
        {
            Utils u = new Utils();
            decimal numerator = (decimal)(td.Fdata[(int)T255FDATA.Mp0] - td.Fdata[(int)T255FDATA.ConMass]);
            decimal denominator = (decimal)(td.Fdata[(int)T255FDATA.FinalMass] - td.Fdata[(int)T255FDATA.ConMass]);
            // When the final mass is zero, or equals the container mass, moisture is 0 instead of
            // a division by zero.
            numerator = denominator != 0 && td.Fdata[(int)T255FDATA.FinalMass] != 0 ? (numerator - denominator) / denominator * 100 : 0;
            td.Fdata[(int)T255FDATA.MOISTURE] = (float)numerator;
            TextBoxMassMoist.Text = u.Rf(numerator, 2);
        }

        /// <summary>
        /// Percent lost from P to N, relative to P. Example: P 450, N 449.6 gives 0.4 / 450 × 100 =
        /// 0.089; a P of 0 gives 0.
        /// </summary>
        private decimal CalCPercent(decimal P, decimal N)
        {
            if (P!=0) return ((P - N) / P)*100;
            else return 0;
        }

        /// <summary>
        /// Compares reading i with reading i + 1, both net of the container. Example: i = 2
        /// compares Mp0 with Mp1 and gives text like "90 Min: P:500.0g N:480.0g %:4.00". A gain in
        /// mass gives a negative percent.
        /// </summary>
        private string GetLiStr(string s, int i,out decimal percent)
        {
            Utils u = new Utils();
            decimal P = (decimal)td.Fdata[i];
            decimal N = (decimal)td.Fdata[i + 1];
            P -= (decimal)td.Fdata[(int)T255FDATA.ConMass];
            N -= (decimal)td.Fdata[(int)T255FDATA.ConMass];
            percent = CalCPercent(P, N);
            s += " Min: P:" + u.Rf(P, 1) + "g N:" + u.Rf(N, 1) + "g %:" + u.Rf(percent, 2);
            return s;
        }

        /// <summary>
        /// Appends one interval line for readings i and i + 1; the percent is not used here.
        /// </summary>
        private void AddLi(string s,int i)
        {
            ListBoxItem lbi;
            decimal dummy;
            lbi = new ListBoxItem();
            lbi.Content = GetLiStr(s,i,out dummy);
            IntervalListBox.Items.Add(lbi);
        }

        /// <summary>
        /// The list ends up with numCycles + 2 items. Item 0 is the title, item 1 is the 90-minute
        /// line for Mp0 to Mp1, and item k is the 30-minute line for Mp(k-1) to Mp(k).
        /// </summary>
        private void CalcInitialMass()
        {
            AddLiTitle();
            AddLi("90", 2);
            // The cap of 49 keeps i + 3 at or below 52, which is Mp50. Example: numCycles 49 makes
            // the last line compare Mp49 with Mp50.
            if (td.Idata[(int)T255IDATA.numCycles] > 49)
                td.Idata[(int)T255IDATA.numCycles] = 49;
            for (int i = 1; i <= td.Idata[(int)T255IDATA.numCycles]; i++)
            {
                AddLi("30", i + 2);
            }
        }

        /// <summary>
        /// Stores a dry reading as the newest slot, Mp(numCycles + 1), and refreshes only that
        /// interval's line and the percent box.
        /// </summary>
        private void DryMassChanged(float Mass)//does not change the size of the Intervals table
        {
            td.Fdata[2 + td.Idata[(int)T255IDATA.numCycles] + 1] = Mass;
            string sTime;
            int i = td.Idata[(int)T255IDATA.numCycles];
            if (i == 0)//if intial print the full 90 minute delta
                sTime = "90";
            else // otherwis just print the delta from the last
                sTime = "30";
            // The list is rebuilt only when empty; otherwise item i + 1 must already exist for the
            // current interval.
            if (IntervalListBox.Items.Count < 1)//if nothing on table rebuild table
                CalcInitialMass();
            decimal percent;//temp variable for passing out percent
            ((ListBoxItem)IntervalListBox.Items[i + 1]).Content = GetLiStr(sTime, 2 + i,out percent);//Because of the If statement this point is where the new display should be
            TextBoxPerDif.Text =percent.ToString("0.00");
            //Change display on the basis of 0.1%
            if(Mass==0)
            {
                // A zero reading counts as no reading yet, so neither the final grid nor the
                // continue prompt is shown.
                WarnBorder.Visibility = BtnContinue.Visibility = GridFinal.Visibility = Visibility.Collapsed;
            }
            else if (percent<0.10M)//if final then hide continue button and show final grid
            {
                // Any percent under 0.10 reveals the final grid, including a negative one from a
                // gain in mass.
                WarnBorder.Visibility = BtnContinue.Visibility = Visibility.Collapsed;
                GridFinal.Visibility = Visibility.Visible;
            }
            else //if not done with test make continue visible and hide final grid
            {
                GridFinal.Visibility = Visibility.Collapsed;
                WarnBorder.Visibility = BtnContinue.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// A new container mass changes every net value, so the whole interval list is rebuilt.
        /// </summary>
        private void ContainerMassChanged(float Mass)
        {
            td.Fdata[(int)T255FDATA.ConMass] = Mass;
            CalcInitialMass();
        }

        /// <summary>
        /// A new initial mass changes the 90-minute line and the net initial mass, so the list is
        /// rebuilt.
        /// </summary>
        private void InitialMassChanged(float Mass)
        {
            td.Fdata[(int)T255FDATA.Mp0] = Mass;
            CalcInitialMass();
        }

        /// <summary>
        /// Writes only when the parsed value differs, so text such as "12.50" that already equals
        /// 12.5 keeps its form. Unparseable text counts as 0.
        /// </summary>
        void StTxt(TextBox t, float v)
        {
            float val;
            float.TryParse(t.Text, out val);
            if (val != v)
                t.Text = v.ToString();
        }

        /// <summary>
        /// Routes one mass by its control tag. The paired boxes A/AF, B/BF and CF/D are mirrored,
        /// and td is updated.
        /// </summary>
        private void GetWeight(float Mass, string tag)
        {
            RemoveTextChange();
            IntervalListBox.SelectedIndex = -1;
            // Tags are matched trimmed and in upper case, so " am" is treated like "AM".
            tag = tag.Trim().ToUpper();
            switch (tag)
            {
                case "AM": StTxt(TextBoxMassAF,Mass) ; StTxt(TextBoxMassA,Mass);  ContainerMassChanged(Mass); break;
                case "AF": StTxt(TextBoxMassA, Mass);  StTxt(TextBoxMassAF, Mass); ContainerMassChanged(Mass);  break;
                // TT stores a temperature rather than a mass, and the step 7 instruction labels
                // are rewritten with it to one decimal.
                case "TT": td.Fdata[(int)T255FDATA.SamTemp] = Mass;//no interlink enter this
                    Label30.Content = "7) Cool the sample to ± 9°C (15°F) of " + Mass.ToString("0.#") + "°C";
                    Label30b.Content = "temperature determined in Step 4 (" + Mass.ToString("0.#") + "°C).";
                    break;
                case "BM": StTxt(TextBoxMassBF, Mass); StTxt(TextBoxMassB, Mass); InitialMassChanged(Mass); break;
                case "BF": StTxt(TextBoxMassB, Mass); StTxt(TextBoxMassBF, Mass); InitialMassChanged(Mass); break;
                // The reading is stored before the box is set, so DryMassChanged sees the value
                // even though the box text still holds the old one.
                case "CM": DryMassChanged(Mass); StTxt(TextBoxMassC, Mass); break;
                // DM and CF both store the final mass and mirror it into CF and D.
                case "DM": StTxt(TextBoxMassCF, Mass); StTxt(TextBoxMassD, Mass); td.Fdata[(int)T255FDATA.FinalMass] = Mass; break;
                case "CF": StTxt(TextBoxMassCF, Mass); StTxt(TextBoxMassD, Mass); td.Fdata[(int)T255FDATA.FinalMass] = Mass; break;
                default:
                    break;
            }
            // Moisture is recomputed after every tag, including unknown ones, before the handlers
            // are reattached.
            CalcMoisture();
            AddTextChange();
        }

        /// <summary>
        /// Enter-key navigation: the tag of the control just left picks the next control to focus,
        /// and unknown tags leave focus where it is.
        /// </summary>
        private void SetFocus(string s)
        {
            switch (s)
            {
                case "CI": LabNumTextBox.Focus(); break;
                case "LN": TechTextBox.Focus(); break;
                case "TK": CustomerInfoTextBox.Focus(); break;
                case "CU": CompanyInfoTextBox.Focus(); break;
                case "PI": MixtypeTextBox.Focus(); break;
                case "MI": SourceTextBox.Focus(); break;
                case "SI": SampleNumTextBox.Focus(); break;
                case "SN": SampleSizeTextBox.Focus(); break;
                case "SS": SampledByTextBox.Focus(); break;
                case "SB": SampleDatePicker.Focus(); break;
                case "DP": ProjIdTextBox.Focus(); break;
                case "AM": TextBoxMassB.Focus(); break;//move to next box
                case "BM": TextBoxMassA.Focus(); break;//moves back to prev box 
                case "AF": TextBoxMassBF.Focus(); break;//move to next box
                case "BF": TextBoxMassCF.Focus(); break;//move to next box
                case "CF": SampleNumTextBox2.Focus(); break;//move to next box
                case "SN2": TxBxPanId.Focus(); break;//move to next box
                case "PN": TextBoxMassAF.Focus(); break;//new reading back to first reading
            }
        }

        /// <summary>
        /// Starts the next 30-minute interval. The last dry reading becomes the new starting mass,
        /// and a line is added comparing it with the next, still empty, slot.
        /// </summary>
        private void NewReadingEntered()
        {
            Utils u = new Utils();
            // Example: numCycles 0 becomes 1; I2 then shows Mp1 and the new line compares Mp1 with
            // Mp2.
            td.Idata[(int)T255IDATA.numCycles]++;
            if (td.Idata[(int)T255IDATA.numCycles] > 49)
                td.Idata[(int)T255IDATA.numCycles] = 49;
            TextBoxMassI2.Text = u.Rf((decimal)(td.Fdata[2 + td.Idata[(int)T255IDATA.numCycles]]), 1);
            AddLi("30", 2 + (td.Idata[(int)T255IDATA.numCycles]));
            WarnBorder.Visibility=BtnContinue.Visibility = Visibility.Collapsed;
            // The dry box and percent are cleared to wait for the next reading.
            TextBoxPerDif.Text=TextBoxMassC.Text="";
        }

        /// <summary>
        /// Clears readings from the selected interval onward, or all dry readings when nothing past
        /// the 90-minute line is selected. The container and Mp0 are kept.
        /// </summary>
        private void ClearAll()
        {
            int flag, selected = IntervalListBox.SelectedIndex;
            WarnBorder.Visibility = BtnContinue.Visibility = GridFinal.Visibility = Visibility.Collapsed;
            TextBoxPerDif.Text = TextBoxMassC.Text = "";
            // A selection of -1 (none), 0 (the title) or 1 (the 90-minute line) clears Mp1 through
            // Mp50, since flag 3 is Mp1.
            if (selected < 2)//clear whole Table
            {
                td.Idata[(int)T255IDATA.numCycles] = 0;
                flag = 3;
            }
            else//only clear selected and above; item s is the reading in Mp0 + s.
            {
                // Example: selected 3 is the line Mp2 to Mp3; flag 5 is Mp3, so Mp3 to Mp50 are
                // zeroed and numCycles becomes 2.
                flag = (int)T255FDATA.Mp0 + selected;
                td.Idata[(int)T255IDATA.numCycles] = selected - 1;
            }
            for (int i = flag; i <= (int)T255FDATA.Mp50; i++)
                td.Fdata[i] = 0;
            // I2 again shows the starting mass of the last kept interval, which is Mp2 in the
            // example above.
            TextBoxMassI2.Text = new Utils().Rf((decimal)td.Fdata[(int)T255FDATA.Mp0 + td.Idata[(int)T255IDATA.numCycles]], 1);
            CalcInitialMass();
        }

        /// <summary>
        /// Picking a date moves focus on to the project id box.
        /// </summary>
        private void SampleDatePicker_CalendarClosed(object sender, RoutedEventArgs e)
        {
            SetFocus("DP");
        }

        /// <summary>
        /// Enter moves focus to the control chosen by this picker's Tag.
        /// </summary>
        private void SampleDatePicker_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                string s = ((sender as DatePicker).Tag).ToString();
                if (s == null)
                    return;
                else
                    SetFocus(s);
            }
        }

        /// <summary>
        /// Enter moves focus to the control chosen by this box's Tag.
        /// </summary>
        private void TextBoxMass_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                string s = ((sender as TextBox).Tag).ToString();
                if (s == null)
                    return;
                else
                    SetFocus(s);
            }
        }

        #region textbox Limitation and control
        /// <summary>
        /// Rejects any typed text holding a character other than a digit, '.' or '-'. Example: "7"
        /// passes and "a" is rejected; the number of dots is not checked.
        /// </summary>
        private void TextBoxFloat_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Once the box holds MaxLines lines, Enter is swallowed so no further line can be started.
        /// </summary>
        private void CoInfoTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var txt = (TextBox)sender;
            if (txt.LineCount >= txt.MaxLines && e.Key == Key.Enter)
            {
                e.Handled = true;
            }
        }
        #endregion

        #region User Control Events
        /// <summary>
        /// Keeps the back button, the stored tab index, the page label and the progress ring in
        /// step with the visible tab.
        /// </summary>
        private void TabControlT255Test_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The handler can run while the XAML loads, before BtnBack and td are assigned.
            if (BtnBack == null) return;
            if (TabControlT255Test.SelectedIndex == 0)
            {
                BtnBack.Content = "Cancel";
                BtnBack.Foreground = BtnBack.BorderBrush = Brushes.Red;
            }
            else if (TabControlT255Test.SelectedIndex == TabControlT255Test.Items.Count)
            {
                BtnBack.Content = "Back";
                BtnBack.Foreground = BtnBack.BorderBrush = I2Blue;
            }
            else
            {
                BtnBack.Content = "Back";
                BtnBack.Foreground = BtnBack.BorderBrush = I2Blue;
            }
            td.Idata[(int)T255IDATA.TabIndx] = TabControlT255Test.SelectedIndex;
            LabelPage.Content = ("Page " + (TabControlT255Test.SelectedIndex + 1).ToString() + " of " + TabControlT255Test.Items.Count.ToString() + " For Project T255 " + td.Sdata[BHNDATA.proj]);
            // Progress is the tab position over the last index. Example: with 7 tabs, index 3
            // gives 3 / 6 × 100 = 50.
            CirProgBar.Value = (int)((float)TabControlT255Test.SelectedIndex / (float)(TabControlT255Test.Items.Count - 1) * 100d);
        }

        /// <summary>
        /// Saves, then jumps to the last tab and switches the next button to FINISHED.
        /// </summary>
        private void ButtonSkipToEnd_Click(object sender, RoutedEventArgs e)
        {
            SaveData();
            BtnNext.Content = ("FINISHED");
            BtnZeroScaleFinal.Visibility = Visibility.Visible;
            ButtonSkipToEnd.Visibility = Visibility.Collapsed;

            TabControlT255Test.SelectedIndex = TabControlT255Test.Items.Count - 1;
            CalcAll();
        }

        private async void BtnZeroScale_Click(object sender, RoutedEventArgs e)//unit zeros scale
        {
            // The whole control is disabled while the scale is zeroed, so no other input is taken
            // meanwhile.
            IsEnabled = false;
            Button b = sender as Button;
            await mw.ZeroScale();
            IsEnabled = true;
        }

        /// <summary>
        /// Reads one value from the scale and applies it through the button's Tag, exactly as if it
        /// had been typed into that tag's box.
        /// </summary>
        private async void BtnReadScale_Click(object sender, RoutedEventArgs e)//Reads the scale pass tag in and process
        {
            IsEnabled = false;
            Button b = sender as Button;
            float t = await mw.ReadScaleValue();
            if (b.Tag != null)
            {
                // float.MinValue is taken as no reading, and then nothing is stored.
                if (t != float.MinValue)
                {
                    string tag = b.Tag.ToString();
                    if (tag != null)
                    {
                        GetWeight(t, tag);
                        CalcAll();
                    }
                }
            }
            IsEnabled = true;
        }

        /// <summary>
        /// A typed mass is applied through its Tag. Text that does not parse becomes 0, so clearing
        /// the dry box hides both the final grid and the continue prompt.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox t = sender as TextBox;
            if (t.Tag is string tag)
            {                
                float.TryParse(t.Text, out float value);
                GetWeight(value, tag);
                CalcAll();
            }
        }

        /// <summary>
        /// Only refreshes the PDF button state.
        /// </summary>
        private void ComboBoxBags_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CalcAll();
        }

        /// <summary>
        /// Steps back one tab and resets the next button. On the first tab it acts as Cancel
        /// instead.
        /// </summary>
        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            Utils u = new Utils();
            BtnNext.Content = "Next";
            BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
            ButtonSkipToEnd.Visibility = Visibility.Visible;
            int i = TabControlT255Test.SelectedIndex;
            switch (i)
            {
                case 0:
                    // The test is removed from the main window only if its file was deleted.
                    if (u.DeleteFile(td.Sdata[(int)BHNDATA.FullName]))//delete file because you hit cancel instead of back
                        mw.EndRemoveTest(this);
                    ButtonSkipToEnd.Visibility = Visibility.Hidden;
                    break;
                case 1:
                    ButtonSkipToEnd.Visibility = Visibility.Collapsed;
                    TabControlT255Test.SelectedIndex = 0; break;
                // Tabs 5 and 6 step back with the final zero button and skip button both shown.
                case 5: BtnZeroScaleFinal.Visibility =ButtonSkipToEnd.Visibility= Visibility.Visible; TabControlT255Test.SelectedIndex = TabControlT255Test.SelectedIndex - 1; break;
                case 6: BtnZeroScaleFinal.Visibility = ButtonSkipToEnd.Visibility = Visibility.Visible; TabControlT255Test.SelectedIndex = TabControlT255Test.SelectedIndex - 1; break;
                case 4:
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    TabControlT255Test.SelectedIndex = TabControlT255Test.SelectedIndex - 1; break;
                case 2:
                    BtnNext.Content = ("Guided Mode");
                    TabControlT255Test.SelectedIndex = 1;
                    break;
                default:
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    TabControlT255Test.SelectedIndex = TabControlT255Test.SelectedIndex - 1;
                    break;
            };
        }

        /// <summary>
        /// Advances one tab and saves. The last two tabs are handled first, so they override the
        /// numbered cases.
        /// </summary>
        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            BtnNext.Content = ("Next");

            int j = TabControlT255Test.SelectedIndex;
            // Example: with 6 tabs, index 4 becomes 3000 rather than matching case 4.
            if (j == TabControlT255Test.Items.Count - 2) j = 3000;
            else
                if (j == TabControlT255Test.Items.Count - 1) j = 3001;

            switch (j)
            {
                // Leaving the first tab returns before SaveData, so nothing is saved on this step.
                case 0:
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
                    TabControlT255Test.SelectedIndex = 1;
                    BtnNext.Content = ("Guided Mode");
                    return;
                case 2:
                    TabControlT255Test.SelectedIndex = TabControlT255Test.SelectedIndex + 1;
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    break;
                case 3: TabControlT255Test.SelectedIndex = TabControlT255Test.SelectedIndex + 1; BtnZeroScaleFinal.Visibility = ButtonSkipToEnd.Visibility = Visibility.Visible; break;
                case 4: TabControlT255Test.SelectedIndex = TabControlT255Test.SelectedIndex + 1; BtnZeroScaleFinal.Visibility = ButtonSkipToEnd.Visibility = Visibility.Visible; break;
                case 3000:
                    TabControlT255Test.SelectedIndex = TabControlT255Test.SelectedIndex + 1;
                    CalcAll();
                    BtnZeroScaleFinal.Visibility = Visibility.Visible;
                    ButtonSkipToEnd.Visibility = Visibility.Collapsed;
                    BtnNext.Content = ("FINISHED");
                    break;
                // On the last tab the test is saved and handed back to the main window, which ends
                // it.
                case 3001: CalcAll(); SaveData(); mw.EndRemoveTest(this); return;//call to end the test and write it

                default:
                    TabControlT255Test.SelectedIndex = TabControlT255Test.SelectedIndex + 1;
                    BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    break;
            };
            SaveData();
        }

        /// <summary>
        /// Saves the test, then asks the main window to check it using its file name and project
        /// id.
        /// </summary>
        private void BtnCreatePdf_Click(object sender, RoutedEventArgs e)
        {
            CalcAll();
            SaveData();
            mw.CheckAll(this, 9, td.Sdata[(int)BHNDATA.FullName], td.Sdata[(int)BHNDATA.proj]);
        }

        /// <summary>
        /// If an edit pushes the box past MaxLines, the edit is undone and focus moves on to the
        /// control named by the Tag.
        /// </summary>
        private void LimitNumLInes_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            string s = ((sender as TextBox).Tag).ToString();
            // The undo is queued on the dispatcher so that it runs after the current text change
            // has finished.
            if (textBox.LineCount > textBox.MaxLines)
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    textBox.Undo();
                    if (s == null)
                        return;
                    else
                        SetFocus(s);
                }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Keeps the two sample-number boxes identical and stores the number in td at once.
        /// </summary>
        private void SamNumTxBx2_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox t = sender as TextBox;
            if (t == null) return;
            string tag = (t.Tag).ToString();
            if (tag == null) return;
            // The handler is detached from both boxes so that writing the other box does not
            // re-enter it.
            SampleNumTextBox2.TextChanged -= SamNumTxBx2_TextChanged;
            SampleNumTextBox.TextChanged -= SamNumTxBx2_TextChanged;
            string temp = t.Text;
            // changed is set here because SaveData later sees td and the box already equal.
            if (!td.Sdata[BHNDATA.bhn].Equals(t.Text))
            {
                changed = true;
            }
            if (tag.Equals("SN"))
            {
                SampleNumTextBox2.Text = temp;
            }
            else
            {
                SampleNumTextBox.Text = temp;
            }
            td.Sdata[BHNDATA.bhn] = temp;
            SampleNumTextBox2.TextChanged += SamNumTxBx2_TextChanged;
            SampleNumTextBox.TextChanged += SamNumTxBx2_TextChanged;
        }

        /// <summary>
        /// Stores the pan id on each edit; the null check covers calls made while the XAML loads,
        /// before the box is assigned.
        /// </summary>
        private void TxBxPanID_TextChanged(object sender, TextChangedEventArgs e)
        {
            _ = sender as TextBox;
            if(TxBxPanId==null) return;
            td.Sdata[BHNDATA.PanId] = TxBxPanId.Text;
        }

        /// <summary>
        /// Zeroes every Fdata slot from ConMass to the end index, and also unid and numCycles,
        /// before calling RepeatTest.
        /// </summary>
        private void BtnRepeatTest_Click(object sender, RoutedEventArgs e)
        {
            // Saves the current test; a copy's readings are zeroed and handed to RepeatTest.
            SaveData();
            TestData t = td;
            t.Fdata = (float[])td.Fdata.Clone(); t.Idata = (int[])td.Idata.Clone();
            t.Idata[(int)T255IDATA.unid] = 0;
            t.Fdata[(int)T255FDATA.FinalMass] = 0;
            t.Idata[(int)T255IDATA.numCycles] = 0;
            for (int i = 0; i <= (int)T255FDATA.end; i++)
            {
                t.Fdata[i] = 0;
            }
            mw.RepeatTest(this, t);//create and assign a new test datas copy
        }

        /// <summary>
        /// Begins another 30-minute interval after a loss of 0.10% or more.
        /// </summary>
        private void BtnContinue_Click(object sender, RoutedEventArgs e)
        {
            NewReadingEntered();

        }

        /// <summary>
        /// Clears readings according to the selected interval line.
        /// </summary>
        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            ClearAll();
        }
        #endregion
    }//end page
}
