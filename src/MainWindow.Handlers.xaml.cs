/*
 * Event handlers and helpers for the main window. The settings tab reads a selected scale's type,
 * ID, serial number, weight and firmware data over Bluetooth LE characteristics and writes them
 * back, with ComboBoxScaleTest naming the scale. A firmware update is registered in FirmUpdate,
 * reports progress through DispatchProgress onto the UI thread, and ProgressChanged removes it
 * when a nonzero status arrives. A timer refreshes the elapsed time and project text on each
 * running test's button in TestList, and clicking a button selects its tab. Project strings are
 * built for tests and, recursively, for the tests they reference.
 */
using Microsoft.Win32;
using DordeVan;
using DordeVan.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Threading;
using Image = System.Windows.Controls.Image;

namespace DordeVan
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Reads the scale-type characteristic of the scale named in ComboBoxScaleTest and sets
        /// ScaleType from its first byte. A failed read leaves ScaleType unchanged.
        /// </summary>
        async Task ReadScaleTypeAsync()
        {
            string strScaleName = ComboBoxScaleTest.Text;

            (bool ok, byte[] data) = await ReadCharacteristicCheckAsync(strScaleName, scaleTypeGuidA3BE);

            if (!ok)
                return;

            ScaleType = data[0];
        }

        /// <summary>
        /// Decodes UTF-8 text that starts at indx and stops before the first zero byte or byte
        /// value 44, or at the end of data. For data {65, 66, 44, 67} and indx 0, only the first
        /// two bytes are decoded. An empty run, including indx at or past the end, gives "".
        /// </summary>
        static string GetString(byte[] data, int indx)
        {
            List<byte> bytes = new List<byte>();

            for (int i = indx; i < data.Length; i++)
            {
                if ((data[i] == 0) || (data[i] == 44))
                    break;
                bytes.Add(data[i]);
            }

            if (bytes.Count > 0)
                return Encoding.UTF8.GetString(bytes.ToArray());
            else
                return "";
        }


        /// <summary>
        /// ScaleId is only updated on a successful read; the value is cut at the first zero or 44
        /// byte by GetString.
        /// </summary>
        async Task ReadScaleIdAsync()
        {
            string strScaleName = ComboBoxScaleTest.Text;

            (bool ok, byte[] data) = await ReadCharacteristicCheckAsync(strScaleName, TbLinkS_Sn_BleIdGuidABCD);

            if (ok)
                ScaleId = GetString(data, 0);
        }

        /// <summary>
        /// Refreshes the settings tab from the selected scale: firmware version, weight, the list
        /// of scale types with the current type, the serial number, and the ID taken from the
        /// item's text.
        /// </summary>
        async Task ReadAllAsync()
        {
            ComboBoxItem cbi = (ComboBoxItem)ComboBoxScaleTest.SelectedItem;
            ComboBoxItem cbt = (ComboBoxItem)ComboBoxScaleTest.Items[ComboBoxScaleTest.SelectedIndex];
            string strScaleName = cbi.Content.ToString();
            string n = cbt.Content.ToString();

            if (cbi == null)
                return;
            string address = cbi.Content.ToString();

            // CheckScale may rewrite address through the ref parameter, and the rewritten value is
            // what GetScaleData is given.
            if (address == null || !CheckScale(ref address, false))
                return;

            (float value, string id, byte st, List<string> stl, string sn) = await GetScaleData(address);

            StrFirmwareVersionVersion = GetVersionString(FwVer);
            CheckFirmwareVersions();

            // A reading is only shown when it is above float.MinValue; "0.###" shows 12.3456 as
            // "12.346 grams" and 5 as "5 grams".
            if (value > float.MinValue)
                ScaleTestValue = value.ToString("0.###") + " grams";

            // The type list from the scale replaces the combo box items only when it is non-empty;
            // otherwise the previous items stay.
            if (stl.Count > 0)
            {
                ComboBoxScaleType.Items.Clear();
                foreach (string s1 in stl)
                {
                    cbi = new ComboBoxItem();

                    cbi.Content = s1;
                    ComboBoxScaleType.Items.Add(cbi);
                }
                ComboBoxScaleType.SelectedIndex = 0;
            }

            // The scale's type index is only kept when it names an existing item: with 3 items, st
            // = 2 is kept and st = 5 becomes 0.
            if (st < ComboBoxScaleType.Items.Count)
            {
                ScaleType = st;
            }
            else
            {
                ScaleType = 0;
            }

            StrScaleSerialNumber = sn;

            // The ID is the text between the first '-' and the following '(' in the item's text,
            // trimmed: "Scale-AB12 (x)" gives "AB12". With no '-', ScaleId is left unchanged.
            string[] split;
            split = strScaleName.Split('-');
            if (split.Length > 1)
            {
                split = split[1].Split('(');
                ScaleId = split[0].Trim();
            }
        }

        /// <summary>
        /// Writes data to characteristic g of the scale once CheckScale accepts bleId. Note that
        /// Write takes rebooting before data. When the write makes the scale reboot, the device
        /// combo boxes are cleared on the UI thread afterwards.
        /// </summary>
        async Task WriteChAsync(string bleId, Guid g, byte[] data, bool rebooting)
        {
            if (!CheckScale(ref bleId, false))
                return;

            await Write(bleId, g, rebooting, data);
            if (rebooting)
                Dispatcher.Invoke(new System.Action(() => 
                {
                    ClearComboBoxes();
                }));
        }



        /// <summary>
        /// Formats the address as uppercase hex and keeps its last five characters: address
        /// 0x1A2B3C4D5E6F gives "D5E6F". No status branch acts on the result.
        /// </summary>
        private static void BleDevice_ConnectionStatusChanged(BluetoothLEDevice sender, object args)
        {
            string knownDevice;
            string pName;

            knownDevice = sender.BluetoothAddress.ToString("X");
            pName = knownDevice.Substring(knownDevice.Length - 5, 5);


            switch (sender.ConnectionStatus)
            {
                case BluetoothConnectionStatus.Disconnected:
                    break;

                case BluetoothConnectionStatus.Connected:
                    break;

                default:
                    break;
            }
        }



        /// <summary>
        /// Runs on the UI thread with a FIRMWAREUPDATE as user state. ProgressPercentage is a
        /// status, not a percentage: 0 is an ordinary progress message, 99 is success, and any
        /// other positive value ends the update as failed.
        /// </summary>
        void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            string n;
            string ProgStr;
            int progress;

            if (e.UserState == null)
                return;

            n = ComboBoxScaleTest.Text;
            FIRMWAREUPDATE fu = (FIRMWAREUPDATE)e.UserState;
            // Only the scale now selected in ComboBoxScaleTest has its progress shown, comparing
            // names without regard to case; the end of an update is handled for every scale.
            bool shown = n.ToLower() == fu.scale.ToLower();
            if (shown)
                SetProgressBar(fu);

            // A status of 7 for scale "S1" with message "m" gives "S1: m Error=7". The success
            // case also carries "Error=99" in the label text.
            ProgStr = fu.scale + ": " + fu.ProgStr;
            progress = e.ProgressPercentage;
            if (progress > 0)
            {
                ProgStr += " Error=" + progress.ToString();

                // The finished update is removed from FirmUpdate, matched by scale name without
                // regard to case, before the scale is checked again and the user is told the
                // outcome.
                for (int i = 0; i < FirmUpdate.Count; i++)
                    if (FirmUpdate[i].scale.ToLower().Equals(fu.scale.ToLower()))
                    {
                        FirmUpdate.RemoveAt(i);
                        CheckScale(ref fu.scale, true);
                        if (progress == 99)
                        {
                            ProgressStackPanel.Visibility = Visibility.Hidden;
                            ClearComboBoxes();
                            MessageBox.Show("Firmware Update complete for " + fu.scale + " the scale should reboot and become available shortly", "Firmware Updated Completed!");
                            ProgressStackPanel.Visibility = Visibility.Hidden;
                        }
                        else
                            MessageBox.Show("Firmware Update FAILED!\n\n" + ProgStr, "Firmware Updated Aborted!");
                    }
            }

            if (shown)
                LblFirmwareStatus.Content = ProgStr;
        }

        /// <summary>
        /// Stores the message on fu and runs ProgressChanged synchronously through the dispatcher,
        /// so it can be called from a non-UI thread. The status becomes ProgressPercentage: 0 for
        /// progress, 99 for success, other positive values for failure.
        /// </summary>
        void DispatchProgress(string s, FIRMWAREUPDATE fu, int status)
        {
            fu.ProgStr = s; 
            Dispatcher.Invoke(() => ProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs(status, fu)));
        }



        /// <summary>
        /// When the control characteristic is known, the four bytes of integer 0 are written to it
        /// first. The status is then reported through DispatchProgress, which ends the update in
        /// ProgressChanged when it is positive.
        /// </summary>
        async Task AbortUpdateAsync(string s, FIRMWAREUPDATE fu, int status, GattCharacteristic DAEF)
        {
            if (DAEF != null)
            {
                await WriteCharacteristic(DAEF, BitConverter.GetBytes(0));
            }
            DispatchProgress(s, fu, status);
        }



        /// <summary>
        /// A wTimer value of 0 runs the startup step once: setting it to int.MinValue keeps case 0
        /// from matching again. The step also sets the tick interval to one second.
        /// </summary>
        void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            string Proj, Sno;
            bool p;

            switch (wTimer)
            {
                case 0:
                    wTimer = int.MinValue;
                    dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
                    BtnSettings.Visibility = BtnNewTest.Visibility = Visibility.Visible;
                    MainTabControl.SelectedItem = TabSelectTest;
                    break;

                case 9999:
                    break;
            }

            // Each test button's label shows its name, the time since ts.dt and its project text.
            foreach (TEST_STRUCT ts in TestList)
            {
                TimeSpan ts1 = DateTime.Now - ts.dt;

                GetProjectSampleNumber(ts, out Proj, out Sno, out p);

                // The project is cut to 16 characters.
                if (Proj.Length > 16)
                    Proj = Proj.Substring(0, 16);

                // "\nSMP: " is six characters, so the cut to 19 leaves at most 13 characters of
                // sample number.
                if (Sno.Trim().Length > 0)
                {
                    Sno = "\nSMP: " + Sno.Trim();
                    if (Sno.Length > 19)
                        Sno = Sno.Substring(0, 19);
                    Proj += Sno;
                }

                // The format follows the elapsed time: 1 h 30 min 5 s gives "01:30:05" and 25 h
                // gives "01.01:00:00". Under one second the label is left as it was.
                if (ts1.TotalDays > 1)
                {
                    ts.b.LabelText = ts.name + " " + ts1.ToString("dd\\.hh\\:mm\\:ss") + '\n' + Proj;
                }
                else if (ts1.TotalHours > 1)
                {
                    ts.b.LabelText = ts.name + " " + ts1.ToString("hh\\:mm\\:ss") + '\n' + Proj;
                }
                else if (ts1.TotalSeconds > 1)
                    ts.b.LabelText = ts.name + " " + ts1.ToString("mm\\:ss") + '\n' + Proj;
            }
        }


        #region FINISHED FINISHED FINISHED FINISHED FINISHED FINISHED FINISHED 
        //#################################################### FINISHED ####################################################

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Holding the left button anywhere on the window drags it.
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }



        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }



        private void BtnNewTest_Click(object sender, RoutedEventArgs e)
        {
            // The button's text chooses the action: "New Test" opens the test selection tab, and
            // any other text starts the test chosen in ComboBoxTests.
            if (BtnNewTest.Content.ToString() == "New Test")
            {
                MainTabControl.SelectedItem = TabSelectTest;
                ChangBtnText();
            }
            else
            {
                Utils u;
                int test;
                string tests;


                u = new Utils();

                // The test type is parsed from the combo box text. SetupTest's result is then
                // selected, and the combo index is saved so it can be restored later.
                test = u.GetTestTypeFromString(ComboBoxTests.Text, out tests);
                SelectTestTab(SetupTest(test, null));

                Settings1.Default.LastSelectedTest = ComboBoxTests.SelectedIndex;
                Settings1.Default.Save();
            }
        }



        private void BtnCancelSettings_Click(object sender, RoutedEventArgs e)
        {
            MainTabControl.SelectedItem = TabSelectTest;
            BtnNewTest.Content = "New Test";
            ChangBtnText();
        }



        /// <summary>
        /// Shows the last tab of TestTabControl and clears every button's highlight. The given
        /// test's button is highlighted in dark red only when more than one test exists.
        /// </summary>
        private void SelectTestTab(TEST_STRUCT ts)
        {
            TestTabControl.SelectedIndex = TestTabControl.Items.Count - 1;
            MainTabControl.SelectedItem = TabCurrentTests;
            BtnNewTest.Content = "New Test";
            ClearAllBorders(null);
            if (TestList.Count > 1)
            {
                ts.b.BorderBrush = new SolidColorBrush(Colors.DarkRed);
                ts.b.BtnBgndBrush = new SolidColorBrush(I2DarkRed);
            }
        }



        /// <summary>
        /// Resets every test button to a blue border on white and returns the tab of the test whose
        /// button equals b. It returns null when b is null or matches none; if several match, the
        /// last one wins.
        /// </summary>
        private TabItem ClearAllBorders(CircleProgressBar b)
        {
            TabItem ti;

            ti = null;
            foreach (TEST_STRUCT ts in TestList)
            {
                ts.b.BorderBrush = new SolidColorBrush(I2Blue);
                ts.b.BtnBgndBrush = Brushes.White;
                if ((b != null) && (b.Equals(ts.b)))
                    ti = ts.ti;
            }

            return ti;
        }


        
        /// <summary>
        /// Highlights the clicked test button and, when a test owns it, switches to the
        /// current-tests tab showing that test's tab.
        /// </summary>
        private void B_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Color c = Color.FromRgb(34, 64, 142);
            TabItem ti;

            ti = null;
            BtnNewTest.Content = "New Test";
            if (sender != null)
            {
                CircleProgressBar b = (CircleProgressBar)sender;

                ti = ClearAllBorders(b);
                if (b != null)
                {
                    b.BorderBrush = new SolidColorBrush(Colors.DarkRed);
                    b.BtnBgndBrush = new SolidColorBrush(I2DarkRed);
                }
                if (ti != null)
                {
                    MainTabControl.SelectedItem = TabCurrentTests;
                    TestTabControl.SelectedItem = ti;
                }
            }

        }

    #endregion FINISHED FINISHED FINISHED FINISHED FINISHED FINISHED FINISHED 



        private void BtnSaveCompanyInformation_Click(object sender, RoutedEventArgs e)
        {
            string pass;

            // The buttons are disabled and the text boxes grayed, and DoEvents(100) pumps the UI
            // for about 100 ms so this shows before the settings are saved.
            BtnCancelSettings.IsEnabled = BtnSaveCompanyInformation.IsEnabled = false;
            TechTextBox.Background = LabNumTextBox.Background = CoInfoTextBox.Background = Brushes.LightGray;
            DoEvents(100);

            CompUncomp cu;
            cu = new CompUncomp();
            // The stored password is the string returned by cu.en, not the text typed.
            pass = cu.en(TextBoxPassword.Password);

            Settings1.Default.Password = pass;
            Settings1.Default.Username = TextBoxUserName.Text;
            Settings1.Default.CoInfo = CoInfoTextBox.Text;
            Settings1.Default.Tech = TechTextBox.Text;
            Settings1.Default.LabNumber = LabNumTextBox.Text;

            // SaveCloud defaults to false, so an indeterminate check box (IsChecked null) saves
            // false.
            Settings1.Default.SaveCloud = false;

            if (CheckBoxSaveCloud.IsChecked != null)
            {
                bool b = (bool)CheckBoxSaveCloud.IsChecked;
                Settings1.Default.SaveCloud = b;
            }
            Settings1.Default.Save();

            LabNumTextBox.Background = CoInfoTextBox.Background = TechTextBox.Background = Brushes.White;

            BtnCancelSettings.IsEnabled = BtnSaveCompanyInformation.IsEnabled = true;

            BtnNewTest.Content = "New Test";


            MainTabControl.SelectedItem = TabSelectTest;

            ChangBtnText();
        }



        void ComboBoxTests_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ChangBtnText();
        }



        private void CoInfoTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter is swallowed once the box already holds MaxLines lines, so typing cannot add
            // another line: with MaxLines 4 and four lines, Enter does nothing.
            TextBox tb = (TextBox)sender;

            if ((tb.LineCount >= tb.MaxLines) && (e.Key == Key.Enter))
                e.Handled = true;
        }



        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int i;
            string s;

            // The image's Tag holds an integer chosen by the markup; text that does not parse
            // leaves i at 0, which takes the default page.
            int.TryParse(((Image)sender).Tag.ToString(), out i);

            // Each known tag opens its own product page, and any other tag opens the store's main
            // page.
            switch (i)
            {
                case 2:
                    s = "https://www.labstore.example/products/6-9-cubic-ft-despatch-lbb-series-bench-oven-oven-120-volt";
                    break;

                case 3:
                    s = "https://www.labstore.example/products/ohaus-explorer-precision-balance-620-x-0-001-gram-capacity";
                    break;

                case 4:
                    s = "https://www.labmaker.example/products/corelok-bags?_pos=1&_sid=f2dc6cc86&_ss=r";
                    break;

                case 6:
                    s = "https://www.labstore.example/products/corelok-hanging-basket-1";
                    break;

                case 7:
                    s = "https://www.labstore.example/products/mega-one-hook-weighing-cradle";
                    break;

                case 8:
                    s = "https://www.labstore.example/products/solar-powered-digital-thermometer-with-nist-traceable-certificate";
                    break;

                case 9:
                    s = "https://www.labmaker.example/products/corelok";
                    break;

                case 10:
                    s = "https://www.labmaker.example/products/analog-vacuum-gauge?_pos=1&_sid=890be67f7&_ss=r";
                    break;

                case 11:
                    s = "https://www.labstore.example/products/30-gallon-molded-polyethylene-tank-complete";
                    break;

                case 12:
                    s = "https://www.labstore.example/products/needle-valve-for-the-vacuum-level-valve";
                    break;

                case 13:
                    s = "https://www.labstore.example/products/1-liter-filter-flask-with-side-arm";
                    break;

                case 14:
                    s = "https://www.labstore.example/products/2000-gram-capacity-pycnometer-6-deep-with-acrylic-lid-and-metal-calibration-lid";
                    break;

                case 15:
                    s = "https://www.labstore.example/products/pumpsaver";
                    break;

                case 16:
                    s = "https://www.labstore.example/products/timer-4-channel-count-down-with-stopwatch-and-clock-includes-nist-traceable-calibration";
                    break;

                case 17:
                    s = "https://www.labstore.example/products/coredrypro-w-pumpsaver";
                    break;

                case 18:
                    s = "https://www.labstore.example/products/autorice-controller";
                    break;

                case 19:
                    s = "https://www.labstore.example/products/little-tuffy-vacuum-pump";
                    break;

                case 20:
                    s = "https://www.labstore.example/products/compact-aggregate-drum-washer?_pos=1&_sid=6f8f31d77&_ss=r";
                    break;

                case 21:
                    s = "https://www.labstore.example/products/12-inch-sieve-2-intermediate-height?_pos=1&_sid=edf464285&_ss=r";
                    break;

                case 22:
                    s = "https://www.labstore.example/products/laboratory-sifter-the-original-mary-ann-sifter";
                    break;

                case 23:
                    s = "https://www.labstore.example/products/10-6-cubic-ft-workhorse-oven-115-volt?_pos=2&_sid=83caf3d4c&_ss=r";
                    break;

                case 24:
                    s = "https://www.labstore.example/products/12-x-20-x-2-1-2-inches-deep-stainless-steel-pan";
                    break;

                case 25:
                    s = "https://www.labstore.example/products/1-gallon-rice-aggregrate-washing-additive?_pos=20&_sid=f507e1ce6&_ss=r";
                    break;

                case 26:
                    s = "https://www.labstore.example/products/ncat-furnace-w-ignition-panel-upgrade?_pos=5&_sid=c987c8f54&_ss=r";
                    break;

                case 27:
                    s = "https://www.labstore.example/products/sample-basket-assembly-for-ncat-asphalt-furnace?_pos=1&_sid=26bf79619&_ss=r";
                    break;

                case 28:
                    s = "https://www.labstore.example/products/8-dial-stem-thermometer-50-550-f-25-to-275-c?_pos=7&_sid=dea83bf44&_ss=r";
                    break;

                default:
                    s = "https://www.labstore.example/";
                    break;

            }

            if (s.Length > 0)
            {
                // UseShellExecute makes the system open the link with the default browser.
                ProcessStartInfo psi = new(s) { UseShellExecute = true };
                Process.Start(psi);
            }
        }





        #region FINISHED FINISHED FINISHED FINISHED FINISHED FINISHED FINISHED 
        //#################################################### FINISHED ####################################################

        private void BtnSettings_Click(object sender, RoutedEventArgs e)
        {
            Utils u;
            // The firmware labels are cleared first so that values from a previously selected
            // scale are not shown. ReadAllAsync is not awaited, so the tab switch below may happen
            // before its reads finish.
            NewFirmwareLbl = StrFirmwareVersionVersion = NewFirmware2Lbl = "";
            ReadAllAsync();
            BtnNewTest.Content = "New Test";

            u = new Utils();

            CoImage.Source = u.LoadLogo();

            // The tab shown before Settings is remembered in LastSelectedTab.
            LastSelectedTab = (TabItem)MainTabControl.SelectedItem;

            MainTabControl.SelectedItem = TabSettings;
        }

        private void BtnChangeLogo_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fd = new OpenFileDialog();
            fd.Filter = "Images|*.jpg;*.jpeg;*.png;*.bmp";
            fd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            if (fd.ShowDialog() == true)
            {
                Utils u;

                u = new Utils();
                // Choosing the current logo file does nothing.
                if (u.CheckLogoEquals(fd.FileName))
                    return;
                try
                {
                    // The control stops referencing the current image and a collection is forced
                    // before ChangeLogo runs. Any failure is shown to the user.
                    CoImage.Source = null;
                    GC.Collect();
                    CoImage.Source = u.ChangeLogo(fd.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString(), "Image Load Error!");
                }
            }
        }



        //################ FIRMWARE ################
        private void BtnWriteScaleType_Click(object sender, RoutedEventArgs e)
        {
            byte[] b = new byte[1];

            // The selected type index is sent as a single byte: index 2 is written as {2}. The
            // scale is not rebooted.
            b[0] = (byte)ComboBoxScaleType.SelectedIndex;
            WriteChAsync(ComboBoxScaleTest.Text, scaleTypeGuidA3BE, b, false);
        }

        private void BtnReadScaleType_Click(object sender, RoutedEventArgs e)
        {
            ReadScaleTypeAsync();
        }

        private void BtnScaleTestTare_Click(object sender, RoutedEventArgs e)
        {
            // Tare and read differ only in the second argument passed to WriteGetWeightBLE.
            WriteGetWeightBLE(ComboBoxScaleTest.Text, true, true);
        }

        private void BtnScaleTestRead_Click(object sender, RoutedEventArgs e)
        {
             WriteGetWeightBLE(ComboBoxScaleTest.Text, false, true);
        }

        private void BtnWriteLinkS_ID_Click(object sender, RoutedEventArgs e)
        {
            List<byte> bytes;

            // The ID is written as UTF-8 followed by a zero byte, the terminator GetString stops
            // at: "AB12" becomes five bytes. The write reboots the scale, so the device lists are
            // cleared afterwards.
            bytes = new List<byte>(Encoding.UTF8.GetBytes(ScaleId));
            bytes.Add(0);

            WriteChAsync(ComboBoxScaleTest.Text, TbLinkS_Sn_BleIdGuidABCD, bytes.ToArray(), true);
        }

        private void BtnReadScaleID_Click(object sender, RoutedEventArgs e)
        {
            ReadScaleIdAsync();
        }

        /// <summary>
        /// Firmware is only offered for a scale that CheckScale accepts, and that check may rewrite
        /// strScaleName.
        /// </summary>
        private void BtnFirmwareUpdate_Click(object sender, RoutedEventArgs e)
        {
            Utils u;
            string strScaleName;

            strScaleName = ComboBoxScaleTest.Text;
            if (!CheckScale(ref strScaleName, true))
                return;

            OpenFileDialog fd = new OpenFileDialog();
            fd.Filter = "Bin files|*.bin";

            // The dialog opens at the previous BinPath when one is set; otherwise it opens with
            // "*.bin" in the application directory.
            if (BinPath.Length > 0)
            {
                fd.FileName = Path.GetFileName(BinPath);
                fd.InitialDirectory = Path.GetDirectoryName(BinPath);
            }

            if ((fd.FileName == null) || (fd.FileName.Length == 0))
            {
                fd.FileName = "*.bin";
                fd.InitialDirectory = DordeVan.Properties.Settings1.Default.AppDir;
            }


            if (fd.ShowDialog() == true)
            {
                byte[] b;
                bool Ok;

                u = new Utils();
                b = u.GetFirmware(fd.FileName, out Ok);
                if (Ok)
                {
                    // Images of 200 bytes or less are rejected before any update state is created.
                    if (b.Length > 200)
                    {
                        BtnIsEnabled = false;

                        // The update is added to FirmUpdate before the work starts, so
                        // ProgressChanged can find and remove it when a nonzero status arrives.
                        // BackgroundWorker_DoWork is called directly here, not through a
                        // BackgroundWorker.
                        FIRMWAREUPDATE fu = new FIRMWAREUPDATE(b, ComboBoxScaleTest.Text, strScaleName);

                        FirmUpdate.Add(fu);
                        SetProgressBar(fu);

                        BackgroundWorker_DoWork(this, new DoWorkEventArgs(fu));
                    }
                    else
                        MessageBox.Show("Bin file size is too small", "Bin file Error!");
                }
            }
        }


        /// <summary>
        /// Processes all waiting user interface messages.
        /// </summary>
        public static void DoEvents() => System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new System.Action(delegate { }));


        /// <summary>
        /// Pumps UI messages at once and then keeps pumping until a delay of delayMs finishes, so
        /// DoEvents(100) keeps the window responsive for about 100 ms. Zero or less pumps only
        /// once.
        /// </summary>
        public static void DoEvents(int delayMs)
        {
            DoEvents();
            if (delayMs > 0)
            {
                Task task = Task.Delay(delayMs).ContinueWith(_ => { });
                while (!task.IsCompleted)
                    DoEvents();
            }
        }


        private void ComboBoxScaleTest_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Scale data is only read while the Settings tab is shown and an item is selected;
            // clearing the list gives index -1 and no read.
            if (MainTabControl.SelectedItem == TabSettings)
                if (ComboBoxScaleTest.SelectedIndex > -1)
                    ReadAllAsync();
        }

        private void BtnClearDevices_Click(object sender, RoutedEventArgs e)
        {
            ClearComboBoxes();
        }

        private void LblBrimeToCom_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("https://www.labmaker.example/") { UseShellExecute = true });
        }

        private void BtWriteSN_Click(object sender, RoutedEventArgs e)
        {
            EnterPassword ep;
            string s;

            // The serial number is written only if the dialog was not cancelled and the entered
            // text equals the SnPassword setting; the field is cleared after the write.
            ep = new EnterPassword();
            ep.ShowDialog();

            s = ep.s;
            if (!ep.canceled)
            {
                if (s == DordeVan.Properties.Settings1.Default.SnPassword)
                {
                    WriteSn(StrScaleSerialNumber);
                    StrScaleSerialNumber = "";
                }
                else
                    MessageBox.Show("Incorrect Password!", "Incorrect Password!");
            }
        }

        private void TbScaleSn_TextChanged(object sender, TextChangedEventArgs e)
        {
            StrScaleSerialNumber = TbLinkS_Sn.Text;
        }

        #endregion FINISHED FINISHED FINISHED FINISHED FINISHED FINISHED FINISHED 

        /// <summary>
        /// Returns "" unless GetProjectSampleNumber reports a project. Otherwise it gives the
        /// button name and project, plus the sample when non-empty: "B1 Project: P1 Sample: S2".
        /// </summary>
        public string GetProjString(int i)
        {
            string s, Proj, Sno;
            bool p;

            s = "";

            GetProjectSampleNumber(TestList[i], out Proj, out Sno, out p);

            if (p)
            {
                s = TestList[i].b.Name.ToString() + " Project: " + Proj;
                if (Sno.Length > 0)
                    s += " Sample: " + Sno;
            }

            return s;
        }

        /// <summary>
        /// Idata[3] must be a defined TESTS value; otherwise null is returned. Sdata[2] supplies
        /// the project and Sdata[9] the sample.
        /// </summary>
        public static string GetRefProjString(TestData td, string Ref)
        {
            string s;

            s = Enum.GetName(typeof(TESTS), td.Idata[3]);
            if (s != null)
            {
                s += " Project: " + td.Sdata[2] + " Sample: " + td.Sdata[9] + " Referenced by: " + Ref;
            }

            return s;
        }

        /// <summary>
        /// Walks Refs depth first, adding a line to ls and the loaded entry to tds for each test
        /// found. Empty references are skipped.
        /// </summary>
        private void GetReferencedTests(string s, ref List<string> ls, ref List<TestData> tds, List<string> Refs)
        {

            for (int indx = 0; indx < Refs.Count; indx++)
            {
                if (Refs[indx].Length > 0)
                {
                    List<string> deeper;
                    int count = tds.Count;

                    GetTestData(Refs[indx], ref tds, out deeper);
                    // A reference that added no test is skipped. Otherwise the entry GetTestData
                    // left last in tds is used; "Referenced by" gets the first word of s.
                    if (tds.Count == count) continue;
                    string r = GetRefProjString(tds[tds.Count - 1], s.Split(' ')[0]);
                    if (r != null)
                    {
                        ls.Add(r);
                        if (deeper.Count > 0)
                        {
                            // The line just added becomes s for the deeper level, so the tests it
                            // references are labelled with the first word of that line.
                            GetReferencedTests(ls[ls.Count - 1], ref ls, ref tds, deeper);
                        }
                    }
                    else
                        tds.RemoveAt(tds.Count - 1);
                }
            }
        }
    }
}
