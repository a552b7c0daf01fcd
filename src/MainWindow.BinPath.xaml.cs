/*
 * Adds one private static string to the MainWindow partial class, so that every window instance
 * and any static member of the class shares the same value.
 */
using System.IO.Ports;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PdfSharp.Pdf;
using System.IO.Compression;
using System.Xml.Serialization;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;
using Windows.Storage.Streams;
// Handle Alias
using SDColor = System.Drawing.Color;
using SDRectangle = System.Drawing.Rectangle;
using System.ServiceModel;
using System.Windows.Controls.Primitives;
using System.Runtime.CompilerServices;
using System.Linq.Expressions;

namespace DordeVan;

/// <summary>
///     Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// Being static, this holds a single value for the whole process rather than one per window,
    /// and it starts as an empty string rather than null.
    /// </summary>
    private static string BinPath = "";
}
