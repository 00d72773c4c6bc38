/*
 * Builds the tile's content once, at construction. When the registry check reports the suite
 * installed, it shows a grid of icon-and-name entries taken from
 * MSOfficeRegistryInfo.ScanInfoList; otherwise it shows a buy panel. Every clickable control
 * carries a Name that RetrieveLaunchPath maps back to a target: an AppID for a program, or the
 * Buynow marker for the store URL. A click resolves that target and hands it to LaunchApp, which
 * starts it through the shell and reports failures in a message box. The click then asks the
 * owning tile to close the main window. The hover handlers only change the cursor or underline the
 * text.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Input;
using System.Text.RegularExpressions;
using Evritra.SimpleTap.AddOns;
using Evritra.TVT.Core.Logging;
using Image = System.Windows.Controls.Image;

namespace Evritra.SimpleTapAddOns.MSOfficeNS {
    internal class MSOfficeTile_UI : System.Windows.Controls.UserControl {
        
        /// <summary>
        /// Keys looked up in the tile's ExternalStringLabels to replace the two default buy-panel
        /// texts.
        /// </summary>
        private const string buynow1Label = "buynow1_label";

        private const string buynow2Label = "buynow2_label";

        /// <summary>
        /// Shared Name of all three buy-panel controls, so any of them resolves to the store URL in
        /// RetrieveLaunchPath. That check runs before the AppID search, so a program whose AppID
        /// equals it would open the store instead.
        /// </summary>
        private const string buynow = "Buynow";

        private MSOffice m_tile;

        /// <summary>
        /// Caption of every message box shown by LaunchApp; msOfficeTile is the source name passed
        /// to CLog when a launch error is logged.
        /// </summary>
        private string msOffice = "MSOffice";

        private string msOfficeTile = "MsOffice Tile";

        /// <summary>
        /// Culture lookup key for the launch error text; browserUrl is the key for the store page
        /// address.
        /// </summary>
        private static string browser = "Browser";

        private static string browserUrl = "BrowserUrl";

        /// <summary>
        /// The panel is chosen only here, so the tile never switches between the launch and buy
        /// views afterwards.
        /// </summary>
        public MSOfficeTile_UI(MSOffice officeTile) {
            this.m_tile = officeTile;
            bool isAppInstalled = MSOfficeRegistryInfo.IsAppInstalled(officeTile.ExternalStringLabels);
            if (isAppInstalled) {
                this.ShowLaunchIcons();
            }
            else {
                this.ShowBuyIcons();
            }
        }
        
        private void ShowLaunchIcons() {
            this.DisplayLaunchIconPanelAndPopulate();
        }
        
        private void ShowBuyIcons() {
            this.DisplayBuyNowPanelAndPopulate();
        }
        
        private void DisplayLaunchIconPanelAndPopulate() {
            System.Windows.Controls.Grid sToolsGrid = new System.Windows.Controls.Grid();
            sToolsGrid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            sToolsGrid.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            sToolsGrid.ShowGridLines = false;
            int rowNumber = 0;
            int columnNumber = 0;
            // Entries fill a column top to bottom, four per column. For 6 programs, items 0 to 3
            // go to column 0 rows 0 to 3, and items 4 and 5 go to column 1 rows 0 and 1. A column
            // definition is added at the first item of each column, and a 75-unit row only while
            // column 0 is being filled, so the grid ends with 2 columns and 4 rows.
            foreach (RegistryScanInfo info in MSOfficeRegistryInfo.ScanInfoList) {
                BitmapImage logo = new BitmapImage();
                logo.BeginInit();
                // The stream has to be set between BeginInit and EndInit; it holds the icon
                // associated with the file at IconPath, encoded as PNG.
                logo.StreamSource = this.GetIconStream(info.IconPath, MSOfficeRegistryInfo.InstallType);
                logo.EndInit();
                Image logoImage = new Image();
                logoImage.Stretch = System.Windows.Media.Stretch.None;
                logoImage.Source = logo;
                logoImage.MouseDown += this.OnImageMouseDown;
                logoImage.MouseEnter += this.OnImageMouseEnter;
                logoImage.MouseLeave += this.OnImageMouseLeave;
                // The image and the text both get the AppID as their Name, so a click on either
                // finds the same LaunchPath.
                logoImage.Name = info.AppID;
                logoImage.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                StackPanel tileStackPanel = new StackPanel();
                tileStackPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                tileStackPanel.Margin = new Thickness(10);
                tileStackPanel.Children.Add(logoImage);
                Label textLabel = new Label();
                TextBlock textBlock = new TextBlock();
                textBlock.Text = info.DisplayName;
                textBlock.Name = info.AppID;
                textBlock.FontWeight = System.Windows.FontWeights.Bold;
                textBlock.Foreground = System.Windows.Media.Brushes.White;
                textBlock.MouseEnter += this.OnTextMouseEnter;
                textBlock.MouseLeave += this.OnTextMouseLeave;
                textBlock.MouseDown += this.OnTextMouseDown;
                textLabel.Content = textBlock;
                textLabel.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                tileStackPanel.Children.Add(textLabel);
                if (rowNumber == 0) {
                    ColumnDefinition columnDefinition = new ColumnDefinition();
                    sToolsGrid.ColumnDefinitions.Add(columnDefinition);
                }
                if (columnNumber == 0) {
                    RowDefinition rowDefinition = new RowDefinition();
                    rowDefinition.Height = new GridLength(75);
                    sToolsGrid.RowDefinitions.Add(rowDefinition);
                }
                Grid.SetRow(tileStackPanel, rowNumber);
                Grid.SetColumn(tileStackPanel, columnNumber);
                sToolsGrid.Children.Add(tileStackPanel);
                // Once rowNumber reaches 4, the next entry starts a new column at row 0.
                rowNumber++;
                if (rowNumber > 3) {
                    columnNumber++;
                    rowNumber = 0;
                }
            }
            this.Content = sToolsGrid;
        }
        
        private void DisplayBuyNowPanelAndPopulate() {
            string label0 = "Buy Microsoft Office";
            string label1 = "Fast, Easy Download, Official Site";
            StackPanel buyNowPanel = new StackPanel();
            buyNowPanel.Orientation = System.Windows.Controls.Orientation.Vertical;
            // The hard-coded strings stay as the defaults when the labels dictionary has no
            // override for a key.
            if (this.m_tile.ExternalStringLabels.ContainsKey(MSOfficeTile_UI.buynow1Label)) {
                label0 = this.m_tile.ExternalStringLabels[MSOfficeTile_UI.buynow1Label];
            }
            if (this.m_tile.ExternalStringLabels.ContainsKey(MSOfficeTile_UI.buynow2Label)) {
                label1 = this.m_tile.ExternalStringLabels[MSOfficeTile_UI.buynow2Label];
            }
            TextBlock buyNowLabel0_TextBlock = new TextBlock();
            buyNowLabel0_TextBlock.Text = label0;
            buyNowLabel0_TextBlock.FontWeight = System.Windows.FontWeights.Bold;
            buyNowLabel0_TextBlock.Foreground = System.Windows.Media.Brushes.White;
            buyNowLabel0_TextBlock.Name = MSOfficeTile_UI.buynow;
            buyNowLabel0_TextBlock.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            buyNowLabel0_TextBlock.MouseEnter += this.OnTextMouseEnter;
            buyNowLabel0_TextBlock.MouseLeave += this.OnTextMouseLeave;
            buyNowLabel0_TextBlock.MouseDown += this.OnTextMouseDown;
            TextBlock buyNowLabel1_TextBlock = new TextBlock();
            buyNowLabel1_TextBlock.Text = label1;
            buyNowLabel1_TextBlock.Foreground = System.Windows.Media.Brushes.White;
            buyNowLabel1_TextBlock.Name = MSOfficeTile_UI.buynow;
            buyNowLabel1_TextBlock.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            buyNowLabel1_TextBlock.MouseEnter += this.OnTextMouseEnter;
            buyNowLabel1_TextBlock.MouseLeave += this.OnTextMouseLeave;
            buyNowLabel1_TextBlock.MouseDown += this.OnTextMouseDown;
            BitmapImage buyNowLogo = new BitmapImage();
            buyNowLogo.BeginInit();
            // The pack URI loads buynow.png from the resources of the msoffice assembly.
            buyNowLogo.UriSource = new System.Uri("pack://application:,,,/msoffice;component/buynow.png");
            buyNowLogo.EndInit();
            Image buyNowLogoImage = new Image();
            buyNowLogoImage.Stretch = System.Windows.Media.Stretch.None;
            buyNowLogoImage.Source = buyNowLogo;
            // The launch icons react to any mouse button, but the buy image reacts only to the
            // left button.
            buyNowLogoImage.MouseLeftButtonDown += this.OnImageMouseDown;
            buyNowLogoImage.MouseEnter += this.OnImageMouseEnter;
            buyNowLogoImage.MouseLeave += this.OnImageMouseLeave;
            buyNowLogoImage.Name = MSOfficeTile_UI.buynow;
            buyNowLogoImage.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            buyNowPanel.Children.Add(buyNowLabel0_TextBlock);
            buyNowPanel.Children.Add(buyNowLabel1_TextBlock);
            buyNowPanel.Children.Add(buyNowLogoImage);
            this.Content = buyNowPanel;
        }
        
        /// <summary>
        /// Returns a PNG copy of the icon associated with iconPath, rewound to position 0 so that
        /// BitmapImage reads it from the start. For any install type other than STANDARD or
        /// CLICK_TO_RUN it returns null. The Bitmap and the Icon are disposed once their pixels are
        /// in the stream, which the caller then owns.
        /// </summary>
        private MemoryStream GetIconStream(string iconPath, InstallTypes installType) {
            MemoryStream iconStream = null;
            switch (installType) {
                case InstallTypes.STANDARD:
                case InstallTypes.CLICK_TO_RUN:
                    // A click-to-run program without an Icon value has an empty iconPath, which
                    // ExtractAssociatedIcon refuses; it gets the generic application icon.
                    System.Drawing.Icon ico = iconPath.Length > 0 ? System.Drawing.Icon.ExtractAssociatedIcon(iconPath) : (System.Drawing.Icon)System.Drawing.SystemIcons.Application.Clone();
                    if (ico != null) {
                        Bitmap bitMap = ico.ToBitmap();
                        if (bitMap != null) {
                            iconStream = new MemoryStream();
                            bitMap.Save(iconStream, System.Drawing.Imaging.ImageFormat.Png);
                            iconStream.Seek(0, System.IO.SeekOrigin.Begin);
                            bitMap.Dispose();
                        }
                        ico.Dispose();
                    }
                    break;
            }
            return iconStream;
        }
        
        /// <summary>
        /// For click-to-run installs, the path holds the program and its argument as quoted parts.
        /// For example, "a.exe" "b" gives FileName a.exe and Arguments "b" with its quotes put
        /// back; with one quoted part it starts without arguments, and with none it starts the
        /// path as it is. Other install types start the path as it is, with no arguments. Shell
        /// execution lets a URL or document path start as well as an executable.
        /// </summary>
        private void LaunchApp(string path) {
            string processPath = string.Empty;
            string arguments = string.Empty;
            System.Diagnostics.Process processLaunch = new System.Diagnostics.Process();
            switch (MSOfficeRegistryInfo.InstallType) {
                case InstallTypes.CLICK_TO_RUN:
                    string pattern = "\".*?\"";
                    Regex regPaths = new Regex(pattern);
                    processPath = regPaths.Matches(path).OfType<Match>().Select(m => m.Value.Trim('"')).DefaultIfEmpty(path).ToArray()[0];
                    arguments = regPaths.Matches(path).OfType<Match>().Select(m => m.Value.Trim('"')).Skip(1).FirstOrDefault();
                    processLaunch.StartInfo.FileName = processPath; 
                    processLaunch.StartInfo.Arguments = arguments == null ? string.Empty : "\"" + arguments + "\"";
                    processLaunch.StartInfo.UseShellExecute = true;
                    break;
                default:
                    processLaunch.StartInfo.FileName = path; 
                    processLaunch.StartInfo.Arguments = arguments;
                    processLaunch.StartInfo.UseShellExecute = true;
                    break;
            }
            try {
                processLaunch.Start();
            }
            catch (Win32Exception e) {
                // Only this error code gets the localized text from the Browser lookup, which is
                // then logged and shown; any other Win32Exception ends here without a message.
                if (e.ErrorCode == -2147467259) {
                    string uerror = this.m_tile.RetrieveCultureInfo(MSOfficeTile_UI.browser);
                    CLog.writeException(uerror, msOfficeTile, e);
                    MessageBox.Show(uerror, msOffice, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception e) {
                // Any other failure shows its own exception message in the same box.
                MessageBox.Show(e.Message, msOffice, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            finally {
                // The Process object is released however the start went; closing it does not
                // stop the started program.
                processLaunch.Close();
                processLaunch.Dispose();
            }
        }
        
        /// <summary>
        /// Maps a control Name back to its target. Buynow gives the store URL from the culture
        /// lookup, an AppID gives the first matching LaunchPath, and an unknown name gives an empty
        /// string.
        /// </summary>
        private string RetrieveLaunchPath(string name) {
            string path = string.Empty;
            if (name.Equals(MSOfficeTile_UI.buynow)) {
                return this.m_tile.RetrieveCultureInfo(MSOfficeTile_UI.browserUrl);
            }
            foreach (RegistryScanInfo info in MSOfficeRegistryInfo.ScanInfoList) {
                if (name.Equals(info.AppID)) {
                    path = info.LaunchPath;
                    break;
                }
            }
            return path;
        }
        
        /// <summary>
        /// LaunchApp shows its own start errors, so the close request is sent once it returns,
        /// whatever the outcome of the start.
        /// </summary>
        private void OnImageMouseDown(object sender, System.Windows.RoutedEventArgs e) {
            ClosingUIEventArgs uiArgs = new ClosingUIEventArgs();
            Image image = (Image)sender;
            string path = this.RetrieveLaunchPath(image.Name);
            this.LaunchApp(path);
            uiArgs.CloseMainWindow = true;
            this.m_tile.OnClosingUI(uiArgs);
        }
        
        /// <summary>
        /// OverrideCursor applies to the whole application, so the leave handler must reset it to
        /// null to bring back the normal cursors.
        /// </summary>
        private void OnImageMouseEnter(object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }
        
        private void OnImageMouseLeave(object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Input.Mouse.OverrideCursor = null;
        }
        
        private void OnTextMouseEnter(object sender, System.Windows.RoutedEventArgs e) {
            TextBlock text = (TextBlock)sender;
            // A default TextDecoration is an underline, used here as the hover marker; the leave
            // handler clears the collection again.
            System.Windows.TextDecoration underline = new System.Windows.TextDecoration();
            System.Windows.TextDecorationCollection col = new System.Windows.TextDecorationCollection();
            col.Add(underline);
            text.TextDecorations = col;
        }
        
        private void OnTextMouseLeave(object sender, System.Windows.RoutedEventArgs e) {
            TextBlock text = (TextBlock)sender;
            text.TextDecorations.Clear();
        }
        
        /// <summary>
        /// Follows the same path as an image click, reached from a program name or a buy-panel
        /// text.
        /// </summary>
        private void OnTextMouseDown(object sender, System.Windows.RoutedEventArgs e) {
            ClosingUIEventArgs uiArgs = new ClosingUIEventArgs();
            TextBlock text = (TextBlock)sender;
            string path = this.RetrieveLaunchPath(text.Name);
            this.LaunchApp(path);
            uiArgs.CloseMainWindow = true;
            this.m_tile.OnClosingUI(uiArgs);
        }
    }
}
