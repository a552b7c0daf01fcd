/*
 * Shows one checkbox per given name, stacked on TstCanvas, and reports through res and selected
 * which names were ticked once the window closes. The constructor builds the boxes in list order,
 * and BtnAddSelected_Click reads them back in that order, so canvas child i matches list entry i.
 * Cancel leaves selected empty and res at 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace DordeVan
{
    /// <summary>
    /// Interaction logic for WindowMorePDFs.xaml
    /// </summary>
    public partial class WindowMorePDFs : Window
    {
        /// <summary>
        /// After Add Selected, holds the count of ticked boxes, including the preselected one.
        /// </summary>
        public int res;
        public List<SELECTED_STRUCT> selected = new List<SELECTED_STRUCT>();
        /// <summary>
        /// Each box gets one entry: indx is its canvas position, orignalIndx is where its text sits
        /// in the original list, and selected is its IsChecked state.
        /// </summary>
        public struct SELECTED_STRUCT
        {
            public bool? selected;
            public int indx;
            public int orignalIndx;
            public SELECTED_STRUCT(int indx,int oIndx,bool? isChecked)
            {
                this.indx = indx;
                if(isChecked == null)
                {
                    this.selected = false;
                }
                this.selected = isChecked;
                this.orignalIndx = oIndx;
            }
        }
        /// <summary>
        /// Both lists are copies of the constructor argument and never change, so
        /// ols.IndexOf(nls[i]) is i unless an earlier name repeats.
        /// </summary>
        private List<string> ols = new List<string>();
        private List<string> nls = new List<string>();  
        public WindowMorePDFs(List<string> ls,int SelectedIndx)
        {
            this.InitializeComponent ();
            ols.AddRange(ls.ToArray());
            nls.AddRange(ls.ToArray());
            int i;
            double h = 0;
            for (i = 0; i <nls.Count;i++)
            {
                CheckBox c = new CheckBox();
                c.IsChecked = false;
                c.FontSize = 12;
                c.Foreground = new SolidColorBrush(Color.FromArgb(255, 34, 64, 142));
                c.Content = nls[i].Replace('_', ' ');
                c.Style = (Style)FindResource("MyCheckBox");
                c.FontSize = 12;
                c.Height = 17;
                // Names containing (NOT COMPLETED) can't be ticked.
                c.IsEnabled = !nls[i].Contains("(NOT COMPLETED)");
                // The entry at SelectedIndx is ticked and locked, so res counts it whenever it is
                // in range; an out-of-range index locks nothing.
                if(i == SelectedIndx)
                {
                    c.IsEnabled = false;
                    c.IsChecked = true;
                }
                // Rows are 27 units apart (17 + 10), and the canvas grows to fit, e.g. three names
                // give a height of 81.
                h = c.Height + 10;
                TstCanvas.Height = h * (i + 1);
                Canvas.SetLeft(c, 5);
                Canvas.SetTop(c, h * i);
                TstCanvas.Children.Add(c);
            }
           
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.res = 0;  
            this.Close();
        }

        private void BtnAddSelected_Click(object sender, RoutedEventArgs e)
        {
            this.res = 0;
            for(var i = 0;i < this.TstCanvas.Children.Count;i++)
            {
                // The cast throws InvalidCastException if TstCanvas holds any child that is not a
                // CheckBox.
                CheckBox cb = (CheckBox)this.TstCanvas.Children[i];
                SELECTED_STRUCT s = new SELECTED_STRUCT(i,this.ols.IndexOf(this.nls[i]), cb.IsChecked);
                if(cb.IsChecked == true)
                {
                    this.res += 1;
                }
                this.selected.Add(s);
            }
            this.Close();
        }
    }
}
