/*
 * A centred level-select tile whose LevelNo decides what it shows: -1 turns it into a back button,
 * and any other value shows the number as text. SetEnabledState switches the tile between showing
 * its number and a lock.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Tornado;
using Liquid.Components;

namespace CubeTest
{
    public partial class LevelSelectItem : UserControl
    {
        private int _levelNo = 0;
        public int LevelNo
        {
            get
            {
                return _levelNo;
            }
            // The text is always updated, even for -1, where it is then hidden.
            set
            {
                _levelNo = value;
                text.Text = _levelNo.ToString();

                // if back button
                if (_levelNo == -1)                
                {
                    // A back item shows only the back graphic, hiding both the number and the
                    // lock.
                    back.Visibility = Visibility.Visible;
                    text.Visibility = Visibility.Collapsed;
                    locked.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // The lock's visibility is left as it was, so a locked state set earlier by
                    // SetEnabledState is kept.
                    back.Visibility = Visibility.Collapsed;
                    text.Visibility = Visibility.Visible;
                }
            }
        }

        public LevelSelectItem()
        {
            InitializeComponent();

            this.HorizontalAlignment = HorizontalAlignment.Center;
            this.VerticalAlignment = VerticalAlignment.Center;

        }

        /// <summary>
        /// True shows the number and hides the lock; false does the reverse. The back graphic is
        /// not changed here.
        /// </summary>
        public void SetEnabledState(bool state)
        {
            if (state == true)
            {
                text.Visibility = Visibility.Visible;
                locked.Visibility = Visibility.Collapsed;
            }
            else
            {
                text.Visibility = Visibility.Collapsed;
                locked.Visibility = Visibility.Visible;
            }
        }
    }
}
