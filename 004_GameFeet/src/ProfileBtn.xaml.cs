using System.Windows.Controls;

namespace GameFeet
{
    /// <summary>
    /// A profile-list button (add, delete, import, export) showing its caption.
    /// </summary>
    public partial class ProfileBtn : UserControl
    {
        public ProfileBtn()
        {
            InitializeComponent();
        }

        public string SetupString
        {
            set { caption.Text = value; }
        }
    }
}
