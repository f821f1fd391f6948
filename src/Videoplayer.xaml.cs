/*
 * Plays one video in a MediaElement (me_Video) with a segmented volume bar (sp_segments) over it.
 * LoadMedia sets the source and readyToPlay, and reading Start plays only while that flag is set;
 * MediaOpened and MediaFailed set and clear it. Every volume change goes through the Volume
 * setter, which clamps the value, forwards it to the player, recolors the segments and sets
 * volumeChanged, which the bar's mouse handlers use to tell a drag from a click. The bar appears
 * when the mouse enters or scrolls over the video, and a four-second timer hides it.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Shapes;

namespace SetupBootstrapper
{
    /// <summary>
    /// Interaction logic for Videoplayer.xaml
    /// </summary>
    public partial class Videoplayer : UserControl
    {
        /// <summary>
        /// Reflects only this control's own Play and Pause calls; the click handler toggles on it.
        /// </summary>
        private bool videoIsPlaying;
        private DispatcherTimer volumeControlTimer;
        private int volume;
        private bool activated;
        private Point pressPoint;
        private bool volumeChanged;
        private bool readyToPlay;
        private String mediaFile;

        public Videoplayer()
        {
            InitializeComponent();
            // InitializeComponent must run first because the Volume setter touches me_Video and
            // sp_segments.
            this.Volume = 0;
            // for volume
            volumeControlTimer = new DispatcherTimer();
            volumeControlTimer.Tick += new EventHandler(volumeSliderVisible_Tick);
            volumeControlTimer.Interval = new TimeSpan(0, 0, 4);

            //hide volume control at first
            sp_segments.Visibility = Visibility.Hidden;
        }

        public Videoplayer(string mediaFile, int volume, bool autoplay) : this()
        {
            this.Volume = volume;
            this.mediaFile = mediaFile;
            LoadMedia(mediaFile, autoplay);
        }

        public Videoplayer(int volume)
            : this()
        {
            this.Volume = volume;
        }

        public bool LoadMedia(string filePath, bool autostart = false)
        {
            if (File.Exists(filePath)) {
                me_Video.Source = new Uri(filePath);
                this.readyToPlay = true;
                // True when the file exists and either autostart is off or Start managed to play;
                // a missing file returns false and leaves the previous source.
                return (!autostart || Start);
            }
            return false;
        }

        /// <summary>
        /// Reading this property starts playback and reports whether it did, so it is not a
        /// side-effect-free query.
        /// </summary>
        public bool Start
        {
            get
            {
                if (readyToPlay)
                {// only play if media is loaded
                    this.videoIsPlaying = true;
                    me_Video.Play();
                    return true;
                }
                return false;
            }
        }


        public void IncVolume(int delta = 10)
        {
            // Out-of-range sums are clamped by the setter, so 95 plus 10 gives 100.
            Volume = volume + delta;
        }

        public void DecVolume(int delta = 10)
        {
            Volume = volume - delta;
        }

        private void updateSegments()
        {
            // Children run top to bottom, so the top rectangle is level 10. Volume 65 lights the
            // lowest six (levels 1-5 green, 6 orange).
            int volumeLevel = volume / 10;
            // i starts at 10 and drops by one per child, so the first child stands for level 10;
            // integer division means 99 lights only levels 1 to 9.
            int i = 10;

            foreach (Rectangle rec in sp_segments.Children)
            {
                if (volumeLevel >= i)
                {   //Volume big enough, give active color
                    if (i >= 9)
                    {
                        rec.Fill = Brushes.Firebrick;
                    }
                    else if (i >= 6)
                    {
                        rec.Fill = Brushes.Orange;
                    }
                    else
                    {
                        rec.Fill = Brushes.Green;
                    }
                }
                else
                {//Volume not big enough, make transparent
                    rec.Fill = Brushes.Transparent;
                }
                i--;
            }
        }

        public int Volume
        {
            get
            {
                return volume;
            }
            set
            {
                volume = value;
                if (volume > 100)
                {
                    volume = 100;
                }
                else if (volume < 0)
                {
                    volume = 0;
                }
                // The player takes 0 to 1, so 65 becomes 0.65.
                me_Video.Volume = (double)volume / 100;
                updateSegments();
                // Tells sp_segments_MouseUp that a drag has already set the volume.
                volumeChanged = true;
            }
        }

        private void sp_segments_MouseMove(object sender, MouseEventArgs e)
        {
            if (activated)
            {
                // The result is the new volume itself, not an offset: dragging 30 units above the
                // press point sets 60, and dragging below it gives a negative value clamped to 0.
                double change = (pressPoint.Y - Mouse.GetPosition(sp_segments).Y) * 2;
                // Moves within 1 unit of the press point are ignored, so a plain click leaves
                // volumeChanged false.
                if ((change > 2f) || change < -2f)
                {
                    Volume = (int)change;
                }
            }
        }

        private void sp_segments_MouseDown(object sender, MouseButtonEventArgs e)
        {
            volumeChanged = false;
            activated = true;
            pressPoint = Mouse.GetPosition(sp_segments);
            // Capture keeps MouseMove and MouseUp arriving while the pointer is outside the bar.
            Mouse.Capture(sp_segments);
        }

        private void sp_segments_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!volumeChanged)
            {
                // A click without a drag sets volume from where it landed; the cast binds to Y
                // before doubling, so Y 20.7 gives 100 - 40 = 60.
                Volume = 100 - (int)Mouse.GetPosition(sp_segments).Y * 2;
            }
            activated = false;
            Mouse.Capture(null);
        }

        private void Element_MediaEnded(object sender, EventArgs e)
        {
            me_Video.Position = new TimeSpan(0, 0, 0, 0, 0);
        }

        private void Element_MediaOpened(object sender, EventArgs e)
        {
            this.readyToPlay = true;
        }

        private void me_Video_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (videoIsPlaying)
            {
                me_Video.Pause();
                videoIsPlaying = false;
            }
            else
            {
                me_Video.Play();
                videoIsPlaying = true;
            }
        }

        private void me_Video_MouseEnter(object sender, MouseEventArgs e)
        {
            sp_segments.Visibility = Visibility.Visible;
        }

        private void me_Video_MouseLeave(object sender, MouseEventArgs e)
        {
            // Tick hides the bar and stops the timer, so it fires once per start.
            volumeControlTimer.Start();
        }

        private void volumeSliderVisible_Tick(object sender, EventArgs e)
        {
            sp_segments.Visibility = Visibility.Hidden;
            volumeControlTimer.Stop();
        }

        private void me_Video_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            sp_segments.Visibility = Visibility.Visible;
            volumeControlTimer.Start();
            // A zero or negative delta counts as scrolling down and lowers the volume by 10.
            if (e.Delta > 0)
            {
                IncVolume();
            }
            else
            {
                DecVolume();
            }
        }

        private void me_Video_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            readyToPlay = false;
        }

        private void me_Video_Unloaded(object sender, RoutedEventArgs e)
        {
            me_Video.Stop();
        }
    }
}
