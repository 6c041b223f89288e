using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GameFeet.CustomControl
{
    /// <summary>
    /// Renames a profile and picks its icon. It opens with the profile's name and icon; OK hands
    /// both to ProfileEditEvent and keeps them in ProfileName and IconPath, which otherwise keep
    /// the values it opened with.
    /// </summary>
    public partial class ProfileEditor : Window
    {
        public delegate void ProfileEditHandler(string name, ImageSource source);
        public event ProfileEditHandler ProfileEditEvent;

        public string IconPath = "";
        public string ProfileName = "";
        private string chosenIcon;

        public ProfileEditor(string name, string iconPath)
        {
            InitializeComponent();
            ProfileName = box_name.Text = name;
            IconPath = chosenIcon = iconPath;
            if (!string.IsNullOrEmpty(iconPath))
                img_icon.Source = new BitmapImage(new Uri(iconPath, UriKind.RelativeOrAbsolute));
        }

        private void Icon_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Images (*.png;*.jpg;*.bmp;*.ico)|*.png;*.jpg;*.bmp;*.ico";
            if (dlg.ShowDialog() == true)
            {
                chosenIcon = dlg.FileName;
                img_icon.Source = new BitmapImage(new Uri(chosenIcon));
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            ProfileName = box_name.Text;
            IconPath = chosenIcon;
            if (ProfileEditEvent != null)
            {
                ProfileEditEvent(ProfileName, img_icon.Source);
            }
            Close();
        }
    }
}
