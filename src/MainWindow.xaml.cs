/*
 * Main window of a WPF app that keeps lab test projects and talks to a scale over Bluetooth LE.
 * Properties in the Controls region give other code text and enabled-state access to named
 * controls; their setters run on the UI thread through Dispatcher.Invoke. The constructor does its
 * setup in order: license check (demo or full mode), control population with selection handlers
 * detached, timers, Bluetooth UUID parsing, then saved settings. Grid_Loaded starts the watcher
 * and restores the last session. BtnLoad_Click opens saved projects: for each file it builds a
 * test with SetupTest, gives the parsed data to that test's user control, and shows it with
 * SelectTestTab.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using DordeVan;
using DordeVan.Properties;
using Microsoft.Win32;
using Windows.Devices.Bluetooth.Advertisement;

namespace DordeVan
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Static handle to the single window, assigned in the constructor, so code outside the
		/// window can reach its controls.
		/// </summary>
		internal static MainWindow? main;
		private TabItem LastSelectedTab;

		/// <summary>
		/// Starts true; the constructor sets it from the key check before anything reads it.
		/// </summary>
		public bool IsDemo = true;

		private readonly Color I2Blue = Color.FromRgb(34, 64, 142);
		private readonly Color I2DarkRed = Color.FromRgb(242, 249, 255);

		int[] testCnt = new int[14];
		// Name used to find the device.
		const string DeviceName = "i2scale";
		bool Stopping;
		/// <summary>
		/// Ticks DispatcherTimer_Tick every 3 seconds; it is started in the constructor.
		/// </summary>
		DispatcherTimer dispatcherTimer = new();
		BluetoothLEAdvertisementWatcher BTWatch;
		/// <summary>
		/// One-shot 10 ms delay: once started, its first tick stops it again.
		/// </summary>
		DispatcherTimer TmrDly = new();
		List<string> bleNames = new();
		List<string> bleIds = new();

		Guid serviceGuid0181;          // need to start, stop & read from the scale type characteristic
		Guid readMassGuidFEED;         // need to start, stop & wait for scale reads
		Guid writeCommandGuidDAEF;     // need to send a zero command
		Guid scaleTypeGuidA3BE;        // read from scale type characteristic
		Guid TbLinkS_Sn_BleIdGuidABCD; // Set BLEID
		Guid supportedScalesGuid0123;  // need to read to determine I2's I.D.
		Guid TbLinkS_IdGuidCOFE;       // Set S/N

		List<TEST_STRUCT> TestList = new();
		List<FIRMWAREUPDATE> FirmUpdate = new();
		List<int> FwFileVer = new();
		List<int> FwVer = new();
        /// <summary>
        /// Parsed from the BEEF short UUID in the constructor.
        /// </summary>
        Guid GuidFwVerBEEF;
        Guid GuidModelPlatform;

		private int wTimer;
		private bool processing;

		#region Controls

		internal int ScaleType
		{
			get => ComboBoxScaleType.SelectedIndex;
			// The setter is marshalled to the UI thread so it can be called from Bluetooth
			// callbacks. Any value past the last item falls back to the first scale type.
			set => Dispatcher.Invoke(new Action(() => { ComboBoxScaleType.SelectedIndex = value >= ComboBoxScaleType.Items.Count ? 0 : value; }));
		}
		internal bool BtnIsEnabled
		{
			get => BtnFirmwareUpdate.IsEnabled;
			set => Dispatcher.Invoke(new Action(() => BtnFirmwareUpdate.IsEnabled =
										BtnScaleTestRead.IsEnabled =
										BtnScaleTestTare.IsEnabled =
										BtnReadScaleType.IsEnabled =
										BtnWriteScaleType.IsEnabled =
										BtnReadScaleID.IsEnabled =
										BtnWriteLinkS_ID.IsEnabled = value));
		}
		/// <summary>
		/// Getters read the controls directly with no Dispatcher call, so they must run on the UI
		/// thread; setters trim the value and marshal to the UI thread.
		/// </summary>
		internal string ScaleId { get => GetTxtBxText(TbLinkS_ID); set => SetTxtBxText(TbLinkS_ID, value); }
		internal string StrScaleSerialNumber { get => GetTxtBxText(TbLinkS_Sn); set => SetTxtBxText(TbLinkS_Sn, value); }
		internal string Status { get => GetLabelText(LblBleTestStatus); set => SetLabelText(LblBleTestStatus, value); }
		internal string ScaleTestValue { get => GetLabelText(LblBleTestScaleValue); set => SetLabelText(LblBleTestScaleValue, value); }
		internal string NewFirmwareLbl { get => GetLabelText(LblNewFirmware); set => SetLabelText(LblNewFirmware, value); }
		internal string NewFirmware2Lbl { get => GetLabelText(LblNewFirmware2); set => SetLabelText(LblNewFirmware2, value); }
		internal string StrFirmwareVersionVersion
		{
			get => GetLabelText(LblFirmwareVersion);
			// The prefix is added only to non-empty versions, so assigning "" clears the label.
			set => SetLabelText(LblFirmwareVersion, value.Length != 0 ? "Link-S version " + value : value);
		}
		/// <summary>
		/// Gives each scale combo box one placeholder item, whose text depends on IsDemo. Each box
		/// gets its own ComboBoxItem because a WPF element can belong to only one parent.
		/// </summary>
		private void InitScaleBoxes()
		{
			string s = IsDemo ? "DEMO VERSION!" : "There Are No Link-S Boxes In Range";
			ComboBoxItem cbi = new() { Content = s };
			_ = ComboBoxScaleTest.Items.Add(cbi);
			cbi = new ComboBoxItem { Content = s };
			_ = ComboBoxScales.Items.Add(cbi);
			ComboBoxScaleTest.SelectedIndex = ComboBoxScales.SelectedIndex = 0;
		}
		/// <summary>
		/// Fills the scale-type box from Utils.GetScaleList, skipping that list's first entry.
		/// Combo index i therefore shows scaleTypes[i + 1], e.g. index 0 is scaleTypes[1].
		/// </summary>
		private void GetScaleList()
		{
			Utils u = new();
			string[] scaleTypes = u.GetScaleList();
			for (int i = 1; i < scaleTypes.Length; i++)
			{
				ComboBoxItem cbi = new() { Content = scaleTypes[i] };
				_ = ComboBoxScaleType.Items.Add(cbi);
			}
			if (ComboBoxScaleType.Items.Count > 0)
			{
				ComboBoxScaleType.SelectedIndex = 0;
			}
		}

		#endregion
		#region startup, shutdown & first run

		public MainWindow()
		{
            InitializeComponent();
            LastSelectedTab = TabCurrentTests;

			CompUncomp sec;

            Title = "I2 Emma Version " + Settings1.Default.Rev;

			KeyCheck keyCheck = new();
            // An empty ID from KeyCheck means demo mode. The first two test entries are removed,
            // then entries are removed from the end until one remains. From A,B,C,D,E only C is
            // left, so at least three entries must exist.
            if (keyCheck.GetID().Length == 0)
			{
				IsDemo = true;
				ComboBoxTests.Items.RemoveAt(0);
				ComboBoxTests.Items.RemoveAt(0);
				while (ComboBoxTests.Items.Count > 1)
				{
					ComboBoxTests.Items.RemoveAt(ComboBoxTests.Items.Count - 1);
				}

				_ = MessageBox.Show("Security Key has failed!\r\n\r\n This application is running in demo mode!", "Win Loaded Failed!");
			}
			else
			{
				IsDemo = false;
			}

			_ = LblCpycom2.Content = LblCpycom.Content = "Version " + Settings1.Default.Rev + " Copyright " + '\u00a9' + " 2025";

			// Handlers are detached while the combo boxes are filled and their indexes set, so
			// setup does not run selection logic; they are reattached below.
			ComboBoxScaleTest.SelectionChanged -= new SelectionChangedEventHandler(ComboBoxScaleTest_SelectionChanged);
			ComboBoxTests.SelectionChanged -= new SelectionChangedEventHandler(ComboBoxTests_SelectionChanged);
			Status = "";
			// Assigned before the property setters and helpers that may be used through main.
			main = this;
			InitScaleBoxes();

			MainTabControl.SelectedItem = TabSplashPage;

			dispatcherTimer.Tick += DispatcherTimer_Tick;
			dispatcherTimer.Interval = new TimeSpan(0, 0, 3);
			dispatcherTimer.Start();

			TmrDly.Interval = new TimeSpan(0, 0, 0, 0, 10);
			TmrDly.Tick += TmrDly_Tick;

			// Each string is a 16-bit short ID in the Bluetooth base UUID. A failed TryParse
			// leaves the field as Guid.Empty, and its result is discarded.
			_ = Guid.TryParse(@"00000181-0000-1000-8000-00805f9b34fb", out serviceGuid0181);
			_ = Guid.TryParse(@"0000feed-0000-1000-8000-00805f9b34fb", out readMassGuidFEED);
			_ = Guid.TryParse(@"0000daef-0000-1000-8000-00805f9b34fb", out writeCommandGuidDAEF);
			_ = Guid.TryParse(@"0000a3be-0000-1000-8000-00805f9b34fb", out scaleTypeGuidA3BE);
			_ = Guid.TryParse(@"0000abcd-0000-1000-8000-00805f9b34fb", out TbLinkS_Sn_BleIdGuidABCD);
			_ = Guid.TryParse(@"00000123-0000-1000-8000-00805f9b34fb", out supportedScalesGuid0123);
			_ = Guid.TryParse(@"0000C0FE-0000-1000-8000-00805f9b34fb", out TbLinkS_IdGuidCOFE);
            _ = Guid.TryParse(@"0000BEEF-0000-1000-8000-00805f9b34fb", out GuidFwVerBEEF);

            CoInfoTextBox.Text = Settings1.Default.CoInfo;

			GetScaleList();
			GetBinPath();

			ComboBoxScaleTest.SelectionChanged += new SelectionChangedEventHandler(ComboBoxScaleTest_SelectionChanged);
			ComboBoxTests.SelectionChanged += new SelectionChangedEventHandler(ComboBoxTests_SelectionChanged);
			sec = new CompUncomp();
			// The stored password is passed through sec.de before it is shown.
			TextBoxPassword.Password = sec.de(Settings1.Default.Password);
			TextBoxUserName.Text = Settings1.Default.Username;
			StackPanelCloud.Visibility = Visibility.Collapsed;
			// Started without awaiting, and only in licensed mode.
			if (!IsDemo) CheckVersionAsync();
		}
		private void TmrDly_Tick(object sender, EventArgs e)
		{
			// Stop already clears IsEnabled; together they make the timer fire once per Start.
			TmrDly.Stop();
			TmrDly.IsEnabled = false;
		}
		/// <summary>
		/// Runs once the grid has loaded. The Bluetooth watcher starts here, after the window
		/// exists, and the last session's fields are restored.
		/// </summary>
		private void Grid_Loaded(object sender, RoutedEventArgs e)
		{
			SetupBTWatcher();
			CoInfoTextBox.Text = Settings1.Default.CoInfo;
			TechTextBox.Text = Settings1.Default.Tech;
			LabNumTextBox.Text = Settings1.Default.LabNumber;
			CheckBoxSaveCloud.IsChecked = Settings1.Default.SaveCloud;
			// The selection handler is attached by now, so restoring the index runs
			// ComboBoxTests_SelectionChanged.
			ComboBoxTests.SelectedIndex = Settings1.Default.LastSelectedTest;

		}
		#endregion
		#region utils
		/// <summary>
		/// A null control gives "" instead of throwing.
		/// </summary>
		private string GetTxtBxText(TextBox? tb)
		{
			return tb is null ? "" : tb.Text;
		}
		private void SetTxtBxText(TextBox tb, string s)
		{
			if (tb is not null)
			{
				Dispatcher.Invoke(new Action(() =>
				{ tb.Text = s.Trim(); }));
			}
		}
		/// <summary>
		/// Setting text also makes the label visible, so any write (even "") reveals a hidden
		/// label.
		/// </summary>
		private void SetLabelText(Label? lb, string? s)
		{
			if (lb is not null)
			{
				Dispatcher.Invoke(new Action(() =>
				{
					lb.Visibility = Visibility.Visible;
					lb.Content = s!.Trim();
				}));
			}
		}

		private string GetLabelText(Label? lb)
		{
			return lb is null ? "" : lb.Content.ToString() ?? "";
		}
		/// <summary>
		/// Reads the project ID, sample number and finished state from a test's user control. The
		/// outputs get defaults first because out parameters must be assigned. Most tests use
		/// ProjIdTextBox plus a sample box (SampleNumTextBox or SampleNumTextBox2). T269, QAQC and
		/// QCMA use ProjNameTextBox and ProjNumTextBox instead.
		/// </summary>
		private static void GetProjectSampleNumber(TEST_STRUCT tb, out string projId, out string sample, out bool finished)
		{
			projId = "";
			sample = "";
			finished = false;

			switch (tb.type)
			{
				case (int)TESTS.T27:
					{
						T27UC? uc = (T27UC)tb.uc!;
						projId = uc.ProjIdTextBox.Text;
						sample = uc.SampleNumTextBox2.Text;
						finished = uc.CheckFinished();
						break;
					}
				case (int)TESTS.T30:
					{
						T30UC? uc = (T30UC)tb.uc!;
						projId = uc.ProjIdTextBox.Text;
						sample = uc.SampleNumTextBox2.Text;
						finished = uc.CheckFinished();
						break;
					}
				case (int)TESTS.T166:
					{
						T166UC? uc = (T166UC)tb.uc!;
						projId = uc.ProjIdTextBox.Text;
						sample = uc.SampleNumTextBox.Text;
						finished = uc.CheckFinished();
						break;
					}
				case (int)TESTS.T209:
					{
						T209UC? uc = (T209UC)tb.uc!;
						projId = uc.ProjIdTextBox.Text;
						sample = uc.SampleNumTextBox.Text;
						finished = uc.CheckFinished();
						break;
					}
				case (int)TESTS.T255:
					{
						T255UC? uc = (T255UC)tb.uc!;
						projId = uc.ProjIdTextBox.Text;
						sample = uc.SampleNumTextBox2.Text;
						finished = uc.CheckFinished();
						break;
					}
				case (int)TESTS.T269:
					{
						T269UC? uc = (T269UC)tb.uc!;
						projId = uc.ProjNameTextBox.Text;
						sample = uc.ProjNumTextBox.Text;
						finished = uc.CheckFinished();
						break;
					}
				case (int)TESTS.T308:
					{
						T308UC? uc = (T308UC)tb.uc!;
						projId = uc.ProjIdTextBox.Text;
						sample = uc.SampleNumTextBox2.Text;
						finished = uc.CheckFinished();
						break;
					}
				case (int)TESTS.T329:
					{
						T329UC? uc = (T329UC)tb.uc!;
						projId = uc.ProjIdTextBox.Text;
						sample = uc.SampleNumTextBox2.Text;
						finished = uc.CheckFinished();
						break;
					}
				case (int)TESTS.D2041:
					{
						D2041UC? uc = (D2041UC)tb.uc!;
						projId = uc.ProjIdTextBox.Text;
						sample = uc.SampleNumTextBox.Text;
						finished = uc.CheckFinished();
						break;
					}
				case (int)TESTS.D2726:
					{
						D2726UC? uc = (D2726UC)tb.uc!;
						projId = uc.ProjIdTextBox.Text;
						sample = uc.SampleNumTextBox.Text;
						finished = uc.CheckFinished();
						break;
					}
				case (int)TESTS.D6752:
					{
						D6752UC? uc = (D6752UC)tb.uc!;
						projId = uc.ProjIdTextBox.Text;
						sample = uc.SampleNumTextBox.Text;
						finished = uc.CheckFinished();
						break;
					}
				case (int)TESTS.QAQC:
					{
						QAQCUC? uc = (QAQCUC)tb.uc!;
						projId = uc.ProjNameTextBox.Text;
						sample = uc.ProjNumTextBox.Text;
						finished = uc.CheckFinished();
						break;
					}
				case (int)TESTS.QCMA:
					{
						QAQCMAUC? uc = (QAQCMAUC)tb.uc!;
						projId = uc.ProjNameTextBox.Text;
						sample = uc.ProjNumTextBox.Text;
						finished = uc.CheckFinished();
						break;
					}
				default:
					{
						T331UC? uc = (T331UC)tb.uc!;
						projId = uc.ProjIdTextBox.Text;
						sample = uc.SampleNumTextBox.Text;
						finished = uc.CheckFinished();
						break;
					}
			}
		}
        #endregion
        #region opening and closing files
        private void BtnLoad_Click(object sender, RoutedEventArgs e)
		{
			string? mytype = "";
			Utils u = new();
			string sFilter = "EMMA Files|*.xml";
			List<string> sTmp = new();

			// Collects the names of TESTS values 0 to 13; values with no name are skipped.
			for (int i = 0; i < 14; i++)
			{
				mytype = Enum.GetName(typeof(TESTS), i);
				if (mytype is not null)
					sTmp.Add(mytype);
			}
			sTmp.Sort();
			// Re-sorts by name length, so shorter names come first in the dialog's type list.
			sTmp.Sort((a, b) => a.Length.CompareTo(b.Length));

			for (int i = 0; i < sTmp.Count; i++)
				sFilter += "|" + sTmp[i] + "|" + sTmp[i] + " *.xml";
			sFilter += "|All Files|*.*";
			// mytype is the selected test's name followed by a space. Adding 2 converts its position
			// in sTmp to a one-based FilterIndex behind the leading "EMMA Files" entry, so position
			// 0 selects filter 2.
			_ = u.GetTestTypeFromString(ComboBoxTests.Text, out mytype);
			// A name not found gives -1 + 2 = 1, which selects the leading "EMMA Files" filter.
			int sIdx = sTmp.IndexOf(mytype.Trim()) + 2;
			// Pre-fills the file name box with the same pattern, e.g. "T27 *.xml".
			mytype += "*.xml";

			OpenFileDialog of = new()
			{
				Title = "I2 EMMA - Select the projects you wish to open",
				InitialDirectory = Settings1.Default.AppDir,
				Filter = sFilter,
				FilterIndex = sIdx,
				FileName = mytype,
				Multiselect = true
			};

			if (of.ShowDialog() == true)
			{
				foreach (string fileName in of.FileNames)	// Open multiple files saved from a single test
				{
					// Files that no longer exist are skipped silently.
					if (!File.Exists(fileName))
						continue;
					// The extension test ignores case; files with other endings (chosen through
					// "All Files") go to the line-based branch.
					if (fileName.ToLower().EndsWith("xml"))  // plain XmlSerializer XML
					{
						TestData td = new(0);
						try
						{
							td = u.GetTd(fileName);
							// Idata[3] holds the test type; a negative value skips the file with
							// no message.
							if (td.Idata[3] > -1)
							{
								TEST_STRUCT ts = SetupTest(td.Idata[3], null);
								// Saved so that Grid_Loaded reselects this test on the next start.
								Settings1.Default.LastSelectedTest = ComboBoxTests.SelectedIndex;
								Settings1.Default.Save();

								// Each case hands the loaded data to the control as td. FillData's
								// return value then replaces the company info text.
								switch (td.Idata[3])
								{
									case (int)TESTS.T27:
										T27UC uc3 = (T27UC)ts.uc!;
										uc3.td = td;
										CoInfoTextBox.Text = uc3.FillData();
										break;
									case (int)TESTS.T30:
										T30UC uc4 = (T30UC)ts.uc!;
										uc4.td = td;
										CoInfoTextBox.Text = uc4.FillData();
										break;
									case (int)TESTS.T209:
										T209UC uc2 = (T209UC)ts.uc!;
										uc2.td = td;
										CoInfoTextBox.Text = uc2.FillData();
										break;
									case (int)TESTS.T255:
										T255UC uc1a = (T255UC)ts.uc!;
										uc1a.td = td;
										CoInfoTextBox.Text = uc1a.FillData();
										break;
									case (int)TESTS.T269:
										T269UC uc10 = (T269UC)ts.uc!;
										uc10.td = td;
										CoInfoTextBox.Text = uc10.FillData();
										break;
									case (int)TESTS.T308:
										T308UC uc9 = (T308UC)ts.uc!;
										uc9.td = td;
										CoInfoTextBox.Text = uc9.FillData();
										break;
									case (int)TESTS.T331:
										T331UC uc0 = (T331UC)ts.uc!;
										uc0.td = td;
										CoInfoTextBox.Text = uc0.FillData();
										break;
									case (int)TESTS.T329:
										T329UC uc8 = (T329UC)ts.uc!;
										uc8.td = td;
										CoInfoTextBox.Text = uc8.FillData();
										break;
									case (int)TESTS.T166:
										T166UC uc1 = (T166UC)ts.uc!;
										uc1.td = td;
										CoInfoTextBox.Text = uc1.FillData();
										break;
									case (int)TESTS.D6752:
										D6752UC uc7 = (D6752UC)ts.uc!;
										uc7.td = td;
										CoInfoTextBox.Text = uc7.FillData();
										break;
									case (int)TESTS.D2041:
										D2041UC uc6 = (D2041UC)ts.uc!;
										uc6.td = td;
										CoInfoTextBox.Text = uc6.FillData();
										break;
									case (int)TESTS.D2726:
										D2726UC uc5 = (D2726UC)ts.uc!;
										uc5.td = td;
										CoInfoTextBox.Text = uc5.FillData();
										break;
									case (int)TESTS.QAQC:
										QAQCUC uc11 = (QAQCUC)ts.uc!;
										uc11.td = td;
										CoInfoTextBox.Text = uc11.FillData();
										break;
									case (int)TESTS.QCMA:
										QAQCMAUC uc12 = (QAQCMAUC)ts.uc!;
										uc12.td = td;
										CoInfoTextBox.Text = uc12.FillData();
										break;
									default:
										_ = MessageBox.Show("Could not parse the file!", "Invalid Test Type!");
										break;
								}

								// Runs even after the "Invalid Test Type" message, so the newly
								// set up test is still shown.
								SelectTestTab(ts);
							}
						}
						catch (Exception ex) { _ = ex.ToString(); }
					}
					else // old unencrypted format
					{
						string[] sa1 = File.ReadAllLines(fileName);
						// A file is rejected only when its checksum fails and its first line does
						// not start with "<testdata" (any case). XML-looking headers therefore
						// skip the checksum check.
						if (!u.CheckCRC(sa1) && !sa1[0].ToLower().StartsWith("<testdata"))
						{
							_ = MessageBox.Show("File will not be opened!\n\n" + fileName, "Invalid Checksum!");
						}
						else if (sa1[0].ToLower().StartsWith("test") || sa1[0].StartsWith("<TestData"))
						{
							// The header's tab-separated second field names the test. A header
							// with no tab opens nothing and shows no message.
							string[] test = sa1[0].Split('\t');
							if (test.Length > 1)
							{
								int ts_testID = u.GetTestTypeFromString(test[1], out string id);
								// Builds the test from the type parsed out of the header text, not
								// from a stored number as in the XML branch.
								TEST_STRUCT ts = SetupTest(ts_testID, null);
								Settings1.Default.LastSelectedTest = ComboBoxTests.SelectedIndex;
								Settings1.Default.Save();

								switch (ts.type)
								{
									case (int)TESTS.T27:
										T27UC uc3 = (T27UC)ts.uc!;
										// ParseFile gets the file's lines and name, plus the
										// control's tab control and its Next and skip-to-end
										// buttons by ref. It returns the data that FillData then
										// shows.
										uc3.td = u.ParseFile(sa1, fileName, ref uc3.TabControlT27Test, ref uc3.BtnNext, ref uc3.ButtonSkipToEnd);
										CoInfoTextBox.Text = uc3.FillData();
										break;
									case (int)TESTS.T30:
										T30UC uc4 = (T30UC)ts.uc!;
										uc4.td = u.ParseFile(sa1, fileName, ref uc4.TabControlT30Test, ref uc4.BtnNext, ref uc4.ButtonSkipToEnd);
										CoInfoTextBox.Text = uc4.FillData();
										break;
									case (int)TESTS.T166:
										T166UC uc1 = (T166UC)ts.uc!;
										uc1.td = u.ParseFile(sa1, fileName, ref uc1.TabControlT166Test, ref uc1.BtnNext, ref uc1.ButtonSkipToEnd);
										CoInfoTextBox.Text = uc1.FillData();
										break;
									case (int)TESTS.T209:
										T209UC uc2 = (T209UC)ts.uc!;
										uc2.td = u.ParseFile(sa1, fileName, ref uc2.TabControlT209Test, ref uc2.BtnNext, ref uc2.ButtonSkipToEnd);
										CoInfoTextBox.Text = uc2.FillData();
										break;
									case (int)TESTS.T255:
										T255UC uc1a = (T255UC)ts.uc!;
										uc1a.td = u.ParseFile(sa1, fileName, ref uc1a.TabControlT255Test, ref uc1a.BtnNext, ref uc1a.ButtonSkipToEnd);
										CoInfoTextBox.Text = uc1a.FillData();
										break;
									case (int)TESTS.T269:
										T269UC uc10 = (T269UC)ts.uc!;
										uc10.td = u.ParseFile(sa1, fileName, ref uc10.TabControlT269Test, ref uc10.BtnNext, ref uc10.ButtonSkipToEnd);
										CoInfoTextBox.Text = uc10.FillData();
										break;
									case (int)TESTS.T308:
										T308UC uc9 = (T308UC)ts.uc!;
										uc9.td = u.ParseFile(sa1, fileName, ref uc9.TabControlT308Test, ref uc9.BtnNext, ref uc9.ButtonSkipToEnd);
										CoInfoTextBox.Text = uc9.FillData();
										break;
									case (int)TESTS.T329:
										T329UC uc8 = (T329UC)ts.uc!;
										uc8.td = u.ParseFile(sa1, fileName, ref uc8.TabControlT329Test, ref uc8.BtnNext, ref uc8.ButtonSkipToEnd);
										CoInfoTextBox.Text = uc8.FillData();
										break;
									case (int)TESTS.T331:
										T331UC uc0 = (T331UC)ts.uc!;
										uc0.td = u.ParseFile(sa1, fileName, ref uc0.TabControlT331Test, ref uc0.BtnNext, ref uc0.ButtonSkipToEnd);
										CoInfoTextBox.Text = uc0.FillData();
										break;
									case (int)TESTS.D6752:
										D6752UC uc7 = (D6752UC)ts.uc!;
										uc7.td = u.ParseFile(sa1, fileName, ref uc7.TabControlD6752Test, ref uc7.BtnNext, ref uc7.ButtonSkipToEnd);
										CoInfoTextBox.Text = uc7.FillData();
										break;
									case (int)TESTS.D2041:
										D2041UC uc6 = (D2041UC)ts.uc!;
										uc6.td = u.ParseFile(sa1, fileName, ref uc6.TabControlD2041Test, ref uc6.BtnNext, ref uc6.ButtonSkipToEnd);
										CoInfoTextBox.Text = uc6.FillData();
										break;
									case (int)TESTS.D2726:
										D2726UC uc5 = (D2726UC)ts.uc!;
										uc5.td = u.ParseFile(sa1, fileName, ref uc5.TabControlD2726Test, ref uc5.BtnNext, ref uc5.ButtonSkipToEnd);
										CoInfoTextBox.Text = uc5.FillData();
										break;
									case (int)TESTS.QAQC:
										QAQCUC uc11 = (QAQCUC)ts.uc!;
										uc11.td = u.ParseFile(sa1, fileName, ref uc11.TabControlQAQCTest, ref uc11.BtnNext, ref uc11.ButtonSkipToEnd);
										CoInfoTextBox.Text = uc11.FillData();
										break;
									case (int)TESTS.QCMA:
										QAQCMAUC uc12 = (QAQCMAUC)ts.uc!;
										uc12.td = u.ParseFile(sa1, fileName, ref uc12.TabControlQAQCMATest, ref uc12.BtnNext, ref uc12.ButtonSkipToEnd);
										CoInfoTextBox.Text = uc12.FillData();
										break;
									default:
										_ = MessageBox.Show("Could not parse the file!", "Invalid Test Type!");
										break;
								}

								// Shows the test's tab after its data is filled in, as in the XML
								// branch.
								SelectTestTab(ts);
							}
						}
						else
						{
							// Reached when the checksum passed but the first line starts neither
							// with "test" (any case) nor exactly "<TestData".
							_ = MessageBox.Show("Could not parse the file!\n\n" + fileName, "File Open Error!");
						}
					}
				}
			}
		}
        #endregion
    }
}
