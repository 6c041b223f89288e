using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GameFeet.CustomControl
{
    /// <summary>
    /// A profile in the list: its icon and name, framed while it is the selected one.
    /// </summary>
    public partial class ProfileItem : UserControl
    {
        bool _isSelect;

        public ProfileItem(bool isSelected)
        {
            InitializeComponent();
            IsSelect = isSelected;
        }

        public bool IsSelect
        {
            get { return _isSelect; }
            set
            {
                _isSelect = value;
                frame.BorderBrush = value ? Brushes.OrangeRed : Brushes.Transparent;
            }
        }

        public string ItemName
        {
            get { return myName.Text; }
            set { myName.Text = value; }
        }

        /// <summary>
        /// The icon's file; "" keeps the default, no icon.
        /// </summary>
        public string ImageFileName
        {
            set { myImage.Source = string.IsNullOrEmpty(value) ? null : new BitmapImage(new Uri(value, UriKind.RelativeOrAbsolute)); }
        }
    }
}
