using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DordeVan {
    /// <summary>
    /// The tab button of a running test: a progress ring (Value 0-100) beside its label.
    /// </summary>
    public partial class CircleProgressBar : UserControl {
        private double value;

        public CircleProgressBar() {
            InitializeComponent();
        }

        public double Value {
            get { return value; }
            set {
                this.value = Math.Clamp(value, 0, 100);
                // The arc starts at the top and runs clockwise on a circle of radius 16 centred at (18,18).
                double a = this.value / 100 * 2 * Math.PI;
                Point end = new(18 + 16 * Math.Sin(a), 18 - 16 * Math.Cos(a));
                Ring.Data = this.value >= 100 ? new EllipseGeometry(new Point(18, 18), 16, 16)
                    : new PathGeometry(new[] { new PathFigure(new Point(18, 2),
                        new[] { new ArcSegment(end, new Size(16, 16), 0, this.value > 50, SweepDirection.Clockwise, true) }, false) });
            }
        }

        public string LabelText {
            get { return Lbl.Text; }
            set { Lbl.Text = value; }
        }

        public Brush BtnBgndBrush {
            get { return Bd.Background; }
            set { Bd.Background = value; }
        }
    }
}
