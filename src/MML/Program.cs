/*
 * Builds a WPF window in code with a text box for MML, a character count and a Play button, then
 * runs the application loop. Clicking Play creates a fresh Player, parses the text into it and
 * awaits playback while the button reads Stop. Clicking Stop or closing the window cancels that
 * wait through Player.Close. The button caption doubles as the playing state, and the current
 * Player is kept in a static field so Stop and Closing can reach it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace MML
{
    class Program
    {
        private static TextBox mmlTextBox;
        private static Label characterCountLabel;
        private static Button playButton;
        private static Player player;

        /// <summary>
        /// WPF needs its UI thread to run in a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Window mainWindow = new Window
            {
                Title = "MML",
                Width = 600,
                Height = 200,
                FontSize = 16,
            };

            mainWindow.Loaded += Loaded;
            mainWindow.Closing += Closing;

            mmlTextBox = new TextBox
            {
                Margin = new Thickness(2),
                AcceptsReturn = true,
                TextWrapping = TextWrapping.Wrap,
            };
            mmlTextBox.TextChanged += mmlTextBox_TextChanged;

            characterCountLabel = new Label
            {
                Margin = new Thickness(2),
                HorizontalAlignment = HorizontalAlignment.Right,
            };
            characterCountLabel.SetValue(DockPanel.DockProperty, Dock.Bottom);

            playButton = new Button
            {
                Margin = new Thickness(2),
                Content = "Play",
            };
            playButton.Click += playButton_Click;
            playButton.SetValue(DockPanel.DockProperty, Dock.Bottom);

            DockPanel dockPanel = new DockPanel
            {
                Margin = new Thickness(2),
            };

            // Docked children stack from the bottom in the order added, so the button sits below
            // the label and the text box, added last, fills the remaining space.
            dockPanel.Children.Add(playButton);
            dockPanel.Children.Add(characterCountLabel);
            dockPanel.Children.Add(mmlTextBox);

            mainWindow.Content = dockPanel;

            Application app = new Application();
            app.Run(mainWindow);
        }

        private static void mmlTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Turning each platform line break into "\n" first makes every break count as one
            // character.
            characterCountLabel.Content = String.Format("Length: {0}", mmlTextBox.Text.Replace(Environment.NewLine, "\n").Length);
        }

        private async static void playButton_Click(object sender, RoutedEventArgs e)
        {
            // The caption "Play" means nothing is playing.
            if (playButton.Content.Equals("Play"))
            {
                try
                {
                    // A new Player for each click gives a fresh clock, track position and
                    // cancellation source.
                    player = new Player();
                    var parser = new Parser(player);
                    // Parsing and device lookup happen before the caption changes, so their errors
                    // leave it reading Play.
                    parser.Parse(mmlTextBox.Text);
                    playButton.Content = "Stop";
                    // Control returns to the UI loop here, so a Stop click can be handled while
                    // this call awaits.
                    await player.Play();
                    playButton.Content = "Play";
                }
                catch (Exception ex)
                {
                    // Play may have thrown after the caption became Stop.
                    playButton.Content = "Play";
                    MessageBox.Show(ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                if (player != null)
                {
                    // Cancels the wait inside Play, which then stops the clock and closes the
                    // device; the await above then ends and resets the caption.
                    player.Close();
                }
            }
        }

        private static void Loaded(object sender, RoutedEventArgs e)
        {
            // Lowercase is accepted because Parser uppercases it. At octave 5 this plays pitches
            // 60 to 71, then '>' moves to octave 6 for 72.
            mmlTextBox.Text = "cdefgab>c";
            mmlTextBox.Focus();
        }

        private static void Closing(object sender, CancelEventArgs e)
        {
            if (player != null)
            {
                // Stops playback if the window closes mid-song; when player is null nothing has
                // been played.
                player.Close();
            }
        }
    }
}
