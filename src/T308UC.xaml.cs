/*
 * Runs a multi-page binder-content test in which a sample in a basket is weighed, burned in an
 * oven and weighed again, then reports the binder content adjusted for moisture, temperature
 * compensation and a correction factor. Every value lives in the shared TestData td, in Fdata,
 * Sdata, Idata and DtData arrays indexed by the enums below. Scale readings arrive through the
 * main window and typed numbers through TextBox_TextChanged; both go through GetWeight into td and
 * into each box that mirrors the same value, and CalcAll then derives the masses and decides
 * whether the PDF button shows. Handlers are detached while code writes these mirror boxes, so a
 * write by code does not re-enter the calculation. Method A or B decides whether Mbs2 or Mbs3
 * gives the final mass and whether the binder content is typed or calculated, and the navigation
 * buttons step through the tabs, saving through Utils and keeping the tab index in Idata[5].
 */
using System;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DordeVan.Properties;
using PdfSharp.Pdf;

namespace DordeVan
{
	/// <summary>
	/// Interaction logic for T308UC.xaml
	/// </summary>
	public partial class T308UC : UserControl
	{
		/// <summary>
		/// Indexes into td.Fdata. CalcAll writes InitialMass, FinalMass and AdjBinderContent from
		/// the other entries, and under Method B it also writes BinderContent through CalcBinder.
		/// </summary>
		public enum TFDATA308
		{
			SetTemp,
			TempComp,
			CorFact,
			MoistCont,
			BasketMass,
			/// <summary>
			/// BaSa1, BaSa2 and BaSa3 hold the Mbs1, Mbs2 and Mbs3 scale tags. InitialMass comes
			/// from BaSa1. FinalMass comes from BaSa2 under Method A and from BaSa3 under Method B.
			/// </summary>
			BaSa1,
			BaSa2,
			BaSa3,
			InitialMass,
			FinalMass,
			BinderContent,
			AdjBinderContent,
			/// <summary>
			/// The Mv reading. Under Method A, CalcAll fails the test when this differs from BaSa1
			/// by more than 5.
			/// </summary>
			InitMassVerification,
			NU2,
			NU3,
			NU4,
			NU5,
			NU6,
			NU7,
			end
		}
		/// <summary>
		/// Indexes into td.Sdata.
		/// </summary>
		public enum TSDATA { CoInfo = 0, Tech = 1, ProjId = 2, OvMet = 3, Ssize = 4, LabNo = 6, MixT = 7, MatSrc = 8, SampleNo = 9, SampledBy = 10, TestFile = 11, T329ses = 12 }
		/// <summary>
		/// Indexes into td.DtData.
		/// </summary>
		public enum DateAndTime { TestDate = 1 }
		/// <summary>
		/// Colour of the Back button on every tab except the first, where the button is red and
		/// reads Cancel.
		/// </summary>
		private readonly Brush I2Blue = new SolidColorBrush(Color.FromArgb(255, 34, 64, 131));
		/// <summary>
		/// Set by page-one edits in GetPage1Data and SamNumTxBx2_TextChanged, and cleared only by
		/// SaveData. Once set, it stays true across calls until the next save.
		/// </summary>
		private bool changed;
		/// <summary>
		/// One-shot flag read by AddMoistContent. While it is true, the next moisture update keeps
		/// the linked T 329 file name; AddMoistContent then clears the flag.
		/// </summary>
		private bool T329loaded;
		public TestData td;
		private MainWindow mw;
		private CircleProgressBar CirProgBar;

		/// <summary>
		/// Prefills the page-one boxes from the saved settings, including the last customer that
		/// GetPage1Data stored. It then starts on the first tab with Cancel in place of Back. The
		/// final two calls also run CalcAll, so the result boxes are filled from the start.
		/// </summary>
		public T308UC(MainWindow MW, CircleProgressBar cb)
		{
			InitializeComponent();
			mw = MW;
			CirProgBar = cb;
			BtnBack.Content = "Cancel";
			BtnBack.Foreground = Brushes.Red;
			BtnBack.BorderBrush = Brushes.Red;
			td = new TestData(7);
			TabControlT308Test.SelectedIndex = 0;
			LabNumTextBox.Text = Settings1.Default.LabNumber;
			CompanyInfoTextBox.Text = Settings1.Default.CoInfo;
			CustomerInfoTextBox.Text = Settings1.Default.PrevCustomer;
			TechTextBox.Text = Settings1.Default.Tech;
			BtnCreatePdf.Visibility = Visibility.Hidden;
			SampleDatePicker.SelectedDate = System.DateTime.Now;
			SampleDatePicker.CalendarClosed += SampleDatePicker_CalendarClosed;
			BtnNext.Content = "Next";
			ButtonSkipToEnd.Visibility = Visibility.Collapsed;
			BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
			// The method and oven-correction controls show what td holds.
			CalFactorInOven(td.Idata[7]);
			RadioButtonProcedureChanged(td.Sdata[(int)TSDATA.OvMet].Contains('A'));
		}

		public string FillData()
		{
			// Pushes a loaded td into every control and returns its company info. A non-empty T
			// 329 file name marks the moisture as loaded, so the first moisture update after
			// loading keeps that link.
			T329loaded = td.Sdata[(int) TSDATA.T329ses].Length > 0;
			CompanyInfoTextBox.Text = td.Sdata[(int) TSDATA.CoInfo];
			CustomerInfoTextBox.Text = td.customer.Sdata[(int) CSDATA.CustomerInfo];
			LabNumTextBox.Text = td.Sdata[(int) TSDATA.LabNo];
			MixtypeTextBox.Text = td.Sdata[(int) TSDATA.MixT];
			ProjIdTextBox.Text = td.Sdata[(int) TSDATA.ProjId];
			SampledByTextBox.Text = td.Sdata[(int) TSDATA.SampledBy];
			SampleDatePicker.SelectedDate = td.DtData[(int) DateAndTime.TestDate];
			SampleDatePicker.Text = td.DtData[(int) DateAndTime.TestDate].ToShortDateString();
			SampleNumTextBox.Text = SampleNumTextBox2.Text = td.Sdata[(int) TSDATA.SampleNo];
			SampleSizeTextBox.Text = td.Sdata[(int) TSDATA.Ssize];
			SourceTextBox.Text = td.Sdata[(int) TSDATA.MatSrc];
			TechTextBox.Text = td.Sdata[(int) TSDATA.Tech];

			// Resets the layout to the Method A look. The radio buttons set further down pick the
			// method stored in td.
			SpMv.Visibility = InternalScale1.Visibility = SkPnlCalcBinder.Visibility =
				CorrInput.Visibility = CorrInputF.Visibility = Visibility.Visible;
			LabelBinderContent.Visibility = ExternalScale2.Visibility = ExternalScale1.Visibility = Visibility.Collapsed;
			LblMf.Content = " • The final mass (Mf = Mbs2 - Mb) of the sample is";
			BinderConTextBox.Style = TryFindResource("BlueTextBox30") as Style;

			TextBoxMiF.Text = TextBoxMfF.Text = BinderConTextBox.Text = AdjBinderConTextBox.Text = "";

			// Each value is written to all boxes that show it. For example, TempComp is written to
			// three boxes. The "0.###" format drops trailing zeros, so 2.500 shows as 2.5.
			TextBoxCorFacF.Text = CorFacTextBox.Text = (td.Fdata[(int) TFDATA308.CorFact]).ToString("0.###");
			TextBoxtTmpCorF.Text = TextBoxTcf.Text = TmpCmpTextBox.Text = (td.Fdata[(int) TFDATA308.TempComp]).ToString("0.###");
			MostConTextBox.Text = (td.Fdata[(int) TFDATA308.MoistCont]).ToString("0.###");
			TextBoxSetTempF.Text = TextBoxSetTemp.Text = (td.Fdata[(int) TFDATA308.SetTemp]).ToString("0.###");
			TextBoxMbF.Text = TextBoxMb.Text = (td.Fdata[(int) TFDATA308.BasketMass]).ToString("0.###");
			TextBoxMbs1F.Text = TextBoxMbs1.Text = (td.Fdata[(int) TFDATA308.BaSa1]).ToString("0.###");
            TextBoxMbs3.Text = (td.Fdata[(int) TFDATA308.BaSa3]).ToString("0.###");
            TextBoxMbs2.Text = (td.Fdata[(int) TFDATA308.BaSa2]).ToString("0.###");
            TextBoxMV.Text = td.Fdata[(int) TFDATA308.InitMassVerification].ToString("0.###");
			// Idata[7] is the correction-in-oven flag, 1 for checked and 0 for unchecked.
			CorrInputF.IsChecked = CorrInput.IsChecked = td.Idata[7] == 1;

			// OvMet is stored as "Method 'A'" or "Method 'B'". Contains('A') is case-sensitive, so
			// only the first string matches.
			if (td.Sdata[(int)TSDATA.OvMet].Contains('A'))
			{
				RadioButtonMethodA.IsChecked = RadioButtonMethodAF.IsChecked = true;
				RadioButtonMethodB.IsChecked = RadioButtonMethodBF.IsChecked = false;
			}
			else
			{
				RadioButtonMethodA.IsChecked = RadioButtonMethodAF.IsChecked = false;
				RadioButtonMethodB.IsChecked = RadioButtonMethodBF.IsChecked = true;
			}
			// The F mass box shows Mbs2 under Method A and Mbs3 under Method B.
			TextBoxMbs2F.Text = RadioButtonMethodA.IsChecked == true ? TextBoxMbs2.Text : TextBoxMbs3.Text;
			if (RadioButtonMethodA.IsChecked == true)
				TextBoxMbs2.Text = TextBoxMbs2F.Text;
			else
				TextBoxMbs3.Text = TextBoxMbs2F.Text;
			// Index 10 is BinderContent.
			BinderConTextBox.Text = td.Fdata[10].ToString("0.###");

            // Idata[5] is the last tab shown. On the last tab, Next reads FINISHED and the final
            // zero-scale button is offered. On the first tab, Back becomes Cancel. On the third
            // tab, Next reads Guided Mode, which matches what BtnNext_Click and BtnBack_Click set
            // for that tab.
            if (td.Idata[5] == TabControlT308Test.Items.Count - 1)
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
                    BtnBack.Content = "Cancel";
                    BtnBack.Foreground = Brushes.Red;
                    BtnBack.BorderBrush = Brushes.Red;
                }
                else if (td.Idata[5] == 2)
                    BtnNext.Content = "Guided Mode";
            }
			// The tab is selected only after the button labels are set. CalcAll then refreshes the
			// derived masses from the loaded readings.
			TabControlT308Test.SelectedIndex = td.Idata[5];
			CalcAll();
			return td.Sdata[(int) TSDATA.CoInfo];
		}

		/// <summary>
		/// A test counts as finished exactly when CalcAll verifies it, so this has the same side
		/// effects on the screen.
		/// </summary>
		public bool CheckFinished()
		{
			return CalcAll();
		}

		public void CreatePDF(PdfDocument document, bool open, int pageNo, int totalPages, string savePath)
		{
		}

		#region Test Info

		/// <summary>
		/// Restores the page-one boxes from td, so edits that were not stored through GetPage1Data
		/// are replaced.
		/// </summary>
		private void LoadPage1Data()
		{
			TechTextBox.Text = td.Sdata[(int) TSDATA.Tech];
			CustomerInfoTextBox.Text = td.customer.Sdata[(int) CSDATA.CustomerInfo];
			CompanyInfoTextBox.Text = td.Sdata[(int) TSDATA.CoInfo];

			MixtypeTextBox.Text = td.Sdata[(int) TSDATA.MixT];
			ProjIdTextBox.Text = td.Sdata[(int) TSDATA.ProjId];
			LabNumTextBox.Text = td.Sdata[(int) TSDATA.LabNo];
			SourceTextBox.Text = td.Sdata[(int) TSDATA.MatSrc];
			SampleSizeTextBox.Text = td.Sdata[(int) TSDATA.Ssize];
			SampleNumTextBox.Text = td.Sdata[(int) TSDATA.SampleNo];
			SampledByTextBox.Text = td.Sdata[(int) TSDATA.SampledBy];
			SampleDatePicker.Text = td.DtData[(int) DateAndTime.TestDate].ToShortDateString();
			SampleDatePicker.SelectedDate = td.DtData[(int) DateAndTime.TestDate];
		}

		/// <summary>
		/// Copies the page-one boxes into td and reports whether the customer, sample number or
		/// project id differs from what td held. A null customer also counts as a change. Because
		/// changed is a field, a change seen earlier and not yet saved still makes this return
		/// true.
		/// </summary>
		private bool GetPage1Data()
		{
			Utils u = new Utils();
			td.Sdata[(int) TSDATA.CoInfo] = CompanyInfoTextBox.Text;
			td.Sdata[(int) TSDATA.MixT] = MixtypeTextBox.Text;
            td.Sdata[(int) TSDATA.LabNo] = LabNumTextBox.Text;
            td.Sdata[(int)TSDATA.MatSrc] = SourceTextBox.Text;
			td.Sdata[(int) TSDATA.Ssize] = SampleSizeTextBox.Text;
			td.Sdata[(int) TSDATA.SampledBy] = SampledByTextBox.Text;
			// On text that does not parse, TryParse yields DateTime.MinValue. The next two lines
			// then show that value back in the picker.
			DateTime.TryParse(SampleDatePicker.Text, out td.DtData[1]);
			SampleDatePicker.Text = td.DtData[(int) DateAndTime.TestDate].ToShortDateString();
			SampleDatePicker.SelectedDate = td.DtData[(int) DateAndTime.TestDate];
			td.Sdata[(int) TSDATA.Tech] = TechTextBox.Text;
			if (td.customer.Sdata[(int) CSDATA.CustomerInfo] == null ||
				!td.customer.Sdata[(int) CSDATA.CustomerInfo].Equals(CustomerInfoTextBox.Text))
			{
				changed = true;
				td.customer.Sdata[(int) CSDATA.CustomerInfo] = CustomerInfoTextBox.Text;
				// The customer is stored as the default for the next new test; the constructor
				// reads PrevCustomer.
				Settings1.Default.PrevCustomer = CustomerInfoTextBox.Text;
				Settings1.Default.Save();
			}

			if (!td.Sdata[(int) TSDATA.SampleNo].Equals(SampleNumTextBox.Text))
			{
				changed = true;
				td.Sdata[(int) TSDATA.SampleNo] = SampleNumTextBox.Text;
			}

			if (!td.Sdata[(int) TSDATA.ProjId].Equals(ProjIdTextBox.Text))
			{
				changed = true;
				td.Sdata[(int) TSDATA.ProjId] = ProjIdTextBox.Text;
			}

			return changed;
		}

		/// <summary>
		/// Stores the test through Utils.SaveTestData. An empty sample number becomes "1" first.
		/// The page-one data is read before the save call runs, and its change flag is passed
		/// along; changed is then cleared.
		/// </summary>
		public void SaveData()
		{
			Utils u = new Utils();
			if (td.Sdata[(int)TSDATA.SampleNo].Length == 0)
            {
				td.Sdata[(int)TSDATA.SampleNo] = SampleNumTextBox.Text = "1";
			}

			u.SaveTestData(ref td, GetPage1Data());
            changed = false;
            ProjIdTextBox.Text = td.Sdata[(int)TSDATA.ProjId].ToString();
        }

		#endregion

		#region Text

		/// <summary>
		/// Detaches the shared TextChanged handler from every numeric input box. GetWeight and
		/// CalcAll call this before writing mirror boxes, so their writes do not re-enter
		/// TextBox_TextChanged. AddTextChange must follow, or typing stops updating td.
		/// </summary>
		private void RemoveTextChange()
		{
			BinderConTextBox.TextChanged -= TextBox_TextChanged;
			CorFacTextBox.TextChanged -= TextBox_TextChanged;
			TmpCmpTextBox.TextChanged -= TextBox_TextChanged;
			MostConTextBox.TextChanged -= TextBox_TextChanged;
			TextBoxSetTemp.TextChanged -= TextBox_TextChanged;
			TextBoxMb.TextChanged -= TextBox_TextChanged;
			TextBoxMbs1.TextChanged -= TextBox_TextChanged;
			TextBoxMbs2.TextChanged -= TextBox_TextChanged;
			TextBoxTcf.TextChanged -= TextBox_TextChanged;
			TextBoxMbs3.TextChanged -= TextBox_TextChanged;
			TextBoxSetTempF.TextChanged -= TextBox_TextChanged;
			TextBoxtTmpCorF.TextChanged -= TextBox_TextChanged;
			TextBoxCorFacF.TextChanged -= TextBox_TextChanged;
			TextBoxMoistConF.TextChanged -= TextBox_TextChanged;
			TextBoxMbF.TextChanged -= TextBox_TextChanged;
			TextBoxMbs1F.TextChanged -= TextBox_TextChanged;
			TextBoxMbs2F.TextChanged -= TextBox_TextChanged;
			TextBoxMV.TextChanged -= TextBox_TextChanged;
        }

        /// <summary>
        /// Reattaches the shared handler. Each call must pair with one RemoveTextChange, because a
        /// second += without a -= would run the handler twice per change.
        /// </summary>
        private void AddTextChange()
        {
            BinderConTextBox.TextChanged += TextBox_TextChanged;
            CorFacTextBox.TextChanged += TextBox_TextChanged;
            TmpCmpTextBox.TextChanged += TextBox_TextChanged;
            MostConTextBox.TextChanged += TextBox_TextChanged;
            TextBoxSetTemp.TextChanged += TextBox_TextChanged;
            TextBoxMb.TextChanged += TextBox_TextChanged;
            TextBoxMbs1.TextChanged += TextBox_TextChanged;
            TextBoxMbs2.TextChanged += TextBox_TextChanged;
            TextBoxTcf.TextChanged += TextBox_TextChanged;
            TextBoxMbs3.TextChanged += TextBox_TextChanged;
            TextBoxSetTempF.TextChanged += TextBox_TextChanged;
            TextBoxtTmpCorF.TextChanged += TextBox_TextChanged;
            TextBoxCorFacF.TextChanged += TextBox_TextChanged;
            TextBoxMoistConF.TextChanged += TextBox_TextChanged;
            TextBoxMbF.TextChanged += TextBox_TextChanged;
            TextBoxMbs1F.TextChanged += TextBox_TextChanged;
            TextBoxMbs2F.TextChanged += TextBox_TextChanged;
            TextBoxMV.TextChanged += TextBox_TextChanged;
        }

		/// <summary>
		/// Derives Mi and Mf and the adjusted binder content from the stored readings. Returns
		/// true only when the adjusted binder, Mi and Mf are positive and, under Method A,
		/// |Mbs1 - Mv| is at most 5 (false also when Fdata is null).
		/// </summary>
		public bool CalcAll()
		{
			bool isVerified = false;
			// A null Fdata leaves every control untouched and counts as not verified.
			if (td.Fdata == null) return isVerified;
			RemoveTextChange();
			// Example: Mbs1 1500 and Mb 500 give Mi 1000.
			td.Fdata[(int)TFDATA308.InitialMass] = td.Fdata[(int)TFDATA308.BaSa1] - td.Fdata[(int)TFDATA308.BasketMass];
			TextBoxMassMi.Text = TextBoxMiF.Text = td.Fdata[(int)TFDATA308.InitialMass].ToString("0.00");
            #region Mf and % Difference calc

            // The percent change between the two oven readings is shown only when both are
            // non-zero. Example: Mbs2 1450, Mbs3 1449 and Mb 500 give 1 / 950 × 100, shown as
            // "Change = %0.11".
            if (td.Fdata[(int)TFDATA308.BaSa2] != 0 && td.Fdata[(int)TFDATA308.BaSa3] != 0)
            {
                LabPerDif.Content = "Change = %" + ((td.Fdata[(int)TFDATA308.BaSa2] - td.Fdata[(int)TFDATA308.BaSa3]) / (td.Fdata[(int)TFDATA308.BaSa2] - td.Fdata[(int)TFDATA308.BasketMass]) * 100).ToString("0.00");
            }
            else
            {
                LabPerDif.Content = "";
            }

            // Method A takes the binder content as entered. The correction factor is subtracted
            // only when it was not entered in the oven.
            if (RadioButtonMethodA.IsChecked == true)
            {
				td.Fdata[(int)TFDATA308.FinalMass] = td.Fdata[(int)TFDATA308.BaSa2] - td.Fdata[(int)TFDATA308.BasketMass];
				td.Fdata[(int)TFDATA308.AdjBinderContent] = td.Fdata[(int)TFDATA308.BinderContent] - td.Fdata[(int)TFDATA308.MoistCont];
				td.Fdata[(int)TFDATA308.AdjBinderContent] -= td.Fdata[(int)TFDATA308.TempComp];
				if (CorrInputF.IsChecked == false)
					td.Fdata[(int)TFDATA308.AdjBinderContent] -= td.Fdata[(int)TFDATA308.CorFact];
			}
			else
			{
				// FinalMass is set before CalcBinder, because CalcBinder reads InitialMass and
				// FinalMass. Example: Mi 1000 and Mf 950 give a binder content of 5.00. With
				// moisture 0.1, correction 0.3 and temperature compensation 0.2, the adjusted
				// binder is 4.40.
				td.Fdata[(int)TFDATA308.FinalMass] = td.Fdata[(int)TFDATA308.BaSa3] - td.Fdata[(int)TFDATA308.BasketMass];
				CalcBinder();
				td.Fdata[(int)TFDATA308.AdjBinderContent] = td.Fdata[(int)TFDATA308.BinderContent] - td.Fdata[(int)TFDATA308.MoistCont] - td.Fdata[(int)TFDATA308.CorFact] - td.Fdata[(int)TFDATA308.TempComp];
			}
			#endregion
			TextBoxMassMf.Text = TextBoxMfF.Text = td.Fdata[(int)TFDATA308.FinalMass].ToString("0.00");
			AdjBinderConTextBox.Text = td.Fdata[(int)TFDATA308.AdjBinderContent].ToString("0.00");

			BtnCreatePdf.Visibility = Visibility.Hidden;
			// The PDF button shows only when the adjusted binder, Mi and Mf are all above zero.
			// The Method A mass check below can still hide it.
			if (td.Fdata[(int)TFDATA308.AdjBinderContent] > 0
				&& td.Fdata[(int)TFDATA308.InitialMass] > 0 && td.Fdata[(int)TFDATA308.FinalMass] > 0)
			{
				BtnCreatePdf.Visibility = Visibility.Visible;
				isVerified = true;
			}
			// Handlers are restored before the warning check, so both return paths leave the boxes
			// wired.
			AddTextChange();
			// Example: Mbs1 1500 and Mv 1506 differ by 6, so under Method A the warnings show and
			// the result is false even when the masses are valid.
			if (RadioButtonMethodA.IsChecked == true && Math.Abs(td.Fdata[(int)TFDATA308.BaSa1] - td.Fdata[(int)TFDATA308.InitMassVerification]) > 5)
			{
				BtnCreatePdf.Visibility = Visibility.Hidden;
				LabelWarn2.Visibility = LblMvWarn.Visibility = Visibility.Visible;
				return false;
			}
			else
			{
				LabelWarn2.Visibility = LblMvWarn.Visibility = Visibility.Hidden;
				return isVerified;
			}
		}

        /// <summary>
        /// Stores the moisture content. A moisture value that did not come from a T 329 load clears
        /// the linked file name. The load flag is cleared either way, so only one update per load
        /// keeps the link.
        /// </summary>
        private void AddMoistContent(float moistContent)
        {
            td.Fdata[(int)TFDATA308.MoistCont] = moistContent;
            if (!T329loaded)
            {
                td.Sdata[(int)TSDATA.T329ses] = "";
            }

            T329loaded = false;
        }

        /// <summary>
        /// Writes v into the box only when the box's parsed value differs. A box holding "12."
        /// parses as 12 and is left alone, so typing a decimal point is not overwritten. Text that
        /// does not parse counts as 0.
        /// </summary>
        private void StTxt(TextBox t, float v)
        {
            float.TryParse(t.Text, out var val);
            if (val != v)
                t.Text = v.ToString();
        }
        #endregion

        /// <summary>
        /// Routes a value to its Fdata slot by the sending control's tag, then copies it into the
        /// other boxes that show the same value. The tag is trimmed and upper-cased, so "CorF1" and
        /// "corf1 " both match "CORF1". Unknown tags change nothing. Handlers are off throughout,
        /// so these writes do not trigger CalcAll.
        /// </summary>
        private void GetWeight(float Mass, string tag)
        {
            tag = tag.Trim().ToUpper();
            RemoveTextChange();

            switch (tag)
            {
                case "MV":
                    td.Fdata[(int)TFDATA308.InitMassVerification] = Mass;
                    // The two Mv tags write the same slot and update each other's box.
                    StTxt(TextBoxMV2, Mass);
                    break;
                case "MV2":
                    td.Fdata[(int)TFDATA308.InitMassVerification] = Mass;
                    StTxt(TextBoxMV, Mass);
                    break;
                case "CORF1":
                    td.Fdata[(int)TFDATA308.CorFact] = Mass;
                    StTxt(TextBoxCorFacF, Mass);
                    StTxt(CorFacTextBox, Mass);
                    break;
                case "TMPCMP":
                    td.Fdata[(int)TFDATA308.TempComp] = Mass;
                    StTxt(TextBoxtTmpCorF, Mass);
                    StTxt(TmpCmpTextBox, Mass);
                    StTxt(TextBoxTcf, Mass);
                    break;
                // Moisture goes through AddMoistContent so that the T 329 link rule applies.
                case "MOISTCON":
                    StTxt(TextBoxMoistConF, Mass);
                    StTxt(MostConTextBox, Mass);
                    AddMoistContent(Mass);
                    break;
                case "SETMP":
                    td.Fdata[(int)TFDATA308.SetTemp] = Mass;
                    StTxt(TextBoxSetTempF, Mass);
                    StTxt(TextBoxSetTemp, Mass);
                    break;
                case "MB":
                    td.Fdata[(int)TFDATA308.BasketMass] = Mass;
                    StTxt(TextBoxMbF, Mass);
                    StTxt(TextBoxMb, Mass);
                    break;
                case "MBS1":
                    td.Fdata[(int)TFDATA308.BaSa1] = Mass;
                    StTxt(TextBoxMbs1F, Mass);
                    StTxt(TextBoxMbs1, Mass);
                    break;
                case "TMPCMP2":
                    td.Fdata[(int)TFDATA308.TempComp] = Mass;
                    StTxt(TmpCmpTextBox, Mass);
                    StTxt(TextBoxtTmpCorF, Mass);
                    StTxt(TextBoxTcf, Mass);
                    break;
                // Under Method A, the F box mirrors Mbs2. Under Method B, the F box mirrors Mbs3,
                // so only the main Mbs2 box is updated.
                case "MBS2":
                    td.Fdata[(int)TFDATA308.BaSa2] = Mass;
                    if (RadioButtonMethodA.IsChecked == true)
                    {
                        StTxt(TextBoxMbs2F, Mass);
                        StTxt(TextBoxMbs2, Mass);
                    }
                    else
                        StTxt(TextBoxMbs2, Mass);
                    break;
                case "MBS3":
                    td.Fdata[(int)TFDATA308.BaSa3] = Mass;
                    StTxt(TextBoxMbs3, Mass);
                    StTxt(TextBoxMbs2F, Mass);
                    break;
                case "SETMPF":
                    td.Fdata[(int)TFDATA308.SetTemp] = Mass;
                    StTxt(TextBoxSetTemp, Mass);
                    StTxt(TextBoxSetTempF, Mass);
                    break;
                case "TMPCMPF":
                    td.Fdata[(int)TFDATA308.TempComp] = Mass;
                    StTxt(TmpCmpTextBox, Mass);
                    StTxt(TextBoxtTmpCorF, Mass);
                    StTxt(TextBoxTcf, Mass);
                    break;
                case "CORF1F":
                    td.Fdata[(int)TFDATA308.CorFact] = Mass;
                    StTxt(CorFacTextBox, Mass);
                    StTxt(TextBoxCorFacF, Mass);
                    break;
                case "MOISTCONF":
                    StTxt(MostConTextBox, Mass);
                    StTxt(TextBoxMoistConF, Mass);
                    AddMoistContent(Mass);
                    break;
                case "MBF":
                    td.Fdata[(int)TFDATA308.BasketMass] = Mass;
                    StTxt(TextBoxMb, Mass);
                    StTxt(TextBoxMbF, Mass);
                    break;
                case "MBS1F":
                    td.Fdata[(int)TFDATA308.BaSa1] = Mass;
                    StTxt(TextBoxMbs1, Mass);
                    StTxt(TextBoxMbs1F, Mass);
                    break;
                // The F mass box stands for Mbs2 or Mbs3 depending on the method, so the value
                // goes to BaSa2 or BaSa3 to match.
                case "MBS2F":
                    if (RadioButtonMethodA.IsChecked == true)
                    {
                        td.Fdata[(int)TFDATA308.BaSa2] = Mass;
                        StTxt(TextBoxMbs2, Mass);
                        StTxt(TextBoxMbs2F, Mass);
                    }
                    else
                    {
                        td.Fdata[(int)TFDATA308.BaSa3] = Mass;
                        StTxt(TextBoxMbs3, Mass);
                        StTxt(TextBoxMbs2F, Mass);
                    }
                    break;
                // Only the typed binder content is stored here. Under Method B, CalcAll overwrites
                // it through CalcBinder.
                case "BCF":
                    td.Fdata[(int)TFDATA308.BinderContent] = Mass;
                    break;
            }
            AddTextChange();
        }
        #region Set Focus on Textbox on error

        /// <summary>
        /// Moves focus on Enter to the control that follows the one whose tag is given. Tags match
        /// exactly, case included. An unknown tag, or "Mbs2" under Method A, leaves focus where it
        /// is.
        /// </summary>
        private void SetFocus(string s)
        {
            switch (s)
            {
                case "CI":
                    LabNumTextBox.Focus();
                    return;
                case "LN":
                    TechTextBox.Focus();
                    return;
                case "TK":
                    CustomerInfoTextBox.Focus();
                    return;
                case "CU":
                    CompanyInfoTextBox.Focus();
                    return;
                case "PI":
                    MixtypeTextBox.Focus();
                    return;
                case "MI":
                    SourceTextBox.Focus();
                    return;
                case "SI":
                    CorFacTextBox.Focus();
                    return;
                case "CorF1":
                    TmpCmpTextBox.Focus();
                    return;
                case "TmpCmp":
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
                case "SDP":
                    MostConTextBox.Focus();
                    return;
                case "MoistCon":
                    ProjIdTextBox.Focus();
                    return;
                case "TmpCmp2":
                    TextBoxMV.Focus();
                    return;
                case "MV":
                    TextBoxTcf.Focus();
                    return;
                case "Mb":
                    TextBoxMbs1.Focus();
                    return;
                case "Mbs1":
                    TextBoxMb.Focus();
                    return;
                case "Mbs2":
                    if (RadioButtonMethodB.IsChecked == true)
                        TextBoxMbs3.Focus();
                    return;
                case "Mbs3":
                    TextBoxMbs2.Focus();
                    return;
                case "SeTmpF":
                    TextBoxtTmpCorF.Focus();
                    return;
                case "TmpCmpF":
                    TextBoxCorFacF.Focus();
                    return;
                case "CorF1F":
                    TextBoxMoistConF.Focus();
                    return;
                case "MoistConF":
                    SampleNumTextBox2.Focus();
                    return;
                case "SN2":
                    TextBoxMbF.Focus();
                    return;
                case "MbF":
                    TextBoxMbs1F.Focus();
                    return;
                case "Mbs1F":
                    TextBoxMbs2F.Focus();
                    return;
                // BinderConTextBox is skipped when it is read-only, going straight to the
                // temperature compensation box.
                case "Mbs2F":
                    if (BinderConTextBox.IsReadOnly)
                    {
                        TextBoxtTmpCorF.Focus();
                        return;
                    }

                    BinderConTextBox.Focus();
                    return;
                case "BCF":
                    TextBoxtTmpCorF.Focus();
                    return;
            }
        }
        #endregion

        #region Recalculate Binder
        /// <summary>
        /// Computes the binder content as the percent of mass lost: (Mi − Mf) × 100 / Mi. It uses
        /// InitialMass and FinalMass as they stand in Fdata, so CalcAll or a prior call must have
        /// set them. A zero Mi gives 0, which avoids dividing by zero. The handler on the binder
        /// box is detached so the displayed result is not parsed back through GetWeight.
        /// </summary>
        private void CalcBinder()
        {
            if (td.Fdata[(int)TFDATA308.InitialMass] == 0)
            {
                td.Fdata[(int)TFDATA308.BinderContent] = 0;
                return;
            }
            BinderConTextBox.TextChanged -= TextBox_TextChanged;
            td.Fdata[(int)TFDATA308.BinderContent] = (td.Fdata[(int)TFDATA308.InitialMass] - td.Fdata[(int)TFDATA308.FinalMass]) * 100f / td.Fdata[(int)TFDATA308.InitialMass];
            BinderConTextBox.Text = td.Fdata[(int)TFDATA308.BinderContent].ToString("0.00");
            BinderConTextBox.TextChanged += TextBox_TextChanged;
        }

        #endregion
        #region On Click Procedure Change
        /// <summary>
        /// Applies Method A or B to both radio pairs, to the visible controls and to OvMet, then
        /// recalculates. The Checked handlers are detached while IsChecked is set, so these writes
        /// do not re-enter this method.
        /// </summary>
        private void RadioButtonProcedureChanged(bool MethodA)
        {
            try
            {
                RadioButtonMethodA.Checked -= RadioButtonProcedureChecked;
                RadioButtonMethodB.Checked -= RadioButtonProcedureChecked;
                RadioButtonMethodAF.Checked -= RadioButtonProcedureAF_Checked;
                RadioButtonMethodBF.Checked -= RadioButtonProcedureBF_Checked;
                if (MethodA)
                {
                    BtnReadMbs2F.Content = "Read Mass 'Mbs2'";
                    LabelMBS2_3.Content = "Basket+Sample Mass (Mbs2)";
                    RadioButtonMethodA.IsChecked = RadioButtonMethodAF.IsChecked = true;
                    RadioButtonMethodB.IsChecked = RadioButtonMethodBF.IsChecked = false;
                    TextBoxMV2.Visibility = LabMv2g.Visibility = LabMv2.Visibility = SpMv.Visibility = InternalScale1.Visibility =
                        SkPnlCalcBinder.Visibility = CorrInput.Visibility = CorrInputF.Visibility = Visibility.Visible;
                    LabelBinderContent.Visibility = ExternalScale2.Visibility = Visibility.Collapsed;
                    ExternalScale1.Visibility = Visibility.Collapsed;
                    LblMf.Content = " • The final mass (Mf = Mbs2 - Mb) of the sample is";
                    BinderConTextBox.Style = TryFindResource("BlueTextBox30") as Style;

                    td.Sdata[(int)TSDATA.OvMet] = "Method 'A'";
                    TextBoxMbs2F.Text = TextBoxMbs2.Text;
                }
                else
                {
                    LabelMBS2_3.Content = "Basket+Sample Mass (Mbs3)";
                    BtnReadMbs2F.Content = "Read Mass 'Mbs3'";
                    TextBoxMbs2F.Text = TextBoxMbs3.Text;
                    RadioButtonMethodA.IsChecked = RadioButtonMethodAF.IsChecked = false;
                    RadioButtonMethodB.IsChecked = RadioButtonMethodBF.IsChecked = true;
                    // Under Method B the correction-in-oven checkboxes are hidden.
                    CorrInputF.Visibility = Visibility.Hidden;
                    CorrInput.Visibility = Visibility.Hidden;

                    TextBoxMV2.Visibility = LabMv2g.Visibility = LabMv2.Visibility = SpMv.Visibility =
                        SkPnlCalcBinder.Visibility = InternalScale1.Visibility = Visibility.Collapsed;
                    LabelBinderContent.Visibility = ExternalScale2.Visibility = Visibility.Visible;
                    ExternalScale1.Visibility = Visibility.Visible;
                    LblMf.Content = "• The final mass (Mf = Mbs3 - Mb) of the sample is";
                    BinderConTextBox.Style = TryFindResource("BluTxBxRdOnly30") as Style;
                    // Method B clears the correction-in-oven flag and both correction checkboxes,
                    // and hides them.
                    CalFactorInOven(0);
                    // The stored text must contain 'A' only for Method A, because FillData and the
                    // constructor test it with Contains('A').
                    td.Sdata[(int)TSDATA.OvMet] = "Method 'B'";
                    TextBoxMbs2F.Text = TextBoxMbs3.Text;
                }
                RadioButtonMethodA.Checked += RadioButtonProcedureChecked;
                RadioButtonMethodB.Checked += RadioButtonProcedureChecked;
                RadioButtonMethodAF.Checked += RadioButtonProcedureAF_Checked;
                RadioButtonMethodBF.Checked += RadioButtonProcedureBF_Checked;
            }
            catch
            {
            }
            // Runs even when the block above throws, so the results match whatever state was
            // reached.
            CalcAll();
        }

        /// <summary>
        /// The null test returns early when Checked fires while InitializeComponent has not yet
        /// assigned every named control.
        /// </summary>
        private void RadioButtonProcedureChecked(object sender, RoutedEventArgs e)
        {
            if (RadioButtonMethodBF == null)
                return;
            RadioButtonProcedureChanged(RadioButtonMethodA.IsChecked == true);
        }

        private void RadioButtonProcedureBF_Checked(object sender, RoutedEventArgs e)
        {
            if (RadioButtonMethodBF == null)
                return;
            RadioButtonProcedureChanged(false);
        }

        private void RadioButtonProcedureAF_Checked(object sender, RoutedEventArgs e)
        {
            if (RadioButtonMethodBF == null)
                return;
            RadioButtonProcedureChanged(true);
        }

        #endregion

        #region Test Info Window

        private void SampleDatePicker_CalendarClosed(object sender, RoutedEventArgs e)
        {
            SetFocus("SDP");
        }

        /// <summary>
        /// Enter in the date picker passes its tag to SetFocus. When the calendar closes, focus
        /// moves on in the same way.
        /// </summary>
        private void DatePicker_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
                return;
            string? s = ((DatePicker)sender).Tag.ToString();
            if (s != null)
                SetFocus(s);
        }
        private void TextBoxMass_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
                return;
            string? s = ((TextBox)sender).Tag.ToString();
            if (s != null)
                SetFocus(s);
        }

        /// <summary>
        /// Rejects any input chunk holding a character other than a digit, '.' or '-'. Placement is
        /// not checked, so "1-2" can be typed; float.TryParse then fails and TextBox_TextChanged
        /// ignores it.
        /// </summary>
        private void TextBoxFloat_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex pattern = new Regex("[^0-9.-]+"); //regex that matches disallowed text
            e.Handled = pattern.IsMatch(e.Text);
        }
        /// <summary>
        /// Blocks Enter once the box already has MaxLines lines, so no further line can be started.
        /// </summary>
        private void CoInfoTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (tb.LineCount >= tb.MaxLines && e.Key == Key.Enter)
                e.Handled = true;
        }
        #endregion
        #region Navigation bar

        /// <summary>
        /// Keeps the Back button, page label and progress ring in step with the selected tab, and
        /// stores the tab in Idata[5] so that FillData can reopen it. BtnBack is null while
        /// InitializeComponent is still running.
        /// </summary>
        private void TabControlT308Test_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (BtnBack == null)
                return;
            if (TabControlT308Test.SelectedIndex == 0)
            {
                BtnBack.Content = "Cancel";
                BtnBack.Foreground = BtnBack.BorderBrush = Brushes.Red;
            }
            else if (TabControlT308Test.SelectedIndex == TabControlT308Test.Items.Count)
            {
                BtnBack.Content = "Back";
                BtnBack.Foreground = BtnBack.BorderBrush = I2Blue;
            }
            else
            {
                BtnBack.Content = "Back";
                BtnBack.Foreground = BtnBack.BorderBrush = I2Blue;
            }
            td.Idata[5] = TabControlT308Test.SelectedIndex;
            LabelPage.Content = "Page " + (TabControlT308Test.SelectedIndex + 1) + " of " +
                                TabControlT308Test.Items.Count + " For Project T308 " + td.Sdata[(int)TSDATA.ProjId];
            // Progress is the tab index over the last index. For example, with eight tabs, index 3
            // gives 3 / 7 × 100, truncated to 42.
            CirProgBar.Value = (int)((float)TabControlT308Test.SelectedIndex / (TabControlT308Test.Items.Count - 1) * 100d);
        }

        /// <summary>
        /// Saves, then jumps to the last tab with the final-page buttons and refreshes the results.
        /// </summary>
        private void ButtonSkipToEnd_Click(object sender, RoutedEventArgs e)
        {
            SaveData();
            BtnNext.Content = "FINISHED";
            BtnZeroScaleFinal.Visibility = Visibility.Visible;
            ButtonSkipToEnd.Visibility = Visibility.Collapsed;
            TabControlT308Test.SelectedIndex = TabControlT308Test.Items.Count - 1;
            CalcAll();
        }

        /// <summary>
        /// The whole control is disabled while the main window zeroes the scale, so no second scale
        /// command can start.
        /// </summary>
        async private void BtnZeroScale_Click(object sender, RoutedEventArgs e)
        {
            this.IsEnabled = false;
            Button bt = (Button)sender;
            await mw.ZeroScale();
            this.IsEnabled = true;
        }

        /// <summary>
        /// Reads the scale and routes the value through GetWeight by the button's tag.
        /// float.MinValue from ReadScaleValue is treated as a failed read and discarded. Because
        /// GetWeight detaches the handlers, the derived values update on the next CalcAll.
        /// </summary>
        async private void BtnReadScale_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.IsEnabled = false;
            Button bt = (Button)sender;
            float m = await mw.ReadScaleValue();
            if (bt.Tag != null && m != float.MinValue)
            {
                string? stag = bt.Tag.ToString();
                if (stag != null)
	                GetWeight(m, stag);
			}
            this.IsEnabled = true;
        }

        /// <summary>
        /// Typed numbers reach td only from boxes with a string tag and text that parses as a
        /// float. Any other text leaves td unchanged.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (tb.Tag is not string s) return;
            if (!float.TryParse(tb.Text, out var f)) return;
            GetWeight(f, s);
            CalcAll();
        }

        private void ComboBoxBags_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CalcAll();
        }

        /// <summary>
        /// Sets the final zero-scale button and moves the tab by i, where i is −1 or +1.
        /// </summary>
        private void ZeroVis(Visibility vis, int i)
        {
            BtnZeroScaleFinal.Visibility = vis;
            TabControlT308Test.SelectedIndex+=i;
        }
        /// <summary>
        /// Back on the first tab cancels the test: the control is removed only when the test file
        /// is deleted. Tabs 5 and 7 show the zero-scale button on the way back, while the other
        /// tabs step back one and offer Skip to end.
        /// </summary>
        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            Utils u = new Utils();
            BtnNext.Content = "Next";
            BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
            ButtonSkipToEnd.Visibility = Visibility.Visible;
            switch (TabControlT308Test.SelectedIndex)
            {
                case 0:
                    if (u.DeleteFile(td.Sdata[(int)TSDATA.TestFile]))
                        mw.EndRemoveTest(this);
                    ButtonSkipToEnd.Visibility = Visibility.Hidden;
                    break;
                case 1:
                    LoadPage1Data();
                    ButtonSkipToEnd.Visibility = Visibility.Collapsed;
                    TabControlT308Test.SelectedIndex = 0;
                    break;
                case 2:
                    BtnNext.Content = "Guided Mode";
                    TabControlT308Test.SelectedIndex = 1;
                    break;
                case 7:
                    ZeroVis(Visibility.Visible, -1);
                    break;
                case 5:
                    ZeroVis(Visibility.Visible, -1);
                    break;
                default:
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    TabControlT308Test.SelectedIndex--;
                    break;
            }
        }

        /// <summary>
        /// The second-to-last and last tabs are mapped to 3000 and 3001 before the switch, so they
        /// take priority over the numbered cases. From the second-to-last tab, Next moves to the
        /// last tab and shows FINISHED. On the last tab, Next recalculates, saves and closes the
        /// test. The first tab stores page one without the SaveData call at the end, which the
        /// other paths reach.
        /// </summary>
        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            BtnNext.Content = "Next";
			int pos = TabControlT308Test.SelectedIndex;
			if (pos == TabControlT308Test.Items.Count - 2)
				pos = 3000;
			else if (pos == TabControlT308Test.Items.Count - 1)
				pos = 3001;
			switch (pos)
            {
                case 0:
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
                    TabControlT308Test.SelectedIndex = 1;
                    GetPage1Data();
                    BtnNext.Content = "Guided Mode";
                    return;
                case 3:
                    BtnZeroScaleFinal.Visibility = Visibility.Visible;
                    TabControlT308Test.SelectedIndex++;
                    break;
                case 5:
                    ZeroVis(Visibility.Visible, 1);
                    break;
                default:
                    TabControlT308Test.SelectedIndex++;
                    BtnZeroScaleFinal.Visibility = Visibility.Collapsed;
                    ButtonSkipToEnd.Visibility = Visibility.Visible;
                    break;
                case 3000:
			        TabControlT308Test.SelectedIndex++;
                    CalcAll();
                    BtnZeroScaleFinal.Visibility = Visibility.Visible;
                    ButtonSkipToEnd.Visibility = Visibility.Collapsed;
                    BtnNext.Content = "FINISHED";
                    break;
                case 3001:
					CalcAll();
					SaveData();
					mw.EndRemoveTest(this);
					return;
            }
            SaveData();
        }

        #endregion

        #region Format/Print
        /// <summary>
        /// Recalculates and saves first, so the main window checks the stored file with current
        /// results.
        /// </summary>
        private void BtnCreatePdf_Click(object sender, RoutedEventArgs e)
        {
            CalcAll();
            SaveData();
            mw.CheckAll(this, 7, td.Sdata[(int)TSDATA.TestFile], td.Sdata[(int)TSDATA.ProjId]);
        }

        /// <summary>
        /// When a box exceeds MaxLines, the undo is posted to the dispatcher at Input priority. It
        /// then runs after the current text change has finished, not inside it, and focus moves to
        /// the next control by tag.
        /// </summary>
        private void LimitNumLInes_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            string? s = textBox.Tag.ToString();
            if (textBox.LineCount > textBox.MaxLines)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                {
                    textBox.Undo();
                    if (s != null) SetFocus(s);
                }));
            }
        }

        private void BinderConTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void AdjBinderConTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Keeps the two sample-number boxes in step. The tag "SN" marks the first box, whose text
        /// is copied to the second; any other tag copies the second to the first. Both handlers are
        /// detached during the copy, so the boxes do not update each other back and forth.
        /// </summary>
        private void SamNumTxBx2_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox? tb = (TextBox)sender;
			if (tb == null) return;
            if (tb.Tag.ToString() is not { } s) return;
			SampleNumTextBox2.TextChanged -= SamNumTxBx2_TextChanged;
            SampleNumTextBox.TextChanged -= SamNumTxBx2_TextChanged;
            string newTb = tb.Text;
            if (!td.Sdata[(int)TSDATA.SampleNo].Equals(tb.Text))
				changed = true;

			if (s.Equals("SN")) SampleNumTextBox2.Text = newTb;
            else SampleNumTextBox.Text = newTb;
            td.Sdata[(int)TSDATA.SampleNo] = newTb;
            SampleNumTextBox2.TextChanged += SamNumTxBx2_TextChanged;
			SampleNumTextBox.TextChanged += SamNumTxBx2_TextChanged;
		}

		/// <summary>
		/// Saves the current test, then starts a repeat from copies of the arrays. Idata[0], the
		/// three basket-plus-sample masses and all derived masses and binder values are cleared,
		/// while the basket mass, temperatures, correction and moisture carry over.
		/// </summary>
		private void BtnRepeatTest_Click(object sender, RoutedEventArgs e)
		{
			CalcAll();
			SaveData();
			TestData t = td;
			t.Fdata = (float[])td.Fdata.Clone(); t.Idata = (int[])td.Idata.Clone();
			t.Idata[0] = 0;
			t.Fdata[(int) TFDATA308.BaSa1] = 0;
			t.Fdata[(int) TFDATA308.BaSa2] = 0;
			t.Fdata[(int) TFDATA308.BaSa3] = 0;
			t.Fdata[(int) TFDATA308.BinderContent] = 0;
			t.Fdata[(int) TFDATA308.AdjBinderContent] = 0;
			t.Fdata[(int) TFDATA308.FinalMass] = 0;
			t.Fdata[(int) TFDATA308.InitialMass] = 0;
			mw.RepeatTest(this, t);
		}

		/// <summary>
		/// Under Method A, CalcAll does not call CalcBinder, so this button is how that method gets
		/// a binder content calculated from the masses. The value is then adjusted by CalcAll.
		/// </summary>
		private void BtnCalcContent_Click(object sender, RoutedEventArgs e)
		{
			CalcBinder();
			CalcAll();
		}

		/// <summary>
		/// Stores the correction-in-oven flag in Idata[7] and sets both checkboxes to match. Their
		/// handlers are detached first, so the IsChecked writes do not call back into this method.
		/// Under Method A, CalcAll subtracts the correction factor only while the flag is clear.
		/// </summary>
		private void CalFactorInOven(int i)
        {
			if (td.Idata != null)
            {
                CorrInputF.Checked -= CorrInputF_Checked;
                CorrInputF.Unchecked -= CorrInputF_Unchecked;
                CorrInput.Checked -= CorrInput_Checked;
                CorrInput.Unchecked -= CorrInput_Unchecked;
                td.Idata[7] = i;
				if (i == 0)
                {
					CorrInputF.IsChecked = CorrInput.IsChecked = false;
					td.Fdata[(int)TFDATA308.FinalMass] = td.Fdata[(int)TFDATA308.BaSa3];
				}
				else
				{
					CorrInputF.IsChecked = CorrInput.IsChecked = true;
					td.Fdata[(int)TFDATA308.FinalMass] = td.Fdata[(int)TFDATA308.BaSa2];
				}
				TextBoxMassMf.Text = td.Fdata[(int)TFDATA308.FinalMass].ToString("0.###");
                CorrInputF.Checked += CorrInputF_Checked;
                CorrInputF.Unchecked += CorrInputF_Unchecked;
                CorrInput.Checked += CorrInput_Checked;
                CorrInput.Unchecked += CorrInput_Unchecked;
			}
            CalcAll();
        }

        /// <summary>
        /// Both checkboxes route to CalFactorInOven, which keeps them and Idata[7] in step.
        /// </summary>
        private void CorrInput_Checked(object sender, RoutedEventArgs e)
        {
            CalFactorInOven(1);
        }
        private void CorrInput_Unchecked(object sender, RoutedEventArgs e)
        {
            CalFactorInOven(0);
        }
        private void CorrInputF_Unchecked(object sender, RoutedEventArgs e)
        {
            CalFactorInOven(0);
        }

        private void CorrInputF_Checked(object sender, RoutedEventArgs e)
        {
            CalFactorInOven(1);
        }

		/// <summary>
		/// Loads a test file through Utils and copies its moisture value into this test. The file
		/// name is kept in T329ses, and the flag is set so that the next moisture update keeps the
		/// link.
		/// </summary>
		private void BtnLoad329a_Click(object sender, RoutedEventArgs e)
		{
			Utils u = new Utils();
			string tfile;
            TestData td329 = u.OpenXml(8, out tfile);
			const int idx = (int) TFDATA308.MoistCont;
            int idx2 = 54;

			// The moisture value is copied only from a T 329 file. Otherwise nothing on this test
			// changes.
			if (td329.Idata[3] == (int)TESTS.T329)
            {
                td.Fdata[idx] = td329.Fdata[idx2];
                TextBoxMoistConF.Text = MostConTextBox.Text = td.Fdata[idx].ToString("0.###");
                T329loaded = true;
				td.Sdata[(int)TSDATA.T329ses] = tfile;
			}
		}
    }
}
