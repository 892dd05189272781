/*
 * Renders a ranked high-score table into two grids, Header and Items, which use the same three
 * column widths (50, star, 80) so their columns line up. Build is the entry point: it clears both
 * grids, adds the header row, then adds one row for each of at most the first ten scores, and sets
 * Built. AddHeader and AddRow describe their cells and pass them to CreateCell, which places a
 * bordered background and a text block in the chosen grid. Rows alternate between two fixed greys,
 * and rows whose name equals Common.Username are shown in bold.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using CubeTest.Components;
using System.Windows.Browser;
using System.Windows.Ink;
using System.Collections.Generic;

namespace CubeTest
{
    public partial class Highscores : UserControl
    {
        private Brush _headerBackground = null;
        private SolidColorBrush _rowBackground = null;
        private SolidColorBrush _altRowBackground = null;
        private SolidColorBrush _headerForeground = null;
        private SolidColorBrush _rowForeground = null;
        private SolidColorBrush _selectedForeground = null;
        /// <summary>
        /// Counts the cells CreateCell has made since the last Build reset it.
        /// </summary>
        private int _currentCell = 0;

        /// <summary>
        /// False until the first Build completes; Build sets it even when the list is empty.
        /// </summary>
        public bool Built { get; set; }

         public Highscores()
        {
            InitializeComponent();

            // Header cells get no background brush, so whatever lies behind the Header grid shows
            // through.
            _headerBackground = null;
            _rowBackground = new SolidColorBrush(Color.FromArgb(255, 211, 209, 206));
            _altRowBackground = new SolidColorBrush(Color.FromArgb(255, 233, 229, 225));
            _headerForeground = new SolidColorBrush(Color.FromArgb(255, 64, 64, 64));
            _rowForeground = new SolidColorBrush(Color.FromArgb(255, 32, 32, 32));
            _selectedForeground = new SolidColorBrush(Color.FromArgb(255, 225, 83, 83));
            
            Built = false;
        }

        public void Update()
        {
        }

        public void Build(List<Highscore> scores)
        {
            Header.Children.Clear();
            Items.Children.Clear();
            Header.RowDefinitions.Clear();
            Header.ColumnDefinitions.Clear();
            Items.RowDefinitions.Clear();
            Items.ColumnDefinitions.Clear();
            _currentCell = 0;

            AddHeader();

            // With an empty list, Items gets no columns or rows and only the header is shown.
            if (scores.Count > 0)
            {
                Items.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
                Items.ColumnDefinitions.Add(new ColumnDefinition());
                Items.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
            }

            // Ranks start at 1. Even i gets _rowBackground (211,209,206) and odd i gets the
            // lighter _altRowBackground (233,229,225), so rank 1 uses the darker grey. Scores past
            // the tenth are ignored.
            for (int i = 0; i < 10 && i < scores.Count; i++)
            {
                AddRow(i+1, scores[i], (i & 1) == 0 ? _rowBackground : _altRowBackground);
            }

            Built = true;
        }

        public void AddHeader()
        {
            // Header rows and columns are added each call; Build clears them first.
            Header.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            Header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            Header.ColumnDefinitions.Add(new ColumnDefinition());
            Header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });

            CreateCell(true, 0, 0, _headerBackground, new Thickness(0, 0, 0, 1), "Rank", FontWeights.Bold, _headerForeground, false);
            CreateCell(true, 1, 0, _headerBackground, new Thickness(1, 0, 0, 1), "Name", FontWeights.Bold, _headerForeground, false);
            CreateCell(true, 2, 0, _headerBackground, new Thickness(1, 0, 0, 1), "Score", FontWeights.Bold, _headerForeground, false);            
        }

        public void AddRow(int rank, Highscore score, Brush background)
        {
 	        // The text colour comes from the application resources; 'as' gives null if that entry
 	        // is not a Brush.
 	        var normalForeground = Application.Current.Resources["HighscoreForeground"] as Brush;

            var isSelected = false;
            // String == is an exact, case-sensitive comparison, so only an identical username
            // marks the row.
            if (score.Username == Common.Username)
            {
                isSelected = true;
            }

            // The row index is taken after the row is added, so the first score lands in row 0.
            Items.RowDefinitions.Add(new RowDefinition { Height = new GridLength(18) });
            CreateCell(false, 0, Items.RowDefinitions.Count - 1, background, new Thickness(0, 0, 0, 0), rank.ToString(), FontWeights.Normal, normalForeground, isSelected);
            CreateCell(false, 1, Items.RowDefinitions.Count - 1, background, new Thickness(1, 0, 0, 0), score.Username, FontWeights.Normal, normalForeground, isSelected);
            // Scores are zero-padded to eight characters, e.g. 1234 becomes "00001234"; longer
            // numbers are left untouched, not cut.
            CreateCell(false, 2, Items.RowDefinitions.Count - 1, background, new Thickness(1, 0, 0, 0), score.Score.ToString().PadLeft(8, '0'), FontWeights.Normal, normalForeground, isSelected);            
        }

        /// <summary>
        /// x is the grid column and y the grid row; header selects the Header grid instead of
        /// Items.
        /// </summary>
        public void CreateCell(bool header, int x, int y, Brush background, Thickness borderThickness, string content, FontWeight weight, Brush foreground, bool selected)
        {
            // White borders with a left thickness of 1 draw the column separators, and the
            // header's bottom thickness of 1 draws the line under it.
            Border border = new Border { BorderThickness = borderThickness, BorderBrush = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)), Background = background, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };

            var text = new TextBlock { 
                Text = content, 
                TextAlignment = TextAlignment.Left, 
                FontFamily = new FontFamily("Arial"), 
                FontSize = 16, 
                FontWeight = weight, 
                VerticalAlignment = VerticalAlignment.Top, 
                Foreground = foreground, 
                Margin = new Thickness(4, 0, 4, 0) 
            };
            
            // Only the name column is centred; rank and score stay left-aligned.
            if (x == 1)
            {
                text.TextAlignment = TextAlignment.Center;
            }

            // Border and text share one cell. The border is added to Children first, so the text
            // is drawn on top of it.
            Grid.SetColumn(border, x);
            Grid.SetRow(border, y);
            Grid.SetColumn(text, x);
            Grid.SetRow(text, y);

            if (header == true)
            {
                Header.Children.Add(border);
                Header.Children.Add(text);
            }
            else
            {
                Items.Children.Add(border);
                Items.Children.Add(text);
            }

            // Selection overrides the weight parameter, so a matching row is bold.
            if (selected == true)
            {
                text.FontWeight = FontWeights.Bold;
            }

            _currentCell++;
        }
    }
}
