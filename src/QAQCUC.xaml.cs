/*
 * A page-by-page WPF form for a QA/QC mix record. It loads values from saved lab test files (T
 * 329, T 308, T 27, T 30, T 255, T 209, T 166/T 331) and lets the user edit them. It then
 * recomputes moisture, sieve gradation, the mass and check-sum verifications, Gmm, gyratory Gmb
 * and VTM, and the VMA, VFA, Gmm@Nini and P0.075/Pbe results. All values live at fixed indexes in
 * the shared td record, mostly its Fdata and Sdata arrays, so loaders, text handlers and
 * calculators communicate only through those slots and the on-screen boxes. A chosen file is read
 * with u.GetTd and dispatched by its recorded test type to a ParseNNN method, which copies values
 * into td, then to a SetNNNValues method, which fills boxes and link labels and starts the
 * calculations. Code that fills boxes detaches the TextChanged handlers first, so displayed values
 * are not taken back as edits.
 */
namespace DordeVan {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Text.RegularExpressions;
	using Microsoft.Win32;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;
	/// <summary>
	/// Interaction logic for QAQCUC.xaml
	/// </summary>
	public partial class QAQCUC : UserControl {
		/// <summary>
		/// Allowed deviation of the P0.075/Pbe ratio from 1.0 for mix types other than S4.75A;
		/// CalcPPRatio uses the 1.5 limit below when the mix type text contains S4.75A.
		/// </summary>
		readonly decimal PbRatioLimit = 0.8m;
		readonly decimal PbRatioLimitS475A = 1.5m;
		/// <summary>
		/// Set when the project name, project number or customer differs from the record; passed to
		/// u.SaveTestData and cleared after each save.
		/// </summary>
		bool changed;
		/// <summary>
		/// Boxes per sieve row. Grid indexes are row * NumGridCol + column for the sieve rows, and
		/// the Tag of each grid box holds the same number.
		/// </summary>
		int NumGridCol = 8;
		/// <summary>
		/// Pixel width of grid columns 0..7, read by column in GetTextBox.
		/// </summary>
		double[] GridResWidths = { 104.0, 110.0, 85.0, 60.0, 79.0, 70.0, 50.0, 57.0 };

		readonly Brush I2Blue = new SolidColorBrush(Color.FromArgb(255, 34, 64, 131));
		/// <summary>
		/// Starting folder for the file pickers, first the app directory setting, then the folder
		/// of the last chosen file.
		/// </summary>
		string InitialDirectory = DordeVan.Properties.Settings1.Default.AppDir;
		public TestData td;
		/// <summary>
		/// Owner window, called by the Cancel, Finish, repeat and PDF buttons.
		/// </summary>
		MainWindow mw;
		CircleProgressBar CirProgBar;
		bool T329loaded, GridLoaded;
		/// <summary>
		/// Flat list of result-grid boxes in creation order: eight per sieve row, then six for the
		/// pan row and six for the total row, so row * 8 + column addressing holds only up to the
		/// pan row.
		/// </summary>
		List<TextBox> gridBoxes = new List<TextBox>();
		/// <summary>
		/// Per-row working values, with index 30 holding the total; -1 marks a row with no mass,
		/// which the display code shows as blank.
		/// </summary>
		decimal[] TotMass = new decimal[31];
		decimal[] PerRet = new decimal[31];
		decimal[] PerPass = new decimal[31];
		decimal[] RepPerPass = new decimal[31];
		/// <summary>
		/// One slot per gyratory run 0..2. Averages always divide by all three slots, so a run not
		/// yet entered counts as 0.
		/// </summary>
		float[] GyF = new float[3];
		float[] GyL = new float[3];
		float[] GyN = new float[3];
		/// <summary>
		/// Grid row for the Total line; its height is 0 in cumulative mode and Auto in individual
		/// mode, and Grid_Loaded adds it as the last grid row.
		/// </summary>
		RowDefinition GridRowTotal = new RowDefinition();
		Utils u = new Utils();
		/// <summary>
		/// Clears all 72 strings and marks every sieve row empty (-1) in the working arrays, in the
		/// masses Fdata[4..33] and in the JMF values Fdata[122..151], before the XAML is built, so
		/// the first grid build shows blank rows.
		/// </summary>
		public QAQCUC(MainWindow MW, CircleProgressBar cb) {
			td = new TestData(12);
			int i = 0;
			while (i < 72) {
				td.Sdata[i] = "";
				i++;
			}
			// i runs 4..33, so i - 4 covers rows 0..29 and i - 4 + 122 covers JMF slots 122..151.
			i = 4;
			while (i <= 33) {
				TotMass[i - 4] = PerRet[i - 4] = PerPass[i - 4] = RepPerPass[i - 4] = -1;
				td.Fdata[i] = -1;
				td.Fdata[i - 4 + 122] = -1;
				i++;
			}
			// After the loop i is 34, so this marks index 30, the total slot, as empty too.
			TotMass[i - 4] = PerRet[i - 4] = PerPass[i - 4] = RepPerPass[i - 4] = -1;
			InitializeComponent();
			mw = MW;
			CirProgBar = cb;
			BtnBack.Content = "Cancel";
			BtnBack.Foreground = Brushes.Red;
			BtnBack.BorderBrush = Brushes.Red;
			TabControlQAQCTest.SelectedIndex = 0;
			CompanyInfoTextBox.Text = DordeVan.Properties.Settings1.Default.CoInfo;
			CustomerInfoTextBox.Text = DordeVan.Properties.Settings1.Default.PrevCustomer;
			TechTextBox.Text = DordeVan.Properties.Settings1.Default.Tech;
			BtnNext.Content = "Next";
			// Builds the grid boxes now; they become children of gridRes only in Grid_Loaded.
			GetGridBoxes();
			RadioButtonCumulative.IsChecked = DordeVan.Properties.Settings1.Default.IsCumulative;
			RadioButtonIndividual.IsChecked = !DordeVan.Properties.Settings1.Default.IsCumulative;
			// Attaching after the saved mode is applied keeps these two handlers from running for
			// that initial assignment.
			RadioButtonCumulative.Checked += new RoutedEventHandler(this.RadioButtonCumulative_Checked);
			RadioButtonIndividual.Checked += new RoutedEventHandler(this.RadioButtonIndividual_Checked);
		}
		/// <summary>
		/// Moisture percent = (Fdata[84] - Fdata[85]) / Fdata[85] * 100, stored in Fdata[40].
		/// Example: 1010 and 1000 give 1.0. If either input is 0, the result is 0 and the box is
		/// blank, which also avoids dividing by zero.
		/// </summary>
		void CalcMoist() {
			if (td.Fdata[84] == 0 || td.Fdata[85] == 0) {
				TbMoistC.Text = "";
				td.Fdata[40] = 0;
			} else {
				td.Fdata[40] = (td.Fdata[84] - td.Fdata[85]) / td.Fdata[85] * 100;
				TbMoistC.Text = Math.Round(td.Fdata[40], 2, MidpointRounding.AwayFromZero).ToString();
			}
		}
		/// <summary>
		/// Subtracts the source record's plate retainer weight Fdata[0] from its two gross weights,
		/// stores the net values as the moisture inputs, displays them and checks the customer.
		/// </summary>
		void Parse329(TestData t, string path) {
			float wf, wpr, wws;
			wf = t.Fdata[2];             //Wet sample + Plate weight.
			wpr = t.Fdata[0];            //Plate Retainer Weights.
			wws = t.Fdata[53];           //Weight before oven drying.
			wf -= wpr;                  //Wet sample weight.
			wws -= wpr;                 //Dry sample weight.
			td.Fdata[84] = wf;           //Wet sample weight.
			td.Fdata[85] = wws;          //Dry sample weight.
			Set329Values(path);
			CheckCustomer(t.customer.Sdata[0],"T 329");
		}
		/// <summary>
		/// Shows the moisture inputs to 2 decimals, records the source path (blank if the file no
		/// longer exists) and recomputes moisture.
		/// </summary>
		void Set329Values(string path) {
			SetText(TbMoistA, Math.Round(td.Fdata[84], 2, MidpointRounding.AwayFromZero).ToString());
			SetText(TbMoistB, Math.Round(td.Fdata[85], 2, MidpointRounding.AwayFromZero).ToString());
			PrevTestLabel(T329Path, 12, path);
			CalcMoist();
		}
		/// <summary>
		/// Shows Fdata[82] minus Fdata[80] when both are nonzero. It warns when Fdata[82] and the
		/// furnace value Fdata[81] differ by more than 5, but only if the furnace box has text.
		/// Example: 2510 and 2504 differ by 6, so the warning shows.
		/// </summary>
		void T308Mi() {
			LblIgnitionWarn.Content = TextBoxMiF.Text = "";
			if (td.Fdata[82] != 0 && td.Fdata[80] != 0) {
				float f = td.Fdata[82] - td.Fdata[80];
				SetText(TextBoxMiF, Math.Round(f, 2, MidpointRounding.AwayFromZero).ToString());
				f = Math.Abs(td.Fdata[82] - td.Fdata[81]);
				if (TbIgnitionMV.Text.Length > 0 && f > 5.0f) {
					LblIgnitionWarn.Content = "Warning! Mbs1 must be with in 5 grams of the Furnace Readout";
				}
			}
			// Called without a path, so a manual edit clears the T 308 links and Sdata[13].
			PrevTestLabel(T308Path, 13);
			PrevTestLabel(T308Path2, 13);
		}
		/// <summary>
		/// T 308 mass Fdata[58] = Fdata[83] - Fdata[80]. When either input is 0 it stores -1, so
		/// SieveChecks reports the T 308 mass as missing. Ends with ReCalcPr, which reruns the mass
		/// verification with the new value.
		/// </summary>
		void T308Mf() {
			// This clears the warning that T308Mi sets; a caller that wants the warning shown runs
			// T308Mi after this method.
			LblIgnitionWarn.Content = "";
			if (td.Fdata[83] == 0 || td.Fdata[80] == 0) {
				SetText(TextBoxMfF, "");
				td.Fdata[58] = -1;
			} else {
				td.Fdata[58] = td.Fdata[83] - td.Fdata[80];
				SetText(TextBoxMfF, Math.Round(td.Fdata[58], 2, MidpointRounding.AwayFromZero).ToString());
			}
			PrevTestLabel(T308Path, 13);
			PrevTestLabel(T308Path2, 13);
			ReCalcPr();
		}
		/// <summary>
		/// Copies the ignition values from a T 308 record. Fdata[83] takes t.Fdata[6] when
		/// t.Sdata[3] contains 'A', otherwise t.Fdata[7]. The method then loads the T 329 file
		/// named in that record and recomputes the ratio and results.
		/// </summary>
		void Parse308(TestData t, string path) {
			td.Fdata[80] = t.Fdata[4];           //Mb, wet mass.
			td.Fdata[82] = t.Fdata[5];
			td.Fdata[81] = t.Fdata[12];
			td.Fdata[83] = t.Sdata[3].Contains('A') ? t.Fdata[6] : t.Fdata[7];
			td.Fdata[79] = t.Fdata[11];
			// Clears the T 329 link first, so when the referenced file is missing and ParseTests
			// returns false, no old path stays shown.
			PrevTestLabel(T329Path, 12);
			// ParseTests dispatches on the type stored in the file, so whatever test that path
			// holds is parsed; an empty or missing path does nothing.
			ParseTests(t.Sdata[12], "", "AASHTO T 329");
			Set308Values(path);
			CalcPPRatio();
			CalcResults();
			CheckCustomer(t.customer.Sdata[0],"T 308");
		}
		/// <summary>
		/// Writes the boxes directly; both callers detach the TextChanged handlers first, FillData
		/// itself and Parse308 through BtnLoadPrevTest_Click, so these writes do not run
		/// TextBox_TextChanged.
		/// </summary>
		void Set308Values(string path) {
			TbIgnitionMb.Text = td.Fdata[80].ToString("0.###");
			TbIgnitionMbs1.Text = td.Fdata[82].ToString("0.###");
			TbIgnitionMbs2.Text = td.Fdata[83].ToString("0.###");
			TbIgnitionMV.Text = td.Fdata[81].ToString("0.###");
			AdjBinderConTextBox.Text = td.Fdata[79].ToString("0.###");
			T308Mi();
			T308Mf();
			// Runs after T308Mi and T308Mf, whose own calls clear Sdata[13], so the loaded path is
			// restored last.
			PrevTestLabel(T308Path, 13, path);
			PrevTestLabel(T308Path2, 13, path);
		}
		/// <summary>
		/// Writes one grid cell and skips any index past the end of the list.
		/// </summary>
		void SetSieveValue(int row, int cell, string s) {
			if (this.gridBoxes.Count > (row * this.NumGridCol + cell)) {
				this.gridBoxes[row * this.NumGridCol + cell].Text = s;
			}
		}
		/// <summary>
		/// Splits a grid Tag into row and column. Example with 8 columns: Tag 37 gives row 4,
		/// column 5. A Tag that is not an integer maps to row 0, column 0.
		/// </summary>
		int GetRowColumn(string s, out int column) {
			int val;
			if (!int.TryParse(s, out val)) {
				val = 0;
			}
			int c = val % this.NumGridCol;
			val /= this.NumGridCol;
			column = c;
			return val;
		}
		/// <summary>
		/// Applies cumulative (true) or individual (false) mode. It saves the mode as the default
		/// setting, stores it in the record, shows or removes the total-row boxes and recomputes.
		/// The Checked handlers stay detached meanwhile, so setting IsChecked here cannot re-enter
		/// this method.
		/// </summary>
		void RadBtnChanged(bool b) {
			RadioButtonCumulative.Checked -= new RoutedEventHandler(this.RadioButtonCumulative_Checked);
			RadioButtonIndividual.Checked -= new RoutedEventHandler(this.RadioButtonIndividual_Checked);
			DordeVan.Properties.Settings1.Default.IsCumulative = b;
			DordeVan.Properties.Settings1.Default.Save();
			// Idata[isCumulative] keeps the mode in the record. While Idata is null only the
			// setting is saved.
			if (td.Idata != null) {
				RadioButtonCumulative.IsChecked = b;
				RadioButtonIndividual.IsChecked = !b;
				if (b) {
					td.Idata[(int)QAQCIDATA.isCumulative] = (byte)1;
				} else {
					td.Idata[(int)QAQCIDATA.isCumulative] = (byte)0;
				}
				// If gridRes holds every box, the total row is present. The last six gridBoxes are
				// exactly that row, so each mode change removes or re-adds it once.
				int n = gridRes.Children.Count;
				if (b) {
					// Go Cumulative
					if (n == gridBoxes.Count) {
						for (int i = 1; i < 7; i++) {
							gridRes.Children.Remove(gridBoxes[gridBoxes.Count - i]);
						}
					}
				} else {
					// Go Individual
					if (n < gridBoxes.Count) {
						for (int i = 1; i < 7; i++) {
							gridRes.Children.Add(gridBoxes[gridBoxes.Count - i]);
						}
					}
				}
				// Percent passing is computed differently in each mode, so the grid is
				// recalculated after every switch.
				ReCalcPr();
			}
			RadioButtonCumulative.Checked += new RoutedEventHandler(this.RadioButtonCumulative_Checked);
			RadioButtonIndividual.Checked += new RoutedEventHandler(this.RadioButtonIndividual_Checked);
		}
		/// <summary>
		/// Shows %Ret and %Pass for a row, then reported %Pass = %Pass + wp value Fdata[92+row] and
		/// its difference from the JMF value Fdata[122+row]. Example: %Pass 45.26, wp 0.5, JMF 46
		/// give 45.76, shown as 46 below row 27, and a difference of -0.24. Returns the wp value so
		/// the caller can total it.
		/// </summary>
		decimal SetSieveValues(int row, out decimal jmfDif) {
			decimal repWp = (decimal)td.Fdata[92 + row];
			SetSieveValue(row, 2, Math.Round(PerRet[row], 1, MidpointRounding.AwayFromZero).ToString());
			SetSieveValue(row, 3, Math.Round(PerPass[row], 1, MidpointRounding.AwayFromZero).ToString());
			// Rows 27 and later show reported %Pass with one decimal; earlier rows are rounded to
			// whole numbers.
			int C = (row >= 27) ? 1 : 0;
			RepPerPass[row] = (PerPass[row] + repWp);
			jmfDif = RepPerPass[row] - (decimal)td.Fdata[122 + row];
			SetSieveValue(row, 7, Math.Round(jmfDif, 2, MidpointRounding.AwayFromZero).ToString());
			SetSieveValue(row, 5, Math.Round(RepPerPass[row], C, MidpointRounding.AwayFromZero).ToString());
			// RepPerPass[27] is the numerator of the P0.075/Pbe ratio, so the ratio is redone
			// whenever row 27 changes.
			if (row == 27) {
				CalcPPRatio();
			}
			return repWp;
		}
		/// <summary>
		/// Marks a row as having no mass. It blanks the computed cells and sets all four working
		/// values to -1, so the neighbour lookup in ReCalcPr skips the row. The JMF difference
		/// cell, column 7, keeps its text.
		/// </summary>
		void SetSieveValuesEmpty(int row) {
			SetSieveValue(row, 2, "");
			SetSieveValue(row, 3, "");
			SetSieveValue(row, 5, "");
			PerPass[row] = PerRet[row] = TotMass[row] = RepPerPass[row] = -1;
			for (int i = 0; i < NumGridCol; i++) {
				SetSieveFont(row, i, Brushes.Black, FontWeights.Normal);
			}
		}
		void SetSieveFont(int row, int cell, Brush b, FontWeight w) {
			if (this.gridBoxes.Count > (row * this.NumGridCol + cell)) {
				gridBoxes[row * NumGridCol + cell].FontWeight = w;
				gridBoxes[row * NumGridCol + cell].Foreground = b;
			}
		}
		/// <summary>
		/// Colours the last three columns (reported %Pass, JMF and difference) red when
		/// u.Table609_1Tolerance returns false for the mix type in Sdata[7]. Rows 29 and later are
		/// never checked and stay black.
		/// </summary>
		void SetToleranceFont(int row, decimal jmfDif) {
			if ((row < 29) && !u.Table609_1Tolerance(td.Sdata[7], row, jmfDif)) {
				for (int i = NumGridCol - 3; i < NumGridCol; i++) {
					SetSieveFont(row, i, Brushes.Red, FontWeights.Bold);
				}
			} else {
				for (int i = NumGridCol - 3; i < NumGridCol; i++) {
					SetSieveFont(row, i, Brushes.Black, FontWeights.Normal);
				}
			}
		}
		/// <summary>
		/// Rebuilds the gradation from the masses in Fdata[4..33] and the T 30 total Fdata[59];
		/// nothing is computed until that total is positive. Rows with negative mass are blanked.
		/// Afterwards the final sieve mass goes to Fdata[43] and both verifications rerun, even
		/// when the grid was skipped.
		/// </summary>
		void ReCalcPr() {
			decimal jmfDif;
			if (td.Fdata[59] > 0) {
				// Cumulative mode: each entered mass is the cumulative mass retained, so %Ret =
				// mass / total * 100 and %Pass = 100 - %Ret. Example: total 1200 and row mass 300
				// give 25 and 75.
				if (RadioButtonCumulative.IsChecked == true) {
					int j = 0;
					while (j < TotMass.Length - 1) {
						if (td.Fdata[4 + j] < 0) {
							SetSieveValuesEmpty(j);
							j++;
							continue;
						}
						TotMass[j] = (decimal)td.Fdata[4 + j];
						PerRet[j] = (td.Fdata[59] == 0) ? 0 : TotMass[j] / (decimal)td.Fdata[59] * 100;//Preserve decimals,Fdata[59] = mass30.
						PerPass[j] = 100 - PerRet[j];
						// Cumulative masses must not decrease down the stack, so a row lighter
						// than the row above turns red and bold. An empty row above holds -1, so
						// it never triggers this.
						if (j > 0 && TotMass[j] < TotMass[j - 1]) {
							for (int i = 0; i < NumGridCol; i++) {
								SetSieveFont(j, i, Brushes.Red, FontWeights.Bold);
							}
						} else {
							for (int i = 0; i < NumGridCol; i++) {
								SetSieveFont(j, i, Brushes.Black, FontWeights.Normal);
							}
						}
						SetSieveValues(j, out jmfDif);
						SetToleranceFont(j, jmfDif);
						// Keeps the mass of the last non-empty row as the total, so the check sum
						// compares against the bottom of the stack.
						TotMass[TotMass.Length - 1] = TotMass[j];
						j++;
					}
				} else {
					decimal cumPerRet = 0, cumPerPass = 0, prevPp = 0, cumMass = 0, cumRepWp = 0;
					prevPp = 100;
					int j = 0;
					while (j < TotMass.Length - 1) {
						if (td.Fdata[4 + j] < 0) {
							SetSieveValuesEmpty(j);
							j++;
							continue;
						}
						TotMass[j] = (decimal)td.Fdata[4 + j];
						PerRet[j] = (td.Fdata[59] == 0) ? 0 : TotMass[j] / (decimal)td.Fdata[59] * 100;
						cumPerRet += PerRet[j];
						cumMass += TotMass[j];
						// Finds the nearest earlier row with positive %Pass, skipping empty rows
						// (-1). If none is found, prevPp keeps its last value, which starts at 100
						// for the first row.
						for (int i = j - 1; j > 0 && i > -1; i--) {
							if (PerPass[i] > 0) {
								prevPp = PerPass[i];
								break;
							}
						}
						PerPass[j] = prevPp - PerRet[j];
						// After the loop this holds 100 minus the %Pass of the last non-empty row,
						// which the total row shows.
						cumPerPass = 100 - PerPass[j];
						cumRepWp += SetSieveValues(j, out jmfDif);
						for (int i = 0; i < NumGridCol; i++) {
							SetSieveFont(j, i, Brushes.Black, FontWeights.Normal);
						}
						SetToleranceFont(j, jmfDif);
						j++;
					}
					// The loop leaves j at 30, the total index, so the next line reads the total
					// just stored.
					TotMass[TotMass.Length - 1] = cumMass;
					// The total row has six boxes (columns 0..5): Count-5 is its mass, Count-4 its
					// %Ret, Count-3 its %Pass, Count-2 its wp and Count-1 its reported %Pass.
					gridBoxes[gridBoxes.Count - 5].Text = Math.Round(TotMass[j], 1, MidpointRounding.AwayFromZero).ToString();
					gridBoxes[gridBoxes.Count - 4].Text = Math.Round(cumPerRet, 1, MidpointRounding.AwayFromZero).ToString();
					gridBoxes[gridBoxes.Count - 3].Text = Math.Round(cumPerPass, 1, MidpointRounding.AwayFromZero).ToString();
					gridBoxes[gridBoxes.Count - 2].Text = "";
					gridBoxes[gridBoxes.Count - 1].Text = Math.Round(cumPerPass + cumRepWp, 1, MidpointRounding.AwayFromZero).ToString();
				}
			}
			// Stored in both modes from whatever the total slot holds, even when the grid was not
			// computed.
			td.Fdata[43] = (float)TotMass[TotMass.Length - 1];
			SieveChecks();
		}
		/// <summary>
		/// Runs the two verifications and shows each one in red bold unless it passes. Mass
		/// verification = (T 308 mass Fdata[58] - T 30 mass Fdata[59]) / Fdata[58] * 100 and passes
		/// at 0.1% or less; 1200 against 1201 gives -0.08, a pass. Check sum = (Fdata[91] - final
		/// sieve mass) / Fdata[91] * 100 and passes at 0.2% or less; 1150 against 1148 gives 0.17.
		/// </summary>
		void SieveChecks() {
			// Returns early when the warning labels do not exist yet, as happens if a handler
			// fires while the XAML is still being built.
			if (Warn1 == null || Warn2 == null) {
				return;
			}
			Warn1.Foreground = System.Windows.Media.Brushes.Red;
			Warn1.FontWeight = FontWeights.Bold;
			Warn2.Foreground = System.Windows.Media.Brushes.Red;
			Warn2.FontWeight = FontWeights.Bold;
			T30WarnT308.Content = "T 308 Mass from page 4 is used for the Mass Verification";
			decimal Check;
			if (td.Fdata[58] <= 0) {
				Warn1.Content = "Mass Verification Failed! T 308 Mass is missing or incorrect.";
			} else if (td.Fdata[59] <= 0) {
				Warn1.Content = "Mass Verification Failed! T 30 Mass is missing or incorrect.";
			} else {
				T30WarnT308.Content = "T 308 Mass = " + TextBoxMfF.Text + " (Needed for Mass Verification)";
				Check = (td.Fdata[58] == 0) ? 0 : ((decimal)td.Fdata[58] - (decimal)td.Fdata[59]) / (decimal)td.Fdata[58] * 100;
				// The value is rounded to 2 decimals before the limit test, so 0.104 becomes 0.10
				// and passes.
				Check = Math.Round(Check, 2, MidpointRounding.AwayFromZero);
				if (Math.Abs(Check) > 0.1m) {
					Warn1.Content = "Mass Verification of " + Check.ToString("0.###") + "% Fails! Must be <= 0.1%";
				} else {
					Warn1.Content = "Mass Verification of " + Check.ToString("0.###") + "% PASSES.";
					Warn1.Foreground = System.Windows.Media.Brushes.Black;
					Warn1.FontWeight = FontWeights.Normal;
				}
			}
			if (td.Fdata[91] <= 0) {
				Warn2.Content = "Check Sum Failed! Mass after Washing is missing or incorrect.";
			} else if (TotMass[TotMass.Length - 1] <= 0) {
				Warn2.Content = "Check Sum Failed! Sieve Final Mass is missing or incorrect.";
			} else {
				Check = (td.Fdata[91] == 0) ? 0 : ((decimal)td.Fdata[91] - TotMass[TotMass.Length - 1]) / (decimal)td.Fdata[91] * 100;
				Check = Math.Round(Check, 2, MidpointRounding.AwayFromZero);
				if ((Math.Abs(Check) > 0.2m)) {
					Warn2.Content = "Check Sum of " + Check.ToString("0.###") + "% Fails! Must be <= 0.2%";
				} else {
					Warn2.Content = "Check Sum of " + Check.ToString("0.###") + "% PASSES.";
					Warn2.Foreground = System.Windows.Media.Brushes.Black;
					Warn2.FontWeight = FontWeights.Normal;
				}
			}
		}
		/// <summary>
		/// Zero height hides the total row; RadBtnChanged then removes its boxes.
		/// </summary>
		private void RadioButtonCumulative_Checked(object sender, RoutedEventArgs e) {
			GridRowTotal.Height = new GridLength(0);
			RadBtnChanged(true);// Cumulative Sieve Checked.
		}
		/// <summary>
		/// Auto height shows the total row again; RadBtnChanged re-adds its boxes.
		/// </summary>
		private void RadioButtonIndividual_Checked(object sender, RoutedEventArgs e) {
			GridRowTotal.Height = GridLength.Auto;
			RadBtnChanged(false);// InDividual Sieve Checked.
		}
		/// <summary>
		/// A T 27 file only links its path on the T 30 label and checks the customer; none of its
		/// values are copied.
		/// </summary>
		void Parse27(TestData t, string path) {
			PrevTestLabel(T30Path, 14, path);
			CheckCustomer(t.customer.Sdata[0],"T 27");
		}
		/// <summary>
		/// Copies the T 30 totals and mode, then the masses and wp values of each sieve, then loads
		/// the T 255 and T 308 files that the record names, and finally redraws the grid.
		/// </summary>
		void Parse30(TestData t, string path) {
			td.Fdata[91] = t.Fdata[3];
			PrevTestLabel(T255Path, 15);
			td.Fdata[59] = t.Fdata[1];// Total Mass Before Washing.
			// Idata[7] holds the sieve mode, with 0 meaning individual. Setting the radio buttons
			// fires their Checked handlers, which run RadBtnChanged.
			td.Idata[7] = t.Idata[4];
			if (td.Idata[7] == 0) {
				RadioButtonCumulative.IsChecked = false;
				RadioButtonIndividual.IsChecked = true;
			} else {
				RadioButtonIndividual.IsChecked = false;
				RadioButtonCumulative.IsChecked = true;
			}
			// Bit i of the source's t.Idata[7] tells whether sieve i was used. An unused sieve
			// gets mass -1, an empty row, and wp 0. Example: mask 5 (binary 101) fills sieves 0
			// and 2 only.
			for (int i = 0; i < u.Svmm.Length; i++) {
				if ((t.Idata[7] & (1 << i)) == 0) {
					td.Fdata[4 + i] = -1;// Individual Mass.
					td.Fdata[92 + i] = 0; //individual wp
				} else {
					td.Fdata[4 + i] = (float)u.GetSumSieves(t.Fdata, i + 4);// I Mass
					td.Fdata[92 + i] = t.Fdata[i + 92];//wp
				}
			}
			// Slot 33 is the last of the row masses Fdata[4..33] that ReCalcPr reads, so this
			// value fills that row.
			td.Fdata[33] = t.Fdata[91];// Total Mass After Washing.
			td.Fdata[121] = t.Fdata[121];// Washed Sieve Check Sum.
			// Each link is cleared before its file is loaded, so a reference that no longer exists
			// leaves the label blank. A loaded T 255 record replaces the Fdata[91] set above.
			PrevTestLabel(T255Path, 15);
			ParseTests(t.Sdata[13], "", "AASHTO T 255");
			PrevTestLabel(T308Path, 13);
			ParseTests(t.Sdata[12], "", "AASHTO T 308");
			if (td.Idata[7] != 0) {// Cumulative.
				TotMass[TotMass.Length - 1] = TotMass[TotMass.Length - 2];
			}
			Set30Values(path);
			CheckCustomer(t.customer.Sdata[0],"T 30");
		}
		/// <summary>
		/// Shows the two masses, refills the grid (SetGridBoxes ends in ReCalcPr) and then links
		/// the T 30 path.
		/// </summary>
		void Set30Values(string path) {
			SetText(TxtBxMT255, td.Fdata[91].ToString("0.0#"));
			SetText(TxtBxMT30, td.Fdata[59].ToString("0.0#"));
			SetGridBoxes();
			PrevTestLabel(T30Path, 14, path);
		}
		/// <summary>
		/// Net mass = t.Fdata[53] minus the plate weight t.Fdata[0], stored as the after-washing
		/// mass Fdata[91] that the check sum uses.
		/// </summary>
		void Parse255(TestData t, string path) {
			float wts, wpr;
			wts = t.Fdata[53];
			wpr = t.Fdata[0];
			td.Sdata[15] = path;
			wts -= wpr;
			td.Fdata[91] = wts;
			Set255Values(path);
			CheckCustomer(t.customer.Sdata[0],"T 255");
		}
		void Set255Values(string path) {
			SetText(TxtBxMT255, td.Fdata[91].ToString("0.0#"));
			PrevTestLabel(T255Path, 15, path);
		}
		/// <summary>
		/// Copies three T 209 masses into Fdata[1..3] with Fdata[0] forced to 0, then computes Gmm.
		/// </summary>
		void Parse209(TestData t, string path) {
			td.Fdata[0] = 0;
			td.Fdata[1] = t.Fdata[0];
			td.Fdata[2] = t.Fdata[1];
			td.Fdata[3] = t.Fdata[8];
			Set209Values(path);
			CalcGmm();
			CheckCustomer(t.customer.Sdata[0],"T 209");
		}
		/// <summary>
		/// Gmm = (g - f) / ((g - f) + q - p) from Fdata[0..3], stored in Fdata[41]. Example: f 0, g
		/// 1500, p 2900, q 2000 give 1500 / 600 = 2.500. A zero denominator yields 0. VTM depends
		/// on Gmm, so all three run VTMs and the results are refreshed.
		/// </summary>
		float CalcGmm() {
			float f, g, p, q, h;
			f = td.Fdata[0];
			g = td.Fdata[1];
			p = td.Fdata[2];
			q = td.Fdata[3];
			h = g - f + q - p;
			h = (h == 0) ? 0 : (g - f) / h;
			td.Fdata[41] = h;
			SL(R0N, GN(0), "0.0");
			SL(R1N, GN(1), "0.0");
			SL(R2N, GN(2), "0.0");
			// Gmm is shown on all three run rows and in the Gmm box; a NaN leaves the previous
			// text.
			if (!float.IsNaN(h)) {
				R0M.Content = R1M.Content = R2M.Content = LabelGmm.Text = h.ToString("0.000");
			}
			CalcResults();
			return h;
		}
		/// <summary>
		/// Shows the T 209 inputs and links the file path.
		/// </summary>
		void Set209Values(string path) {
			Tb209A.Text = td.Fdata[0].ToString("0.0");
			Tb209B.Text = td.Fdata[1].ToString("0.0");
			Tb209C.Text = td.Fdata[2].ToString("0.0");
			Tb209D.Text = td.Fdata[3].ToString("0.0");
			PrevTestLabel(T209Path, 16, path);
		}
		/// <summary>
		/// Gmb of a run = A / (B - C), with A, B and C at Fdata[64..66 + 6 * index]. The value goes
		/// to GyF and the three-slot average to Fdata[42], the Gmb@Ndes used for VMA. Example:
		/// 4800, 4810 and 2800 give 4800 / 2010 = 2.388.
		/// </summary>
		float GF(int index) {
			index *= 6; // 6 elements per gyratory run.
			float ef = td.Fdata[64 + index];
			float g = td.Fdata[65 + index];
			float h = td.Fdata[66 + index];
			float f = g - h;
			GyF[index / 6] = (f == 0) ? 0 : ef / (g - h);
			td.Fdata[42] = GyF.Average();
			SL(A2F, td.Fdata[42], "0.000");
			CalcResults();
			return GyF[index / 6];
		}
		/// <summary>
		/// Returns Fdata[64 + 6 * index] / (Fdata[63 + 6 * index] * 17.6715), or 0 when that
		/// divisor input is 0; nothing is stored.
		/// </summary>
		float GG(int index) {
			index *= 6; // 6 elements per gyratory run.
			float xg = td.Fdata[63 + index];
			float yg = td.Fdata[64 + index];
			return (xg == 0) ? 0 : yg / (xg * 17.6715f);
		}
		/// <summary>
		/// Returns Fdata[63 + 6 * index] * 17.6715 / (B - C) for the run, or 0 when B equals C;
		/// nothing is stored.
		/// </summary>
		float GJ(int index) {
			index *= 6; // 6 elements per gyratory run.
			float xg = td.Fdata[63 + index];
			float yg = td.Fdata[65 + index];
			float zg = td.Fdata[66 + index];
			return (yg - zg == 0) ? 0 : (xg * 17.6715f) / (yg - zg);
		}
		/// <summary>
		/// Returns Fdata[64 + 6 * index] / (Fdata[62 + 6 * index] * 17.6715), or 0 when Fdata[62 +
		/// 6 * index] is 0; nothing is stored.
		/// </summary>
		float GK(int index) {
			index *= 6; // 6 elements per gyratory run.
			float xg = td.Fdata[62 + index];
			float yg = td.Fdata[64 + index];
			return (xg == 0) ? 0 : yg / (xg * 17.6715f);
		}
		/// <summary>
		/// Computes the run's A / (B - C) multiplied by Fdata[63] / Fdata[62] for that run.
		/// Example: Gmb 2.388 with 115 and 125 gives 2.197. The result is stored in GyL, and its
		/// three-slot average, shown in A2L, is the Gmm@Nini input for CalcResults.
		/// </summary>
		float GL(int index) {
			index *= 6; // 6 elements per gyratory run.
			float xg = td.Fdata[62 + index];
			float yg = td.Fdata[63 + index];
			float ef = td.Fdata[64 + index];
			float g = td.Fdata[65 + index];
			float h = td.Fdata[66 + index];
			xg = (g - h) * xg;
			GyL[index / 6] = (xg == 0) ? 0 : yg * ef / xg;
			float f = GyL.Average();
			SL(A2L, f, "0.000");
			CalcResults();
			return GyL[index / 6];
		}
		/// <summary>
		/// VTM = (Gmm - Gmb) / Gmm * 100 per run, with Gmb = A / (B - C), and 0 when Gmm is 0.
		/// Example: Gmm 2.500 and Gmb 2.400 give 4.0. Each run and the average are then checked
		/// with u.Table610_3Vtm. A true result colours that label red and shows VtmWarn, which
		/// carries the longest message returned.
		/// </summary>
		float GN(int index) {// Gyratory Data elements for VTM and Gmb.
			index *= 6; // 6 elements per gyratory run.
			float wws = td.Fdata[64 + index];
			float wii = td.Fdata[65 + index];
			float wi = td.Fdata[66 + index];
			wii = wii - wi;
			float gmm = td.Fdata[41];
			if (gmm == 0) {
				GyN[index / 6] = 0;
			} else {
				GyN[index / 6] = (wii == 0) ? 0 : (gmm - wws / wii) / gmm * 100;
			}
			String s = "", s2;
			bool b = u.Table610_3Vtm(td.Sdata[7], (decimal)GyN[0], out s);
			CL(R0N, b);
			bool c = u.Table610_3Vtm(td.Sdata[7], (decimal)GyN[1], out s2);
			if (s2.Length > s.Length) { s = s2; }
			CL(R1N, c);
			bool d = u.Table610_3Vtm(td.Sdata[7], (decimal)GyN[2], out s2);
			if (s2.Length > s.Length) { s = s2; }
			CL(R2N, d);
			bool h = u.Table610_3Vtm(td.Sdata[7], (decimal)GyN.Average(), out s2);
			if (s2.Length > s.Length) { s = s2; }
			VtmWarn.Content = s;
			if (b || c || d || h) {
				VtmWarn.Visibility = Visibility.Visible;
			} else {
				VtmWarn.Visibility = Visibility.Hidden;
			}
			SL(A2N, GyN.Average(), "0.0");
			CL(A2N, h);
			CalcResults();
			return GyN[index / 6];
		}
		/// <summary>
		/// Fills the Fdata[62 + 6r] and Fdata[63 + 6r] boxes of each run, then the three
		/// Set166Values calls fill the rest using the stored link paths Sdata[32..34].
		/// </summary>
		void SetGyratoryValues() {
			Y0A.Text = td.Fdata[62].ToString("0.0##");
			Y0B.Text = td.Fdata[63].ToString("0.0##");
			Y1A.Text = td.Fdata[68].ToString("0.0##");
			Y1B.Text = td.Fdata[69].ToString("0.0##");
			Y2A.Text = td.Fdata[74].ToString("0.0##");
			Y2B.Text = td.Fdata[75].ToString("0.0##");
			Set166Values(td.Sdata[32], 0);
			Set166Values(td.Sdata[33], 6);
			Set166Values(td.Sdata[34], 12);
		}
		/// <summary>
		/// i arrives as run number 0..2 and becomes the offset 0, 6 or 12 that Set166Values
		/// switches on; the record's Sdata[9] goes to Sdata[35 + run].
		/// </summary>
		void Parse166(TestData t, string path, int i) {
			i *= 6;
			td.Fdata[64 + i] = t.Fdata[0];//test_0 -> a,b,c, or d for 166 or 331.
			td.Fdata[65 + i] = t.Fdata[1];//test_1
			td.Fdata[66 + i] = t.Fdata[8];//spinbox_8
			td.Sdata[35 + i / 6] = t.Sdata[9];
			Set166Values(path, i);// passing gyratory run number.
			CheckCustomer(t.customer.Sdata[0],"T 166");
		}
		/// <summary>
		/// Turns a T 331 record into the same three run inputs as T 166: A = t.Fdata[0], B =
		/// t.Fdata[1] + t.Fdata[8], C = t.Fdata[5] + t.Fdata[1] / t.Fdata[10], with C = 0 when
		/// t.Fdata[10] is 0. The customer check names it T 166.
		/// </summary>
		void Parse331(TestData t, string path, int i) {
			float faw = t.Fdata[0];
			float fbw = t.Fdata[1];
			float fcw = t.Fdata[8];
			float fda = t.Fdata[5];
			float fhg = t.Fdata[10];
			float xgn = faw;//test_0 -> a,b,c, or d for 166 or 331
			float ygn = fbw + fcw;//test_1+test_8
			float zgn = fhg == 0 ? 0 : fda + (fbw / fhg);//test_5 + test_1/test_10
			i *= 6;
			td.Fdata[64 + i] = xgn;
			td.Fdata[65 + i] = ygn;
			td.Fdata[66 + i] = zgn;
			td.Sdata[35 + i / 6] = t.Sdata[9];
			Set166Values(path, i);// passing gyratory run number.
			CheckCustomer(t.customer.Sdata[0],"T 166");
		}
		/// <summary>
		/// Selects the controls for offset 6 or 12; any other offset falls to run 0. The link path
		/// is stored at Sdata[32 + run].
		/// </summary>
		void Set166Values(string path, int i) {
			Label L = T166_0Path;
			TextBox[] TB = new TextBox[4];
			switch (i) {
				case 6:
					L = T166_1Path;
					TB[0] = Y1C;
					TB[1] = Y1D;
					TB[2] = Y1E;
					TB[3] = Y1S;
					break;
				case 12:
					L = T166_2Path;
					TB[0] = Y2C;
					TB[1] = Y2D;
					TB[2] = Y2E;
					TB[3] = Y2S;
					break;
				default:
					L = T166_0Path;
					TB[0] = Y0C;
					TB[1] = Y0D;
					TB[2] = Y0E;
					TB[3] = Y0S;
					break;
			}
			TB[0].Text = td.Fdata[64 + i].ToString("0.0##");
			TB[1].Text = td.Fdata[65 + i].ToString("0.0##");
			TB[2].Text = td.Fdata[66 + i].ToString("0.0##");
			TB[3].Text = td.Sdata[35 + i / 6];
			PrevTestLabel(L, 32 + (i / 6), path);
		}
		/// <summary>
		/// Derives the results from Gmm Fdata[41], burned binder Fdata[79], binder gravity
		/// Fdata[89], the JMF values Fdata[87], Fdata[88] and Fdata[90], and the run averages,
		/// storing them in Fdata[34..38]. Each result is checked by a Table610_3 method; a
		/// non-empty message turns its labels red and replaces the formula text.
		/// </summary>
		void CalcResults() {
			double Aa = 0, Aa1;
			double Gmm = td.Fdata[41];
			string MixType = u.CorrectType(td.Sdata[7]);
			double BinderAbove75Micron = td.Fdata[79];
			double Gb = td.Fdata[89];
			double JmfBinder = td.Fdata[90];
			// Gse = (100 - Pb) / (100 / Gmm - Pb / Gb). Example: Gmm 2.5, Pb 5 and Gb 1.03 give 95
			// / (40 - 4.854) = 2.703. It stays 0 when Gmm, Gb or the denominator is 0.
			if (Gmm != 0 && Gb != 0) {
				Aa1 = 100 / Gmm - (BinderAbove75Micron / Gb);
				if (Aa1 != 0) {
					Aa = (100 - BinderAbove75Micron) / Aa1;
				}
			}
			// Warns when the burned binder is more than 0.7 away from the JMF binder, e.g. 5.8
			// against 5.0.
			decimal gs = Math.Abs((decimal)JmfBinder - (decimal)BinderAbove75Micron);
			BinderWarn.Content = (Math.Abs(gs) <= 0.7m) ? "" :
			"Binder Content must be with ±.7% of the JMF Binder (" + JmfBinder.ToString("0.0#") + ")!";
			td.Fdata[34] = (float)Aa;
			SL(CalGse, td.Fdata[34], "");
			double Gsb = td.Fdata[88];// Jmf Gsb.
			double Lim = td.Fdata[87];// Jmf Gse.
			// LbGseGsb shows whenever the JMF Gsb is at least the JMF Gse.
			if (Gsb >= Lim) {
				LbGseGsb.Visibility = Visibility.Visible;
			} else {
				LbGseGsb.Visibility = Visibility.Collapsed;
			}
			// Scales Gse by JMF Gsb / JMF Gse, and gives 0 when the JMF Gse is 0. Example: 2.703 *
			// 2.65 / 2.70 = 2.653.
			double CorGse = Lim == 0 ? 0 : Aa * (Gsb / Lim);
			td.Fdata[35] = (float)CorGse;
			SL(CorGsb, td.Fdata[35], "");
			double nd = td.Fdata[42];// GmbNdes
			// VMA = 100 - Gmb@Ndes * (100 - Pb) / corrected value. Example: 2.388 * 95 / 2.653 =
			// 85.51, so VMA is 14.49.
			double fd = CorGse == 0 ? 0 : 100 - nd * (100 - BinderAbove75Micron) / CorGse;
			td.Fdata[36] = (float)fd;
			string str = u.Table610_3Vma(MixType, (decimal)fd);
			if (str.Length > 0) {
				LabelVMA1.Foreground = VMA.Foreground = LabelVMA2.Foreground = System.Windows.Media.Brushes.Red;
				LabelVMA1.FontWeight = LabelVMA2.FontWeight = VMA.FontWeight = FontWeights.Bold;
				LabelVMA2.Content = str;
			} else {
				LabelVMA1.Foreground = VMA.Foreground = LabelVMA2.Foreground = System.Windows.Media.Brushes.Black;
				LabelVMA1.FontWeight = LabelVMA2.FontWeight = VMA.FontWeight = FontWeights.Regular;
				LabelVMA2.Content = "100-((Gmb@Ndes*(100-Burn%Binder))/Cor.Gsb)";
			}
			SL(VMA, td.Fdata[36], "0.#");
			double AvgVTM = GyN.Average();
			// VFA = (VMA - average VTM) * 100 / VMA; VMA 14.49 with VTM 4.0 gives 72.4.
			double VMA65 = (fd == 0) ? 0 : (fd - AvgVTM) * 100 / fd;
			td.Fdata[37] = (float)VMA65;
			str = u.Table610_3Vfa(MixType, (decimal)VMA65);
			if (str.Length > 0) {
				LabelVFA1.Foreground = VFA.Foreground = LabelVFA2.Foreground = System.Windows.Media.Brushes.Red;
				LabelVFA1.FontWeight = LabelVFA2.FontWeight = VFA.FontWeight = FontWeights.Bold;
				LabelVFA2.Content = str;
			} else {
				LabelVFA1.Foreground = VFA.Foreground = LabelVFA2.Foreground = System.Windows.Media.Brushes.Black;
				LabelVFA1.FontWeight = LabelVFA2.FontWeight = VFA.FontWeight = FontWeights.Regular;
				LabelVFA2.Content = "(VMA-AvgVTM)*100/VMA";
			}
			SL(VFA, td.Fdata[37], "0.#");
			double avgn = GyL.Average();
			// Gmm@Nini = 100 * average of GyL / Gmm; 2.197 with Gmm 2.500 gives 87.9.
			double gmmnini = (Gmm == 0) ? 0 : 100 * avgn / Gmm;
			td.Fdata[38] = (float)gmmnini;
			str = u.Table610_3GmmNini(MixType, (decimal)gmmnini);
			if (str.Length > 0) {
				GmmNini1.Foreground = GmmNini.Foreground = GmmNini2.Foreground = System.Windows.Media.Brushes.Red;
				GmmNini1.FontWeight = GmmNini2.FontWeight = GmmNini.FontWeight = FontWeights.Bold;
				GmmNini2.Content = str;
			} else {
				GmmNini1.Foreground = GmmNini.Foreground = GmmNini2.Foreground = System.Windows.Media.Brushes.Black;
				GmmNini1.FontWeight = GmmNini2.FontWeight = GmmNini.FontWeight = FontWeights.Regular;
				GmmNini2.Content = "Gmb@Nini*100/Gmm";
			}
			SL(GmmNini, td.Fdata[38], "0.#");
		}
		/// <summary>
		/// Ratio = reported %Pass of row 27 / (Fdata[79] - Fdata[86]), stored in Fdata[39] with the
		/// %Pass in Fdata[44]. Example: 4.5 / (5.2 - 0.4) = 0.94, within 0.8 of 1.0. A zero
		/// denominator gives 0. Row 27 holds -1 while it is empty, which gives a negative ratio.
		/// </summary>
		void CalcPPRatio() {
			decimal Mb = (decimal)td.Fdata[79];
			decimal Mv = (decimal)td.Fdata[86];
			decimal Mf = RepPerPass[27];//	Sieve 27 is used for Mass Calc.
			td.Fdata[44] = (float)Mf;
			decimal d = Mb - Mv;
			decimal Pb = (d == 0) ? 0 : Mf / d;
			td.Fdata[39] = (float)Pb;
			SL(PPRatio, (float)Pb, "0.#");
			// Spaces are removed and case is ignored, so 's 4.75 a' also selects the wider limit.
			decimal PPRatioLimit = (td.Sdata[7].Replace(" ", "").Trim().ToUpper().Contains("S4.75A")) ? PbRatioLimitS475A : PbRatioLimit;

			if (Math.Abs(1 - Pb) > PPRatioLimit) {
				RatioWarn.Content = "P0.075 / Pbe Ratio Should be Within ±" + PPRatioLimit.ToString("0.0") + " of 1.0";
				PPRatio.Foreground = Brushes.Red;
				PPRatio.FontWeight = FontWeights.Bold;
			} else {
				RatioWarn.Content = "";
				PPRatio.Foreground = Brushes.Black;
				PPRatio.FontWeight = FontWeights.Regular;
			}
		}
		//
		// End Calculations Page
		//
		public string FillData() {
			// Loads an opened record into every page with the main TextChanged handlers detached,
			// then reruns Gmm and the ratio, and returns the company text.
			RemoveTextChange();
			if (td.Idata[7] == 0) {
				RadioButtonCumulative.IsChecked = false;
				RadioButtonIndividual.IsChecked = true;
			} else {
				RadioButtonIndividual.IsChecked = false;
				RadioButtonCumulative.IsChecked = true;
			}
			CompanyInfoTextBox.Text = td.Sdata[0];
			CustomerInfoTextBox.Text = td.customer.Sdata[0];
			ProjNumTextBox.Text = td.Sdata[9];
			ProjNameTextBox.Text = td.Sdata[2];
			TechTextBox.Text = td.Sdata[1];
			// Restores the saved page, since Idata[5] is written on every tab change.
			TabControlQAQCTest.SelectedIndex = td.Idata[5];
			if (td.Idata[5] == TabControlQAQCTest.Items.Count - 1) {
				BtnNext.Content = "FINISHED";
			} else {
				BtnNext.Content = "Next";
				if (td.Idata[5] == 0) {
					BtnBack.Content = "Cancel";
					BtnBack.Foreground = Brushes.Red;
					BtnBack.BorderBrush = Brushes.Red;
				}
			}
			TxBxPlantLocation.Text = td.Sdata[3];
			TxBxPlantCertification.Text = td.Sdata[4];
			TxBxQcSampleDate.Text = td.Sdata[5];
			TxBxQcSampleNumber.Text = td.Sdata[6];
			TxBxMixtype.Text = td.Sdata[7];
			TxBxJMFNumber.Text = td.Sdata[8];
			TxBxJMFPba.Text = td.Fdata[86].ToString("0.0##");
			TxBxJMFGse.Text = td.Fdata[87].ToString("0.0##");
			TxBxJMFGsb.Text = td.Fdata[88].ToString("0.0##");
			TxBxMDGb.Text = td.Fdata[89].ToString("0.0##");
			TxBxJMFBinder.Text = td.Fdata[90].ToString("0.0##");
			SetGyratoryValues();
			Set329Values(td.Sdata[12]);
			Set209Values(td.Sdata[16]);
			Set308Values(td.Sdata[13]);
			Set255Values(td.Sdata[15]);
			Set30Values(td.Sdata[14]);
			CalcGmm();
			CalcPPRatio();
			BP1.Text = td.Sdata[17];
			BP2.Text = td.Sdata[18];
			BP3.Text = td.Sdata[19];
			BP4.Text = td.Sdata[20];
			BP5.Text = td.Sdata[21];
			CF1.Text = td.Sdata[22];
			CF2.Text = td.Sdata[23];
			CF3.Text = td.Sdata[24];
			CF4.Text = td.Sdata[25];
			CF5.Text = td.Sdata[26];
			PS1.Text = td.Sdata[27];
			PS2.Text = td.Sdata[28];
			PS3.Text = td.Sdata[29];
			PS4.Text = td.Sdata[30];
			PS5.Text = td.Sdata[31];
			AddTextChange();
			return td.Sdata[0];
		}
		/// <summary>
		/// Copies page 1 into td and sets changed when the customer, project name or project number
		/// differs. The customer also becomes the default for the next new record. Returns changed,
		/// which stays true until SaveData clears it.
		/// </summary>
		bool GetPage1Data() {
			td.Sdata[0] = CompanyInfoTextBox.Text;
			td.Sdata[1] = TechTextBox.Text;
			if (!td.customer.Sdata[0].Equals(CustomerInfoTextBox.Text)) {
				changed = true;
				td.customer.Sdata[0] = CustomerInfoTextBox.Text;
			}
			if (!td.customer.Sdata[0].Equals(DordeVan.Properties.Settings1.Default.PrevCustomer)) {
				DordeVan.Properties.Settings1.Default.PrevCustomer = CustomerInfoTextBox.Text;
				DordeVan.Properties.Settings1.Default.Save();
			}
			if (!td.Sdata[2].Equals(ProjNameTextBox.Text)) {
				changed = true;
				td.Sdata[2] = ProjNameTextBox.Text;
			}
			if (!td.Sdata[9].Equals(ProjNumTextBox.Text)) {
				changed = true;
				td.Sdata[9] = ProjNumTextBox.Text;
			}
			return changed;
		}
		public void SaveData() {
			// td is passed by ref, so the project name is read back from td after the call.
			u.SaveTestData(ref td, GetPage1Data());
			changed = false;
			ProjNameTextBox.Text = td.Sdata[2].ToString();
		}
		/// <summary>
		/// Always reports the record as finished.
		/// </summary>
		public bool CheckFinished() {
			return true;
		}
		/// <summary>
		/// Assigns only when the text differs, so a box that already shows the value is left
		/// untouched.
		/// </summary>
		void SetText(TextBox tb, string text) {
			if (tb != null) {
				if (!tb.Text.Equals(text)) {
					tb.Text = text;
				}
			}
		}
		/// <summary>
		/// An empty format means three decimals; NaN shows as blank.
		/// </summary>
		void SL(Label l, float f, String format) {
			if (l != null) {
				if (format.Length == 0) {
					format = "0.000";
				}
				l.Content = float.IsNaN(f) ? "" : f.ToString(format);
			}
		}
		/// <summary>
		/// Red and bold when flagged, otherwise black and regular.
		/// </summary>
		void CL(Label l, bool red) {
			if (red) {
				l.Foreground = Brushes.Red;
				l.FontWeight = FontWeights.Bold;
			} else {
				l.Foreground = Brushes.Black;
				l.FontWeight = FontWeights.Regular;
			}
		}
		/// <summary>
		/// Normalises both customer texts before comparing. The whole text is trimmed and the first
		/// line kept; every later line is trimmed and followed by a newline. Example: 'X\n  Y '
		/// becomes 'XY\n'. A mismatch only warns, and loading continues.
		/// </summary>
		void CheckCustomer(String s, String test) {
			String[] ss = s.Trim().Split("\n");
			String t = ss[0];
			for (int i = 1; i < ss.Length; i++) {
				t += ss[i].Trim() + "\n";
			}
			ss = CustomerInfoTextBox.Text.Trim().Split("\n");
			String u = ss[0];
			for (int i = 1; i < ss.Length; i++) {
				u += ss[i].Trim() + "\n";
			}
			if (t != u) {
				MessageBox.Show(
					"Warning customer of test " + test + " does not\nmatch the customer of this project.\n\n" +
					"Test Customer:\n\n" + t + "\n" +
					"Project Customer:\n\n" + u, "Possible Incorrect Customer!");
			}
		}
		/**
		 * Label Content =td.sdata[index], and changes all Page 10,13 Labels to match, if 329.
		 */
		void PrevTestLabel(Label l, int index, String path = "") {
			// A path that no longer exists is stored as blank. With no path the link is cleared,
			// which is how a manual edit detaches a value from its source file. Nothing is stored
			// when the label is null.
			if (path.Length > 0 && !(File.Exists(path))) {
				path = "";
			}
			if (l != null) {
				l.Content = td.Sdata[index] = path;
				if (index == 12) {
					T329Path2.Content = path;
					T329Path3.Content = path;
				}
			}
		}
		/**
		 * These functions handle checking/tabing the information in the results grid, to show effected sieve.
		 */
		private void T_LostFocus(object sender, RoutedEventArgs e) {
			// Restores the grey look of the sieve-name cell (column 0) in the row that lost focus;
			// T_GotFocus highlights it.
			TextBox t = sender as TextBox;
			if (t != null) {
				String s = t.Tag.ToString();
				if (s != null) {
					int column;
					int row = GetRowColumn(s, out column);
					gridBoxes[row * NumGridCol].BorderBrush = Brushes.Black;
					gridBoxes[row * NumGridCol].Background = new SolidColorBrush(Color.FromArgb(255, 232, 232, 232));
				}
			}
		}
		/// <summary>
		/// Highlights the sieve-name cell of the row and selects all text, so typing replaces it.
		/// </summary>
		private void T_GotFocus(object sender, RoutedEventArgs e) {
			TextBox t = sender as TextBox;
			if (t != null) {
				String s = t.Tag.ToString();
				if (s != null) {
					int column;
					int row = GetRowColumn(s, out column);
					gridBoxes[row * NumGridCol].BorderBrush = Brushes.Green;
					gridBoxes[row * NumGridCol].Background = Brushes.White;
					t.SelectAll();
				}
			}
		}
		/// <summary>
		/// Tab moves between the editable columns 1, 4 and 6. From column 4 it adds 2, otherwise 3,
		/// so column 6 goes to column 1 of the next row (6 + 3 = 9 = 8 + 1). Past the limit near
		/// the end of the list it wraps to index 1, the mass of row 0.
		/// </summary>
		private void T_PreviewKeyDown(object sender, KeyEventArgs e) {
			if (e.Key == Key.Tab) {
				String s = ((TextBox)sender).Tag.ToString();
				if (s != null) {
					int v;
					if (Int32.TryParse(s, out v)) {
						if (v % NumGridCol == 4) {
							v += 2;
						} else {
							v += 3;
						}
						if (v > gridBoxes.Count - NumGridCol + 2) {
							v = 1;
						}
						gridBoxes[v].Focus();
					}
				}
			}
		}
		/// <summary>
		/// Writes an edited grid cell into td. Column 1 goes to the mass Fdata[4+row] and column 4
		/// to the wp Fdata[92+row]; both recalculate and unlink the T 30 file. Column 6 goes to the
		/// JMF Fdata[122+row] and only refreshes that row's difference. Text that fails to parse
		/// becomes 0, so a cleared mass box counts as 0 rather than as an empty row.
		/// </summary>
		private void SieveBox_TextChanged(object sender, TextChangedEventArgs e) {
			TextBox t = (TextBox)sender;
			if (t != null) {
				Decimal dk;
				Decimal.TryParse(t.Text, out dk);
				String s = t.Tag.ToString();
				if (s != null) {
					int column;
					int row = GetRowColumn(s, out column);
					if (column == 1) {
						td.Fdata[4 + row] = (float)dk;
					} else if (column == 4) {
						td.Fdata[92 + row] = (float)dk;
					} else if (column == 6) {
						td.Fdata[122 + row] = (float)dk;
						gridBoxes[row * NumGridCol + column + 1].Text = (RepPerPass[row] - (decimal)td.Fdata[122 + row]).ToString("0.00");
						return;
					} else {
						return;
					}
					ReCalcPr();
					PrevTestLabel(T30Path, 14);
				}
			}
		}
		/// <summary>
		/// When the text has more lines than MaxLines, the edit is undone at Input priority, after
		/// this change completes. Tag CI keeps the company text in Sdata[0] and CU the customer.
		/// </summary>
		private void LimitNumLInes_TextChanged(object sender, TextChangedEventArgs e) {
			TextBox tb = (TextBox)sender;
			if (tb.LineCount > tb.MaxLines) {
				this.Dispatcher.BeginInvoke(
					System.Windows.Threading.DispatcherPriority.Input, new Action(() => { tb.Undo(); })
				);
				e.Handled = true;
			}
			String s = tb.Tag.ToString();
			if (s != null) {
				switch (s) {
					case "CI":
						td.Sdata[0] = tb.Text.Trim();
						break;
					case "CU":
						td.customer.Sdata[0] = tb.Text.Trim();
						break;
					default:
						break;
				}
			}
		}
		/// <summary>
		/// Routes a form edit by its Tag, trimmed and upper-cased, into the td slot it owns and
		/// reruns the calculations that depend on it. Numbers that fail to parse become 0. Editing
		/// a value loaded from a file clears that file's link label.
		/// </summary>
		private void TextBox_TextChanged(object sender, TextChangedEventArgs e) {
			TextBox t = (TextBox)sender;
			if (t != null && t.Tag != null) {
				String s = t.Tag.ToString();
				if (s != null) {
					s = s.Trim().ToUpper();
					String s2 = t.Text.Trim();
					float f;
					float.TryParse(s2.Trim(), out f);
					switch (s) {
						case "LN":
							// A new project name or number re-paths the file on the next save.
							changed |= !td.Sdata[2].Equals(s2);
							td.Sdata[2] = s2;
							break;
						case "PI":
							changed |= !td.Sdata[9].Equals(s2);
							td.Sdata[9] = s2;
							break;
						case "TK":
							td.Sdata[1] = s2;
							break;
						case "PL":
							td.Sdata[3] = s2;
							break;
						case "PC":
							td.Sdata[4] = s2;
							break;
						case "QD":
							td.Sdata[5] = s2;
							break;
						case "QN":
							td.Sdata[6] = s2;
							break;
						case "JN":
							td.Sdata[8] = s2;
							break;
						case "MX":
							td.Sdata[7] = s2;
							break;
						case "JB":
							td.Fdata[90] = f;
							CalcResults();
							break;
						case "JP":
							td.Fdata[86] = f;
							CalcPPRatio();
							break;
						case "GE":
							td.Fdata[87] = f;
							CalcResults();
							break;
						case "JG":
							td.Fdata[88] = f;
							CalcResults();
							break;
						case "MD":
							td.Fdata[89] = f;
							CalcResults();
							break;
						case "MOISTA":
							td.Fdata[84] = f;
							PrevTestLabel(T329Path, 12);
							CalcMoist();
							break;
						case "MOISTB":
							td.Fdata[85] = f;
							PrevTestLabel(T329Path, 12);
							CalcMoist();
							break;
						// T308Mf clears the ignition warning, so T308Mi runs after it to set the
						// warning again.
						case "MB":
							td.Fdata[80] = f;
							T308Mf();
							T308Mi();
							break;
						case "MV":
							td.Fdata[81] = f;
							T308Mi();
							break;
						case "MBS1":
							td.Fdata[82] = f;
							T308Mi();
							break;
						case "MBS2":
							td.Fdata[83] = f;
							T308Mf();
							break;
						case "ABCF":
							td.Fdata[79] = f;
							PrevTestLabel(T308Path, 13);
							ReCalcPr();
							CalcResults();
							break;
						case "MT30":
							td.Fdata[59] = f;
							PrevTestLabel(T30Path, 14);
							ReCalcPr();
							break;
						case "MT255":
							td.Fdata[91] = f;
							PrevTestLabel(T255Path, 15);
							ReCalcPr();
							break;
						case "A209":
							td.Fdata[0] = f;
							CalcGmm();
							PrevTestLabel(T209Path, 16);
							break;
						case "B209":
							td.Fdata[1] = f;
							CalcGmm();
							PrevTestLabel(T209Path, 16);
							break;
						case "C209":
							td.Fdata[2] = f;
							CalcGmm();
							PrevTestLabel(T209Path, 16);
							break;
						case "D209":
							td.Fdata[3] = f;
							CalcGmm();
							PrevTestLabel(T209Path, 16);
							break;
						case "Y0S":
							td.Sdata[35] = s2;
							if (R0S != null)
								R0S.Content = Y0S.Text;
							break;
						case "Y1S":
							td.Sdata[36] = s2;
							if (R0S != null)
								R1S.Content = Y1S.Text;
							break;
						case "Y2S":
							td.Sdata[37] = s2;
							if (R0S != null)
								R2S.Content = Y2S.Text;
							break;
						// Fdata[62 + 6r] feeds GK and GL, Fdata[63 + 6r] feeds GG, GJ and GL, and
						// the A, B and C inputs below feed every result of the run.
						case "Y0A":
							td.Fdata[62] = f;
							SL(R0H, f * 17.6715f, "0.0");
							SL(R0K, GK(0), "");
							SL(R0L, GL(0), "");
							break;
						case "Y1A":
							td.Fdata[68] = f;
							SL(R1H, f * 17.6715f, "0.0");
							SL(R1K, GK(1), "");
							SL(R1L, GL(1), "");
							break;
						case "Y2A":
							td.Fdata[74] = f;
							SL(R2H, f * 17.6715f, "0.0");
							SL(R2K, GK(2), "");
							SL(R2L, GL(2), "");
							break;
						case "Y0B":
							td.Fdata[63] = f;
							SL(R0I, f * 17.6715f, "0.0");
							SL(R0G, GG(0), "");
							SL(R0J, GJ(0), "");
							SL(R0L, GL(0), "");
							break;
						case "Y1B":
							td.Fdata[69] = f;
							SL(R1I, f * 17.6715f, "0.0");
							SL(R1G, GG(1), "");
							SL(R1J, GJ(1), "");
							SL(R1L, GL(1), "");
							break;
						case "Y2B":
							td.Fdata[75] = f;
							SL(R2I, f * 17.6715f, "0.0");
							SL(R2G, GG(2), "");
							SL(R2J, GJ(2), "");
							SL(R2L, GL(2), "");
							break;
						// A change to A needs every run value refreshed, including GF, which
						// updates Fdata[42] and with it the VMA chain.
						case "Y0C":
							td.Fdata[64] = f;
							PrevTestLabel(T166_0Path, 32);
							SL(R0F, GF(0), "");
							SL(R0G, GG(0), "");
							SL(R0J, GJ(0), "");
							SL(R0K, GK(0), "");
							SL(R0L, GL(0), "");
							SL(R0N, GN(0), "0.0");
							break;
						case "Y1C":
							td.Fdata[70] = f;
							PrevTestLabel(T166_1Path, 33);
							SL(R1F, GF(1), "");
							SL(R1G, GG(1), "");
							SL(R1J, GJ(1), "");
							SL(R1K, GK(1), "");
							SL(R1L, GL(1), "");
							SL(R1N, GN(1), "0.0");
							break;
						case "Y2C":
							td.Fdata[76] = f;
							PrevTestLabel(T166_2Path, 34);
							SL(R2F, GF(2), "");
							SL(R2G, GG(2), "");
							SL(R2J, GJ(2), "");
							SL(R2K, GK(2), "");
							SL(R2L, GL(2), "");
							SL(R2N, GN(2), "0.0");
							break;
						case "Y0D":
							td.Fdata[65] = f;
							PrevTestLabel(T166_0Path, 32);
							SL(R0F, GF(0), "");
							SL(R0J, GJ(0), "");
							SL(R0L, GL(0), "");
							SL(R0N, GN(0), "0.0");
							break;
						case "Y1D":
							td.Fdata[71] = f;
							PrevTestLabel(T166_1Path, 33);
							SL(R1F, GF(1), "");
							SL(R1J, GJ(1), "");
							SL(R1L, GL(1), "");
							SL(R1N, GN(1), "0.0");
							break;
						case "Y2D":
							td.Fdata[77] = f;
							PrevTestLabel(T166_2Path, 34);
							SL(R2F, GF(2), "");
							SL(R2J, GJ(2), "");
							SL(R2L, GL(2), "");
							SL(R2N, GN(2), "0.0");
							break;
						case "Y0E":
							td.Fdata[66] = f;
							PrevTestLabel(T166_0Path, 32);
							SL(R0F, GF(0), "");
							SL(R0J, GJ(0), "");
							SL(R0L, GL(0), "");
							SL(R0N, GN(0), "0.0");
							break;
						case "Y1E":
							td.Fdata[72] = f;
							PrevTestLabel(T166_1Path, 33);
							SL(R1F, GF(1), "");
							SL(R1J, GJ(1), "");
							SL(R1L, GL(1), "");
							SL(R1N, GN(1), "0.0");
							break;
						case "Y2E":
							td.Fdata[78] = f;
							PrevTestLabel(T166_2Path, 34);
							SL(R2F, GF(2), "");
							SL(R2J, GJ(2), "");
							SL(R2L, GL(2), "");
							SL(R2N, GN(2), "0.0");
							break;
						case "BP1":
							td.Sdata[17] = s2;
							break;
						case "BP2":
							td.Sdata[18] = s2;
							break;
						case "BP3":
							td.Sdata[19] = s2;
							break;
						case "BP4":
							td.Sdata[20] = s2;
							break;
						case "BP5":
							td.Sdata[21] = s2;
							break;
						case "CF1":
							td.Sdata[22] = s2;
							break;
						case "CF2":
							td.Sdata[23] = s2;
							break;
						case "CF3":
							td.Sdata[24] = s2;
							break;
						case "CF4":
							td.Sdata[25] = s2;
							break;
						case "CF5":
							td.Sdata[26] = s2;
							break;
						case "PS1":
							td.Sdata[27] = s2;
							break;
						case "PS2":
							td.Sdata[28] = s2;
							break;
						case "PS3":
							td.Sdata[29] = s2;
							break;
						case "PS4":
							td.Sdata[30] = s2;
							break;
						case "PS5":
							td.Sdata[31] = s2;
							break;
						default:
							break;
					}
				}
			}
		}
		/// <summary>
		/// Tab follows SetFocus's fixed order, keyed by the raw Tag. SetFocus matches
		/// case-sensitively, unlike TextBox_TextChanged, so its labels must match the Tag spelling
		/// exactly.
		/// </summary>
		private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e) {
			if (e.Key == Key.Tab) {
				String s = ((TextBox)sender).Tag.ToString();
				if (s != null) {
					SetFocus(s);
				}
			}
		}
		/// <summary>
		/// In multi-line boxes, Tab leaves only once the text has reached MaxLines lines.
		/// </summary>
		private void CompanyInfoTextBox_PreviewKeyDown(object sender, KeyEventArgs e) {
			TextBox t = (TextBox)sender;
			if (e.Key == Key.Tab && t.LineCount >= t.MaxLines) {
				String s = t.Tag.ToString();
				if (s != null) {
					SetFocus(s);
				}
			}
		}
		/// <summary>
		/// Keeps typed input numeric. A second '.' is refused, '+' removes any minus, '-' toggles a
		/// leading minus and shifts the caret, and any other text with characters besides digits,
		/// '.' and '-' is refused. Example: '12.5' with the caret at 2 becomes '-12.5' with the
		/// caret at 3.
		/// </summary>
		private void TextBoxFloat_PreviewTextInput(object sender, TextCompositionEventArgs e) {
			TextBox t = (TextBox)sender;
			string s = t.Text;
			int x = t.SelectionStart;
			Regex reg = new Regex("[^0-9.-]+");
			bool b = t.Text.Contains('.');
			if (b && e.Text == ".") {
				e.Handled = true;
				return;
			}
			b = t.Text.Contains('-');
			if (e.Text == "+") {
				if (b) {
					s = s.Replace("-", "");
					t.Text = s;
					x--;
					t.SelectionStart = (x < 0) ? 0 : x;
					t.Select(t.SelectionStart, 0);
				}
				e.Handled = true;
				return;
			}
			if (e.Text == "-") {
				if (b) {
					x--;
					s = s.Replace("-", "");
				} else {
					x++;
					s = "-" + s;
				}
				t.Text = s;
				t.SelectionStart = (x < 0) ? 0 : x;
				t.Select(t.SelectionStart, 0);
				e.Handled = true;
				return;
			}
			e.Handled = reg.IsMatch(e.Text);
		}
		/// <summary>
		/// Detaches TextBox_TextChanged from the boxes that code fills while loading; AddTextChange
		/// must reattach the same list.
		/// </summary>
		void RemoveTextChange() {
			TbMoistA.TextChanged -= new TextChangedEventHandler(this.TextBox_TextChanged);
			TbMoistB.TextChanged -= new TextChangedEventHandler(this.TextBox_TextChanged);
			TbIgnitionMb.TextChanged -= new TextChangedEventHandler(this.TextBox_TextChanged);
			TbIgnitionMV.TextChanged -= new TextChangedEventHandler(this.TextBox_TextChanged);
			TbIgnitionMbs1.TextChanged -= new TextChangedEventHandler(this.TextBox_TextChanged);
			TbIgnitionMbs2.TextChanged -= new TextChangedEventHandler(this.TextBox_TextChanged);
			AdjBinderConTextBox.TextChanged -= new TextChangedEventHandler(this.TextBox_TextChanged);
			TxtBxMT255.TextChanged -= new TextChangedEventHandler(this.TextBox_TextChanged);
			TxBxPlantLocation.TextChanged -= new TextChangedEventHandler(this.TextBox_TextChanged);
			TxBxPlantCertification.TextChanged -= new TextChangedEventHandler(this.TextBox_TextChanged);
			TxBxQcSampleDate.TextChanged -= new TextChangedEventHandler(this.TextBox_TextChanged);
			TxBxQcSampleNumber.TextChanged -= new TextChangedEventHandler(this.TextBox_TextChanged);
			TxBxJMFNumber.TextChanged -= new TextChangedEventHandler(this.TextBox_TextChanged);
			TxBxMixtype.TextChanged -= new TextChangedEventHandler(this.TextBox_TextChanged);
			TxBxJMFPba.TextChanged -= new TextChangedEventHandler(this.TextBox_TextChanged);
			TxBxJMFGse.TextChanged -= new TextChangedEventHandler(this.TextBox_TextChanged);
			TxBxJMFGsb.TextChanged -= new TextChangedEventHandler(this.TextBox_TextChanged);
			TxBxMDGb.TextChanged -= new TextChangedEventHandler(this.TextBox_TextChanged);
			TxBxJMFBinder.TextChanged -= new TextChangedEventHandler(this.TextBox_TextChanged);
			Tb209A.TextChanged -= new TextChangedEventHandler(this.TextBox_TextChanged);
			Tb209B.TextChanged -= new TextChangedEventHandler(this.TextBox_TextChanged);
			Tb209C.TextChanged -= new TextChangedEventHandler(this.TextBox_TextChanged);
			Tb209D.TextChanged -= new TextChangedEventHandler(this.TextBox_TextChanged);
		}
		/// <summary>
		/// Counterpart of RemoveTextChange; a second call without a removal in between attaches the
		/// handler twice.
		/// </summary>
		void AddTextChange() {
			TbMoistA.TextChanged += new TextChangedEventHandler(this.TextBox_TextChanged);
			TbMoistB.TextChanged += new TextChangedEventHandler(this.TextBox_TextChanged);
			TbIgnitionMb.TextChanged += new TextChangedEventHandler(this.TextBox_TextChanged);
			TbIgnitionMV.TextChanged += new TextChangedEventHandler(this.TextBox_TextChanged);
			TbIgnitionMbs1.TextChanged += new TextChangedEventHandler(this.TextBox_TextChanged);
			TbIgnitionMbs2.TextChanged += new TextChangedEventHandler(this.TextBox_TextChanged);
			AdjBinderConTextBox.TextChanged += new TextChangedEventHandler(this.TextBox_TextChanged);
			TxtBxMT255.TextChanged += new TextChangedEventHandler(this.TextBox_TextChanged);
			TxBxPlantLocation.TextChanged += new TextChangedEventHandler(this.TextBox_TextChanged);
			TxBxPlantCertification.TextChanged += new TextChangedEventHandler(this.TextBox_TextChanged);
			TxBxQcSampleDate.TextChanged += new TextChangedEventHandler(this.TextBox_TextChanged);
			TxBxQcSampleNumber.TextChanged += new TextChangedEventHandler(this.TextBox_TextChanged);
			TxBxJMFNumber.TextChanged += new TextChangedEventHandler(this.TextBox_TextChanged);
			TxBxMixtype.TextChanged += new TextChangedEventHandler(this.TextBox_TextChanged);
			TxBxJMFPba.TextChanged += new TextChangedEventHandler(this.TextBox_TextChanged);
			TxBxJMFGse.TextChanged += new TextChangedEventHandler(this.TextBox_TextChanged);
			TxBxJMFGsb.TextChanged += new TextChangedEventHandler(this.TextBox_TextChanged);
			TxBxMDGb.TextChanged += new TextChangedEventHandler(this.TextBox_TextChanged);
			TxBxJMFBinder.TextChanged += new TextChangedEventHandler(this.TextBox_TextChanged);
			Tb209A.TextChanged += new TextChangedEventHandler(this.TextBox_TextChanged);
			Tb209B.TextChanged += new TextChangedEventHandler(this.TextBox_TextChanged);
			Tb209C.TextChanged += new TextChangedEventHandler(this.TextBox_TextChanged);
			Tb209D.TextChanged += new TextChangedEventHandler(this.TextBox_TextChanged);
		}
		/// <summary>
		/// Fixed Tab order keyed by the exact Tag text; several groups loop back to their first
		/// box. The T 255 mass jumps into the sieve grid at the mass cell of row 0, and unknown
		/// tags leave focus where it is.
		/// </summary>
		void SetFocus(String s) {
			TextBox t;
			switch (s) {
				case "LN":
					t = ProjNumTextBox;
					break;
				case "PI":
					t = TechTextBox;
					break;
				case "TK":
					t = ProjNameTextBox;
					break;
				case "PL":
					t = TxBxPlantCertification;
					break;
				case "PC":
					t = TxBxQcSampleDate;
					break;
				case "QD":
					t = TxBxQcSampleNumber;
					break;
				case "QN":
					t = TxBxJMFNumber;
					break;
				case "JN":
					t = TxBxMixtype;
					break;
				case "MX":
					t = TxBxJMFPba;
					break;
				case "JP":
					t = TxBxJMFGse;
					break;
				case "GE":
					t = TxBxJMFGsb;
					break;
				case "JG":
					t = TxBxMDGb;
					break;
				case "MD":
					t = TxBxJMFBinder;
					break;
				case "JB":
					t = TxBxPlantLocation;
					break;
				case "MoistA":
					t = TbMoistB;
					break;
				case "MoistB":
					t = TbMoistA;
					break;
				case "Mb":
					t = TbIgnitionMbs1;
					break;
				case "MV":
					t = TbIgnitionMbs2;
					break;
				case "Mbs1":
					t = TbIgnitionMV;
					break;
				case "Mbs2":
					t = AdjBinderConTextBox;
					break;
				case "ABCF":
					t = TbIgnitionMb;
					break;
				case "MT30":
					t = TxtBxMT255;
					break;
				case "MT255":
					gridBoxes[1].Focus();
					return;
				case "A209":
					t = Tb209B;
					break;
				case "B209":
					t = Tb209C;
					break;
				case "C209":
					t = Tb209D;
					break;
				case "D209":
					t = Tb209A;
					break;
				case "Y0S":
					t = Y0A;
					break;
				case "Y1S":
					t = Y1A;
					break;
				case "Y2S":
					t = Y2A;
					break;
				case "Y0A":
					t = Y0B;
					break;
				case "Y1A":
					t = Y1B;
					break;
				case "Y2A":
					t = Y2B;
					break;
				case "Y0B":
					t = Y0C;
					break;
				case "Y1B":
					t = Y1C;
					break;
				case "Y2B":
					t = Y2C;
					break;
				case "Y0C":
					t = Y0D;
					break;
				case "Y1C":
					t = Y1D;
					break;
				case "Y2C":
					t = Y2D;
					break;
				case "Y0D":
					t = Y0E;
					break;
				case "Y1D":
					t = Y1E;
					break;
				case "Y2D":
					t = Y2E;
					break;
				case "Y0E":
					t = Y1S;
					break;
				case "Y1E":
					t = Y2S;
					break;
				case "Y2E":
					t = Y0S;
					break;
				case "BP1":
					t = BP2;
					break;
				case "BP2":
					t = BP3;
					break;
				case "BP3":
					t = BP4;
					break;
				case "BP4":
					t = BP5;
					break;
				case "BP5":
					t = CF1;
					break;
				case "CF1":
					t = CF2;
					break;
				case "CF2":
					t = CF3;
					break;
				case "CF3":
					t = CF4;
					break;
				case "CF4":
					t = CF5;
					break;
				case "CF5":
					t = PS1;
					break;
				case "PS1":
					t = PS2;
					break;
				case "PS2":
					t = PS3;
					break;
				case "PS3":
					t = PS4;
					break;
				case "PS4":
					t = PS5;
					break;
				case "PS5":
					t = BP1;
					break;
				default:
					return;
			}
			t.Focus();
			t.SelectAll();
		}
		/// <summary>
		/// Creates one grid box. Columns 1, 4 and 6 are editable, blue and wired to the sieve
		/// handlers; the others are read-only, black and not focusable. Tag = row * NumGridCol +
		/// column for GetRowColumn. The box joins gridBoxes only when its style resource is found,
		/// and gridRes receives it later in Grid_Loaded.
		/// </summary>
		void GetTextBox(String s, int row, int column, Double[] w, Visibility visibility) {
			TextBox t = new TextBox();
			bool v;
			Style style;
			if (column == 1 || column == 4 || column == (NumGridCol - 2)) {
				style = FindResource("BlueSqTxBx") as Style;
				v = false;
			} else {
				style = FindResource("BlackSqTxBx") as Style;
				v = true;
			}
			t.Visibility = visibility;
			if (style != null) {
				t.Text = s;
				t.Style = style;
				t.IsReadOnly = v;
				t.Tag = row * NumGridCol + column;
				if (v) {
					// Read-only box.
					t.Focusable = false;
					t.TextChanged -= new TextChangedEventHandler(this.SieveBox_TextChanged);
					t.PreviewTextInput -= new TextCompositionEventHandler(this.TextBoxFloat_PreviewTextInput);  // handles characters typed in, only floats in disguise.
					t.GotFocus -= new RoutedEventHandler(this.T_GotFocus);
					t.LostFocus -= new RoutedEventHandler(this.T_LostFocus);
					t.PreviewKeyDown -= new KeyEventHandler(this.T_PreviewKeyDown); // Custom tab behaviour.
				} else {
					t.Focusable = true;  // Can tab.
					t.TextChanged += new TextChangedEventHandler(this.SieveBox_TextChanged);
					t.PreviewTextInput += new TextCompositionEventHandler(this.TextBoxFloat_PreviewTextInput); // handles characters typed in, only floats in disguise.
					t.GotFocus += new RoutedEventHandler(this.T_GotFocus);
					t.LostFocus += new RoutedEventHandler(this.T_LostFocus);
					t.PreviewKeyDown += new KeyEventHandler(this.T_PreviewKeyDown); // Custom tab behaviour.
				}
				t.FontSize = 13.5;
				t.Padding = new Thickness(0);
				t.HorizontalAlignment = HorizontalAlignment.Center;
				t.BorderThickness = new Thickness(1);
				t.BorderBrush = Brushes.Black;
				t.HorizontalContentAlignment = HorizontalAlignment.Center;
				t.Width = w[column];
				gridBoxes.Add(t);
				Grid.SetRow(t, row);
				Grid.SetColumn(t, column);
			}
		}
		/// <summary>
		/// Refills the editable cells from td with the sieve handlers detached, so these writes are
		/// not taken as edits, then reattaches them and recalculates.
		/// </summary>
		void SetGridBoxes() {
			int i, cum;
			for (i = 0; i < gridBoxes.Count; i++) {
				if (!gridBoxes[i].IsReadOnly) {
					gridBoxes[i].TextChanged -= new TextChangedEventHandler(this.SieveBox_TextChanged);
					gridBoxes[i].PreviewTextInput -= new TextCompositionEventHandler(this.TextBoxFloat_PreviewTextInput);  // handles characters typed in, only floats in disguise.
					gridBoxes[i].GotFocus -= new RoutedEventHandler(this.T_GotFocus);
					gridBoxes[i].LostFocus -= new RoutedEventHandler(this.T_LostFocus);
					gridBoxes[i].PreviewKeyDown -= new KeyEventHandler(this.T_PreviewKeyDown); // Custom tab behaviour.
				}
			}

			for (i = 0; i < u.Svmm.Length; i++) {
				// TotMass below 0 marks an empty row, which is shown blank. JMF values show one
				// decimal from row 27 on and whole numbers before.
				if (TotMass[i] < 0) {
					gridBoxes[i * NumGridCol + 1].Text = "";
					gridBoxes[i * NumGridCol + 4].Text = "";
					gridBoxes[i * NumGridCol + 6].Text = "";
				} else {
					gridBoxes[i * NumGridCol + 1].Text = u.Rfb(TotMass[i],1);
					gridBoxes[i * NumGridCol + 4].Text = u.Rf((decimal)td.Fdata[92 + i],2);
					gridBoxes[i * NumGridCol + 6].Text = td.Fdata[122 + i] < 0 ? "" : u.Rf((decimal)td.Fdata[122 + i], (i >= 27) ? 1 : 0);
				}
			}
			// After the loop i is the pan row and cum is its wp cell. The pan row has only six
			// boxes, so cum + 3 is column 1 of the next row, the total row, and cum + 6 is its
			// column 4.
			cum = i * NumGridCol + 4;
			if (TotMass[i] < 0) {
				gridBoxes[i * NumGridCol + 1].Text = "";
				gridBoxes[cum].Text = "";
			} else {
				gridBoxes[i * NumGridCol + 1].Text = u.Rfb(TotMass[i], 1);
				gridBoxes[cum].Text = u.Rf((decimal)td.Fdata[92 + i], 2);
			}
			i++;

			if (TotMass[i] < 0) {
				gridBoxes[cum + 3].Text = "";
			} else {
				gridBoxes[cum + 3].Text = u.Rfb(TotMass[i], 1);
			}
			gridBoxes[cum + 6].Text = "";

			for (i = 0; i < gridBoxes.Count; i++) {
				if (!gridBoxes[i].IsReadOnly) {
					gridBoxes[i].TextChanged += new TextChangedEventHandler(this.SieveBox_TextChanged);
					gridBoxes[i].PreviewTextInput += new TextCompositionEventHandler(this.TextBoxFloat_PreviewTextInput);  // handles characters typed in, only floats in disguise.
					gridBoxes[i].GotFocus += new RoutedEventHandler(this.T_GotFocus);
					gridBoxes[i].LostFocus += new RoutedEventHandler(this.T_LostFocus);
					gridBoxes[i].PreviewKeyDown += new KeyEventHandler(this.T_PreviewKeyDown); // Custom tab behaviour.
				}
			}
			ReCalcPr();
		}
		/// <summary>
		/// Creates all grid boxes in row-major order: eight per sieve row, then six for the pan row
		/// and six for the total row, with their computed columns hidden. The mass, %Ret and wp
		/// boxes of the total row become read-only because ReCalcPr fills them.
		/// </summary>
		void GetGridBoxes() {
			int n = u.Svmm.Length - 1;
			gridBoxes = new List<TextBox>();
			String txt;
			int i = 0;
			while (i <= n) {
				String sv = u.GetSieveStr(i);
				GetTextBox((sv), i, 0, GridResWidths, Visibility.Visible);  // Sieve.
				GetTextBox(u.Rfb(TotMass[i],1), i, 1, GridResWidths, Visibility.Visible); // MassIndividual.
				GetTextBox(u.Rfb(PerRet[i],1), i, 2, GridResWidths, Visibility.Visible);  // %Ret.
				GetTextBox(u.Rfb(PerPass[i],1), i, 3, GridResWidths, Visibility.Visible);  // %Pass.
				txt = (TotMass[i] < 0) ? "" : u.Rf((decimal)td.Fdata[92 + i], 2);
				GetTextBox(txt, i, 4, GridResWidths, Visibility.Visible);  // WP.
				GetTextBox(u.Rfb(RepPerPass[i],1), i, 5, GridResWidths, Visibility.Visible); // Rep %Pass.
				txt = (TotMass[i] < 0) ? "" : td.Fdata[122 + i].ToString();
				GetTextBox(txt, i, 6, GridResWidths, Visibility.Visible); // JMF
				txt = (TotMass[i] < 0) ? "" : (RepPerPass[i] - (decimal)td.Fdata[122 + i]).ToString("0.00");
				GetTextBox(txt, i, 7, GridResWidths, Visibility.Visible); // JMF Dif
				i++;
			}
			GetTextBox("Pan", i, 0, GridResWidths, Visibility.Visible); // Pan
			GetTextBox(u.Rfb(TotMass[i],1), i, 1, GridResWidths, Visibility.Visible); // pan t.
			GetTextBox(u.Rfb(PerRet[i],1), i, 2, GridResWidths, Visibility.Hidden); // %Ret
			GetTextBox(u.Rfb(PerPass[i],1), i, 3, GridResWidths, Visibility.Hidden); // %Pass.
			txt = TotMass[i] < 0 ? "" : u.Rf((decimal)td.Fdata[92 + i], 2);
			GetTextBox(txt, i, 4, GridResWidths, Visibility.Hidden); // wp
			GetTextBox(u.Rfb(RepPerPass[i],1), i, 5, GridResWidths, Visibility.Hidden); //rep %Pass.
			i++;
			GridRowTotal = new RowDefinition();
			this.GridRowTotal.Name = "GridRowTotal";
			GetTextBox("Total", i, 0, GridResWidths, Visibility.Visible); // Total.
			GetTextBox(u.Rfb(TotMass[TotMass.Length - 1],1), i, 1, GridResWidths, Visibility.Visible); // total t.
			GetTextBox(u.Rfb(PerRet[TotMass.Length - 1],1), i, 2, GridResWidths, Visibility.Hidden); // %Ret
			GetTextBox(u.Rfb(PerPass[TotMass.Length - 1],1), i, 3, GridResWidths, Visibility.Hidden); // %Pass.
			GetTextBox(" ", i, 4, GridResWidths, Visibility.Hidden); // wp.
			GetTextBox(u.Rfb(RepPerPass[TotMass.Length - 1],1), i, 5, GridResWidths, Visibility.Hidden); // rep %Pass.
			// Count-2 is the wp cell of the total row, Count-4 its %Ret and Count-5 its mass.
			removeProperties(gridBoxes[gridBoxes.Count - 2]);
			removeProperties(gridBoxes[gridBoxes.Count - 4]);
			removeProperties(gridBoxes[gridBoxes.Count - 5]);
			if (RadioButtonCumulative.IsChecked == true) {
				GridRowTotal.Height = new GridLength(0);
			}
			ReCalcPr();
		}
		/// <summary>
		/// Picks a file filter by button name, opens the dialog, parses the chosen file with the
		/// TextChanged handlers detached and saves the record. The button name's suffix after '_'
		/// selects the gyratory run, e.g. btn166_2 loads into run 2.
		/// </summary>
		private void BtnLoadPrevTest_Click(object sender, RoutedEventArgs e) {
			Button b = (Button)sender;
			RemoveTextChange();
			if (b.Name != null) {
				TestData t = new TestData(0);
				String title, fname;
				OpenFileDialog fd = new OpenFileDialog();
				switch (b.Name) {
					case "btnGmb_1":
						fd.Filter = "T T166 (T166*.xml)|T166*.xml|T 331 (T331*.xml)|T331*.xml|D2726 (D2726*.xml)|D2726*.xml|D6752 (D6752*.xml)|D6752*.xml";
						title = "Gmb";
						fname = "T166*.xml;T331*.xml;D2726*.xml;D6752*.xml";
						break;
					case "btnGmm_1":
						title = " Gmm ";
						fd.Filter = "T T209 (T209*.xml)|T209*.xml|D2041 (D2041*.xml)|D2041*.xml";
						fname = "T209*.xml;D2041*.xml";
						break;
					case "BtnLoad329a":
						title = "AASHTO T 329";
						fd.Filter = "T 329 (T329*.xml)|T329*.xml";
						fname = "T329*.xml";
						break;
					case "btn308_1":
						title = "AASHTO T 308";
						fd.Filter = "T 308 (T308*.xml)|T308*.xml";
						fname = "T308*.xml";
						break;
					case "btn30_1":
						title = "AASHTO T 30";
						fd.Filter = "T 30 (T30 *.xml)|T30 *.xml";
						fname = "T30 *.xml";
						break;
					case "btn255":
						title = "AASHTO T 255";
						fd.Filter = "T 255 (T255 *.xml)|T255 *.xml";
						fname = "T255*.xml";
						break;
					case "btn209_1":
						title = "AASHTO T 209";
						fd.Filter = "T 209 (T209 *.xml)|T209 *.xml";
						fname = "T209*.xml";
						break;
					case "btn166_0":
						title = "AASHTO T 166 or T 331";
						fd.Filter = "T 166 (T166 *.xml)|T166 *.xml|T 331 (T331 *.xml)|T331 *.xml";
						fname = "T166*.xml;T331*.xml";
						break;
					case "btn166_1":
						title = "AASHTO T 166 or T 331";
						fd.Filter = "T 166 (T166 *.xml)|T166 *.xml|T 331 (T331 *.xml)|T331 *.xml";
						fname = "T166*.xml;T331*.xml";
						break;
					case "btn166_2":
						title = "AASHTO T 166 or T 331";
						fd.Filter = "T 166 (T166 *.xml)|T166 *.xml|T 331 (T331 *.xml)|T331 *.xml";
						fname = "T166*.xml;T331*.xml";
						break;
					default:
						return;
				}
				fd.Title = "I2 EMMA - Select a " + title+" Project";
				fd.InitialDirectory = InitialDirectory;
				fd.FileName = fname;
				fd.Multiselect = false;
				if (fd.ShowDialog() == true && fd.FileName.ToLower().EndsWith(".xml") && File.Exists(fd.FileName)) {
					String s = Path.GetDirectoryName(fd.FileName);
					// The folder of a chosen file becomes the starting folder for the next pick.
					if (s != null) { InitialDirectory = s; }
					ParseTests(fd.FileName, b.Name, title);
				}
			}
			AddTextChange();
			SaveData();
		}
		/// <summary>
		/// Dispatches on the type recorded in the file, t.Idata[3], not on the button, so any test
		/// file reaches its own parser. A missing path returns false without a message; an
		/// unsupported type shows one and returns false.
		/// </summary>
		private bool ParseTests(String path, String buttonName, string title) {
			if (!(File.Exists(path))) {
				return false;
			}
			TestData t = u.GetTd(path);
			switch (t.Idata[3]) {
				case (byte)TESTS.T329:
					Parse329(t, path);
					break;
				case (byte)TESTS.T308:
					Parse308(t, path);
					break;
				case (byte)TESTS.T27:
					Parse27(t, path);
					break;
				case (byte)TESTS.T30:
					Parse30(t, path);
					break;
				case (byte)TESTS.T255:
					Parse255(t, path);
					break;
				case (byte)TESTS.T209:
					Parse209(t, path);
					break;
				case (byte)TESTS.T166: {
						String[] sts = buttonName.Split('_');
						int i;
						// A missing or non-numeric suffix selects run 0.
						if ((sts.Length < 2) || !int.TryParse(sts[1], out i)) {
							i = 0;
						}
						Parse166(t, path, i);
					}
					break;
				case (byte)TESTS.T331: {
						String[] sts = buttonName.Split('_');
						int i;
						if ((sts.Length < 2) || !int.TryParse(sts[1], out i)) {
							i = 0;
						}
						Parse331(t, path, i);
					}
					break;
				default:
					MessageBox.Show(
						"Selected test is not a valid " + title + " test at this time",
						"Error Selecting " + title + " Test");
					return false;
			}
			return true;
		}
		/// <summary>
		/// Returns while BtnBack is not built yet. Stores the page in Idata[5] for FillData and
		/// sets the progress to page index / (tabs - 1) * 100, e.g. 50 for index 2 of 5 tabs.
		/// </summary>
		private void TabControlQAQCTest_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			TabControl tc = (TabControl)sender;
			if (BtnBack == null) { return; }
			if (TabControlQAQCTest.SelectedIndex == 0) {
				BtnBack.Content = "Cancel";
				BtnBack.Foreground = BtnBack.BorderBrush = System.Windows.Media.Brushes.Red;
			} else if (TabControlQAQCTest.SelectedIndex == TabControlQAQCTest.Items.Count) {
				BtnBack.Content = "Back";
				BtnBack.Foreground = BtnBack.BorderBrush = I2Blue;
			} else {
				BtnBack.Content = "Back";
				BtnBack.Foreground = BtnBack.BorderBrush = I2Blue;
			}
			td.Idata[5] = (byte)TabControlQAQCTest.SelectedIndex;
			LabelPage.Content = "Page " + (TabControlQAQCTest.SelectedIndex + 1) + " of " +
					TabControlQAQCTest.Items.Count + " For Project QAQC " + td.Sdata[2];
			CirProgBar.Value = (int)(TabControlQAQCTest.SelectedIndex / (float)(TabControlQAQCTest.Items.Count - 1) * 100);
		}
		private void ButtonSkipToEnd_Click(object sender, RoutedEventArgs e) {
			// Saves before jumping, so edits on the current page are kept.
			SaveData();
			TabControlQAQCTest.SelectedIndex = TabControlQAQCTest.Items.Count - 1;
			BtnNext.Content = "FINISHED";
		}
		/// <summary>
		/// On the first page Back acts as Cancel: the record file Sdata[11] is deleted, and the
		/// page closes only if the deletion succeeds.
		/// </summary>
		private void BtnBack_Click(object sender, RoutedEventArgs e) {
			BtnNext.Content = "Next";
			int i = TabControlQAQCTest.SelectedIndex;
			switch (i) {
				case 0:
					if (u.DeleteFile(td.Sdata[11])) {
						mw.EndRemoveTest(this);
					}
					break;
				case 1:
					TabControlQAQCTest.SelectedIndex = 0;
					break;
				case 2:
					TabControlQAQCTest.SelectedIndex = 1;
					break;
				default:
					TabControlQAQCTest.SelectedIndex--;
					break;
			}
		}
		/// <summary>
		/// 3000 and 3001 stand for the second-to-last and last tab so the switch can route them.
		/// From page 0 it moves to page 1 and returns without saving. The last tab saves and
		/// closes; every other move saves after changing page.
		/// </summary>
		private void BtnNext_Click(object sender, RoutedEventArgs e) {
			BtnNext.Content = "Next";
			int ind = TabControlQAQCTest.SelectedIndex;
			if (ind == (TabControlQAQCTest.Items.Count - 2)) {
				ind = 3000;
			} else if (ind == (TabControlQAQCTest.Items.Count - 1)) {
				ind = 3001;
			}
			switch (ind) {
				case 0:
					TabControlQAQCTest.SelectedIndex = 1;
					GetPage1Data();
					return;
				case 3000:
					TabControlQAQCTest.SelectedIndex++;
					BtnNext.Content = "FINISHED";
					break;
				case 3001:
					SaveData();
					mw.EndRemoveTest(this);
					return;
				default:
					TabControlQAQCTest.SelectedIndex++;
					break;
			}
			SaveData();
		}
		private void BtnCreatePdf_Click(object sender, RoutedEventArgs e) {
			// Saves first so the check runs on the current record.
			SaveData();
			mw.CheckAll(this, 12, td.Sdata[11], td.Sdata[2]);
		}
		/// <summary>
		/// The new record carries over only the customer. It is prepared as the constructor
		/// prepares its own, keeping the company and technician that the constructor shows.
		/// </summary>
		private void BtnRepeatTest_Click(object sender, RoutedEventArgs e) {
			SaveData();
			TestData t = new TestData(12);
			for (int i = 2; i < 72; i++) t.Sdata[i] = "";
			for (int i = 4; i <= 33; i++) t.Fdata[i] = t.Fdata[i - 4 + 122] = -1;
			t.customer.Sdata[0] = td.customer.Sdata[0];
			mw.RepeatTest(this, t);
		}
		/// <summary>
		/// Tab toggles the box.
		/// </summary>
		private void CkBx_KeyDown(object sender, KeyEventArgs e) {
			CheckBox cb = (CheckBox)sender;
			if (e.Key == Key.Tab) {
				cb.IsChecked = !cb.IsChecked;
			}
		}
		/// <summary>
		/// Tab steps to the next item, and from the last item it moves on with SetFocus. Handled is
		/// set either way, so the default Tab navigation never runs here.
		/// </summary>
		private void ComboBoxSV_PreviewKeyDown(object sender, KeyEventArgs e) {
			ComboBox t = sender as ComboBox;
			if (t != null && e.Key == Key.Tab) {
				String s = t.Tag.ToString();
				if (s != null) {
					if (t.SelectedIndex >= t.Items.Count - 1) {
						SetFocus(s);
					} else {
						t.SelectedIndex++;
					}
				}
				e.Handled = true;
			}
		}
		/// <summary>
		/// Makes a grid box a display cell: the sieve handlers are detached, it becomes read-only
		/// with the black style, and Tab skips it, though a click can still focus it.
		/// </summary>
		void removeProperties(TextBox t) {
			t.Focusable = true;
			t.TextChanged -= new TextChangedEventHandler(this.SieveBox_TextChanged);
			t.PreviewTextInput -= new TextCompositionEventHandler(this.TextBoxFloat_PreviewTextInput);  // handles characters typed in, only floats in disguise.
			t.GotFocus -= new RoutedEventHandler(this.T_GotFocus);
			t.LostFocus -= new RoutedEventHandler(this.T_LostFocus);
			t.PreviewKeyDown -= new KeyEventHandler(this.T_PreviewKeyDown); // Custom tab behaviour.
			t.IsTabStop = false;
			t.IsReadOnly = true;
			Style dataGridStyle = this.FindResource("BlackSqTxBx") as Style;
			if (dataGridStyle != null) {
				t.Style = dataGridStyle;
			}
		}
		/// <summary>
		/// Loaded can fire again when the page re-enters the visual tree, and the guard keeps a
		/// populated grid from being rebuilt. Otherwise the method lays out eight columns, one row
		/// per sieve plus the pan row, then GridRowTotal, and adds every box at the row and column
		/// GetTextBox gave it.
		/// </summary>
		private void Grid_Loaded(object sender, RoutedEventArgs e) {
			if (GridLoaded && gridRes.Children.Count > 0) {
				return;
			}
			GridLoaded = true;
			gridRes.Children.Clear();
			gridRes.ColumnDefinitions.Clear();
			gridRes.RowDefinitions.Clear();
			Double[] GridResWidths = { 104, 110, 85, 60, 79, 70, 50, 57 };
			for (int i = 0; i < GridResWidths.Length; i++) {
				ColumnDefinition n = new ColumnDefinition();
				n.Width = new GridLength(GridResWidths[i]);
				gridRes.ColumnDefinitions.Add(n);
			}
			RowDefinition row;
			for (int i = 0; i < u.Svmm.Length + 1; i++) {
				row = new RowDefinition();
				gridRes.RowDefinitions.Add(row);
			}
			// The sieve rows and the pan row come first, so the total row is the last.
			gridRes.RowDefinitions.Add(GridRowTotal);
			for (int i = 0; i < gridBoxes.Count; i++) {
				gridRes.Children.Add(gridBoxes[i]);
			}
			if (RadioButtonCumulative.IsChecked == true) {
				GridRowTotal.Height = new GridLength(0);
			}
			ReCalcPr();
			RadBtnChanged((true==RadioButtonCumulative.IsChecked));// make calc if needed first.
		}
	}
}
