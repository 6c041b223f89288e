using System;
using System.Windows;
using System.Windows.Threading;

namespace GameFeet.CustomControl
{
    /// <summary>
    /// A "saved" notice that closes itself after a second.
    /// </summary>
    public partial class SaveNotice : Window
    {
        public SaveNotice()
        {
            InitializeComponent();
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            timer.Tick += delegate { timer.Stop(); Close(); };
            timer.Start();
        }
    }
}
