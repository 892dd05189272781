/*
 * Runs a browser-hosted 3D crate-knocking game page: the front-end menu, level selection, the
 * briefing and result dialogs, the HUD, music fades and the highscore exchange, while a GameWorld
 * instance runs each level. A Storyboard with a short duration serves as a frame timer: its
 * Completed handler steps the world, updates the stage and advances music fades, then restarts it.
 * A mouse click is unprojected through the camera matrices into a launch direction for
 * GameWorld.Fire. World events (HUD update, level complete or fail, playback complete, bonus
 * pickup) drive the dialogs and the throw lock. Level unlocks persist through StorageHandler keys,
 * and highscores arrive from asynchronous web requests whose tag names the list each reply
 * refills.
 */
namespace CubeTest
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Media3D;
    using CubeTest.Components;
    using System.Windows.Browser;
    using System.Xml;
    using CubeTest.Components.Models;
    using System.Collections.Generic;
    using System.IO;
    using Liquid.Components;

    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Used only as a repeating frame timer: a 28 ms Storyboard with no animations whose
        /// Completed event runs RenderLoop, which calls Begin again to schedule the next frame.
        /// </summary>
        Storyboard _renderTimer;
        GameWorld _world;
        /// <summary>
        /// Keyed by list kind; LevelBest and UserBest are indexed by level number minus one, so
        /// level 1 reads index 0.
        /// </summary>
        private Dictionary<HighscoreType, List<Highscore>> _highscores = new Dictionary<HighscoreType, List<Highscore>>();

        /// <summary>
        /// Overwritten with 0 by ShowFrontEnd during construction; 0 means the front-end backdrop
        /// level, 1 to 15 are playable levels, and 16 marks that the final level was passed.
        /// </summary>
        private int _levelNo = 9;
        private GameState _state = GameState.FrontEnd;
        Highscores highscoresTable = null;
        /// <summary>
        /// Tick countdowns for the three music fades; UpdateMusic decrements each one once per
        /// frame while its state is fading.
        /// </summary>
        int _fadeoutTimer = 0;
        int _gameMusicFadeinTimer = 0;
        int _frontMusicFadeoutTimer = 0;
        MusicState _gameMusicState = MusicState.Stopped;
        MusicState _frontMusicState = MusicState.Playing;
        /// <summary>
        /// Captured from the front music element at start-up and used as the target when volumes
        /// are restored or the game music fades in.
        /// </summary>
        double _defaultVolume = 0;
        /// <summary>
        /// Blocks a second launch until the camera reaches its target, a bonus is picked up or
        /// Setup builds a new world.
        /// </summary>
        bool _disableThrowing = false;

        public MainPage()
        {
            InitializeComponent();

            // The stage needs its size before any camera matrices are derived from it.
            Stage.Dimensions = new Size(GameModels.Width, GameModels.Height);
            Stage.Camera = new Camera();
            Stage.Camera.TargetReached += new EventHandler(Camera_TargetReached);

            // Hooks into the plugin host's full-screen change, which the layout code follows
            // through LayoutRoot_SizeChanged.
            Application.Current.Host.Content.FullScreenChanged += new EventHandler(Content_FullScreenChanged);

            // ShowFrontEnd resets the level to 0 and calls Setup, so a world exists before the
            // frame timer below first fires.
            ShowFrontEnd();
            InitMenu();

            this.MouseLeftButtonDown += new MouseButtonEventHandler(MainPage_MouseLeftButtonDown);
            this.MouseMove += new MouseEventHandler(MainPage_MouseMove);

            // A Storyboard with only a Duration completes after that time, which makes it a
            // UI-thread timer; RenderLoop restarts it, giving roughly one frame per 28 ms plus the
            // frame's own work.
            _renderTimer = new Storyboard();
            _renderTimer.Duration = TimeSpan.FromMilliseconds(28);
            _renderTimer.Completed += new EventHandler(RenderLoop);
            _renderTimer.Begin();

            // These completion handlers hide the pop-up elements and put their opacity back, so
            // the next run of each storyboard starts from a visible state.
            this.showPointsGained.Completed += new EventHandler(showPointsGained_Completed);
            this.showPowerupPickup.Completed += new EventHandler(showPowerupPickup_Completed);
            this.FadeLevelBriefOut.Completed += new EventHandler(FadeLevelBriefOut_Completed);

            // An optional "un" application resource supplies the logged-in user name; an empty
            // value leaves Common.Username unchanged.
            if (Application.Current.Resources.Contains("un"))
            {
                if (Application.Current.Resources["un"].ToString().Length > 0)
                    Common.Username = Application.Current.Resources["un"].ToString();
            }

            if (Common.Username.Length > 0)
                userLogin.Text = Common.Username;
            else
                userLogin.Text = "Guest";

            ElementGameMusic.Source = new Uri(Common.MusicWebsiteURL + "music/factory.mp3", UriKind.Absolute);
            ElementFrontMusic.Source = new Uri(Common.MusicWebsiteURL + "music/SP04-ExtremeShot-1Minute-Marlow.mp3", UriKind.Absolute);
            
            ElementGameMusic.MediaEnded += new RoutedEventHandler(ElementGameMusic_MediaEnded);
            ElementFrontMusic.MediaOpened += new RoutedEventHandler(ElementFrontMusic_MediaOpened);
            // MediaEnded goes to the MediaOpened handler on purpose, so the front music starts
            // again when it ends and loops.
            ElementFrontMusic.MediaEnded += new RoutedEventHandler(ElementFrontMusic_MediaOpened);
            Common.SoundsCanvas = ElementSounds;

            // The FirstPlay key is absent only before the first run; writing false right after
            // makes every later start see a stored value.
            Common.IsFirstPlay = (StorageHandler.Get(StorageHandler.FirstPlay) == null);
            StorageHandler.Set(StorageHandler.FirstPlay, false);
            // A random instance id is created once and kept in storage, so it stays the same
            // across sessions; RecordGamePlay sends it.
            if (StorageHandler.Get(StorageHandler.InstanceIDName) == null)
                StorageHandler.Set(StorageHandler.InstanceIDName, Guid.NewGuid().ToString());
            if (StorageHandler.Get(StorageHandler.InstanceIDName) != null)
                Common.InstanceID = StorageHandler.Get(StorageHandler.InstanceIDName).ToString();

            _defaultVolume = ElementFrontMusic.Volume;
            // With music disabled both players run at volume 0; the toggle in the menu sets them
            // back to _defaultVolume.
            if (!Common.IsMusicEnabled)
            {
                ElementFrontMusic.Volume = 0;
                ElementGameMusic.Volume = 0;
            }

            // Both lists get 16 placeholder entries (i from 0 to 15) so that index level minus one
            // is valid for levels 1 to 15 before any server reply arrives.
            _highscores.Add(HighscoreType.LevelBest, new List<Highscore>());
            _highscores.Add(HighscoreType.UserBest, new List<Highscore>());
            for (int i = 0; i <= 15; i++)
            {
                _highscores[HighscoreType.LevelBest].Add( new Highscore { Username = "alex" } );
                _highscores[HighscoreType.UserBest].Add(new Highscore());
            }
            // The three requests are asynchronous; each reply replaces the matching list in
            // EndGetHighscores, and only the BestOfTotal reply draws the table.
            LoadHighscores(HighscoreType.BestOfTotal);
            LoadHighscores(HighscoreType.LevelBest);
            LoadHighscores(HighscoreType.UserBest);
        }

        /// <summary>
        /// Runs when the dialog fade-out finishes: collapses the dialog and resets opacity and
        /// scale to full, so the click handler's Collapsed check allows launching again.
        /// </summary>
        void FadeLevelBriefOut_Completed(object sender, EventArgs e)
        {
            levelBrief.Visibility = Visibility.Collapsed;
            levelBrief.Opacity = 1.0f;
            levelBriefScale.ScaleX = 1.0f;
            levelBriefScale.ScaleY = 1.0f;
        }

        void showPowerupPickup_Completed(object sender, EventArgs e)
        {
            bonusWeaponPickup.Visibility = Visibility.Collapsed;
            bonusWeaponPickup.Opacity = 1.0f;
        }

        void showPointsGained_Completed(object sender, EventArgs e)
        {
            currentPoints.Visibility = Visibility.Collapsed;
            currentPoints.Opacity = 1.0f;
        }

        /// <summary>
        /// Builds a fresh GameWorld for the current _levelNo, dropping the previous one and its
        /// event subscriptions so that an old world can no longer raise dialogs or HUD updates.
        /// Removing a new delegate works because delegates compare equal by target and method. The
        /// world is given the HUD elements and pickup animations it drives directly, and it must
        /// have these before its own Setup runs.
        /// </summary>
        private void Setup()
        {
            if (_world != null)
            {
                _world.Dispose();
                _world.UpdateHUD -= new EventHandler(_world_UpdateHUD);
                _world.PlaybackComplete -= new EventHandler(_world_PlaybackComplete);
                _world.LevelComplete -= new EventHandler(_world_LevelComplete);
                _world.LevelFail -= new EventHandler(_world_LevelFail);
                _world.BonusPickup -= new EventHandler(_world_BonusPickup);
            }

            _world = new GameWorld(GameModels, _levelNo);
            _world.UpdateHUD += new EventHandler(_world_UpdateHUD);
            _world.PlaybackComplete += new EventHandler(_world_PlaybackComplete);
            _world.LevelComplete += new EventHandler(_world_LevelComplete);
            _world.LevelFail += new EventHandler(_world_LevelFail);
            _world.BonusPickup += new EventHandler(_world_BonusPickup);

            _world.bonusWeaponPickup = bonusWeaponPickup;
            _world.currentWeapon = currentWeapon;
            _world.showPowerupPickupDoubleAnimationX = showPowerupPickupDoubleAnimationX;
            _world.showPowerupPickupDoubleAnimationY = showPowerupPickupDoubleAnimationY;
            _world.showPointsGainedDoubleAnimationY = showPointsGainedDoubleAnimationY;
            _world.showPointsGained = showPointsGained;
            _world.showPowerupPickup = showPowerupPickup;
            _world.currentPoints = currentPoints;

            _world.Setup();

            totalScore.Text = Common.Score.ToString().PadLeft(6, '0');
            target.Visibility = Visibility.Collapsed;
            _disableThrowing = false;

            UpdateLevelHighscoreDisplay();
        }

        void _world_BonusPickup(object sender, EventArgs e)
        {
            // A bonus pickup ends the wait after a launch, so another ball can be thrown at once.
            _disableThrowing = false;
        }

        /// <summary>
        /// Level 0 is the front-end backdrop and has no level best, so the stat is hidden;
        /// otherwise the entry at level minus one supplies the score, padded to six digits, and its
        /// holder.
        /// </summary>
        private void UpdateLevelHighscoreDisplay()
        {
            if (_levelNo == 0)
            {
                levelBestStat.Visibility = Visibility.Collapsed;
            }
            else
            {
                List<Highscore> hs = _highscores[HighscoreType.LevelBest];
                int i = _levelNo - 1;

                levelBest.Text = hs[i].Score.ToString().PadLeft(6, '0');
                levelBestBy.Text = hs[i].Username;

                levelBestStat.Visibility = Visibility.Visible;
            }
        }

        void _world_LevelFail(object sender, EventArgs e)
        {
            ShowLevelFailDialog();
        }

        /// <summary>
        /// The stored "LevelSelect_N" flag unlocks level N plus 1 in UpdateLevelSelectButtons. The
        /// highscore is saved before the display refresh so that a new local best shows straight
        /// away.
        /// </summary>
        void _world_LevelComplete(object sender, EventArgs e)
        {
            StorageHandler.Set("LevelSelect_" + _levelNo.ToString(), true);

            SaveHighscore(Common.Score, _levelNo);
            UpdateLevelHighscoreDisplay();
            ShowLevelCompleteDialog();
        }

        /// <summary>
        /// After a world finishes its playback, the camera is sent back to its start position and
        /// the same level is rebuilt by Setup.
        /// </summary>
        void _world_PlaybackComplete(object sender, EventArgs e)
        {
            Common.PlaySound("whoosh.mp3");
            Stage.Camera.SetTarget(new Tornado.Vector3(0, 24.3f, -100.0f), new Tornado.Vector3(0, Stage.Camera.AutoRotateYLookatOffset, 0));
            Stage.IsBulletTime = false;
            Setup();
        }

        void _world_UpdateHUD(object sender, EventArgs e)
        {
            UpdateHUD();
        }

        private void UpdateHUD()
        {
            // PadLeft(6, '0') turns a score of 420 into "000420".
            totalScore.Text = Common.Score.ToString().PadLeft(6, '0');
            remainingShots.Text = "x" + Common.Shots.ToString();
        }

        /// <summary>
        /// Centres the crosshair image on the pointer by offsetting its top-left by half its size;
        /// outside the Game state the pointer is ignored.
        /// </summary>
        void MainPage_MouseMove(object sender, MouseEventArgs e)
        {
            if (_state == GameState.Game)
            {
                Point p = e.GetPosition(GameModels);
                Canvas.SetLeft(target, p.X - (target.Width * 0.5));
                Canvas.SetTop(target, p.Y - (target.Height * 0.5));
                target.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Turns a click into a launch. The screen point is put into a translation matrix, then
        /// multiplied by the inverted viewport, projection and view matrices in that order, which
        /// maps it back into world space. Its X and Y offsets, scaled by 95, aim the ball at a
        /// point 95 units deep. The throw only happens when no dialog is open, bullet time is off,
        /// the camera is not moving to a target and shots remain.
        /// </summary>
        void MainPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ((!_disableThrowing) && (_state == GameState.Game))
            {
                // An open or fading dialog leaves levelBrief visible, so clicks on its buttons do
                // not also launch a ball.
                if (levelBrief.Visibility == Visibility.Collapsed)
                {
                    Point p;
                    Matrix3D uvp, iVP, iP, iV;
                    p = e.GetPosition(GameModels);

                    // Uses the same half-size offset as MouseMove, so the point aimed at is the
                    // crosshair's top-left corner and matches where the crosshair image was
                    // placed.
                    uvp = MatrixUtility.CreateTranslation(p.X - (target.Width * 0.5), p.Y - (target.Height * 0.5), 1.0f);
                    // Cloning keeps the camera's own matrices intact, because Invert works in
                    // place.
                    iVP = MatrixUtility.Clone(Stage.Camera.Viewport);
                    iP = MatrixUtility.Clone(Stage.Camera.Projection);
                    iV = MatrixUtility.Clone(Stage.Camera.View);

                    iVP.Invert();
                    iP.Invert();
                    iV.Invert();

                    uvp *= iVP;
                    uvp *= iP;
                    uvp *= iV;

                    if ((!Stage.IsBulletTime) && (!Stage.Camera.UseTarget) && (Common.Shots > 0))
                    {
                        // Clearing the rotation stops the camera's rotation before the ball is
                        // fired from its current translation.
                        Stage.Camera.RotationMatrix = Matrix3D.Identity;
                        // The ball starts 2 units to the right of the camera, at the camera's
                        // height and at z of -100.
                        _world.Fire(Stage.Camera.Translation.X + 2, Stage.Camera.Translation.Y, -100.0f, uvp.OffsetX * 95.0f, uvp.OffsetY * 95.0f, 95.0f);

                        Common.Shots--;
                        UpdateHUD();
                        // Stays set until Camera_TargetReached, a bonus pickup or the next Setup
                        // clears it.
                        _disableThrowing = true;
                    }
                }
            }
        }

        /// <summary>
        /// The world is stepped before Stage.Update so the stage draws this frame's positions.
        /// Begin at the end queues the next frame; without it the loop would stop after one tick.
        /// </summary>
        private void RenderLoop(object sender, EventArgs e)
        {
            if (_world != null)
            {
                _world.OnRender();
                Stage.Update();
            }
            UpdateMusic();
            _renderTimer.Begin();
        }

        /// <summary>
        /// The camera reaching its target ends a shot's sequence: throwing is allowed again and the
        /// stage may run bullet time on the next shot.
        /// </summary>
        void Camera_TargetReached(object sender, EventArgs e)
        {
            _disableThrowing = false;
            Stage.BulletTimeHasRun = false;
        }

        /// <summary>
        /// Switches to the menu state: the HUD and crosshair are hidden, the arrow cursor is
        /// restored and level 0 is built as the backdrop. UpdateMenuIcons runs after the state
        /// change so that Quit, Restart and Help are disabled.
        /// </summary>
        private void ShowFrontEnd()
        {
            _state = GameState.FrontEnd;
            coinImage.Visibility = Visibility.Collapsed;
            totalScore.Visibility = Visibility.Collapsed;
            currentWeapon.Visibility = Visibility.Collapsed;
            remainingShots.Visibility = Visibility.Collapsed;
            bonusWeaponPickup.Visibility = Visibility.Collapsed;
            target.Visibility = Visibility.Collapsed;

            GameFront.Visibility = Visibility.Visible;

            GameSurface.Cursor = System.Windows.Input.Cursors.Arrow;

            _levelNo = 0;
            Setup();
            UpdateMenuIcons();
        }

        /// <summary>
        /// Sets the Game state first, so that UpdateMenuIcons enables the in-game menu items. The
        /// briefing dialog opens at once and stays visible until beginGame fades it out, which
        /// holds back launches until then.
        /// </summary>
        private void ShowGame()
        {
            _state = GameState.Game;
            
            coinImage.Visibility = Visibility.Visible;
            totalScore.Visibility = Visibility.Visible;
            currentWeapon.Visibility = Visibility.Visible;
            remainingShots.Visibility = Visibility.Visible;
            bonusWeaponPickup.Visibility = Visibility.Visible;
            target.Visibility = Visibility.Visible;

            GameFront.Visibility = Visibility.Collapsed;

            // The system cursor is hidden because the crosshair image follows the mouse instead.
            GameSurface.Cursor = Cursors.None;
            ShowLevelBriefingDialog();
            UpdateMenuIcons();
        }

        private void SetLevelBriefText()
        {
            // A level outside 1 to 15 matches no case and leaves both description lines as they
            // were.
            switch (_levelNo)
            {
                case 1:
                    levelDescription.Text = "Welcome!  Your first task is a simple one.  Knock the top smiley crate off the pile onto the White marker on the floor behind.";
                    levelDescription2.Text = "Position the Red cross-hair and click to launch your ball!";
                    break;
                case 2:
                    levelDescription.Text = "You have not one, but two smiley crates to knock off onto the White markers on the floor.";
                    levelDescription2.Text = "You have 3 balls to complete your task.  Position the Red cross-hair and click to launch your ball!";
                    break;
                case 3:
                    levelDescription.Text = "This level is simples!  There are 4 smiley crates and you have 4 balls.  Launch your balls to knock the smiley crates off.";
                    levelDescription2.Text = "The spinning bonus in the distance will replace your light-weight ball with heavy cannon balls!";
                    break;
                case 4:
                    levelDescription.Text = "Here we add an interesting swinging block.  Knock the smiley crate off onto the marker by hitting the block.";
                    levelDescription2.Text = "You only have 1 heavy cannon ball to complete your task!";
                    break;
                case 5:
                    levelName.Text = "Level " + _levelNo.ToString() + " - Fall Down";
                    levelDescription.Text = "Can you get the single smiley crate onto the White marker below?  You are provided with a single heavy cannon ball.";
                    levelDescription2.Text = "Ensure you hit the crate at the correct position to get the smiley where you want.";
                    break;
                case 6:
                    levelDescription.Text = "This level contains 3 smiley crates with 3 normal crates on top.  To complete this level you need to knock the normal crates off without disturbing the smiley crates.";
                    levelDescription2.Text = "Remember, the smiley crates must remain where they are!";
                    break;
                case 7:
                    levelDescription.Text = "There are 2 smiley crates that need to be knocked onto the White markers on the floor.";
                    levelDescription2.Text = "Use the moving, swinging blocks to achieve your goal!";
                    break;
                case 8:
                    levelDescription.Text = "This is a tricky one.  Try to get the smiley crate onto the White marker infront of the crate stack.";
                    levelDescription2.Text = "Hit the crates in the correct position to achieve your goal.";
                    break;
                case 9:
                    levelDescription.Text = "Get the smiley crate onto the White marker behind the crate stack.";
                    levelDescription2.Text = "Grab any powerups to help you.";
                    break;
                case 10:
                    levelDescription.Text = "Get the two unhappy blocks onto the White marker using the balls provided.";
                    levelDescription2.Text = "Your normal light-weight balls may not be enough to move these heavy blocks.";
                    break;
                case 11:
                    levelDescription.Text = "You have 3 high-powered plasma balls with which to move the heavy unhappy block into the White marker.";
                    levelDescription2.Text = "These plasma balls are very strong, so aim carefully!";
                    break;
                case 12:
                    levelDescription.Text = "This level is a test to see how far you can make the unhappy block fly.";
                    levelDescription2.Text = "The goal is to simply get Mr Unhappy beyond the white line in the distance.  His whole body must go over the line.";
                    break;
                case 13:
                    levelDescription.Text = "For this level there is a single smiley crate that needs spinning as much as possible.";
                    levelDescription2.Text = "Your aim is to hit the crate in such a way as to make it spin as much as possible.  Score 5 or more spins to advance!";
                    break;
                case 14:
                    levelDescription.Text = "Theres no markers here.  Simply score more than 38,000 points to advance to the next level.";
                    levelDescription2.Text = "Remember: The further they travel the more points you get!";
                    break;
                case 15:
                    levelDescription.Text = "Your final task is to achieve more than 90,000 points.";
                    levelDescription2.Text = "Knock the crates as far as possible, and, for maximum points give them as much spin as possible!";
                    break;
            }
            // Runs after the switch for every level, so this title replaces any title set inside a
            // case.
            levelName.Text = Common.GetLevelName(_levelNo);
        }

        /// <summary>
        /// Shares the briefing text but shows only the close button, so it can be opened mid-level
        /// from the Help menu item without restarting anything.
        /// </summary>
        private void ShowLevelHelpDialog()
        {
            SetLevelBriefText();

            beginGame.Visibility = Visibility.Collapsed;
            cancelGame.Visibility = Visibility.Collapsed;
            nextLevel.Visibility = Visibility.Collapsed;
            retryLevel.Visibility = Visibility.Collapsed;
            retryAfterFailLevel.Visibility = Visibility.Collapsed;
            quitLevel.Visibility = Visibility.Collapsed;
            closeDialog.Visibility = Visibility.Visible;
            ShowDialog();
        }

        /// <summary>
        /// Only Begin and Cancel are shown; Begin fades the dialog out and starts the game music,
        /// while Cancel returns to the front end.
        /// </summary>
        private void ShowLevelBriefingDialog()
        {
            SetLevelBriefText();

            beginGame.Visibility = Visibility.Visible;
            cancelGame.Visibility = Visibility.Visible;
            nextLevel.Visibility = Visibility.Collapsed;
            retryLevel.Visibility = Visibility.Collapsed;
            retryAfterFailLevel.Visibility = Visibility.Collapsed;
            quitLevel.Visibility = Visibility.Collapsed;
            closeDialog.Visibility = Visibility.Collapsed;
            ShowDialog();
        }

        /// <summary>
        /// Shown once _levelNo has gone past 15; its close button then returns to the front end
        /// because closeDialog_Click checks that value.
        /// </summary>
        private void ShowGameCompleteDialog()
        {
            levelDescription.Text = "Congratulations you have completed all the levels on Cubemania.";
            levelDescription2.Text = "We hope you've enjoyed the game.  Thanks for playing!";
            beginGame.Visibility = Visibility.Collapsed;
            cancelGame.Visibility = Visibility.Collapsed;
            nextLevel.Visibility = Visibility.Collapsed;
            retryLevel.Visibility = Visibility.Collapsed;
            retryAfterFailLevel.Visibility = Visibility.Collapsed;
            quitLevel.Visibility = Visibility.Collapsed;
            closeDialog.Visibility = Visibility.Visible;
            ShowDialog();
        }

        /// <summary>
        /// The second line reports a submission only when a user name is set, matching the
        /// condition SaveHighscore uses before it sends a score.
        /// </summary>
        private void ShowLevelCompleteDialog()
        {

            levelName.Text = Common.GetLevelName(_levelNo);
            levelDescription.Text = "Well done, you completed the level with a score of " + Common.Score.ToString().PadLeft(6, '0') + "!";
            if (Common.Username.Length > 0)
                levelDescription2.Text = "Your score has been submitted.";
            else
                levelDescription2.Text = "Please login to save your scores.";

            beginGame.Visibility = Visibility.Collapsed;
            cancelGame.Visibility = Visibility.Collapsed;
            nextLevel.Visibility = Visibility.Visible;
            retryLevel.Visibility = Visibility.Visible;
            retryAfterFailLevel.Visibility = Visibility.Collapsed;
            quitLevel.Visibility = Visibility.Collapsed;
            closeDialog.Visibility = Visibility.Collapsed;
            ShowDialog();
        }

        /// <summary>
        /// Only Retry and Quit are offered after a failure; Next stays hidden.
        /// </summary>
        private void ShowLevelFailDialog()
        {
            levelName.Text = Common.GetLevelName(_levelNo);
            levelDescription.Text = "Oh, too bad you failed this level.  You didn't make it this time, want to try again?";
            levelDescription2.Text = "";

            beginGame.Visibility = Visibility.Collapsed;
            cancelGame.Visibility = Visibility.Collapsed;
            nextLevel.Visibility = Visibility.Collapsed;
            retryLevel.Visibility = Visibility.Collapsed;
            retryAfterFailLevel.Visibility = Visibility.Visible;
            quitLevel.Visibility = Visibility.Visible;
            closeDialog.Visibility = Visibility.Collapsed;
            ShowDialog();
        }

        #region Level Brief

        /// <summary>
        /// Every dialog opens here from zero opacity and a scale of 0.1, and the FadeLevelBriefIn
        /// storyboard grows and fades it in. FadeLevelBriefOut_Completed later resets both values
        /// to 1 after hiding it.
        /// </summary>
        public void ShowDialog()
        {
            levelBrief.Visibility = Visibility.Visible;
            levelBrief.Opacity = 0.0f;
            levelBriefScale.ScaleX = 0.1f;
            levelBriefScale.ScaleY = 0.1f;
            FadeLevelBriefIn.Begin();
        }

        #endregion

        #region Front End

        void moreGames_Click(object sender, RoutedEventArgs e)
        {
            Common.PlayClickSound();
            // Navigates the hosting browser window away from the game page through the HTML
            // bridge.
            HtmlPage.Window.Navigate(new Uri("http://www.gamesite.example/games.aspx", UriKind.Absolute));
        }

        /// <summary>
        /// Button states are refreshed from storage before the level picker fades in, so levels
        /// unlocked in this session appear enabled.
        /// </summary>
        void startGame_Click(object sender, RoutedEventArgs e)
        {
            Common.PlayClickSound();
            UpdateLevelSelectButtons();
            levelSelect.Opacity = 0;
            levelSelect.Visibility = Visibility.Visible;
            FadeLevelSelectIn.Begin();
        }

        /// <summary>
        /// Each button's name carries its level after the "LevelSelect_" prefix, so "LevelSelect_7"
        /// starts level 7; a number above 15 only closes the picker. A play is recorded before the
        /// level is parsed.
        /// </summary>
        void LevelSelect_Click(object sender, RoutedEventArgs e)
        {
            Common.PlayClickSound();
            RecordGamePlay();
            Button button = (Button)sender;
            string levelText = button.Name.Replace("LevelSelect_", "");

            _levelNo = int.Parse(levelText);
            if (_levelNo > 15)
            {
                levelSelect.Visibility = Visibility.Collapsed;
            }
            else
            {
                levelSelect.Visibility = Visibility.Collapsed;
                // 50 frames of fade-out: UpdateMusic lowers the front music by 0.01 on 49 of them
                // and stops it on the 50th.
                _frontMusicFadeoutTimer = 50;
                _frontMusicState = MusicState.FadingOut;
                // ShowGame opens the briefing text for the new _levelNo, then Setup builds its
                // world while the dialog is on screen.
                ShowGame();
                Setup();
            }
        }

        /// <summary>
        /// Restarts the game track when it ends, so it loops.
        /// </summary>
        void ElementGameMusic_MediaEnded(object sender, RoutedEventArgs e)
        {
            Common.PlayMusic((MediaElement)sender);
        }

        void ElementFrontMusic_MediaOpened(object sender, RoutedEventArgs e)
        {
            Common.PlayMusic(ElementFrontMusic);
        }

        /// <summary>
        /// Called once per frame. A fade counts its timer down with a pre-decrement: while the
        /// result is still above zero the volume moves by 0.01, and when it reaches zero the fade
        /// ends. Example: a fade-in started at 100 raises the volume on 99 frames, capped at
        /// _defaultVolume, then switches to Playing. The whole method is skipped while music is
        /// disabled, so a fade in progress pauses until music is turned back on.
        /// </summary>
        private void UpdateMusic()
        {
            if (Common.IsMusicEnabled)
            {
                if (_gameMusicState == MusicState.FadingOut)
                {
                    if (--_fadeoutTimer <= 0)
                    {
                        _fadeoutTimer = 0;
                        _gameMusicState = MusicState.Stopped;
                        ElementGameMusic.Stop();
                    }
                    else
                    {
                        ElementGameMusic.Volume -= 0.01;
                    }
                }
                else if (_gameMusicState == MusicState.FadingIn)
                {
                    if (--_gameMusicFadeinTimer <= 0)
                    {
                        _gameMusicFadeinTimer = 0;
                        _gameMusicState = MusicState.Playing;
                    }
                    else
                    {
                        ElementGameMusic.Volume += 0.01;

                        if (ElementGameMusic.Volume >= _defaultVolume)
                            ElementGameMusic.Volume = _defaultVolume;
                    }
                }
                if (_frontMusicState == MusicState.FadingOut)
                {
                    if (--_frontMusicFadeoutTimer <= 0)
                    {
                        _frontMusicFadeoutTimer = 0;
                        _frontMusicState = MusicState.Stopped;
                        ElementFrontMusic.Stop();
                    }
                    else
                    {
                        ElementFrontMusic.Volume -= 0.01;
                    }
                }
            }
        }

        /// <summary>
        /// Enables a level's button only when the stored flag for the level before it is true;
        /// level 1 has no predecessor and is always enabled. Example: LevelSelect_4 reads the key
        /// "LevelSelect_3", which _world_LevelComplete writes when level 3 is passed. Buttons
        /// numbered above 15 are skipped and keep their current state.
        /// </summary>
        private void UpdateLevelSelectButtons()
        {
            LevelSelectItem lsi;
            object previousCompleted = null;
            bool enabled = false;
            int levelNo = 0;
            foreach (Button bt in levelSelectButtons.Children)
            {
                levelNo = int.Parse(bt.Name.Replace("LevelSelect_", ""));
                if (levelNo > 15)
                    continue;
                int levelLookup = levelNo - 1;
                if (levelLookup < 1)
                    previousCompleted = true;
                else
                    previousCompleted = StorageHandler.Get("LevelSelect_" + levelLookup.ToString());
                lsi = (LevelSelectItem)bt.Content;

                enabled = false;
                if (previousCompleted != null)
                {
                    // The stored value is cast to bool, so each "LevelSelect_N" key has to hold a
                    // bool.
                    if ((bool)previousCompleted)
                        enabled = true;
                }
                bt.IsEnabled = enabled;
                lsi.SetEnabledState(enabled);
            }
        }

        #endregion

        #region Dialog

        /// <summary>
        /// Game music starts only from Stopped, at volume 0 with a 100-frame fade-in, so moving to
        /// the next level does not restart a track that is already playing.
        /// </summary>
        void beginGame_Click(object sender, RoutedEventArgs e)
        {
            if (_gameMusicState == MusicState.Stopped)
            {
                ElementGameMusic.Volume = 0;
                _gameMusicState = MusicState.FadingIn;
                _gameMusicFadeinTimer = 100;
                Common.PlayMusic(ElementGameMusic);
            }
            Common.PlaySound("intro.mp3");
            FadeLevelBriefOut.Begin();
        }

        void quitLevel_Click(object sender, RoutedEventArgs e)
        {
            Common.PlayClickSound();
            QuitLevel();
        }

        /// <summary>
        /// A _levelNo above 15 means this is the game-complete dialog, so closing it leaves the
        /// game; otherwise it is the help dialog and play resumes.
        /// </summary>
        void closeDialog_Click(object sender, RoutedEventArgs e)
        {
            if (_levelNo > 15)
            {
                QuitLevel();
            }
            else
            {
                Common.PlayClickSound();
                FadeLevelBriefOut.Begin();
            }
        }

        /// <summary>
        /// Begins a 100-frame fade-out of the game music and restarts the front music at full
        /// volume when music is enabled. The dialog is hidden at once, without the fade-out
        /// animation. The camera is reset before ShowFrontEnd replaces the world with the level 0
        /// backdrop.
        /// </summary>
        private void QuitLevel()
        {
            _gameMusicState = MusicState.FadingOut;
            _fadeoutTimer = 100;
            if (Common.IsMusicEnabled)
                ElementFrontMusic.Volume = _defaultVolume;
            Common.PlayMusic(ElementFrontMusic);
            levelBrief.Visibility = Visibility.Collapsed;
            _world.ResetCamera();
            ShowFrontEnd();
        }

        /// <summary>
        /// Resets the current world in place instead of building a new one, then fades the result
        /// dialog away.
        /// </summary>
        void retryLevel_Click(object sender, RoutedEventArgs e)
        {
            Common.PlaySound("powerdown.mp3");
            _world.Retry();
            FadeLevelBriefOut.Begin();
        }

        void nextLevel_Click(object sender, RoutedEventArgs e)
        {
            Common.PlayClickSound();
            // The increment runs before the range check, so after level 15 _levelNo becomes 16;
            // the game-complete dialog and closeDialog_Click both rely on that value.
            _levelNo++;
            if (_levelNo > 15)
            {
                ShowGameCompleteDialog();
            }
            else
            {
                Setup();
                ShowLevelBriefingDialog();
            }
        }

        void cancelGame_Click(object sender, RoutedEventArgs e)
        {
            Common.PlayClickSound();
            QuitLevel();
        }

        #endregion

        #region Highscores

        /// <summary>
        /// Posts a request for one highscore list and tags it with the list kind, which
        /// EndGetHighscores reads back to know which list to replace. The table container is hidden
        /// until a BestOfTotal reply redraws it. A per-user list needs a user name, so without one
        /// no request is sent, and any exception while building or sending a request is caught and
        /// ignored here.
        /// </summary>
        private void LoadHighscores(HighscoreType type)
        {
            highscoresTableContainer.Visibility = Visibility.Collapsed;
            try
            {
                Comms c;
                if (type == HighscoreType.BestOfTotal)
                {
                    c = new Comms(new Uri(Common.WebsiteURL + "game-actions/FetchSandmaniaTotalScores", UriKind.Absolute), "POST", false,
                    new KeyValuePair<string, string>("gamePageID", "489"),
                    new KeyValuePair<string, string>("level", "-1"));
                }
                else if (type == HighscoreType.LevelBest)
                {
                    c = new Comms(new Uri(Common.WebsiteURL + "game-actions/FetchSandmaniaBestLevelScores", UriKind.Absolute), "POST", false,
                    new KeyValuePair<string, string>("gamePageID", "489"),
                    new KeyValuePair<string, string>("level", "-1"));
                }
                else
                {
                    if (Common.Username.Length == 0)
                        return;

                    c = new Comms(new Uri(Common.WebsiteURL + "game-actions/FetchSandmaniaBestUserScores", UriKind.Absolute), "POST", false,
                    new KeyValuePair<string, string>("gamePageID", "489"),
                    new KeyValuePair<string, string>("username", Common.Username));
                }
                c.ResponseComplete += new HttpResponseCompleteEventHandler(EndGetHighscores);
                c.Execute(type);
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Updates the local per-user best for the level, and when a user name is set and the score
        /// is positive, posts the score with a key derived from the score and the user name's
        /// length. Example: score 1000 and a four-letter name give 1000 * 20 = 20000, shifted right
        /// by 3 to 2500.
        /// </summary>
        private void SaveHighscore(int score, int level)
        {
            int ms = score;
            ms *= Common.Username.Length * 5;
            ms = ms >> 3;
            int lvl = level - 1;

            // A guarded index: a level outside the list leaves the per-user bests unchanged, but
            // the submission below still runs.
            if (lvl < _highscores[HighscoreType.UserBest].Count)
            {
                if (score > _highscores[HighscoreType.UserBest][lvl].Score)
                {
                    _highscores[HighscoreType.UserBest][lvl].Score = score;
                    _highscores[HighscoreType.UserBest][lvl].Username = Common.Username;
                    _highscores[HighscoreType.UserBest][lvl].Date = DateTime.Now;
                }
            }

            if (score > 0)
            {
                // if logged in then record
                if (Common.Username.Length > 0)
                {
                    try
                    {
                        Comms c = new Comms(new Uri(Common.WebsiteURL + "game-actions/RegisterHighscore", UriKind.Absolute), "POST", false,
                        new KeyValuePair<string, string>("username", Common.Username),
                        new KeyValuePair<string, string>("gamePageID", "489"),
                        new KeyValuePair<string, string>("score", score.ToString()),
                        new KeyValuePair<string, string>("key", ms.ToString()),
                        new KeyValuePair<string, string>("level", level.ToString()));
                        // The reply runs through EndGetHighscores tagged BestOfTotal, so it
                        // replaces the total list and redraws the table.
                        c.ResponseComplete += new HttpResponseCompleteEventHandler(EndGetHighscores);
                        c.Execute(HighscoreType.BestOfTotal );

                        // The local level best is updated only on the logged-in path, after the
                        // submission has been started.
                        if (score > _highscores[HighscoreType.LevelBest][lvl].Score)
                        {
                            _highscores[HighscoreType.LevelBest][lvl].Score = score;
                            _highscores[HighscoreType.LevelBest][lvl].Username = Common.Username;
                            _highscores[HighscoreType.LevelBest][lvl].Date = DateTime.Now;
                        }
                    }
                    catch (Exception e)
                    {

                    }
                }
            }
        }

        private void RecordGamePlay()
        {
            try
            {
                Comms c = new Comms(new Uri(Common.WebsiteURL + "game-actions/RegisterGamePlay", UriKind.Absolute), "POST", false,
                new KeyValuePair<string, string>("username", Common.Username),
                new KeyValuePair<string, string>("gamePageID", "489"),
                new KeyValuePair<string, string>("instanceID", Common.InstanceID.ToString()));
                c.ResponseComplete += new HttpResponseCompleteEventHandler(EndRecordGamePlay);
                // A null tag is passed because EndRecordGamePlay does nothing with the reply.
                c.Execute(null);
            }
            catch (Exception e)
            {

            }
        }

        private void EndRecordGamePlay(HttpResponseCompleteEventArgs e)
        {

        }

        /// <summary>
        /// Rebuilds the list named by the request tag from the reply's XML and creates the list if
        /// the tag is new. Every element named "s" becomes one entry built from its user, date,
        /// score and level attributes. The list is cleared first, so an empty reply leaves it
        /// empty. Parse throws on a missing or malformed date, score or level value, and no
        /// exception is caught here.
        /// </summary>
        private void EndGetHighscores(HttpResponseCompleteEventArgs e)
        {
            XmlReader xml = XmlReader.Create(new StringReader(e.Response));
            Highscore hs;

            HighscoreType type = (HighscoreType)e.Tag;
            if (!_highscores.ContainsKey(type))
                _highscores.Add(type, new List<Highscore>());

            _highscores[type].Clear();
            while (xml.Read())
            {
                if (xml.NodeType == XmlNodeType.Element)
                {
                    if (xml.Name == "s")
                    {
                        hs = new Highscore
                        {
                            Username = xml.GetAttribute("user"),
                            Date = DateTime.Parse(xml.GetAttribute("date")),
                            Score = int.Parse(xml.GetAttribute("score")),
                            Level = int.Parse(xml.GetAttribute("level"))
                        };
                        _highscores[type].Add(hs);
                    }
                }
            }
            xml.Close();

            // Only the total list has a table on screen; the other lists are read by
            // UpdateLevelHighscoreDisplay.
            if (type == HighscoreType.BestOfTotal)
            { 
                DrawHighscoreTable();
            }
        }

        private void DrawHighscoreTable()
        {
            // A new Highscores control is built on each call and replaces the previous one as the
            // container's child.
            highscoresTable = new Highscores();
            highscoresTable.Build(_highscores[HighscoreType.BestOfTotal]);
            highscoresTableContainer.Child = highscoresTable;
            highscoresTableContainer.Visibility = Visibility.Visible;
        }

        #endregion

        #region Events

        void Content_FullScreenChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Resizes every layer to the new host size and recomputes the camera matrices from the new
        /// stage dimensions, so that click unprojection matches the visible area. The dialog is
        /// centred, the HUD items are placed at fixed distances from the right edge, and the task
        /// bar is centred at the bottom.
        /// </summary>
        private void LayoutRoot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            GameSurface.Width = e.NewSize.Width;
            GameSurface.Height = e.NewSize.Height;
            GameModels.Width = e.NewSize.Width;
            GameModels.Height = e.NewSize.Height;
            GameFront.Width = e.NewSize.Width;
            GameFront.Height = e.NewSize.Height;
            clippingArea.Rect = new Rect(0, 0, e.NewSize.Width, e.NewSize.Height);
            Stage.Dimensions = new Size(GameModels.Width, GameModels.Height);
            Stage.Camera.SetInitialMatrices();

            Canvas.SetLeft(levelBrief, (e.NewSize.Width - levelBriefInner.Width) * 0.5);
            Canvas.SetTop(levelBrief, (e.NewSize.Height - levelBriefInner.Height) * 0.5);

            Canvas.SetLeft(coinImage, e.NewSize.Width - (101.0f));
            Canvas.SetLeft(totalScore, e.NewSize.Width - (71.0f));
            Canvas.SetLeft(currentWeapon, e.NewSize.Width - (58.0f));
            Canvas.SetLeft(remainingShots, e.NewSize.Width - (30.0f));

            // The pickup animation ends at the same X as currentWeapon, so the pickup icon flies
            // into the weapon slot.
            showPowerupPickupDoubleAnimationX.To = e.NewSize.Width - (58.0f);

            Canvas.SetLeft(taskBarBottom, (e.NewSize.Width - taskBarBottom.Width) * 0.5);
            Canvas.SetTop(taskBarBottom, e.NewSize.Height - taskBarBottom.Height);
        }

        #endregion

        #region Menu

        /// <summary>
        /// Loads each menu icon image, hides one icon of each pair, and wires the handlers
        /// crosswise: the "on" icon, shown while a feature is enabled, turns it off when clicked,
        /// and the "off" icon turns it on. UpdateMenuIcons then sets the visible icon of each pair
        /// from the current settings.
        /// </summary>
        private void InitMenu()
        {
            menuNormalSize.Set("images/normalSize.png");
            menuFullSize.Set("images/fullSize.png");
            menuSoundOn.Set("images/soundOn.png");
            menuSoundOff.Set("images/soundOff.png");
            menuMusicOn.Set("images/musicOn.png");
            menuMusicOff.Set("images/musicOff.png");
            menuQuit.Set("images/quit.png");
            menuRestart.Set("images/restart.png");
            menuHelp.Set("images/help.png");
            menuNormalSize.Visibility = Visibility.Collapsed;
            menuSoundOn.Visibility = Visibility.Collapsed;
            menuMusicOn.Visibility = Visibility.Collapsed;

            menuNormalSize.Click += new EventHandler(menuNormalSize_Click);
            menuFullSize.Click += new EventHandler(menuFullSize_Click);

            menuSoundOn.Click += new EventHandler(menuSoundOff_Click);
            menuSoundOff.Click += new EventHandler(menuSoundOn_Click);

            menuMusicOn.Click += new EventHandler(menuMusicOff_Click);
            menuMusicOff.Click += new EventHandler(menuMusicOn_Click);

            menuHelp.Click += new EventHandler(menuHelp_Click);
            menuQuit.Click += new EventHandler(menuQuit_Click);
            menuRestart.Click += new EventHandler(menuRestart_Click);

            taskBarBottom.Opacity = 0.5f;

            UpdateMenuIcons();
        }

        /// <summary>
        /// Help is ignored while any dialog is visible, so it cannot replace a briefing or a result
        /// dialog.
        /// </summary>
        void menuHelp_Click(object sender, EventArgs e)
        {
            if (levelBrief.Visibility == Visibility.Collapsed)
            {
                ShowLevelHelpDialog();
            }
        }

        void menuNormalSize_Click(object sender, EventArgs e)
        {
            Application.Current.Host.Content.IsFullScreen = false;
            Common.PlayClickSound();
            UpdateMenuIcons();
        }

        void menuFullSize_Click(object sender, EventArgs e)
        {
            Application.Current.Host.Content.IsFullScreen = true;
            Common.PlayClickSound();
            UpdateMenuIcons();
        }

        void menuSoundOn_Click(object sender, EventArgs e)
        {
            Common.IsSfxEnabled = true;
            UpdateMenuIcons();
        }

        void menuSoundOff_Click(object sender, EventArgs e)
        {
            Common.IsSfxEnabled = false;
            UpdateMenuIcons();
        }

        /// <summary>
        /// Restores both players' volumes at once; a stopped player still stays silent until
        /// PlayMusic starts it.
        /// </summary>
        void menuMusicOn_Click(object sender, EventArgs e)
        {
            Common.IsMusicEnabled = true;
            UpdateMenuIcons();
            ElementFrontMusic.Volume = _defaultVolume;
            ElementGameMusic.Volume = _defaultVolume;
        }

        void menuMusicOff_Click(object sender, EventArgs e)
        {
            Common.IsMusicEnabled = false;
            UpdateMenuIcons();
            ElementFrontMusic.Volume = 0;
            ElementGameMusic.Volume = 0;
        }

        void menuQuit_Click(object sender, EventArgs e)
        {
            Common.PlayClickSound();
            QuitLevel();
        }

        /// <summary>
        /// Resets the current level and closes any open dialog with its fade-out animation.
        /// </summary>
        void menuRestart_Click(object sender, EventArgs e)
        {
            Common.PlaySound("powerdown.mp3");
            _world.Retry();
            if (levelBrief.Visibility == Visibility.Visible)
            {
                FadeLevelBriefOut.Begin();
            }
        }

        /// <summary>
        /// For each pair, shows the icon for the current setting: the normal-size icon in full
        /// screen and the full-size icon otherwise, and likewise for music and sound. Quit, Restart
        /// and Help are enabled, with tooltips, only in the Game state, so they cannot act on the
        /// front-end backdrop world.
        /// </summary>
        private void UpdateMenuIcons()
        {
            if (Application.Current.Host.Content.IsFullScreen)
            {
                menuFullSize.Visibility = Visibility.Collapsed;
                menuNormalSize.Visibility = Visibility.Visible;
            }
            else
            {
                menuFullSize.Visibility = Visibility.Visible;
                menuNormalSize.Visibility = Visibility.Collapsed;
            }

            if (!Common.IsMusicEnabled)
            {
                menuMusicOn.Visibility = Visibility.Collapsed;
                menuMusicOff.Visibility = Visibility.Visible;
            }
            else
            {
                menuMusicOn.Visibility = Visibility.Visible;
                menuMusicOff.Visibility = Visibility.Collapsed;
            }

            if (!Common.IsSfxEnabled)
            {
                menuSoundOn.Visibility = Visibility.Collapsed;
                menuSoundOff.Visibility = Visibility.Visible;
            }
            else
            {
                menuSoundOn.Visibility = Visibility.Visible;
                menuSoundOff.Visibility = Visibility.Collapsed;
            }

            if (_state == GameState.Game)
            {
                menuQuit.IsEnabled = true;
                menuRestart.IsEnabled = true;
                menuHelp.IsEnabled = true;
                ToolTipService.SetToolTip(menuQuit, "Quit");
                ToolTipService.SetToolTip(menuRestart, "Restart Level");
                ToolTipService.SetToolTip(menuHelp, "Information");
            }
            else
            {
                menuQuit.IsEnabled = false;
                menuRestart.IsEnabled = false;
                menuHelp.IsEnabled = false;
                ToolTipService.SetToolTip(menuQuit, null);
                ToolTipService.SetToolTip(menuRestart, null);
                ToolTipService.SetToolTip(menuHelp, null);
            }
        }

        /// <summary>
        /// The task bar is brighter while the pointer is over it, and InitMenu's 0.5 opacity
        /// returns when the pointer leaves.
        /// </summary>
        void taskBarBottom_MouseEnter(object sender, MouseEventArgs e)
        {
            taskBarBottom.Opacity = 0.9f;
        }

        void taskBarBottom_MouseLeave(object sender, MouseEventArgs e)
        {
            taskBarBottom.Opacity = 0.5f;
        }
        #endregion
    }
}
