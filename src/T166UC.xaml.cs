/*
 * Runs a multi-tab WPF form for one test record. It copies header fields and three masses between
 * the controls and a TestData object, then computes a Gmb ratio, a water percentage and a scaled
 * density from the masses. Masses arrive either by typing or by scale reads through the
 * MainWindow, and both paths go through GetWeight into Fdata and then CalcAll, which rewrites the
 * result labels and warnings. The current tab is kept in td.Idata[5] so FillData can restore the
 * tab and button states later. Navigation saves through SaveData, which gathers the page-one
 * fields first and passes on the shared changed flag.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Runtime.CompilerServices;
namespace DordeVan
{
    /// <summary>
    /// Interaction logic for T166UC.xaml
    /// </summary>
    public partial class T166UC : UserControl
    {
        /// <summary>
        /// Raised when the customer, sample number or project id differs from td. GetPage1Data and
        /// the sample-number handler set it, and only SaveData clears it, after handing it to the
        /// save call.
        /// </summary>
        private bool changed = false;
        /// <summary>
        /// Holds every test value by fixed position: Fdata[0], [1] and [8] are masses A, B and C,
        /// Fdata[11] to [13] are the results, Fdata[16] and [17] are diameter and height, and
        /// Idata[5] is the current tab.
        /// </summary>
        public TestData td;
        /// <summary>
        /// Used for the Back button on every tab except the first, where the button turns red and
        /// reads Cancel.
        /// </summary>
        private readonly Brush I2Blue = new SolidColorBrush(Color.FromArgb(255, 34, 64, 131));

        private MainWindow mw;
        private CircleProgressBar CirProgBar;

        public T166UC(MainWindow MW, CircleProgressBar cb)
        {
            InitializeComponent();
            mw = MW; CirProgBar = cb;
            BtnBack.Content = "Cancel"; BtnBack.Foreground = Brushes.Red; BtnBack.BorderBrush = Brushes.Red;
            td = new TestData(2);
            TabControlT166Test.SelectedIndex = 0;
            // A new record starts from the saved settings, so a fresh form repeats the previous
            // lab number, company, customer and tech.
            this.LabNumTextBox.Text = DordeVan.Properties.Settings1.Default.LabNumber;
            this.CompanyInfoTextBox.Text = DordeVan.Properties.Settings1.Default.CoInfo;
            this.CustomerInfoTextBox.Text = DordeVan.Properties.Settings1.Default.PrevCustomer;
            this.TechTextBox.Text = DordeVan.Properties.Settings1.Default.Tech;
            // The warning and the PDF button stay hidden until CalcAll decides their visibility.
            lblT166Warn1.Visibility = BtnCreatePdf.Visibility = Visibility.Hidden;
            SampleDatePicker.SelectedDate = DateTime.Now;
            SampleDatePicker.CalendarClosed += SampleDatePicker_CalendarClosed;
            BtnNext.Content = "Next";
            ButtonSkipToEnd.Visibility = Visibility.Collapsed;
            BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
        }
        private void CoInfoTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var textBox = (TextBox)sender;
            // Swallows Enter once the box already shows MaxLines lines, so the keyboard cannot add
            // another line.
            if ((textBox.LineCount >= textBox.MaxLines) && e.Key == Key.Enter)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Restores every control from td and returns the company info. Setting the mass boxes
        /// raises TextChanged, which parses the "0.0" text back into Fdata, so the stored masses
        /// are put back afterwards.
        /// </summary>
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

            // For example, a stored 1234.56 shows as "1234.6", and without the restore below td
            // would keep 1234.6.
            float a = td.Fdata[0], b = td.Fdata[1], c = td.Fdata[8];
            TextBoxMassA.Text = TextBoxMassAF.Text = td.Fdata[0].ToString("0.0");
            TextBoxMassB.Text = TextBoxMassBF.Text = td.Fdata[1].ToString("0.0");
            TextBoxMassC.Text = TextBoxMassCF.Text = td.Fdata[8].ToString("0.0");
            td.Fdata[0] = a; td.Fdata[1] = b; td.Fdata[8] = c;

            TechTextBox.Text = td.Sdata[1];

            TextBoxHeight.Text = td.Fdata[17].ToString();
            TextBoxDiameter.Text = td.Fdata[16].ToString();
            // A zero or negative Gmb is shown as 0.000, and CalcAll at the end recomputes it from
            // the masses.
            if (td.Fdata[11] <= 0f)
            {
                td.Fdata[11] = 0f;
            }
            LabelGmb.FontSize = 26;
            LabelGmb.Foreground = Brushes.Black;
            LabelGmb.Content = td.Fdata[11].ToString("0.000");

            // Setting the tab also raises the selection handler, which refreshes the page label
            // and the progress bar. The last tab gets the FINISHED layout, the first hides Skip
            // and shows Cancel, and index 2 labels Next as Guided Mode, matching BtnBack_Click and
            // BtnNext_Click.
            TabControlT166Test.SelectedIndex = td.Idata[5];
            if (td.Idata[5] == TabControlT166Test.Items.Count - 1)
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
                    BtnBack.Content = "Cancel"; BtnBack.Foreground = Brushes.Red; BtnBack.BorderBrush = Brushes.Red;
                }
                else if (td.Idata[5] == 2)
                {
                    BtnNext.Content = "Guided Mode";
                }
            }
            CalcAll();
            return td.Sdata[0];
        }

        public bool CheckFinished()
        {
            // True only when CalcAll produced a positive Gmb from valid masses; it also refreshes
            // every result label as a side effect.
            return CalcAll();
        }

        private void LoadPage1Data()
        {
            // Reverse of GetPage1Data for the first tab; height and diameter are not written back
            // here.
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

        private bool GetPage1Data()
        {
            Utils c = new Utils();
            td.Sdata[0] = this.CompanyInfoTextBox.Text;
            td.Sdata[7] = this.MixtypeTextBox.Text;
            td.Sdata[6] = this.LabNumTextBox.Text;
            td.Sdata[8] = this.SourceTextBox.Text;
            td.Sdata[4] = this.SampleSizeTextBox.Text;
            td.Sdata[10] = this.SampledByTextBox.Text;
            // On unparsable text, TryParse stores 0 into Fdata and DateTime.MinValue into
            // DtData[1]. The picker is then rewritten so it shows the value actually stored.
            float.TryParse(TextBoxHeight.Text, out td.Fdata[17]);
            float.TryParse(TextBoxDiameter.Text, out td.Fdata[16]);
            DateTime.TryParse(SampleDatePicker.Text, out td.DtData[1]);
            SampleDatePicker.Text = td.DtData[1].ToShortDateString();
            SampleDatePicker.SelectedDate = td.DtData[1];
            td.Sdata[1] = TechTextBox.Text;
            // A changed customer also becomes the saved default for the next new test.
            if (td.customer.Sdata[0] == null || !td.customer.Sdata[0].Equals(CustomerInfoTextBox.Text))
            {
                changed = true; td.customer.Sdata[0] = CustomerInfoTextBox.Text;
                DordeVan.Properties.Settings1.Default.PrevCustomer = CustomerInfoTextBox.Text;
                DordeVan.Properties.Settings1.Default.Save();
            }
            // These two comparisons and the customer check only ever raise changed; the other
            // fields are copied without marking it.
            if (!td.Sdata[9].Equals(SampleNumTextBox.Text)) { changed = true; td.Sdata[9] = SampleNumTextBox.Text; }
            if (!td.Sdata[2].Equals(ProjIdTextBox.Text)) { changed = true; td.Sdata[2] = ProjIdTextBox.Text; }
            return changed;
        }
        public void SaveData()
        {
            Utils c = new Utils();
            // An empty sample number becomes "1" in both td and the box before the save.
            if (td.Sdata[9].Length == 0) { td.Sdata[9] = SampleNumTextBox.Text = "1"; }
            // GetPage1Data runs as the argument, so the page-one fields are in td before
            // SaveTestData receives it by ref. The flag is cleared only after that call.
            c.SaveTestData(ref this.td, GetPage1Data());
            this.changed = false;
            ProjIdTextBox.Text = td.Sdata[2].ToString();
        }
        public Boolean CalcAll()
        {
            Boolean ret = false;
            // Results are zeroed first, so any failed check leaves Fdata[11], [12] and [13] at 0
            // and the method returns false.
            td.Fdata[11] = td.Fdata[12] = td.Fdata[13] = 0F;
            // Returns before touching any control while the named label field is unset, which in
            // WPF happens while InitializeComponent is still raising change events.
            if (LabelGmb == null) { return false; }
            GridDens.Visibility = Visibility.Hidden;
            // After the three raw masses pass the zero checks, the differences A−C, B−A and B−C
            // must each be positive, and the first one that fails picks the message.
            float mass = td.Fdata[0] - td.Fdata[8];
            float wmass = td.Fdata[1] - td.Fdata[0];
            float amass = td.Fdata[1] - td.Fdata[8];
            lblT166Warn1.Visibility = mass <= 0 ? Visibility.Visible : Visibility.Hidden;
            lblT166Warn2.Visibility = wmass <= 0 || amass <= 0 ? Visibility.Visible : Visibility.Hidden;
            LabelGmb.Content = ""; ;
            LabelGmb.Foreground = Brushes.Red; BtnCreatePdf.Visibility = Visibility.Hidden;
            LabelGmb.FontSize = 16;
            if (td.Fdata[0] <= 0F) { LabelGmb.Content = ("You must have a valid Dry Mass value!"); }
            else if (td.Fdata[1] <= 0F) { LabelGmb.Content = ("You must have a valid SSD Mass value!"); }
            else if (td.Fdata[8] <= 0F) { LabelGmb.Content = ("You must have a valid Submerged Mass value!"); }
            else
            {
                if (mass <= 0F)
                {
                    LabelGmb.FontSize = 12;
                    LabelGmb.Content = "The Mass 'A' must be greater than Mass 'C'.";
                }
                else if (wmass <= 0)
                {
                    LabelGmb.FontSize = 12;
                    LabelGmb.Content = "The Mass 'B' must be greater than Mass 'A'.";
                }
                else if (amass <= 0)
                {
                    LabelGmb.FontSize = 12;
                    LabelGmb.Content = "The Mass 'B' must be greater than Mass 'C'.";
                }
                else
                {
                    // Gmb is A/(B−C). For example, with A=2400, B=2420 and C=1400, 2400/1020 is
                    // about 2.3529, shown as "2.353". Water is 20/1020*100, about 1.96, which
                    // rounds to 2.0 and shows as "2%". Density is Gmb × 0.997, about 2.3459,
                    // formatted by SigDig.
                    float gmb = td.Fdata[0] / ((td.Fdata[1] - td.Fdata[8]));
                    if (gmb > 0F)
                    {
                        Utils c = new Utils();
                        GridDens.Visibility = Visibility.Visible;
                        LabelGmb.FontSize = 26;
                        LabelGmb.Foreground = Brushes.Black;
                        td.Fdata[11] = gmb;
                        LabelGmb.Content = (Math.Round(td.Fdata[11], 3, MidpointRounding.AwayFromZero)).ToString("0.000");
                        td.Fdata[13] = (td.Fdata[1] - td.Fdata[0]) / (td.Fdata[1] - td.Fdata[8]) * 100F;
                        WaterLabel.Content = Math.Round(td.Fdata[13], 1, MidpointRounding.AwayFromZero).ToString("0.#") + "%";
                        td.Fdata[12] = td.Fdata[11] * 0.997F;
                        DensityLabel.Content = c.SigDig(4, td.Fdata[12]) + " g/cm³";
                        ret = true;
                    }
                    else
                    {
                        LabelGmb.Content = ("Gmb cannot be <= 0!");
                    }
                }
                // The PDF button shows whenever all three masses are positive, even when a
                // difference check failed.
                BtnCreatePdf.Visibility = Visibility.Visible;
            }
            return ret;
        }
        /// <summary>
        /// Stores parsed text by tag: AM or AF into Fdata[0], BM or BF into Fdata[1], CM or CF into
        /// Fdata[8]. The paired box on the other tab gets the same text. Unparsable text changes
        /// nothing, and an unknown tag stores nothing.
        /// </summary>
        private void GetWeight(string massStr, string tag)
        {
            if (float.TryParse(massStr, out float mass))
            {
                tag = tag.Trim().ToUpper();
                TextBox tb1 = null, tb2 = null;
                switch (tag)
                {
                    case "AM":
                        td.Fdata[0] = mass; tb1 = TextBoxMassA; tb2 = TextBoxMassAF;
                        break;
                    case "BM":
                        td.Fdata[1] = mass; tb1 = TextBoxMassB; tb2 = TextBoxMassBF;
                        break;
                    case "CM":
                        td.Fdata[8] = mass; tb1 = TextBoxMassC; tb2 = TextBoxMassCF;
                        break;
                    case "AF":
                        td.Fdata[0] = mass; tb1 = TextBoxMassAF; tb2 = TextBoxMassA;
                        break;
                    case "BF":
                        td.Fdata[1] = mass; tb1 = TextBoxMassBF; tb2 = TextBoxMassB;
                        break;
                    case "CF":
                        td.Fdata[8] = mass; tb1 = TextBoxMassCF; tb2 = TextBoxMassC;
                        break;
                }
                if (tb1 != null && tb2 != null)
                {
                    // Handlers are detached while both boxes are written; otherwise each
                    // assignment would raise TextBox_TextChanged and re-enter GetWeight and
                    // CalcAll.
                    tb1.TextChanged -= TextBox_TextChanged;
                    tb2.TextChanged -= TextBox_TextChanged;
                    tb1.Text = tb2.Text = massStr;
                    tb1.TextChanged += TextBox_TextChanged;
                    tb2.TextChanged += TextBox_TextChanged;
                }
            }
        }
        private void SampleDatePicker_CalendarClosed(object sender, RoutedEventArgs e)
        {
            SetFocus("DP");

        }
        /// <summary>
        /// Maps a Tag code to the control that Enter should focus next; codes not listed leave
        /// focus where it is.
        /// </summary>
        void SetFocus(string s)
        {
            switch (s)
            {
                case "AF":
                    TextBoxMassCF.Focus(); break;
                case "BF":
                    // GridDens is visible only after CalcAll found a valid result, so Enter on
                    // mass B then moves to the sample number instead of back to mass A.
                    if (GridDens.Visibility == Visibility.Visible) { SampleNumTextBox2.Focus(); }
                    else { TextBoxMassAF.Focus(); }
                    break;
                case "CI":
                    ProjIdTextBox.Focus(); break;
                case "PI":
                    MixtypeTextBox.Focus(); break;
                case "LN":
                    TechTextBox.Focus(); break;
                case "MI":
                    SourceTextBox.Focus(); break;
                case "DP":
                    SourceTextBox.Focus(); break;
                case "SI":
                    SampleNumTextBox.Focus(); break;
                case "SN":
                    SampleSizeTextBox.Focus(); break;
                case "SS":
                    SampledByTextBox.Focus(); break;
                case "SB":
                    TextBoxHeight.Focus(); break;
                case "H1":
                    TextBoxDiameter.Focus(); break;
                case "H2":
                    SampleDatePicker.Focus(); break;
                case "TK":
                    CustomerInfoTextBox.Focus(); break;
                case "CF":
                    TextBoxMassBF.Focus(); break;
                case "SN2":
                    TextBoxMassAF.Focus(); break;
            }
        }

        private void TextBoxMass_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            if (e.Key == Key.Enter)
            {
                TextBox tb = (TextBox)sender;
                // The Tag holds the sender's own code, which SetFocus turns into the next field.
                string next = tb.Tag.ToString();
                if (next != null) { SetFocus(next); }
            }
        }

        private void TextBoxFloat_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Utils decides from the typed text whether to block it; true marks the input handled,
            // so it is discarded.
            e.Handled = Utils.TextBoxFloat_PreviewTextInput(sender, e.Text);
        }

        private void TabControlT166Test_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guards against selection events raised before InitializeComponent has assigned the
            // button.
            if (this.BtnBack == null) { return; }
            if (TabControlT166Test.SelectedIndex == 0)
            {
                BtnBack.Content = "Cancel"; BtnBack.Foreground = Brushes.Red; BtnBack.BorderBrush = Brushes.Red;
            }
            else if (TabControlT166Test.SelectedIndex == TabControlT166Test.Items.Count)
            {
                BtnBack.Content = "Back"; BtnBack.Foreground = BtnBack.BorderBrush = I2Blue;
            }
            else { BtnBack.Content = "Back"; BtnBack.Foreground = BtnBack.BorderBrush = I2Blue; }
            // Stored so FillData can reopen the same tab.
            td.Idata[5] = TabControlT166Test.SelectedIndex;
            LabelPage.Content = "Page " + (TabControlT166Test.SelectedIndex + 1).ToString() + " of " + (TabControlT166Test.Items.Count).ToString() + " For Project T166 " + td.Sdata[2];
            // Progress is index over last index. For example, 4 tabs at index 1 gives 1/3*100,
            // about 33.3, truncated to 33; the last tab gives 100.
            CirProgBar.Value = (int)(((float)TabControlT166Test.SelectedIndex / (float)(TabControlT166Test.Items.Count - 1)) * 100d);
        }

        private void ButtonSkipToEnd_Click(object sender, RoutedEventArgs e)
        {
            // Saves before jumping, then applies the FINISHED layout; the index change also
            // records the tab through the selection handler.
            SaveData();
            BtnNext.Content = "FINISHED";
            BtnZeroScaleFinal.Visibility = Visibility.Visible;
            ButtonSkipToEnd.Visibility = Visibility.Collapsed;
            TabControlT166Test.SelectedIndex = TabControlT166Test.Items.Count - 1;
            CalcAll();
        }

        private async void BtnZeroScale_Click(object sender, RoutedEventArgs e)
        {
            // The whole control is disabled while the scale call is awaited, so no other input
            // interleaves with it.
            IsEnabled = false;
            Button b = (Button)sender;
            await mw.ZeroScale();
            IsEnabled = true;
        }

        private async void BtnReadScale_Click(object sender, RoutedEventArgs e)
        {
            IsEnabled = false;
            Button b = (Button)sender;
            float mass = await mw.ReadScaleValue();
            // float.MinValue is treated as a failed read, and the button's Tag names which mass
            // receives the reading.
            if (b.Tag != null && mass != float.MinValue)
            {
                var v = b.Tag.ToString();
                if (v != null)
                {
                    // The reading goes through its string form so GetWeight can parse and store it
                    // like typed text and fill both boxes.
                    GetWeight(mass.ToString(), v);
                    CalcAll();
                }
            }
            IsEnabled = true;
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var tb = (TextBox)sender;
            // Boxes without a string Tag are ignored; typing into a mass box stores the value and
            // recalculates at once.
            string tag = tb.Tag as string;
            if (tag != null)
            {
                GetWeight(tb.Text, tag);
                CalcAll();
            }
        }
        private void ComboBoxBags_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CalcAll();
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            Utils c = new Utils();
            BtnNext.Content = "Next";
            BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
            ButtonSkipToEnd.Visibility = Visibility.Visible;
            switch (TabControlT166Test.SelectedIndex)
            {
                case 0:
                    // On the first tab, Back acts as Cancel: the record file named by Sdata[11] is
                    // deleted, and the test is closed only if the delete reports success.
                    if (c.DeleteFile(td.Sdata[11]))
                    {
                        mw.EndRemoveTest(this);
                    }
                    ButtonSkipToEnd.Visibility = Visibility.Hidden;
                    break;
                case 1:
                    // Going back from tab 1 to tab 0 reloads the page-one controls from td.
                    LoadPage1Data();
                    ButtonSkipToEnd.Visibility = Visibility.Collapsed;
                    TabControlT166Test.SelectedIndex = 0;
                    break;
                case 2:
                    BtnNext.Content = "Guided Mode";
                    TabControlT166Test.SelectedIndex = 1;
                    break;
                default:
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    TabControlT166Test.SelectedIndex--;
                    break;
            }
        }

        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            this.BtnNext.Content = "Next";
            int s = TabControlT166Test.SelectedIndex;
            // The last two tabs map to 3000 and 3001 before the switch, so they take precedence
            // over the index cases. With only two tabs, index 0 itself maps to 3000.
            if (s == TabControlT166Test.Items.Count - 2)
            { s = 3000; }
            else if (s == TabControlT166Test.Items.Count - 1) { s = 3001; }
            switch (s)
            {
                case 0:
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
                    TabControlT166Test.SelectedIndex = 1;
                    // Tab 0 copies the page-one fields into td but returns before SaveData, so
                    // this step saves nothing.
                    GetPage1Data();
                    this.BtnNext.Content = "Guided Mode";
                    return;
                case 3000:
                    // Moving onto the last tab shows the result and the FINISHED layout, then
                    // falls through to SaveData below.
                    TabControlT166Test.SelectedIndex++;
                    CalcAll();
                    BtnZeroScaleFinal.Visibility = Visibility.Visible;
                    ButtonSkipToEnd.Visibility = Visibility.Collapsed;
                    this.BtnNext.Content = "FINISHED";
                    break;
                case 3001:
                    // FINISHED recalculates, saves and closes the test; it returns so the SaveData
                    // below does not run a second time.
                    CalcAll();
                    SaveData();
                    mw.EndRemoveTest(this);
                    return;
                default:
                    TabControlT166Test.SelectedIndex++;
                    BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    break;
            }
            SaveData();
        }

        private void BtnCreatePdf_Click(object sender, RoutedEventArgs e)
        {
            // Results are recalculated and saved before the file name in Sdata[11] and the project
            // id go to the main window.
            CalcAll();
            SaveData();
            mw.CheckAll(this, 2, td.Sdata[11], td.Sdata[2]);
        }
        private void LimitNumLInes_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;

            // If LineCount exceeds limit, undo the change
            if (textBox.LineCount > textBox.MaxLines)
            {
                // The undo is queued on the dispatcher instead of run inside TextChanged, so it
                // runs after the current edit completes and restores the text from before it.
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    textBox.Undo();  // This reverts to previous valid state
                }), System.Windows.Threading.DispatcherPriority.Input);
            }
        }

        private void Height_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            // Unparsable text stores 0. H1 is the height box feeding Fdata[17] and H2 the diameter
            // box feeding Fdata[16], matching GetPage1Data.
            float.TryParse(tb.Text, out float x);
            switch (tb.Tag.ToString())
            {
                case "H1":
                    td.Fdata[17] = x; break;
                case "H2":
                    td.Fdata[16] = x; break;
            }
        }

        private void SamNumTxBx2_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (tb == null) { return; }
            string whichTextBox = tb.Tag.ToString();
            if (whichTextBox == null) { return; }
            // Keeps the two sample-number boxes identical. The handler is detached while the other
            // box is written, so the copy does not re-enter; changed is raised when the text
            // differs from td, which is then updated.
            SampleNumTextBox2.TextChanged -= SamNumTxBx2_TextChanged;
            SampleNumTextBox.TextChanged -= SamNumTxBx2_TextChanged;
            string s = tb.Text;
            if (!td.Sdata[9].Equals(tb.Text)) { changed = true; }
            // SN is the page-one box, and any other tag is treated as the second box.
            if (whichTextBox.Equals("SN"))
            {
                SampleNumTextBox2.Text = s;
            }
            else
            {
                SampleNumTextBox.Text = s;
            }
            td.Sdata[9] = s;
            SampleNumTextBox2.TextChanged += SamNumTxBx2_TextChanged;
            SampleNumTextBox.TextChanged += SamNumTxBx2_TextChanged;
        }

        private void BtnRepeatTest_Click(object sender, RoutedEventArgs e)
        {
            // Saves the current results before passing the same td to the main window's repeat
            // call.
            this.CalcAll();
            this.SaveData();
            mw.RepeatTest(this, td);
        }
    }
}
