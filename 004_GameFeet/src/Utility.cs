using System.Windows.Forms;
using System.Windows.Interop;
using System.Drawing.Drawing2D;
using System.Windows;
using System.Windows.Controls;
using DataCenter;
using Microsoft.Win32;
using DevicePage;

namespace GameFeet
{
}
