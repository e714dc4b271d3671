/*
 * Builds a borderless, rounded, translucent setup window entirely in code and runs the install
 * from it. ApplySetupTheme must merge its styles into the application's resources before the
 * window is constructed, because the constructor looks up the toggle, button and text box styles
 * by key. The user edits the target folder and four toggles, then Install passes those values to
 * SetupProgram.PerformInstall. On success the form section is collapsed and the done section is
 * shown in the same window. On failure an error box appears and the form stays usable so the user
 * can retry.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace CubeshelfSetup
{
    /// <summary>
    /// Holds two alternative content sections; exactly one is visible at a time, so the window's
    /// height, sized to content, follows whichever is shown.
    /// </summary>
    public class SetupWindow : Window
    {
        // Reference full UI sections for switching state after setup installs
        private readonly StackPanel _formSection;
        private readonly StackPanel _doneSection;

        // Interactive components
        private readonly TextBox _dirBox;
        private readonly CheckBox _startMenuCheck;
        private readonly CheckBox _desktopCheck;
        private readonly CheckBox _startupCheck;
        private readonly CheckBox _launchCheck;
        /// <summary>
        /// Disabled while an install runs and re-enabled only on failure; after success it stays
        /// disabled inside the collapsed form.
        /// </summary>
        private readonly Button _installBtn;

        // Theme: styles for the toggle switches, buttons and text box, with animated transitions
        public static void ApplySetupTheme(Application app)
        {
            // The dictionary is parsed from XAML text at runtime, so the xmlns declarations must
            // be present. Resources are resolved by key, so the keys used here must match the
            // lookups in the constructor and in MakeToggle. AccentButtonStyle uses StaticResource
            // to base itself on ModernButtonStyle, which works only because ModernButtonStyle
            // appears earlier in the same dictionary. In the toggle template the Grid's
            // Transparent background makes the whole row hit-testable, so clicking the label
            // toggles too. The thumb's 20px shift comes from the track: 42 minus a 1px border on
            // each side leaves 40, and the 16px thumb starting at 2 slides to 22..38, leaving a
            // 2px gap on the right. In the button template, later triggers win, so pressed (0.72)
            // overrides hover (0.86) and disabled (0.45) overrides both. TextBox templates need
            // the ScrollViewer named PART_ContentHost to host the editable text.
            app.Resources.MergedDictionaries.Add((ResourceDictionary)System.Windows.Markup.XamlReader.Parse(@"
<ResourceDictionary xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""
                    xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">

    <Style x:Key=""ToggleSwitchStyle"" TargetType=""{x:Type CheckBox}"">
        <Setter Property=""Foreground"" Value=""#FFE5E7EB""/>
        <Setter Property=""FontSize"" Value=""13""/>
        <Setter Property=""Cursor"" Value=""Hand""/>
        <Setter Property=""Margin"" Value=""0,5,0,5""/>
        <Setter Property=""Template"">
            <Setter.Value>
                <ControlTemplate TargetType=""{x:Type CheckBox}"">
                    <Grid Background=""Transparent"">
                        <Grid.ColumnDefinitions>
                            <ColumnDefinition Width=""*""/>
                            <ColumnDefinition Width=""Auto""/>
                        </Grid.ColumnDefinitions>
                        <ContentPresenter Grid.Column=""0"" VerticalAlignment=""Center"" Margin=""0,0,16,0""/>
                        <Border x:Name=""Track""
                                Grid.Column=""1""
                                Width=""42"" Height=""22""
                                CornerRadius=""11""
                                Background=""#28FFFFFF""
                                BorderBrush=""#33FFFFFF""
                                BorderThickness=""1""
                                VerticalAlignment=""Center"">
                            <Border x:Name=""Thumb""
                                    Width=""16"" Height=""16""
                                    CornerRadius=""8""
                                    Background=""#FFD1D5DB""
                                    HorizontalAlignment=""Left""
                                    Margin=""2,0,0,0"">
                                <Border.RenderTransform>
                                    <TranslateTransform x:Name=""ThumbShift"" X=""0""/>
                                </Border.RenderTransform>
                            </Border>
                        </Border>
                    </Grid>
                    <ControlTemplate.Triggers>
                        <Trigger Property=""IsChecked"" Value=""True"">
                            <Setter TargetName=""Track"" Property=""Background"" Value=""#FF818CF8""/>
                            <Setter TargetName=""Track"" Property=""BorderBrush"" Value=""#55FFFFFF""/>
                            <Setter TargetName=""Thumb"" Property=""Background"" Value=""White""/>
                            <Trigger.EnterActions>
                                <BeginStoryboard>
                                    <Storyboard>
                                        <DoubleAnimation Storyboard.TargetName=""ThumbShift"" Storyboard.TargetProperty=""X"" To=""20"" Duration=""0:0:0.15""/>
                                    </Storyboard>
                                </BeginStoryboard>
                            </Trigger.EnterActions>
                            <Trigger.ExitActions>
                                <BeginStoryboard>
                                    <Storyboard>
                                        <DoubleAnimation Storyboard.TargetName=""ThumbShift"" Storyboard.TargetProperty=""X"" To=""0"" Duration=""0:0:0.15""/>
                                    </Storyboard>
                                </BeginStoryboard>
                            </Trigger.ExitActions>
                        </Trigger>
                    </ControlTemplate.Triggers>
                </ControlTemplate>
            </Setter.Value>
        </Setter>
    </Style>

    <Style x:Key=""ModernButtonStyle"" TargetType=""{x:Type Button}"">
        <Setter Property=""Background"" Value=""#1CFFFFFF""/>
        <Setter Property=""Foreground"" Value=""#FFF3F4F6""/>
        <Setter Property=""BorderBrush"" Value=""#30FFFFFF""/>
        <Setter Property=""BorderThickness"" Value=""1""/>
        <Setter Property=""Padding"" Value=""15,8,15,8""/>
        <Setter Property=""FontSize"" Value=""12.5""/>
        <Setter Property=""Cursor"" Value=""Hand""/>
        <Setter Property=""Template"">
            <Setter.Value>
                <ControlTemplate TargetType=""{x:Type Button}"">
                    <Border x:Name=""Bd""
                            Background=""{TemplateBinding Background}""
                            BorderBrush=""{TemplateBinding BorderBrush}""
                            BorderThickness=""{TemplateBinding BorderThickness}""
                            CornerRadius=""10""
                            Padding=""{TemplateBinding Padding}"">
                        <ContentPresenter HorizontalAlignment=""Center"" VerticalAlignment=""Center""/>
                    </Border>
                    <ControlTemplate.Triggers>
                        <Trigger Property=""IsMouseOver"" Value=""True"">
                            <Setter TargetName=""Bd"" Property=""Opacity"" Value=""0.86""/>
                        </Trigger>
                        <Trigger Property=""IsPressed"" Value=""True"">
                            <Setter TargetName=""Bd"" Property=""Opacity"" Value=""0.72""/>
                        </Trigger>
                        <Trigger Property=""IsEnabled"" Value=""False"">
                            <Setter TargetName=""Bd"" Property=""Opacity"" Value=""0.45""/>
                        </Trigger>
                    </ControlTemplate.Triggers>
                </ControlTemplate>
            </Setter.Value>
        </Setter>
    </Style>

    <Style x:Key=""AccentButtonStyle"" TargetType=""{x:Type Button}"" BasedOn=""{StaticResource ModernButtonStyle}"">
        <Setter Property=""Background"" Value=""#FF6366F1""/>
        <Setter Property=""BorderBrush"" Value=""#66FFFFFF""/>
        <Setter Property=""Foreground"" Value=""White""/>
        <Setter Property=""FontWeight"" Value=""SemiBold""/>
    </Style>

    <Style x:Key=""ModernTextBoxStyle"" TargetType=""{x:Type TextBox}"">
        <Setter Property=""Background"" Value=""#18FFFFFF""/>
        <Setter Property=""Foreground"" Value=""#FFF3F4F6""/>
        <Setter Property=""CaretBrush"" Value=""#FF818CF8""/>
        <Setter Property=""BorderBrush"" Value=""#2CFFFFFF""/>
        <Setter Property=""BorderThickness"" Value=""1""/>
        <Setter Property=""Padding"" Value=""10,7,10,7""/>
        <Setter Property=""FontSize"" Value=""12.5""/>
        <Setter Property=""Template"">
            <Setter.Value>
                <ControlTemplate TargetType=""{x:Type TextBox}"">
                    <Border x:Name=""Bd""
                            Background=""{TemplateBinding Background}""
                            BorderBrush=""{TemplateBinding BorderBrush}""
                            BorderThickness=""{TemplateBinding BorderThickness}""
                            CornerRadius=""10"">
                        <ScrollViewer x:Name=""PART_ContentHost"" Margin=""2""/>
                    </Border>
                    <ControlTemplate.Triggers>
                        <Trigger Property=""IsKeyboardFocused"" Value=""True"">
                            <Setter TargetName=""Bd"" Property=""BorderBrush"" Value=""#FF818CF8""/>
                            <Setter TargetName=""Bd"" Property=""Background"" Value=""#22FFFFFF""/>
                        </Trigger>
                    </ControlTemplate.Triggers>
                </ControlTemplate>
            </Setter.Value>
        </Setter>
    </Style>

</ResourceDictionary>"));
        }

        public SetupWindow()
        {
            Title = "Cubeshelf Setup (v1.0.0)";
            // The icon is null when the resource is missing or cannot be decoded, which leaves the
            // default window icon.
            Icon = LoadEmbeddedPng("LogoBg.png");
            Width = 600;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // WPF rejects AllowsTransparency unless WindowStyle is None, so this line must stay in
            // effect before transparency is enabled.
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ResizeMode = ResizeMode.NoResize;
            UseLayoutRounding = true;
            SnapsToDevicePixels = true;
            // Display formatting mode renders clean grayscale text on the transparent window
            // instead of subpixel ClearType, avoiding color fringing on light text.
            TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);
            // The font list falls back to Segoe UI where the first family is not installed.
            FontFamily = new FontFamily("Segoe UI Variable, Segoe UI");

            // The 28px margin keeps the drop shadow, with a blur of 22 and a depth of 6, inside
            // the transparent window so it is not clipped at the window edge. Colors here are
            // #AARRGGBB, alpha first.
            Border outer = new Border
            {
                Margin = new Thickness(28),
                CornerRadius = new CornerRadius(24),
                Background = ParseBrush("#F70D1018"),
                BorderBrush = ParseBrush("#38FFFFFF"),
                BorderThickness = new Thickness(1),
                Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = 22, ShadowDepth = 6, Opacity = 0.6 },
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = new ScaleTransform(1.0, 1.0)  // ready for scale-in entrance animation
            };

            // The single vertical stack that holds the header, the hero card and both alternative
            // sections, in order.
            StackPanel root = new StackPanel { Margin = new Thickness(26, 22, 26, 22) };

            // TITLE HEADER (Draggable)
            Grid headerGrid = new Grid { Margin = new Thickness(0, 0, 0, 14) };
            // With no title bar, this transparent strip is the only way to move the window. Its
            // 40px right margin stops it short of the 30px close button that shares the same grid
            // cell.
            Border dragHandle = new Border
            {
                Background = Brushes.Transparent,
                Margin = new Thickness(0, 0, 40, 0),
                Cursor = System.Windows.Input.Cursors.SizeAll  // signals drag capability
            };
            dragHandle.MouseLeftButtonDown += (s, e) =>
            {
                // DragMove throws unless the left button is actually down, so the state is checked
                // first; any remaining exception is swallowed so a failed drag cannot end the
                // setup.
                if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
                    try { DragMove(); } catch { }
            };

            StackPanel titleStack = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            // The small mark is optional: when the image cannot be loaded, the header shows only
            // the text.
            Image headerLogoNoBg = CreateEmbeddedMarkNoBg(13);
            if (headerLogoNoBg != null)
            {
                headerLogoNoBg.Opacity = 0.85;
                headerLogoNoBg.Margin = new Thickness(0, 0, 9, 0);
                titleStack.Children.Add(headerLogoNoBg);
            }
            titleStack.Children.Add(new TextBlock
            {
                Text = "CUBESHELF INSTALLER",
                FontSize = 11,
                FontWeight = FontWeights.SemiBold,
                Foreground = ParseBrush("#99E5E7EB"),
                VerticalAlignment = VerticalAlignment.Center
            });
            dragHandle.Child = titleStack;
            headerGrid.Children.Add(dragHandle);

            // The close button is right-aligned in the same grid cell as the drag strip and simply
            // closes the window without installing.
            Button closeX = new Button
            {
                Content = "✕",
                Width = 30,
                Height = 30,
                Padding = new Thickness(0),
                HorizontalAlignment = HorizontalAlignment.Right,
                Style = (Style)Application.Current.Resources["ModernButtonStyle"]
            };
            closeX.Click += (s, e) => Close();
            headerGrid.Children.Add(closeX);
            root.Children.Add(headerGrid);

            // Hero card: logo badge next to the product name, version and tagline.
            Border heroCard = new Border
            {
                CornerRadius = new CornerRadius(16),
                Background = ParseBrush("#12FFFFFF"),
                BorderBrush = ParseBrush("#24FFFFFF"),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(18, 16, 18, 16),
                Margin = new Thickness(0, 0, 0, 18)
            };
            Grid heroGrid = new Grid();
            heroGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            heroGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Unlike the header mark, the badge helper always returns a frame, even with no image,
            // so there is no null check here.
            FrameworkElement logoBadge = CreateEmbeddedBadgeBg(64, 15);
            logoBadge.Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = 14, ShadowDepth = 3, Opacity = 0.45 };
            logoBadge.Margin = new Thickness(0, 0, 16, 0);
            Grid.SetColumn(logoBadge, 0);
            heroGrid.Children.Add(logoBadge);

            StackPanel headline = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            StackPanel titleLine = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            titleLine.Children.Add(new TextBlock
            {
                Text = "Cubeshelf",
                FontSize = 22,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                VerticalAlignment = VerticalAlignment.Center
            });
            // A version pill placed inline after the product name; its text is kept separately
            // from the window title and the success message, so all three must be changed
            // together.
            titleLine.Children.Add(new Border
            {
                CornerRadius = new CornerRadius(9),
                Background = ParseBrush("#246366F1"),
                BorderBrush = ParseBrush("#55818CF8"),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(9, 2, 9, 2),
                Margin = new Thickness(10, 1, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock { Text = "v1.0.0", FontSize = 11, FontWeight = FontWeights.SemiBold, Foreground = ParseBrush("#FFA5B4FC") }
            });
            headline.Children.Add(titleLine);
            headline.Children.Add(new TextBlock
            {
                Text = "Smart spatial floating quickbar, nested flyout folders & instant launcher.",
                FontSize = 12.5,
                Foreground = ParseBrush("#FFD1D5DB"),
                Margin = new Thickness(0, 4, 0, 2),
                TextWrapping = TextWrapping.Wrap
            });
            // A credit line in a smaller, dimmer style under the tagline, wrapped to the column
            // width.
            headline.Children.Add(new TextBlock
            {
                Text = "Idea and coordination by Dralaria, coded alongside Gemini & Claude.",
                FontSize = 11,
                Foreground = ParseBrush("#88E5E7EB"),
                TextWrapping = TextWrapping.Wrap
            });
            Grid.SetColumn(headline, 1);
            heroGrid.Children.Add(headline);
            heroCard.Child = heroGrid;
            root.Children.Add(heroCard);

            // PRIMARY FORM OPTIONS CONTAINER ---------------------------------------------------
            _formSection = new StackPanel();
            _formSection.Children.Add(new TextBlock
            {
                Text = "Install Location",
                FontSize = 12,
                FontWeight = FontWeights.SemiBold,
                Foreground = ParseBrush("#FFA5B4FC"),
                Margin = new Thickness(0, 0, 0, 5)
            });

            Grid pathGrid = new Grid { Margin = new Thickness(0, 0, 0, 14) };
            pathGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            pathGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // The default target is a Programs\Cubeshelf folder under the per-user local
            // application data folder; the user can edit it or replace it with Browse.
            string defaultInstallPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs\\Cubeshelf");
            _dirBox = new TextBox
            {
                Text = defaultInstallPath,
                Style = (Style)Application.Current.Resources["ModernTextBoxStyle"],
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(_dirBox, 0);
            pathGrid.Children.Add(_dirBox);

            Button browseBtn = new Button
            {
                Content = "Browse...",
                Margin = new Thickness(8, 0, 0, 0),
                Style = (Style)Application.Current.Resources["ModernButtonStyle"]
            };
            browseBtn.Click += (s, e) =>
            {
                // The dialog opens at the current text. Cancel leaves the text unchanged, and the
                // using block releases the dialog after each use.
                using (var folderDialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = _dirBox.Text })
                {
                    if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        _dirBox.Text = folderDialog.SelectedPath;
                }
            };
            Grid.SetColumn(browseBtn, 1);
            pathGrid.Children.Add(browseBtn);
            _formSection.Children.Add(pathGrid);

            Border optionsCard = new Border
            {
                CornerRadius = new CornerRadius(14),
                Background = ParseBrush("#0EFFFFFF"),
                BorderBrush = ParseBrush("#20FFFFFF"),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(16, 10, 16, 10)
            };

            StackPanel optionsStack = new StackPanel();
            // Initial states: Start Menu, Desktop and launch-after-install are on, and
            // start-with-Windows is off.
            _startMenuCheck = MakeToggle("Create Start Menu shortcut", true);
            _desktopCheck = MakeToggle("Create Desktop shortcut", true);
            _startupCheck = MakeToggle("Open Cubeshelf automatically on Windows Startup", false);
            _launchCheck = MakeToggle("Launch Cubeshelf right after installation", true);

            optionsStack.Children.Add(_startMenuCheck);
            optionsStack.Children.Add(_desktopCheck);
            optionsStack.Children.Add(_startupCheck);
            optionsStack.Children.Add(_launchCheck);
            optionsCard.Child = optionsStack;
            _formSection.Children.Add(optionsCard);

            // ACTION BAR (link pills | Cancel & Install Cubeshelf)
            Grid actions = new Grid { Margin = new Thickness(0, 18, 0, 0) };
            actions.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            actions.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            WrapPanel socialLinks = new WrapPanel { VerticalAlignment = VerticalAlignment.Center };
            // Each pill takes a label, a target URL and a background and a foreground colour; the
            // first pill uses a light background with dark text, while the others use a tinted
            // translucent background with light text.
            socialLinks.Children.Add(MakeLinkPill("dralaria.example", "https://dralaria.example/", "#FFF8A2D2", "#FF1A1022"));
            socialLinks.Children.Add(MakeLinkPill("Discord", "https://discord.com/invite/EXAMPLE", "#245865F2", "#FFC7D2FE"));
            socialLinks.Children.Add(MakeLinkPill("Ko-fi", "https://ko-fi.com/dralaria", "#24FF5E5B", "#FFFECACA"));
            Grid.SetColumn(socialLinks, 0);
            actions.Children.Add(socialLinks);

            StackPanel actionButtons = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            Button cancelBtn = new Button
            {
                Content = "Cancel",
                Style = (Style)Application.Current.Resources["ModernButtonStyle"]
            };
            // Cancel, the close button and Finish all just close the window; nothing here cleans
            // up a partial install.
            cancelBtn.Click += (s, e) => Close();
            actionButtons.Children.Add(cancelBtn);

            _installBtn = new Button
            {
                Content = "Install Cubeshelf",
                Margin = new Thickness(8, 0, 0, 0),
                Padding = new Thickness(20, 8, 20, 8),
                Style = (Style)Application.Current.Resources["AccentButtonStyle"]
            };
            // The handler is attached after the button is built, and it reads the toggles and
            // folder box when clicked, not when the window is constructed.
            _installBtn.Click += OnInstallClick;
            actionButtons.Children.Add(_installBtn);

            Grid.SetColumn(actionButtons, 1);
            actions.Children.Add(actionButtons);
            _formSection.Children.Add(actions);

            root.Children.Add(_formSection);

            // POST-INSTALLATION SUCCESS VIEW ---------------------------------------------------
            _doneSection = new StackPanel { Visibility = Visibility.Collapsed };
            Border successBanner = new Border
            {
                CornerRadius = new CornerRadius(14),
                Background = ParseBrush("#1434D399"),
                BorderBrush = ParseBrush("#4834D399"),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(18, 16, 18, 16),
                Margin = new Thickness(0, 0, 0, 16)
            };
            StackPanel successStack = new StackPanel();
            successStack.Children.Add(new TextBlock
            {
                Text = "✦ Cubeshelf v1.0.0 is Installed!",
                FontSize = 16,
                FontWeight = FontWeights.Bold,
                Foreground = ParseBrush("#FFECFDF5"),
                Margin = new Thickness(0, 0, 0, 6)
            });
            // Usage tips are shown only after a successful install; the shortcut text is fixed
            // here and is not read from elsewhere.
            successStack.Children.Add(new TextBlock
            {
                Text = "Drag apps from Start Menu, files, folders, or browser tabs straight onto your bar, or press Ctrl + Shift + Space anytime to open Smart Search.",
                FontSize = 12.5,
                Foreground = ParseBrush("#FFD1FAE5"),
                TextWrapping = TextWrapping.Wrap
            });
            successBanner.Child = successStack;
            _doneSection.Children.Add(successBanner);

            Button doneBtn = new Button
            {
                Content = "Finish",
                HorizontalAlignment = HorizontalAlignment.Right,
                Padding = new Thickness(24, 8, 24, 8),
                Style = (Style)Application.Current.Resources["AccentButtonStyle"]
            };
            doneBtn.Click += (s, e) => Close();
            _doneSection.Children.Add(doneBtn);
            root.Children.Add(_doneSection);

            outer.Child = root;
            Content = outer;

            // Entrance animation: outer card fades in (210ms) and scales up from 95% to 100% (230ms), ease-out.
            Loaded += (s, e) =>
            {
                // Hooked to Loaded so the animation starts once the window is first laid out,
                // rather than during construction.
                CubicEase ease = new CubicEase { EasingMode = EasingMode.EaseOut };
                // The cast relies on the ScaleTransform assigned to the outer border in its
                // initializer; replacing that transform would break this cast.
                ScaleTransform scale = (ScaleTransform)outer.RenderTransform;
                // FillBehavior.Stop returns each property to its base value when the animation
                // ends; since opacity and scale are already at 1, the result matches the end frame
                // and no animation keeps holding the value.
                outer.BeginAnimation(UIElement.OpacityProperty,
                    new DoubleAnimation(0.0, 1.0, TimeSpan.FromMilliseconds(210)) { EasingFunction = ease, FillBehavior = FillBehavior.Stop });
                scale.BeginAnimation(ScaleTransform.ScaleXProperty,
                    new DoubleAnimation(0.95, 1.0, TimeSpan.FromMilliseconds(230)) { EasingFunction = ease, FillBehavior = FillBehavior.Stop });
                scale.BeginAnimation(ScaleTransform.ScaleYProperty,
                    new DoubleAnimation(0.95, 1.0, TimeSpan.FromMilliseconds(230)) { EasingFunction = ease, FillBehavior = FillBehavior.Stop });
            };
        }

        // ACTIONS -----------------------------------------------------------------------------
        private void OnInstallClick(object sender, RoutedEventArgs e)
        {
            // Leading and trailing whitespace is dropped; a blank path returns silently, with no
            // message and no change to the button.
            string path = _dirBox.Text.Trim();
            if (string.IsNullOrEmpty(path)) return;

            // The button is disabled first so a second click cannot start another install while
            // one is running.
            _installBtn.IsEnabled = false;
            _installBtn.Content = "Installing...";

            try
            {
                // The call is synchronous on the UI thread. Nullable IsChecked values are compared
                // with true, so an indeterminate toggle counts as off. Any exception from the
                // install lands in the catch below.
                SetupProgram.PerformInstall(
                    path,
                    _startMenuCheck.IsChecked == true,
                    _desktopCheck.IsChecked == true,
                    _startupCheck.IsChecked == true,
                    _launchCheck.IsChecked == true
                );

                // Reached only when the install returned normally; collapsing the form and showing
                // the done section resizes the window to the new content.
                _formSection.Visibility = Visibility.Collapsed;
                _doneSection.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                // Only the exception message is shown. The button's text and enabled state are
                // then restored so the user can change options and retry.
                MessageBox.Show("Installation failed: " + ex.Message, "Cubeshelf Setup", MessageBoxButton.OK, MessageBoxImage.Error);
                _installBtn.IsEnabled = true;
                _installBtn.Content = "Install Cubeshelf";
            }
        }

        // EMBEDDED PNG LOADER ---------------------------------------------------------------
        // Loads an embedded manifest resource PNG (by logical name e.g., "LogoBg.png") from the
        // setup assembly and decodes its first frame into a WPF bitmap.
        private static BitmapSource LoadEmbeddedPng(string name)
        {
            // Every failure, whether a missing resource, a bad image or an unreadable stream, ends
            // in null, so callers must treat null as "no image".
            try
            {
                System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
                // The name must exactly match the manifest resource name in the assembly running
                // this code; no other assemblies are searched.
                using (Stream stream = asm.GetManifestResourceStream(name))
                {
                    if (stream == null) return null;
                    // OnLoad decodes all pixels immediately, so the frame stays valid after the
                    // using block disposes the stream.
                    BitmapDecoder dec = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                    if (dec.Frames.Count > 0)
                    {
                        BitmapFrame frame = dec.Frames[0];
                        // A frozen bitmap is immutable, so it can be shared between elements and
                        // across threads.
                        if (frame.CanFreeze) frame.Freeze();
                        return frame;
                    }
                }
            }
            catch { }
            return null;
        }

        // EMBEDDED SQUARE BADGE HELPER ------------------------------------------------------
        // Renders the logo background image inside a rounded square frame.
        private static FrameworkElement CreateEmbeddedBadgeBg(double squareSize, double radius)
        {
            // The same image is loaded again here, not reused from the window icon, so each badge
            // gets its own decoded frame.
            BitmapSource bg = LoadEmbeddedPng("LogoBg.png");

            Border host = new Border
            {
                Width = squareSize,
                Height = squareSize,
                CornerRadius = new CornerRadius(radius),
                BorderBrush = ParseBrush("#38FFFFFF"),
                BorderThickness = new Thickness(1),
                Background = ParseBrush("#FF0E1017"), // dark base fallback
                SnapsToDevicePixels = true,
                UseLayoutRounding = true
            };

            if (bg != null)
            {
                // The image area is shrunk by the 1px border on each side, and the corner radius
                // by one. For example, a 64px badge with radius 15 gives a 62px image clipped at
                // radius 14. Max keeps the radius from going negative when a radius below 1 is
                // passed.
                double inset = squareSize - 2.0;
                double innerRadius = System.Math.Max(0, radius - 1);
                Grid inner = new Grid
                {
                    Width = inset,
                    Height = inset,
                    // Rounded clip keeps the image inside the badge corners
                    Clip = new RectangleGeometry(new Rect(0, 0, inset, inset), innerRadius, innerRadius)
                };

                Image img = new Image
                {
                    Source = bg,
                    Width = inset,
                    Height = inset,
                    Stretch = System.Windows.Media.Stretch.Uniform,
                    SnapsToDevicePixels = true
                };
                // High-quality scaling smooths the source image when it is scaled into the badge
                // area.
                RenderOptions.SetBitmapScalingMode(img, BitmapScalingMode.HighQuality);

                inner.Children.Add(img);
                host.Child = inner;
            }

            return host;
        }

        // EMBEDDED NO-BACKGROUND HELPER (Logo) --------------------------------------------
        // Loads logo mark (LogoNoBg.png) without background frame.
        private static Image CreateEmbeddedMarkNoBg(double height)
        {
            // Returns null when the mark cannot be loaded, and callers must check for that; only
            // the height is fixed, so the width follows the image's aspect ratio.
            BitmapSource logo = LoadEmbeddedPng("LogoNoBg.png");
            if (logo == null) return null;

            Image img = new Image
            {
                Source = logo,
                Height = height,
                Stretch = System.Windows.Media.Stretch.Uniform,
                SnapsToDevicePixels = true,
                UseLayoutRounding = true,
                VerticalAlignment = VerticalAlignment.Center
            };
            RenderOptions.SetBitmapScalingMode(img, BitmapScalingMode.HighQuality);
            return img;
        }

        // REUSABLE UI HELPERS ----------------------------------------------------------------
        private static CheckBox MakeToggle(string text, bool isChecked)
        {
            // The toggle look comes entirely from the ToggleSwitchStyle merged by ApplySetupTheme;
            // the control itself is a plain two-state CheckBox.
            return new CheckBox
            {
                Content = text,
                IsChecked = isChecked,
                Style = (Style)Application.Current.Resources["ToggleSwitchStyle"]
            };
        }

        private static Border MakeLinkPill(string label, string url, string bgHex, string fgHex)
        {
            // The pill is a Border rather than a Button, so hover, cursor and click behaviour are
            // all wired by hand below.
            Border pill = new Border
            {
                CornerRadius = new CornerRadius(8),
                Background = ParseBrush(bgHex),
                BorderBrush = ParseBrush("#30FFFFFF"),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(9, 4, 9, 4),
                Margin = new Thickness(0, 2, 6, 2),
                Cursor = System.Windows.Input.Cursors.Hand,
                Child = new TextBlock
                {
                    Text = label,
                    FontSize = 11,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = ParseBrush(fgHex)
                }
            };

            // Hover feedback is an opacity change, restored when the mouse leaves.
            pill.MouseEnter += (s, e) => { pill.Opacity = 0.85; };
            pill.MouseLeave += (s, e) => { pill.Opacity = 1.0; };
            // The link opens on button release, not on press.
            pill.MouseLeftButtonUp += (s, e) =>
            {
                try
                {
                    // UseShellExecute hands the URL to the shell, which opens it with the user's
                    // default handler. Start may return null when no new process is created, hence
                    // the null check before Dispose.
                    Process launch = Process.Start(new ProcessStartInfo
                    {
                        FileName = url,
                        UseShellExecute = true
                    });
                    if (launch != null) launch.Dispose();
                }
                catch { }
            };
            return pill;
        }

        private static SolidColorBrush ParseBrush(string hex)
        {
            // ColorConverter accepts #AARRGGBB or #RRGGBB strings as well as named colors; a
            // string it cannot parse throws, so every hex literal in this window must be well
            // formed.
            var converted = (Color)ColorConverter.ConvertFromString(hex);
            var brush = new SolidColorBrush(converted);
            // Frozen brushes are immutable and can be shared freely, which suits these fixed theme
            // colours.
            brush.Freeze();
            return brush;
        }
    }
}
