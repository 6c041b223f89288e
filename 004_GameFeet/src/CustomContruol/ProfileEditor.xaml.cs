using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GameFeet.CustomContruol
{
    /// <summary>
    /// Renames a profile and picks its icon. OK hands both to ProfileEditEvent and keeps them in
    /// ProfileName and IconPath.
    /// </summary>
    public partial class ProfileEditor : Window
    {
        public delegate void ProfileEditHandler(string name, ImageSource source);
        public event ProfileEditHandler ProfileEditEvent;

        public string IconPath = "";
        public string ProfileName = "";

        public ProfileEditor()
        {
            InitializeComponent();
        }

        private void Icon_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Images (*.png;*.jpg;*.bmp;*.ico)|*.png;*.jpg;*.bmp;*.ico";
            if (dlg.ShowDialog() == true)
            {
                IconPath = dlg.FileName;
                img_icon.Source = new BitmapImage(new Uri(IconPath));
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            ProfileName = box_name.Text;
            if (ProfileEditEvent != null)
            {
                ProfileEditEvent(ProfileName, img_icon.Source);
            }
            Close();
        }
    }
}
