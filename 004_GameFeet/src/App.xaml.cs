/*
 * Starts the WPF application; startup only runs the base Application behaviour, with no extra
 * setup.
 */
using System.Windows;
using GameFeet;

namespace GameFeet
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
        }
    }
}
