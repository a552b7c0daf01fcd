using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading.Tasks;
using Microsoft.Win32;
using System.Text;
using Windows.Storage.Streams;
using Windows.Devices.Enumeration;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using System.Diagnostics.Metrics;
using System.Security.Cryptography;
using System.Net.Http;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Windows.Threading;
using DordeVan;
using DordeVan.Properties;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;

namespace DordeVan
{
    public partial class MainWindow : Window
    {
        void ChangBtnText()
        {
            string s = "T 331"; // Default
            ComboBoxItem cbi = ComboBoxTests.SelectedItem as ComboBoxItem;
            bool qcma = false; ;
            if (cbi != null && cbi.Tag != null)
            {
                s = cbi.Tag.ToString();
                if (s != null && ApparatusTabControl != null)
                {
                    switch (s)
                    {
                        case "T 27": ApparatusTabControl.SelectedItem = TabSelT27; break;
                        case "T 30": ApparatusTabControl.SelectedItem = TabSelT30; break;
                        case "T 166": ApparatusTabControl.SelectedItem = TabSelT166; break;
                        case "T 209": ApparatusTabControl.SelectedItem = TabSelT209; break;
                        case "T 255": ApparatusTabControl.SelectedItem = TabSelT255; break;
                        case "T 269": ApparatusTabControl.SelectedItem = TabSelT269; break;
                        case "T 308": ApparatusTabControl.SelectedItem = TabSelT308; break;
                        case "T 329": ApparatusTabControl.SelectedItem = TabSelT329; break;
                        case "T 331": ApparatusTabControl.SelectedItem = TabSelT331; break;
                        case "D2041": ApparatusTabControl.SelectedItem = TabSelD2041; break;
                        case "D2726": ApparatusTabControl.SelectedItem = TabSelD2726; break;
                        case "D6752": ApparatusTabControl.SelectedItem = TabSelD6752; break;
                        case "QAQC": ApparatusTabControl.SelectedItem = TabSelQAQC; qcma = true; break;
                        case "QCMA": ApparatusTabControl.SelectedItem = TabSelQAQCMA;break;
                    }
                }
            }
            else
            {
                // Its SelectionChanged runs this method again and writes the caption.
                ComboBoxTests.SelectedIndex = 0;
                return;
            }
            // Test chooser
            BtnNewTest.Content = "Start New " + s + " Test";

            if (BtnNewTest2 != null)
            {
                if (!qcma)
                    BtnNewTest2.Content = "Start New " + s + " Test";
                else
                    BtnNewTest2.Content = "Create Worksheet";
            }
        }

        TEST_STRUCT SetupTest(int type, TestData? td)
        {
            int tabNum = BtnsCanvas.Children.Count;
            TEST_STRUCT ts = new TEST_STRUCT(type, ++testCnt[type], this);

            ts.b.MouseLeftButtonDown += B_MouseLeftButtonDown;
            ts.b.TabIndex = BtnNewTest.TabIndex + 1;
            ts.b.IsTabStop = false;
            ts.b.Focusable = true;
            double left = 10.0 + tabNum * (ts.b.Width + 10.0);
            Canvas.SetLeft(ts.b, left);
            Canvas.SetTop(ts.b, 0.0);
            BtnsCanvas.Children.Add(ts.b);
            BtnsCanvas.Width = (ts.b.Width + 10.0) * (tabNum + 1);

            if (td != null)
            {
                Utils u = new Utils();
                switch (ts.type)
                {
                    case 11:/* T027 */
                        {
                            T27UC ucT27 = (T27UC)ts.uc;
                            ucT27.td = (TestData)td;
                            CoInfoTextBox.Text = ucT27.FillData();
                        }
                        break;
                    case 6:/* T030 */
                        {
                            T30UC ucT30 = (T30UC)ts.uc;
                            ucT30.td = (TestData)td;
                            CoInfoTextBox.Text = ucT30.FillData();
                        }
                        break;
                    case 2:/* T166 */
                        {
                            T166UC ucT166 = (T166UC)ts.uc;
                            ucT166.td = (TestData)td;
                            CoInfoTextBox.Text = ucT166.FillData();
                        }
                        break;
                    case 1:/* T209 */
                        {
                            T209UC ucT209 = (T209UC)ts.uc;
                            ucT209.td = (TestData)td;
                            CoInfoTextBox.Text = ucT209.FillData();
                        }
                        break;
                    case 9:/* T255 */
                        {
                            T255UC ucT255 = (T255UC)ts.uc;
                            ucT255.td = (TestData)td;
                            CoInfoTextBox.Text = ucT255.FillData();
                        }
                        break;
                    case 10:/* T269 */
                        {
                            T269UC ucT269 = (T269UC)ts.uc;
                            ucT269.td = (TestData)td;
                            CoInfoTextBox.Text = ucT269.FillData();
                        }
                        break;
                    case 7:/* T308 */
                        {
                            T308UC ucT308 = (T308UC)ts.uc;
                            ucT308.td = (TestData)td;
                            CoInfoTextBox.Text = ucT308.FillData();
                        }
                        break;
                    case 8:/* T329 */
                        {
                            T329UC ucT329 = (T329UC)ts.uc;
                            ucT329.td = (TestData)td;
                            CoInfoTextBox.Text = ucT329.FillData();
                        }
                        break;
                    case 0:/* T331 */
                        {
                            T331UC ucT331 = (T331UC)ts.uc;
                            ucT331.td = (TestData)td;
                            CoInfoTextBox.Text = ucT331.FillData();
                        }
                        break;
                    case 3:/* D2041 */
                        {
                            D2041UC ucD2041 = (D2041UC)ts.uc;
                            ucD2041.td = (TestData)td;
                            CoInfoTextBox.Text = ucD2041.FillData();
                        }
                        break;
                    case 4:/* D2726 */
                        {
                            D2726UC ucD2726 = (D2726UC)ts.uc;
                            ucD2726.td = (TestData)td;
                            CoInfoTextBox.Text = ucD2726.FillData();
                        }
                        break;
                    case 5:/* D6752 */
                        {
                            D6752UC ucD6752 = (D6752UC)ts.uc;
                            ucD6752.td = (TestData)td;
                            CoInfoTextBox.Text = ucD6752.FillData();
                        }
                        break;
                    case 12:/* QAQC */
                        {
                            QAQCUC qaqc = (QAQCUC)ts.uc;
                            qaqc.td = (TestData)td;
                            CoInfoTextBox.Text = qaqc.FillData();
                        }
                        break;
                    case 13:/* QCMA */
                        {
                            QAQCMAUC qcma = (QAQCMAUC)ts.uc;
                            qcma.td = (TestData)td;
                            CoInfoTextBox.Text = qcma.FillData();
                        }
                        break;
                    default:
                        MessageBox.Show("Unknown type!", "Repeat Test Error!");
                        break;
                }
            }
            TestList.Add(ts);
            TestTabControl.Items.Add(ts.ti);
            return ts;
        }
        private void MainWindow1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (FirmUpdate.Count > 0)
            {
                MessageBox.Show("You must wait until all Firmware Updates are completed.\n\nClosing now may render your SmartScale inoperable.", "Firmware Updating!");
                e.Cancel = true;
                return;
            }
            for (int i = 0; i < TestList.Count; i++)
            {
                TEST_STRUCT ts = TestList[i];
                switch (ts.type)
                {
                    case 11:/* T027 */
                        {
                            T27UC ucT27 = (T27UC)ts.uc;
                            ucT27.SaveData();
                        }
                        break;
                    case 6:/* T030 */
                        {
                            T30UC ucT30 = (T30UC)ts.uc;
                            ucT30.SaveData();
                        }
                        break;
                    case 2:/* T166 */
                        {
                            T166UC ucT166 = (T166UC)ts.uc;
                            ucT166.SaveData();
                        }
                        break;
                    case 1:/* T209 */
                        {
                            T209UC ucT209 = (T209UC)ts.uc;
                            ucT209.SaveData();
                        }
                        break;
                    case 9:/* T255 */
                        {
                            T255UC ucT255 = (T255UC)ts.uc;
                            ucT255.SaveData();
                        }
                        break;
                    case 10:/* T269 */
                        {
                            T269UC ucT269 = (T269UC)ts.uc;
                            ucT269.SaveData();
                        }
                        break;
                    case 7:/* T308 */
                        {
                            T308UC ucT308 = (T308UC)ts.uc;
                            ucT308.SaveData();
                        }
                        break;
                    case 8:/* T329 */
                        {
                            T329UC ucT329 = (T329UC)ts.uc;
                            ucT329.SaveData();
                        }
                        break;
                    case 0:/* T331 */
                    default:
                        {
                            T331UC ucT331 = (T331UC)ts.uc;
                            ucT331.SaveData();
                        }
                        break;
                    case 3:/* D2041 */
                        {
                            D2041UC ucD2041 = (D2041UC)ts.uc;
                            ucD2041.SaveData();
                        }
                        break;
                    case 4:/* D2726 */
                        {
                            D2726UC ucD2726 = (D2726UC)ts.uc;
                            ucD2726.SaveData();
                        }
                        break;
                    case 5:/* D6752 */
                        {
                            D6752UC ucD6752 = (D6752UC)ts.uc;
                            ucD6752.SaveData();
                        }
                        
                        break;
                    case 12:/* QAQC */
                        {
                            QAQCUC qaqc = (QAQCUC)ts.uc;
                            qaqc.SaveData();
                        }
                        break;
                    case 13:/* QCMA */
                        {
                            QAQCMAUC qcma = (QAQCMAUC)ts.uc;
                            qcma.SaveData();
                        }
                        break;
                }
            }
        }
        public void EndRemoveTest(Control uc)
        {
            int i = 0;
            foreach (TEST_STRUCT ts in TestList)
            {
                if (ts.uc.Equals(uc))
                {
                    RemoveTest(ts.b, ts.ti, i);
                    break;
                }
                i++;
            }
        }
        public void RemoveTest(CircleProgressBar b, TabItem t, int i)
        {
            testCnt[TestList[i].type]--;
            BtnsCanvas.Children.Remove(b);
            TestTabControl.Items.Remove(t);
            TestList.RemoveAt(i);
            if(TestList.Count==0)
            {
                MainTabControl.SelectedItem = TabSelectTest;
                ChangBtnText();
                return;
            }
            BtnsCanvas.Children.Clear();
            for (i = 0; i < TestList.Count; i++)
            {
                CircleProgressBar b2 = TestList[i].b;
                double left = 10.0 + i * (b2.Width + 10.0);
                Canvas.SetLeft(b2, left);
                Canvas.SetTop(b2, 0.0);
                BtnsCanvas.Children.Add(b2);
                BtnsCanvas.Width = (b2.Width + 10.0) * (i + 1);
            }
            TestTabControl.SelectedIndex = TestTabControl.Items.Count-1;
            B_MouseLeftButtonDown(TestList[TestList.Count-1].b, null);
        }
        public async Task FlashScale(float f)
        {
            if (f == float.MinValue)
            {
                BorderSelectScale.Background = new SolidColorBrush(Colors.Red);
                await Task.Delay(250);
                BorderSelectScale.Background = new SolidColorBrush(I2Blue);
            }
        }
        public async Task<float> ReadScaleValue()
        {
            float f = await WriteGetWeightBLE(ComboBoxScales.Text, false, true);
            await FlashScale(f);
            return f;
        }
        public async Task ZeroScale()
        {
            float f = await WriteGetWeightBLE(ComboBoxScales.Text, true, false);
            await FlashScale(f);
        }
        String GetVersionString(List<int> li)
        {
            String s = "";
            int i, n = li.Count;
            if (n > 0)
            {
                s = li[0].ToString();
                for (i = 1; i < n; i++)
                {
                    s += "." + li[i].ToString();
                }
            }
            return s;
        }
        void CheckFirmwareVersions()  // Checks to see if we need to update firmware
        {
            if (FwVer.Count > 1)
            {
                List<int> FwVer2 = FwVer.ToList();
                if (CompareVers(ref FwVer2, FwFileVer) && FwVer2.Count > 1)
                {
                    String s;
                    s = GetVersionString(FwFileVer) + " is Available";
                    NewFirmwareLbl = "Version " + s;
                    NewFirmware2Lbl = "New Firmware Version " + s;
                }
                else
                {
                    NewFirmwareLbl = "";
                    NewFirmware2Lbl = "";
                }
            }
        }

        int GetNumbers(String s, out List<int> li)
        {
            int n, x = 0;
            bool num = false;
            li = new List<int>();

            for (n = 0; n < s.Length; n++)
            {
                if (Char.IsDigit(s[n]))
                {
                    x = x * 10 + (int)(s[n] - '0');
                    num = true;
                }
                else
                    if (num)
                {
                    num = false;
                    li.Add(x);
                    x = 0;
                }
            }
            if (num)
                li.Add(x);

            return li.Count;
        }
        void GetBinPath()
        {
            BinPath = "";
            foreach (String f in Directory.EnumerateFiles(Settings1.Default.AppDir, "*.bin"))
            {
                String filename = Path.GetFileName(f);
                if (filename.StartsWith("link_s_"))
                {
                    List<int> tmp;
                    GetNumbers(filename, out tmp);
                    if (WhichVersionGreatest(ref FwFileVer, tmp))
                        BinPath = f;
                }
            }
        }

        bool CompareVers(ref List<int> a, List<int> b)
        {
            bool rv = true;
            if(a.Count ==0)
            {
                rv=true;
                a=b;
            }
            else if(b.Count==0)
            {
                rv=false;
            }
            else
            {
                if(a.Count>b.Count)
                {
                    List<int> li;
                    li=b; 
                    b=a;
                    a=li;
                    rv = false;
                }
                bool tie = true;
                for (int i = 0; i < a.Count; i++)
                {
                    if (a[i] > b[i])
                    {
                        tie = false;
                        rv = !rv;
                        break;
                    }
                    else
                        if (b[i] > a[i])
                    {
                        a = b;
                        tie = false;
                        break;
                    }
                }
                if (tie)
                    return false;
            }
            return rv;
        }
        bool WhichVersionGreatest(ref List<int> A, List<int> B)  // Chooses the greatest, A or B, based on standard versioning rules
        {
            bool retVal;

            if(A.Count == 0) 
            {
                A=B; 
                retVal=true;
            }
            else if(B.Count==0)
            {
                retVal=false;
            }
            else retVal = CompareVers(ref A, B);
            
            return retVal;
        }

        void ReadScaleFirmwareVersion()
        {
            ReadScaleFirmwareVersionAsync();
        }

        void SetFirmWareVersion(byte[] ba)
        {
            FwVer.Clear();
            if (ba.Length == 4)
            {
                int j = BitConverter.ToInt32(ba);
                int k = j >> 16;
                j -= k << 16;
                FwVer.Add(k);
                FwVer.Add(j);
            }
            else
            {
                FwVer.Add(0);
                FwVer.Add(0);
            }
        }
        async Task<string> DownloadFile(String path, int pktId)
        {
            String err = "";
            byte[] rga = new byte[] { (byte)'R', (byte)'G', (byte)'S', 0 };
            var client = new WismgWebService();
            byte[] ba = await client.GetMsiAsync(rga, pktId, "YOUR_SERVICE_KEY", "EMMA APPLICATION");
            if (ba.Length > 100)
            {
                try
                {
                    using (FileStream nbr = new FileStream(path, FileMode.Create, FileAccess.Write))
                    {
                        nbr.Write(ba, 0, ba.Length);
                    }
                }
                catch (Exception ex2)
                {
                    var em = ex2.ToString();
                    err = "Exception caught in process:\r\n\r\n" + ex2.ToString();
                }
            }
            else
                err = "None!";

            return err;
        }
        private static bool IsPlainFileName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name == Path.GetFileName(name)
                && name != "."
                && name != "..";
        }
        async Task CheckVersionAsync()
        {
            try
            {
                string AppDir = Settings1.Default.AppDir;
                Utils u = new Utils();
                string message = "";
                string msg2 = "";
                string title = "";
                string ia = "is";
                if (u.IsInternetConnected())
                {
                    List<int> ValVer;
                    byte[] rga = new byte[] { (byte)'R', (byte)'G', (byte)'S', 0 };
                    var client = new WismgWebService();
                    string g = await client.UploadByteArrayAsync(rga, 271213, "YOUR_SERVICE_KEY", "EMMA APPLICATION");
                    string[] fn = g.Split('\t');

                    if (fn[0].StartsWith("I2 EMMA Setup ") && IsPlainFileName(fn[0]))
                    {
                        GetNumbers(fn[0], out ValVer);
                        while (ValVer.Count > 3)
                            ValVer.RemoveAt(0);

                        List<int> appVer;

                        if (ValVer.Count == 3 && GetNumbers(Settings1.Default.Rev, out appVer) == 3)
                        {
                            if (WhichVersionGreatest(ref appVer, ValVer))
                            {
                                if ((await DownloadFile(Path.Combine(AppDir, fn[0]), 271212)).Length == 0)
                                {
                                    message = "Software Version " + GetVersionString(appVer) + " has been dowloaded.\r\n";
                                    message += "Politely ask your IT Department to install it.";
                                    title = "New Software Version";
                                }
                            }
                        }
                    }
                    String path = Path.Combine(AppDir, fn[1]);

                    fn[1] = fn[1].ToLower();
                    if (fn[1].StartsWith("link_s_") && fn[1].EndsWith(".bin") && IsPlainFileName(fn[1]))
                    {
                        if (!File.Exists(path))
                        {
                            List<int> li;
                            if (GetNumbers(fn[1], out li) > 1)
                            {
                                if (!CompareVers(ref li, FwFileVer))
                                {

                                    if ((await DownloadFile(path, 271214)).Length == 0)
                                    {
                                        BinPath = path;
                                        FwFileVer = li;
                                        if (message.Length > 0)
                                        {
                                            message += "\r\n\r\n";
                                            title += " and ";
                                            ia = "are";
                                        }
                                        else
                                        {
                                            if (msg2.Length > 0)
                                                message = msg2;
                                        }
                                        message += "Link-S Firmware Version " + GetVersionString(FwFileVer) + " Has been downloaded!\r\nGo to 'Application Settings' to update your device.";
                                        title += "New Firmware Version";
                                    }
                                }
                            }
                        }
                    }
                    if (message.Length > 0)
                    {
                        message += "\r\n\r\n";
                        if (ia.Equals("are"))
                            message += "They are";
                        else
                            message += "It is";
                        message += " located in the directory:\r\n" + AppDir;

                        MessageBox.Show(message, title + " " + ia + " Available!");
                    }
                }
            }
            catch (Exception ex)
            {
                var em = ex.ToString();
            }
            return;
        }
        async Task ReadScaleFirmwareVersionAsync()
        {
            String ID = ComboBoxScaleTest.Text;
            var res = await ReadCharacteristicCheckAsync(ID, GuidFwVerBEEF);
            var result = res.Item1;
            var FwVerBEEF = res.Item2;
            if (result && FwVerBEEF.Length>3)
            {
                SetFirmWareVersion(FwVerBEEF);
                CheckFirmwareVersions();
            }
            return;
        }
        async Task WriteSn(string SN)
        {
            if (StrScaleSerialNumber.Length != 4)
            {
                MessageBox.Show("The Serial Number must be 4 characters long.", "Serial Number Error!");
                return;
            }
            String ID = ComboBoxScaleTest.Text;
            List<byte> ba = new List<byte>(Encoding.UTF8.GetBytes(SN));

            if (!CheckScale(ref ID, false))
            {
                MessageBox.Show("Could not reach the Link-S Box.\r\nIt may be out of range.", "BLE Error!");
                return;
            }
            await Read(ID, TbLinkS_IdGuidCOFE, "", ba.ToArray());


            char c;
            SN="";
            for (int i = 0; i < 4; i++)
            {
                c = (char)ba[i];
                SN += c;
            }

            StrScaleSerialNumber = SN;
        }

        bool CheckScale(ref String bleId, bool MainTabControlEnabled)
        {
            if (CheckIfUpdating(bleId))
            {
                Status = "Scale is unavailable!";
                BtnIsEnabled = false;
                return false;
            }
            BtnIsEnabled = true;

            if (!bleId.ToLower().StartsWith(DeviceName) || bleNames.Count == 0)
            {
                Status = "No Scales are available!";
                return false;
            }

            int n;
            String[] fn = bleId.Split(new string[] { " FW Ver. " }, StringSplitOptions.None);
            if ((n = bleNames.IndexOf(fn[0])) == -1)
                return false;

            bleId = bleIds[n];
            MainTabControl.IsEnabled = MainTabControlEnabled;
            return true;
        }
        public void SetupBTWatcher()
        {
            if (IsDemo)
                return;

            if (BTWatch != null)
            {
                BTWatch.Stopped -= BTWatch_Stopped;
                BTWatch.Received -= OnReceived;
            }
            BTWatch = new BluetoothLEAdvertisementWatcher();
            BTWatch.ScanningMode = BluetoothLEScanningMode.Active;

            // Set the in-range threshold to -80dBm. This means advertisements with RSSI >= -80dBm 
            // will start to be considered "in-range".
            BTWatch.SignalStrengthFilter.InRangeThresholdInDBm = -80;
            // Set the out-of-range threshold to -90dBm (give some buffer). Used in conjunction with OutOfRangeTimeout
            // to determine when an advertisement is no longer considered "in-range".
            BTWatch.SignalStrengthFilter.OutOfRangeThresholdInDBm = -90;
            // Subscribe to the Received event handler

            BTWatch.Received += OnReceived;
            // Set the timeout to five seconds
            BTWatch.SignalStrengthFilter.OutOfRangeTimeout = TimeSpan.FromMilliseconds(5000);
            BTWatch.SignalStrengthFilter.SamplingInterval = TimeSpan.FromMilliseconds(2000);
            // Subscribe to the Advertisement Stopped event handler

            BTWatch.Stopped += BTWatch_Stopped;
            BTWatch.SignalStrengthFilter.OutOfRangeTimeout = TimeSpan.FromMilliseconds(5000);
            BTWatch.SignalStrengthFilter.SamplingInterval = TimeSpan.FromMilliseconds(2000);

            try
            {
                BTWatch.Start();
            }
            catch
            {
                MessageBox.Show("Make sure your Bluetooth is on", "BLE Error");
            }
        }

        private void BTWatch_Stopped(BluetoothLEAdvertisementWatcher sender, BluetoothLEAdvertisementWatcherStoppedEventArgs args)
        {
            var w = BTWatch;
            if (!Stopping && w != null)
            {
                w.Stop();

                w.ScanningMode = BluetoothLEScanningMode.Active;
                w.SignalStrengthFilter.InRangeThresholdInDBm = -80;
                w.SignalStrengthFilter.OutOfRangeThresholdInDBm = -90;
                w.Received -= OnReceived;
                w.Received += OnReceived;
                w.Stopped -= BTWatch_Stopped;
                w.Stopped += BTWatch_Stopped;
                w.SignalStrengthFilter.OutOfRangeTimeout = TimeSpan.FromMilliseconds(5000);
                w.SignalStrengthFilter.SamplingInterval = TimeSpan.FromMilliseconds(2000);
                w.Start();
            }
            Stopping = false;
        }

#if OLD_BLE_LAYER // the old Bluetooth layer: no caller, names state that exists nowhere (see README)
        async private void OnAdvertisementReceived(BluetoothLEAdvertisementWatcher bw,
       BluetoothLEAdvertisementReceivedEventArgs args)
        {
            try
            {
                int n;
                string s;
                String id;

                if (args.Advertisement.LocalName.ToLower().StartsWith("smartscale "))
                {
                    var addr = args.BluetoothAddress;
                    id = "00:00:" + addr.ToString("X12");
                    if (string.IsNullOrEmpty(id))
                    {
                        return;
                    }
                    Guid guid = Guid.Parse("0000fee7-0000-1000-8000-00805f9b34fb");
                    Guid guid2 = Guid.Parse("0000c0ff-0000-1000-8000-00805f9b34fb");
                    BluetoothLEDevice bleDevice = await BluetoothLEDevice.FromBluetoothAddressAsync(addr);

                    if (bleDevice != null)
                    {
                        s = args.Advertisement.LocalName.Substring(11);
                        try
                        {
                            int i = Convert.ToInt32(s, 16);
                            s = i.ToString("0000");
                        }
                        catch
                        {
                            s = args.Advertisement.LocalName.Substring(11);
                        }
                        bleIds[0] = id;
                        n = bleNames.IndexOf(bleName);
                        boxFwVer = new List<int>();
                        GattDeviceServicesResult res = await bleDevice.GetGattServicesForUuidAsync(guid);
                        GattCommunicationStatus status;

                        if (res.Services.Count > 0)
                        {
                            status = res.Status;
                            GattDeviceService? gs = res.Services.First(x => x.Uuid == guid);
                            if (gs == null)
                                return;
                            GattDeviceServicesResult services= await gs.GetIncludedServicesAsync();
                            for (int i = 0; i < services.Services.Count; i++)
                            {
                                var serv = services.Services[i];
                                Guid g = serv.Uuid;
                                if (g == guid)
                                {
                                    var x = await serv.GetCharacteristicsAsync();
                                    GattCharacteristicsResult chr = x;
                                    status = chr.Status;
                                    for (int j = 0; j < chr.Characteristics.Count; j++)
                                    {
                                        var characteristic = chr.Characteristics[j];
                                        if (characteristic.Uuid == guid2)
                                        {
                                            GattReadResult readResult = await characteristic.ReadValueAsync();
                                            status = readResult.Status;
                                            if (status == GattCommunicationStatus.Success)
                                            {
                                                boxFwVer.Clear();
                                                boxFwVer.Add(readResult.Value.GetByte(0));
                                                boxFwVer.Add(readResult.Value.GetByte(1));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        string bleNameFW = bleName + " FW Ver. " + GetVersionString(boxFwVer);
                        if (n == -1)
                        {
                            bleNames.Add(bleName);
                            bleIds.Add(id);
                            DspText.Add(bleNameFW);
                        }
                        else
                        {	// They should still match
                            bleIds[n] = id;
                            DspText[n] = bleNameFW;
                        }
                    }
                    else
                        return;
                }
                else
                    if (ResetLinkS_Count > 0)
                    {
                        var addr = args.BluetoothAddress;
                        id = "00:00:" + addr.ToString("X12");
                        if (string.IsNullOrEmpty(id))
                        {
                            return;
                        }
                        Guid guid = Guid.Parse("0000fee7-0000-1000-8000-00805f9b34fb");
                        Guid guid2 = Guid.Parse("0000c0ff-0000-1000-8000-00805f9b34fb");

                        BluetoothLEDevice bleDevice = await BluetoothLEDevice.FromBluetoothAddressAsync(addr);

                        if (bleDevice != null)
                        {
                            List<int> tmpFwVer = new List<int>();
                            string bleName2 = bleDevice.Name;
                            if (bleName2.ToLower().StartsWith("smartscale "))
                            {
                                GattDeviceServicesResult res = await bleDevice.GetGattServicesForUuidAsync(guid);
                                GattCommunicationStatus status;

                                if (res.Services.Count > 0)
                                {
                                    status = res.Status;
                                    GattDeviceService? gs = res.Services.First(x => x.Uuid == guid);
                                    if (gs == null)
                                        return;
                                    GattDeviceServicesResult services = await gs.GetIncludedServicesAsync();
                                    for (int i = 0; i < services.Services.Count; i++)
                                    {
                                        var serv = services.Services[i];
                                        Guid g = serv.Uuid;
                                        if (g == guid)
                                        {
                                            var x = await serv.GetCharacteristicsAsync();
                                            GattCharacteristicsResult chr = x;
                                            status = chr.Status;
                                            for (int j = 0; j < chr.Characteristics.Count; j++)
                                            {
                                                var characteristic = chr.Characteristics[j];
                                                if (characteristic.Uuid == guid2)
                                                {
                                                    GattReadResult readResult = await characteristic.ReadValueAsync();
                                                    status = readResult.Status;
                                                    if (status == GattCommunicationStatus.Success)
                                                    {
                                                        tmpFwVer = new List<int>();
                                                        tmpFwVer.Add(readResult.Value.GetByte(0));
                                                        tmpFwVer.Add(readResult.Value.GetByte(1));
                                                        if (FwVer.SequenceEqual(tmpFwVer))
                                                        {
                                                            string bleNameFW = bleName2 + " FW Ver. " + GetVersionString(boxFwVer);
                                                            if (bleDevice.BluetoothAddress == addr)
                                                            {
                                                                ResetLinkS_Count--;
                                                                ResetDeviceSnTextLbl = "SCALE:  " + StrScaleSerialNumber;
                                                                ResetDeviceBleTextLbl = "ID   " + BInfoLoc.GetValueOrDefault().ID.ToString("X8");
                                                                DoEvents();

                                                                MessageBox.Show("Reset Successful", "Reset!");
                                                                ResetDeviceBleTextLbl = "";
                                                                ResetDeviceSnTextLbl = "";
                                                                if (ResetLinkS_Count == 0)
                                                                    ResetDeviceLbl = "";

                                                                if (!ComboBoxScaleTest.Items.Contains(bleNameFW))
                                                                    ComboBoxScaleTest.Items.Add(bleNameFW);
                                                                ComboBoxScaleTest.Text = bleNameFW;
                                                            }
                                                            else
                                                            {
                                                                String f = "Found Device " + bleDevice.BluetoothAddress.ToString("X") +" Expecting "+addr.ToString("X");

                                                                MessageBox.Show(f, "Error");
                                                                Environment.Exit(1);
                                                            }
                                                        }
                                                    }

                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
            }
            catch
            {
            }
        }

        async Task<(bool, byte[])>
            ReadCharacteristic(GattCharacteristic ch)
        {
            byte[] v = Array.Empty<byte>();

            PrintStatus(GattCommunicationStatus.Unreachable, "Reading Scale...");
            var x = await ch.ReadValueAsync();
            PrintStatus(x.Status, "Reading Scale...");
            if (x.Status == GattCommunicationStatus.Success)
            {
                v = x.Value.ToArray();
                DataReader reader = DataReader.FromBuffer(x.Value);
                switch (reader.UnconsumedBufferLength)
                {
                    case 1:
                        reader.ReadBytes(v);
                        break;
                    case 2:
                        {
                            reader.ReadBytes(v);
                        }
                        break;
                    case 3:
                        reader.ReadBytes(v);
                        break;
                    case 4:
                        {
                            reader.ReadBytes(v);
                        }
                        break;
                    default:
                        {
                            int size = Convert.ToInt32(reader.UnconsumedBufferLength);
                            v = new byte[size];
                            reader.ReadBytes(v);
                        }
                        break;
                }

                return (true, v);
            }
            else
            {
                PrintStatus(x.Status, "ReadCharacteristic");
            }
            return (false, v);
        }

        async Task<bool>
            WriteCharacteristic(GattCharacteristic ch, Byte[] data)
        {
            var x = await ch.WriteValueWithResultAsync(data.AsBuffer());
            PrintStatus(x.Status, "WriteCharacteristic");
            if (x.Status == GattCommunicationStatus.Success)
                return true;

            return false;
        }
        async Task<bool>
            WriteCharacteristicNoResponse(GattCharacteristic ch, byte[] data)
        {
            var x = await ch.WriteValueAsync(data.AsBuffer(), GattWriteOption.WriteWithoutResponse);
            PrintStatus(x, "WriteCharacteristicNoResponse");
            if (x == GattCommunicationStatus.Success)
                return true;

            return false;
        }
#endif
        void PrintStatus(GattCommunicationStatus status, String s)
        {
            Status = s + " Result: " + status.ToString();
            DoEvents();
        }

        async Task<(bool, byte[])> ReadCharacteristicCheckAsync(String bleId, Guid g)
        {
            if (!CheckScale(ref bleId, false))
            {
                return (false, Array.Empty<byte>());
            }
            var rv = await ReadStringFromBLE(bleId, g);
            MainTabControl.IsEnabled = true;
            return rv;
        }

#if OLD_BLE_LAYER // the old Bluetooth layer: no caller, names state that exists nowhere (see README)
        async Task<(bool, byte[])> ReadCharacteristicAsync(String bleId, Guid g)
        {
            bool res = false;

            BluetoothLEDevice bleDevice = await BluetoothLEDevice.FromBluetoothAddressAsync(UInt64.Parse(bleId[andIt..], System.Globalization.NumberStyles.HexNumber));
            byte[] rga = Array.Empty<byte>();

            if (bleDevice != null)
            {
                GattDeviceServicesResult services1 = await bleDevice.GetGattServicesForUuidAsync(bServiceGuid);
                DeviceAccessStatus das = await bleDevice.RequestAccessAsync();
                var status1 = services1.Status;
                DeviceAccessStatus status11 = await bleDevice.RequestAccessAsync();
                if (services1.Services.Count > 0)
                {
                    GattDeviceService GDS = services1.Services.First(x => x.Uuid == bServiceGuid);

                    if (GDS != null)
                    {
                        GattDeviceServicesResult services = await GDS.GetIncludedServicesAsync();
                        for (int i = 0; i < services.Services.Count; i++)
                        {
                            var serv = services.Services[i];
                            var status = services.Status;
                            var x = await serv.GetCharacteristicsAsync();
                            GattCharacteristicsResult chr = x;
                            for (int j = 0; j < chr.Characteristics.Count; j++)
                            {
                                GattCharacteristic ch = chr.Characteristics[j];
                                var Uuid = ch.Uuid;
                                if (Uuid == g)
                                {
                                    try
                                    {
                                        var tmp = await ReadCharacteristic(ch);
                                        res = tmp.Item1;
                                        rga = tmp.Item2;
                                        j = chr.Characteristics.Count + 1;
                                        i = services.Services.Count + 1;
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                        if (rga.Length < 1)
                        {
                            return (false, Array.Empty<byte>());
                        }
                    }
                }
            }
            return (res, rga);
        }

        async Task<int> WriteAsync(String bleId, Guid g, Byte[] data, bool rebooting)
        {
            int rv = 0;
            bool res = false;

            MainTabControl.IsEnabled = false;
            UInt64 addr = UInt64.Parse(bleId[andIt..], System.Globalization.NumberStyles.HexNumber);
            BluetoothLEDevice bleDevice = await BluetoothLEDevice.FromBluetoothAddressAsync(addr);

            if (bleDevice != null)
            {
                var services1 = await bleDevice.GetGattServicesAsync();
                var s =
                    await bleDevice.RequestAccessAsync();

                for (int k = 0; k < services1.Services.Count; k++)
                {
                    Guid h = services1.Services[k].Uuid;
                    if (h == bServiceGuid)
                    {
                        var services = await bleDevice.GattServices[k].GetIncludedServicesAsync();
                        s = await bleDevice.RequestAccessAsync();

                        for (int i = 0; i < services.Services.Count; i++)
                        {
                            var serv = services.Services[i];
                            var x = await serv.GetCharacteristicsAsync();
                            var status = x.Status;
                            if (status == GattCommunicationStatus.Success)
                            {
                                GattCharacteristicsResult chr = x;
                                for (int j = 0; j < chr.Characteristics.Count; j++)
                                {
                                    GattCharacteristic ch = chr.Characteristics[j];
                                    var Uuid = ch.Uuid;
                                    if (Uuid == g)
                                    {
                                        try
                                        {
                                            res = await WriteCharacteristic(ch, data);
                                            if (!res && rebooting)
                                                rv = 1;
                                            DoEvents();
                                            j = chr.Characteristics.Count + 1;
                                            i = services.Services.Count + 1;
                                        }
                                        catch
                                        {
                                            if (rebooting)
                                                rv = 2;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    }
                }
            }
            if (!MainTabControl.IsEnabled)
                MainTabControl.IsEnabled = true;
            return rv;
        }

        async Task<(byte[],int)> WriteAsyncRes(String bleId, Guid g, Byte[] data)
        {
            int rv = -1;
            byte[] rga = Array.Empty<byte>();

            MainTabControl.IsEnabled = false;
            UInt64 addr = UInt64.Parse(bleId[andIt..], System.Globalization.NumberStyles.HexNumber);
            BluetoothLEDevice bleDevice = await BluetoothLEDevice.FromBluetoothAddressAsync(addr);

            if (bleDevice != null)
            {
                var services1 = await bleDevice.GetGattServicesAsync();
                var s =
                    await bleDevice.RequestAccessAsync();

                for (int k = 0; k < services1.Services.Count; k++)
                {
                    Guid h = services1.Services[k].Uuid;
                    if (h == bServiceGuid)
                    {
                        var services = await bleDevice.GattServices[k].GetIncludedServicesAsync();
                        s = await bleDevice.RequestAccessAsync();

                        for (int i = 0; i < services.Services.Count; i++)
                        {
                            var serv = services.Services[i];
                            var x = await serv.GetCharacteristicsAsync();
                            var status = x.Status;
                            if (status == GattCommunicationStatus.Success)
                            {
                                GattCharacteristicsResult chr = x;
                                for (int j = 0; j < chr.Characteristics.Count; j++)
                                {
                                    GattCharacteristic ch = chr.Characteristics[j];
                                    var Uuid = ch.Uuid;
                                    if (Uuid == g)
                                    {
                                        try
                                        {
                                            if (await WriteCharacteristic(ch, data))
                                            {
                                                var tmp = await ReadCharacteristic(ch);
                                                rv = 0;
                                                if (tmp.Item1)
                                                    rv = 1;
                                                rga = tmp.Item2;
                                            }

                                            j = chr.Characteristics.Count + 1;
                                            i = services.Services.Count + 1;
                                            if (rga.Length == 0)
                                                rga = Array.Empty<byte>();
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    }
                }
            }
            if (!MainTabControl.IsEnabled)
                MainTabControl.IsEnabled = true;
            return (rga, rv);
        }
#endif
    }
}
