/*
 * Runs one level of a physics game. SetupLevel places boxes, springs, connecting lines, powerups
 * and floor markers on a Canvas, Fire launches a projectile sphere, and OnRender drives either the
 * simulation or a recorded playback each frame. Each Update runs 24 fixed sub-steps: integration,
 * contact generation, contact resolution, group sleep damping and impact sounds. When every
 * sleepable body rests during bullet time, CalculatePoints scores how far boxes moved, and after a
 * short countdown MoveComplete applies the level's win rule. Shots, Score and the rest thresholds
 * live in the shared Common and Stage state, and the public UI fields and the UpdateHUD handler
 * must be set before Setup runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Tornado;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CubeTest.Components
{
    /// <summary>
    /// Owns every simulated object of one level. Cube indices follow the order of the
    /// AddBlockToCanvas calls, and both SetupLevel and MoveComplete address boxes by those indices,
    /// so reordering a level's calls changes which box each rule refers to.
    /// </summary>
    public class GameWorld
    {
        /// <summary>
        /// Passed to cData.Reset at the start of every sub-step in GenerateContacts.
        /// </summary>
        public const int MaxContacts = 256;

        /// <summary>
        /// Holds the contacts that GenerateContacts finds and Resolver consumes. It is created in
        /// Setup and reset every sub-step, so contacts never carry over from one sub-step to the
        /// next.
        /// </summary>
        public CollisionData cData;
        public ContactResolver Resolver;
        public IntersectionTests IntersectionTests;

        /// <summary>
        /// Flat faces: the landing markers and lines in the order SetupLevel adds them, then the
        /// floor plane last. Because of that order, MoveComplete can address the markers as
        /// _misc[0] and _misc[1].
        /// </summary>
        private List<Face> _misc = new List<Face>();

        /// <summary>
        /// Boxes in insertion order. Each body's Index equals its position in this list.
        /// </summary>
        private List<Box> _cubes = new List<Box>();
        /// <summary>
        /// Spheres that are not projectiles, powerups included. They are integrated and collided
        /// like other bodies and are removed when collected.
        /// </summary>
        private List<Sphere> _spheres = new List<Sphere>();
        /// <summary>
        /// Fired spheres. Each one stays here until its fade-out completes or it hits a powerup.
        /// </summary>
        private List<Sphere> _projectiles = new List<Sphere>();
        /// <summary>
        /// Contact groups whose averaged motion UpdateGroups uses to drain bodies toward sleep. A
        /// box can belong to more than one group, as level 7 shows.
        /// </summary>
        private List<ContactGroup> _groups = new List<ContactGroup>();

        /// <summary>
        /// Recounted from zero in every bullet-time Update and compared with the number of bodies
        /// that are able to sleep.
        /// </summary>
        private int _totalObjectsAsleep = 0;
        /// <summary>
        /// When true, OnRender skips the simulation and all visual updates but still advances the
        /// recorder frame.
        /// </summary>
        private bool _disable = false;
        private int _level = 2;

        public int LevelNo
        {
            get
            {
                return _level;
            }
        }

        /// <summary>
        /// Selects the projectile that Fire creates and the impact sound in CheckVelocityChanges.
        /// It is only changed through SetCurrentProjectile.
        /// </summary>
        private PowerupType _currentProjectile = PowerupType.None;

        public event EventHandler UpdateHUD;
        public event EventHandler PlaybackComplete;
        public event EventHandler LevelComplete;
        public event EventHandler LevelFail;
        public event EventHandler BonusPickup;

        /// <summary>
        /// Countdown that CalculatePoints starts at 20. While it is non-zero no new scoring runs,
        /// and MoveComplete is called when it reaches 1.
        /// </summary>
        private int _calculatePointsTimer = 0;
        /// <summary>
        /// Records awake, moving boxes during OnRender and replays them backwards for Retry.
        /// </summary>
        private Recorder _recorder = new Recorder();

        /// <summary>
        /// UI elements supplied by the owner. PowerupPickedup, CalculatePoints,
        /// CheckVelocityChanges and SetCurrentProjectile write to these directly, and Dispose drops
        /// the references.
        /// </summary>
        public Image bonusWeaponPickup;
        public Image currentWeapon;
        public DoubleAnimation showPowerupPickupDoubleAnimationX;
        public DoubleAnimation showPowerupPickupDoubleAnimationY;
        public DoubleAnimation showPointsGainedDoubleAnimationY;
        public Storyboard showPointsGained;
        public Storyboard showPowerupPickup;

        public TextBlock currentPoints;

        private Canvas _gameModels = null;

        /// <summary>
        /// Springs in creation order. UpdateObjects picks them by index for each level, so this
        /// order must match the cube pairs used there.
        /// </summary>
        private List<Spring> _springs = new List<Spring>();
        private List<ConnectingLine> _lines = new List<ConnectingLine>();

        /// <summary>
        /// Set once LevelComplete or LevelFail is raised. It stops both MoveComplete and the
        /// missed-shot check in Update from raising an outcome again.
        /// </summary>
        private bool _gameOver = false;
        /// <summary>
        /// Used only on level 13: the latest revolution count of its target box, which MoveComplete
        /// compares against 5.
        /// </summary>
        private int _revolutionCount = 0;

        /// <summary>
        /// Only stores the canvas and the level number; nothing is built until Setup.
        /// </summary>
        public GameWorld(Canvas gameModels, int levelNo)
        {
            _level = levelNo;
            _gameModels = gameModels;
        }

        /// <summary>
        /// Detaches the recorder, strips faces and lines from the canvas, disposes every object and
        /// releases the UI references. The collections are then set to null, so this instance
        /// cannot be set up again afterwards.
        /// </summary>
        public void Dispose()
        {
            _recorder.Finished -= _recorder_Finished;
            _recorder.Dispose();

            // Walks backwards so that RemoveAt never shifts children not yet visited. Only Face
            // and Line children are removed, and any other canvas content is left in place.
            for (int i = _gameModels.Children.Count - 1; i >= 0; i--)
            {
                if (_gameModels.Children[i] is Face || _gameModels.Children[i] is Line)
                {
                    _gameModels.Children.RemoveAt(i);
                }
            }

            foreach (Box cube in _cubes)
            {
                cube.Dispose();
            }

            foreach (Sphere sphere in _spheres)
            {
                sphere.Dispose();
            }

            foreach (Sphere projectile in _projectiles)
            {
                projectile.Dispose();
            }

            foreach (Face face in _misc)
            {
                face.Dispose();
                
            }

            foreach (ConnectingLine line in _lines)
            {
                line.Dispose();
            }

            foreach (Spring spring in _springs)
            {
                spring.Dispose();
            }

            _cubes.Clear();
            _spheres.Clear();
            _projectiles.Clear();
            _misc.Clear();
            _lines.Clear();
            _springs.Clear();

            bonusWeaponPickup = null;
            currentWeapon = null;
            showPowerupPickupDoubleAnimationX = null;
            showPowerupPickupDoubleAnimationY = null;
            showPointsGainedDoubleAnimationY = null;
            showPointsGained = null;
            currentPoints = null;
            showPowerupPickup = null;

            foreach (ContactGroup cg in _groups)
            {
                cg.Dispose();
            }

            _groups.Clear();

            _cubes = null;
            _spheres = null;
            _projectiles = null;
            _groups = null;
            _misc = null;
            _gameModels = null;

            // cData is created in Setup, so Dispose expects Setup to have run first.
            cData.Dispose();
            cData = null;
            Resolver = null;
            IntersectionTests = null;
            
        }

        /// <summary>
        /// Resets the scoring state and creates the collision storage, intersection tests and
        /// resolver that every sub-step uses, then lays out the level.
        /// </summary>
        public void Setup()
        {
            _calculatePointsTimer = 0;
            cData = new CollisionData(100);
            IntersectionTests = new IntersectionTests();
            Resolver = new ContactResolver(2048, 0.01f, 0.01f);
            _recorder.Clear();
            _recorder.Finished += _recorder_Finished;

            // Common.Score is shared static state, so starting a level wipes any earlier total.
            Common.Score = 0;
            _gameOver = false;
            _revolutionCount = 0;

            SetupLevel(_level);            
        }

        /// <summary>
        /// Forwards the end of recorder playback. PlaybackComplete is invoked directly, so it needs
        /// a subscriber by the time playback ends.
        /// </summary>
        void _recorder_Finished(object sender, EventArgs e)
        {
            this.PlaybackComplete(this, EventArgs.Empty);
        }

        /// <summary>
        /// Builds a level by number. It sets the shared rest thresholds and shot count, then adds
        /// boxes whose list order fixes the indices used below and in MoveComplete, followed by
        /// groups, springs, lines and markers, and finally the starting weapon and floor. A number
        /// with no case gets only the floor and the Football weapon.
        /// </summary>
        private void SetupLevel(int level)
        {
            string floorImage = "metal.jpg";

            // Default weapon; any case that does not set startingWeapon keeps Football.
            PowerupType startingWeapon = PowerupType.Football;
            switch (level)
            {
                case 0:

                    // LowGroupMotion is the per-body motion below which UpdateGroups drains
                    // Motion. LowGroupMotionScaler scales how much is drained on each sub-step.
                    Common.LowGroupMotion = 0.04f; 
                    Common.LowGroupMotionScaler = 0.1f;
                   

                    Common.Shots =  3;

                    floorImage = "woodFloor.jpg";

                    // Cubes 0 to 8 are nine stone blocks at height 96, spaced 10 apart along x
                    // with no block at x = -5.
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(-45, 96, 0), 8), 0);
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(-35, 96, 0), 8), 0);
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(-25, 96, 0), 8), 0);

                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(-15, 96, 0), 8), 0);
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(5, 96, 0), 8), 0);

                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(15, 96, 0), 8), 0);
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(25, 96, 0), 8), 0);
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(35, 96, 0), 8), 0);
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(45, 96, 0), 8), 0);

                    // Hides the nine stones and sets each one moving up and down between 96 and
                    // 110. The third argument, 2 plus NextDouble, falls in [2, 3), and each body's
                    // acceleration is overridden with -Common.Gravity.
                    for (int i = 0; i < 9; i++)
                    {
                        _cubes[i].Body.Acceleration.Y = -Common.Gravity;
                        _cubes[i].SetMovementUpDown(96, 110, 2 + Common.Random.NextDouble(), 0.01f);
                        _cubes[i].Visibility = Visibility.Collapsed;
                        foreach (Face face in _cubes[i].Children)
                        {
                            face.Visibility = Visibility.Collapsed;
                        }
                   }


                    // These locals belong to the whole switch block, so cases 4 and 7 reassign
                    // stiffness, damping and spring instead of declaring them again.
                    double stiffness = 3;
                    double damping = 25;

                    // Spring i is built on stone i's body, and UpdateObjects later applies it to
                    // crate i + 9. Damping varies per spring and ranges from 24 to 27.
                    Spring spring = new Spring(new Vector3(0, 4, 0), _cubes[0].Body, new Vector3(0, 0, 0), stiffness, damping);
                    _springs.Add(spring);

                    spring = new Spring(new Vector3(0, 4, 0), _cubes[1].Body, new Vector3(0, 0, 0), stiffness, damping + 2);
                    _springs.Add(spring);

                    spring = new Spring(new Vector3(0, 4, 0), _cubes[2].Body, new Vector3(0, 0, 0), stiffness, damping -1);
                    _springs.Add(spring);

                    spring = new Spring(new Vector3(0, 4, 0), _cubes[3].Body, new Vector3(0, 0, 0), stiffness, damping + 1.5);
                    _springs.Add(spring);

                    spring = new Spring(new Vector3(0, 4, 0), _cubes[4].Body, new Vector3(0, 0, 0), stiffness, damping + 0);
                    _springs.Add(spring);

                    spring = new Spring(new Vector3(0, 4, 0), _cubes[5].Body, new Vector3(0, 0, 0), stiffness, damping - 0.5);
                    _springs.Add(spring);

                    spring = new Spring(new Vector3(0, 4, 0), _cubes[6].Body, new Vector3(0, 0, 0), stiffness, damping + 2);
                    _springs.Add(spring);

                    spring = new Spring(new Vector3(0, 4, 0), _cubes[7].Body, new Vector3(0, 0, 0), stiffness, damping + 0);
                    _springs.Add(spring);

                    spring = new Spring(new Vector3(0, 4, 0), _cubes[8].Body, new Vector3(0, 0, 0), stiffness, damping + 0);
                    _springs.Add(spring);



                    // Cubes 9 to 17 are lettered crates. Each one hangs below the stone that has
                    // the same x.
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-45, 80, -10), 8, TextureFactory.Crate_C), 1);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-35, 90, -10), 8, TextureFactory.Crate_U), 1);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-25, 85, -10), 8, TextureFactory.Crate_B), 1);
                    
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-15, 95, -10), 8, TextureFactory.Crate_E), 1);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(5, 75, -10), 8, TextureFactory.Crate_M), 1);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(15, 105, -10), 8, TextureFactory.Crate_A), 1);
                    
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(25, 95, -10), 8, TextureFactory.Crate_N), 1);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(35, 85, -10), 8, TextureFactory.Crate_I), 1);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(45, 85, -10), 8, TextureFactory.Crate_A), 1);

                    // Each line joins stone i to crate i + 9. The index arguments 5 and cap are
                    // passed straight through to ConnectingLine.
                    int cap = 4;
                    AddLineToCanvas(_cubes[0], _cubes[9], 5, cap);
                    AddLineToCanvas(_cubes[1], _cubes[10], 5, cap);
                    AddLineToCanvas(_cubes[2], _cubes[11], 5, cap);
                    AddLineToCanvas(_cubes[3], _cubes[12], 5, cap);
                    AddLineToCanvas(_cubes[4], _cubes[13], 5, cap);
                    AddLineToCanvas(_cubes[5], _cubes[14], 5, cap);
                    AddLineToCanvas(_cubes[6], _cubes[15], 5, cap);
                    AddLineToCanvas(_cubes[7], _cubes[16], 5, cap);
                    AddLineToCanvas(_cubes[8], _cubes[17], 5, cap);

                    // AddBlockToCanvas puts every body to sleep, so level 0 wakes all of them
                    // here. This level adds no contact group.
                    foreach (Box cube in _cubes)
                    {
                        cube.Body.SetAwake(true);
                    }
                    

                    break;

                case 1:

                    Common.LowGroupMotion = 0.04f; 
                    Common.LowGroupMotionScaler = 0.1f;
                   

                    Common.Shots = 3;

                    floorImage = "woodFloor.jpg";

                    // Cubes 0–3 are stones, 4–8 a pyramid of crates, and 9 the value-4 top crate
                    // that MoveComplete checks against the 40 by 40 marker centred at z = 28.
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(-18, 4, 0), 8), 0);
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(-6, 4, 0), 8), 0);
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(6, 4, 0), 8), 0);
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(18, 4, 0), 8), 0);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-12, 12, 0), 8, TextureFactory.Crate), 1);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 12, 0), 8, TextureFactory.Crate), 1);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(12, 12, 0), 8, TextureFactory.Crate), 1);
                   
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-6, 20, 0), 8, TextureFactory.Crate), 1);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(6, 20, 0), 8, TextureFactory.Crate), 1);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 28, 0), 8, TextureFactory.Crate_S), 4);

                    //Landing slot
                    AddLandingMarkerToCanvas(new Vector3(0, 0, 28), 40, 40);

                    // Puts every sleepable box into one shared group.
                    AddAllToGroup();

                    break;

                case 2:

                    Common.LowGroupMotion = 0.2f; 
                    Common.LowGroupMotionScaler = 0.18f;

                    Common.Shots = 3;

                    floorImage = "woodFloor.jpg";

                    // Three columns at z = -30, 0 and 30: cubes 0–2 are stones, 3–5 and 6–8 are
                    // crates, and 9–11 are the value-4 tops.
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(0, 4, -30), 8), 0);
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(0, 4, 0), 8), 0);
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(0, 4, 30), 8), 0);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 12, -30), 8, TextureFactory.Crate), 1);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 12, 0), 8, TextureFactory.Crate), 1);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 12, 30), 8, TextureFactory.Crate), 1);
                   
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 20, -30), 8, TextureFactory.Crate), 1);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 20, 0), 8, TextureFactory.Crate), 1);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 20, 30), 8, TextureFactory.Crate), 1);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 28, -30), 8, TextureFactory.Crate_S), 4);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 28, 0), 8, TextureFactory.Crate_S), 4);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 28, 30), 8, TextureFactory.Crate_S), 4);

                    //Landing slot
                    AddLandingMarkerToCanvas(new Vector3(0, 0, -14), 20, 20);
                    AddLandingMarkerToCanvas(new Vector3(0, 0, 16), 20, 20);

                    // One group per column. Group k gets cubes k, k + 3, k + 6 and k + 9, so each
                    // group's motion is the average over a single column.
                    _groups.Add(new ContactGroup());

                    _groups.Add(new ContactGroup());

                    _groups.Add(new ContactGroup());

                    _groups[0].Add(_cubes[0].Body);
                    _groups[1].Add(_cubes[1].Body);
                    _groups[2].Add(_cubes[2].Body);

                    _groups[0].Add(_cubes[3].Body);
                    _groups[1].Add(_cubes[4].Body);
                    _groups[2].Add(_cubes[5].Body);

                    _groups[0].Add(_cubes[6].Body);
                    _groups[1].Add(_cubes[7].Body);
                    _groups[2].Add(_cubes[8].Body);

                    _groups[0].Add(_cubes[9].Body);
                    _groups[1].Add(_cubes[10].Body);
                    _groups[2].Add(_cubes[11].Body);
                    
                    break;
                case 3:

                    Common.LowGroupMotion = 0.2f; 
                    Common.LowGroupMotionScaler = 0.18f;

                    Common.Shots = 4;

                    floorImage = "woodFloor.jpg";

                    // Cubes 0–3 are stones and 4–7 crates. Cubes 8–11 alternate with value-4
                    // crates at 9 and 11, cubes 12–13 are value-4 tops, and 14 is the stone under
                    // the powerup. The four value-4 crates are the targets that MoveComplete
                    // counts.
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(-20, 4, -20), 8), 0);
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(-30, 4, 0), 8), 0);
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(20, 4, -20), 8), 0);
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(30, 4, 0), 8), 0);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-20, 12, -20), 8, TextureFactory.Crate), 1);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-30, 12, 0), 8, TextureFactory.Crate), 1);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(20, 12, -20), 8, TextureFactory.Crate), 1);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(30, 12, 0), 8, TextureFactory.Crate), 1);
                   
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-20, 20, -20), 8, TextureFactory.Crate), 1);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-30, 20, 0), 8, TextureFactory.Crate_S), 4);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(20, 20, -20), 8, TextureFactory.Crate), 1);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(30, 20, 0), 8, TextureFactory.Crate_S), 4);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-20, 28, -20), 8, TextureFactory.Crate_S), 4);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(20, 28, -20), 8, TextureFactory.Crate_S), 4);

                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(0, 4, 30), 8), 0);

                    AddPowerupToCanvas(ObjectFactory.CreateCannonBallBonus(new Vector3(0, 12, 30), 1), 1);

                    // The groups follow the four columns, and stone 14 joins no group.
                    _groups.Add(new ContactGroup());
                    _groups.Add(new ContactGroup());
                    _groups.Add(new ContactGroup());
                    _groups.Add(new ContactGroup());

                    _groups[0].Add(_cubes[0].Body);
                    _groups[1].Add(_cubes[1].Body);
                    _groups[2].Add(_cubes[2].Body);
                    _groups[3].Add(_cubes[3].Body);

                    _groups[0].Add(_cubes[4].Body);
                    _groups[1].Add(_cubes[5].Body);
                    _groups[2].Add(_cubes[6].Body);
                    _groups[3].Add(_cubes[7].Body);

                    _groups[0].Add(_cubes[8].Body);
                    _groups[1].Add(_cubes[9].Body);
                    _groups[2].Add(_cubes[10].Body);
                    _groups[3].Add(_cubes[11].Body);

                    _groups[0].Add(_cubes[12].Body);
                    _groups[2].Add(_cubes[13].Body);
                    break;

                case 4:

                    Common.LowGroupMotion = 0.2f; 
                    Common.LowGroupMotionScaler = 0.18f;

                    Common.Shots = 1;

                    floorImage = "woodFloor.jpg";

                    startingWeapon = PowerupType.CannonBall;

                    // Cube 0 is a stone at 56, just below the ceiling plane GenerateContacts adds
                    // for this level. Cube 1 is a hammer tied to it by a spring and a line, cubes
                    // 2–3 are stones, and 4–6 form the crate stack held by group 0.
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(0, 56, 0), 8), 0);
                    AddBlockToCanvas(ObjectFactory.CreateHammer(new Vector3(0, 25, 0), 8, TextureFactory.Metal), 1);

                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(-6, 4, 14), 8), 0);
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(6, 4, 14), 8), 0);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 12, 14), 8, TextureFactory.Crate, 5), 1);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 20, 14), 8, TextureFactory.Crate, 5), 1);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 28, 14), 8, TextureFactory.Crate_S, 5), 4);

                    

                    // The spring's anchor body gets its acceleration set to -Common.Gravity.
                    _cubes[0].Body.Acceleration.Y = -Common.Gravity;

                    //Hardcoded because we cannot acces a specific cube added to the canvas easily since AddBlockToCanvas doesnt return the object
                    _cubes[1].Body.CanSleep = false;
                    // With CanSleep false, Update counts this box as moving and leaves it out of
                    // the all-asleep check, and AddAllToGroup would skip it.
                    _cubes[1].Body.SetAwake(true);
                    // Stiffer and less damped than level 0: stiffness 5 and damping 15.
                    stiffness = 5;
                    damping = 15;
                    spring = new Spring(new Vector3(0, 4, 0), _cubes[0].Body, new Vector3(0, 0, 0), stiffness, damping);
                    _springs.Add(spring);

                    AddLineToCanvas(_cubes[0], _cubes[1], 5, 4);

                    //Landing slot
                    AddLandingMarkerToCanvas(new Vector3(0, 0, 36), 20, 20);


                    _groups.Add(new ContactGroup());
                    _groups[0].Add(_cubes[4].Body);
                    _groups[0].Add(_cubes[5].Body);
                    _groups[0].Add(_cubes[6].Body);

                    break;
                case 5:

                    /*
                        4                        
                        28                       
                    */

                    Common.LowGroupMotion = 0.2f; 
                    // Cube 3, the value-4 top crate, must land in the marker centred at z = 4.
                    Common.LowGroupMotionScaler = 0.18f;

                    Common.Shots = 1;

                    floorImage = "woodFloor.jpg";

                    startingWeapon = PowerupType.CannonBall;

                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(0, 4, -10), 8), 0);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 12, -10), 8, TextureFactory.Crate), 1);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 20, -10), 8, TextureFactory.Crate), 1);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 28, -10), 8, TextureFactory.Crate_S), 4);

                    //Landing slot
                    AddLandingMarkerToCanvas(new Vector3(0, 0, 4), 20, 20);

                    AddAllToGroup();

                    break;

                case 6:

                    /*
                    4             4             4
                    12    S & S   12    &   S   12
                    20            20            20
                    
                    */

                    Common.LowGroupMotion = 0.2f; 
                    Common.LowGroupMotionScaler = 0.18f;

                    Common.Shots = 3;

                    floorImage = "woodFloor.jpg";

                    startingWeapon = PowerupType.CannonBall;

                    // Three columns at x = -8, 0 and 8, each a stone, a value-4 crate at height 12
                    // and a plain crate at 20. MoveComplete wants every middle crate still at
                    // height and every top crate pushed to z ≥ 4.
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(-8, 4, 0), 8), 0);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-8, 12, 0), 8, TextureFactory.Crate_S), 4);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-8, 20, 0), 8, TextureFactory.Crate), 1);

                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(0, 4, 0), 8), 0);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 12, 0), 8, TextureFactory.Crate_S), 4);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 20, 0), 8, TextureFactory.Crate), 1);

                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(8, 4, 0), 8), 0);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(8, 12, 0), 8, TextureFactory.Crate_S), 4);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(8, 20, 0), 8, TextureFactory.Crate), 1);

                    AddAllToGroup();

                    break;
                case 7:

                    /*
                        56                      56
                            40                      40
                        4                                4
                                                    S 12 S
                                 
                                 
                    */

                    Common.LowGroupMotion = 0.2f; 
                    Common.LowGroupMotionScaler = 0.18f;

                    Common.Shots = 3;

                    floorImage = "woodFloor.jpg";

                    startingWeapon = PowerupType.CannonBall;

                    // Cubes 0 and 2 are stones at 56 carrying hammers 1 and 3 on springs. Cubes
                    // 4–6 and 7–9 are stacks at z = 20, and their tops, 6 and 9, must reach the
                    // markers at x = -20 and 20.
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(0, 56, 10), 8), 0);
                    AddBlockToCanvas(ObjectFactory.CreateHammer(new Vector3(0, 40, 10), 8, TextureFactory.Metal), 1);

                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(0, 56, -10), 8), 0);
                    AddBlockToCanvas(ObjectFactory.CreateHammer(new Vector3(0, 40, -10), 8, TextureFactory.Metal), 1);

                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(-20, 4, 20), 8), 0);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-20, 12, 20), 8, TextureFactory.Crate, 5), 1);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-20, 20, 20), 8, TextureFactory.Crate_S, 5), 4);
                    
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(20, 4, 20), 8), 0);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(20, 12, 20), 8, TextureFactory.Crate, 5), 1);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(20, 20, 20), 8, TextureFactory.Crate_S, 5), 4);

                    // Groups 0 and 1 hold the two stacks. AddAllToGroup below adds a third group
                    // with the same six boxes, because cubes 0–3 are made unsleepable before it
                    // runs.
                    _groups.Add(new ContactGroup());
                    _groups.Add(new ContactGroup());

                    _groups[0].Add(_cubes[4].Body);
                    _groups[0].Add(_cubes[5].Body);
                    _groups[0].Add(_cubes[6].Body);

                    _groups[1].Add(_cubes[7].Body);
                    _groups[1].Add(_cubes[8].Body);
                    _groups[1].Add(_cubes[9].Body);


                    _cubes[0].Body.Acceleration.Y = -Common.Gravity;
                    _cubes[0].Body.CanSleep = false;
                    _cubes[0].Body.SetAwake(true);

                    _cubes[1].Body.CanSleep = false;
                    _cubes[1].Body.SetAwake(true);

                    _cubes[2].Body.Acceleration.Y = -Common.Gravity;
                    _cubes[2].Body.CanSleep = false;
                    _cubes[2].Body.SetAwake(true);

                    _cubes[3].Body.CanSleep = false;
                    _cubes[3].Body.SetAwake(true);
                    // Both anchors move left and right between -20 and 20; the second anchor has
                    // its last two arguments negated.
                    _cubes[0].SetMovementLeftRight(-20, 20, 2, 0.01f);
                    _cubes[2].SetMovementLeftRight(-20, 20, -2, -0.01f);

                    stiffness = 5;
                    damping = 15;
                    spring = new Spring(new Vector3(0, 4, 0), _cubes[0].Body, new Vector3(0, 0, 0), stiffness, damping);
                    _springs.Add(spring);

                    spring = new Spring(new Vector3(0, 4, 0), _cubes[2].Body, new Vector3(0, 0, 0), stiffness, damping);
                    _springs.Add(spring);

                    AddLineToCanvas(_cubes[0], _cubes[1], 5, 4);
                    AddLineToCanvas(_cubes[2], _cubes[3], 5, 4);

                    //Landing slot
                    AddLandingMarkerToCanvas(new Vector3(-20, 0, 38), 30, 30);
                    AddLandingMarkerToCanvas(new Vector3(20, 0, 38), 30, 30);
                    AddAllToGroup();

                    break;
                case 8:
                    /*
                                
                        4                        
                        28                       
                    */

                    Common.LowGroupMotion = 0.2f; 
                    Common.LowGroupMotionScaler = 0.18f;

                    Common.Shots = 1;

                    floorImage = "woodFloor.jpg";

                    startingWeapon = PowerupType.CannonBall;

                    // The same stack as level 5, but the marker sits behind it at z = -24.
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(0, 4, -10), 8), 0);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 12, -10), 8, TextureFactory.Crate), 1);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 20, -10), 8, TextureFactory.Crate), 1);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 28, -10), 8, TextureFactory.Crate_S), 4);

                    //Landing slot
                    AddLandingMarkerToCanvas(new Vector3(0, 0, -24), 20, 20);

                    AddAllToGroup();

                    break;

                case 9:

                    /*
                             
                        4                28
                        12               20
                        20
                    

                    */

                    Common.LowGroupMotion = 0.2f; 
                    Common.LowGroupMotionScaler = 0.18f;

                    Common.Shots = 1;

                    floorImage = "woodFloor.jpg";

                    startingWeapon = PowerupType.Football;


                    // Cubes 0–1 are a stone stack carrying the cannon ball bonus at height 20.
                    // Cubes 2–5 are a crate stack whose value-4 top, cube 5, must reach the marker
                    // at z = 38.
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(0, 4, 20), 8), 0);
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(0, 12, 20), 8), 0);
                    
                    // This crate is added with value 0, so moving it scores no distance points.
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 4, -14), 8, TextureFactory.Crate), 0);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 12, -14), 8, TextureFactory.Crate), 1);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 20, -14), 8, TextureFactory.Crate), 1);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 28, -14), 8, TextureFactory.Crate_S), 4);
                    
                    AddPowerupToCanvas(ObjectFactory.CreateCannonBallBonus(new Vector3(0, 20, 20), 1), 1);
                    
                    //Landing slot
                    AddLandingMarkerToCanvas(new Vector3(0, 0, 38), 30, 30);

                    AddAllToGroup();
                    break;

                case 10:

                    /*
                    
                    
                                                      56                       
                        4                40                ()       ()          
                        12               12                12       12          
                                         20
                    
                    */

                    Common.LowGroupMotion = 0.02f;
                    Common.LowGroupMotionScaler = 0.18f;

                    Common.Shots = 2;

                    floorImage = "woodFloor.jpg";

                    // Outer stones 0 and 3 and the whole height-12 row, cubes 4–7, have value 1,
                    // while the inner bottoms 1 and 2 have value 0. Cubes 8 and 9 are value-4
                    // stone-textured crates that must both land in the central 40 by 40 marker.
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(-38, 4, 20), 8), 1);
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(-6, 4, 0), 8), 0);
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(6, 4, 0), 8), 0);
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(38, 4, 20), 8), 1);

                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(-38, 12, 20), 8), 1);
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(-6, 12, 0), 8), 1);
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(6, 12, 0), 8), 1);
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(38, 12, 20), 8), 1);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-6, 20, 0), 8, TextureFactory.StoneBlock_S, 120), 4);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(6, 20, 0), 8, TextureFactory.StoneBlock_S, 120), 4);

                    AddPowerupToCanvas(ObjectFactory.CreateCannonBallBonus(new Vector3(-38, 20, 20), 2), 1);
                    AddPowerupToCanvas(ObjectFactory.CreateCannonBallBonus(new Vector3(38, 20, 20), 2), 1);


                    //Landing slot
                    AddLandingMarkerToCanvas(new Vector3(0, 0, 0), 40, 40);

                    // One group per column: the outer columns hold cubes 0 and 4, and 3 and 7; the
                    // inner columns hold 1, 5 and 8, and 2, 6 and 9.
                    _groups.Add(new ContactGroup());
                    _groups.Add(new ContactGroup());
                    _groups.Add(new ContactGroup());
                    _groups.Add(new ContactGroup());

                    _groups[0].Add(_cubes[0].Body);
                    _groups[0].Add(_cubes[4].Body);
     
                    _groups[1].Add(_cubes[1].Body);
                    _groups[1].Add(_cubes[5].Body);
                    _groups[1].Add(_cubes[8].Body);

                    _groups[2].Add(_cubes[2].Body);
                    _groups[2].Add(_cubes[6].Body);
                    _groups[2].Add(_cubes[9].Body);

                    _groups[3].Add(_cubes[3].Body);
                    _groups[3].Add(_cubes[7].Body);
                    break;


                case 11:

                    /*
                    
                                                      S 4 S                     
                        S 4 S                                  
                         4
                    

                    */

                    Common.LowGroupMotion = 0.04f; 
                    Common.LowGroupMotionScaler = 0.1f;


                    Common.Shots = 3;

                    floorImage = "woodFloor.jpg";

                    startingWeapon = PowerupType.PlasmaBall;

                    //Setup Crates
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-10, 4, -10), 8, TextureFactory.Crate), 1);
                    // Five crates sit at height 4, four at 12 and four at 20. Cube 13, the value-4
                    // top, must land in the 20 by 20 marker at the origin.
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(10, 4, -10), 8, TextureFactory.Crate), 1);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 4, 0), 8, TextureFactory.Crate), 1);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-10, 4, 10), 8, TextureFactory.Crate), 1);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(10, 4, 10), 8, TextureFactory.Crate), 1);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-5, 12, -5), 8, TextureFactory.Crate), 1);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(5, 12, -5), 8, TextureFactory.Crate), 1);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-5, 12, 5), 8, TextureFactory.Crate), 1);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(5, 12, 5), 8, TextureFactory.Crate), 1);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-5, 20, -5), 8, TextureFactory.Crate), 1);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(5, 20, -5), 8, TextureFactory.Crate), 1);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-5, 20, 5), 8, TextureFactory.Crate), 1);
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(5, 20, 5), 8, TextureFactory.Crate), 1);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 28, 0), 8, TextureFactory.StoneBlock_S, 120), 4);

                    AddLandingMarkerToCanvas(new Vector3(0, 0, 0), 20, 20);

                    AddAllToGroup();
                    break;

                case 12:

                    /*
                 
                     ()
                     ()
                     
                    */

                    Common.LowGroupMotion = 0.04f; 
                    Common.LowGroupMotionScaler = 0.1f;


                    Common.Shots = 3;

                    floorImage = "woodFloor.jpg";

                    startingWeapon = PowerupType.PlasmaBall;


                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 4, 0), 8, TextureFactory.Crate), 1);
                    
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 12, 0), 8, TextureFactory.Crate), 1);
                   
                    // Cube 2 is the value-4 top. The level is won once its z passes 58, beyond the
                    // line placed at z = 50.
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 20, 0), 8, TextureFactory.StoneBlock_S, 120), 4);

                    ///Box line
                    AddLandingLineToCanvas(new Vector3(0, 0, 50), 128, 8);

                    AddAllToGroup();
                    break;
                case 13:
                    /*
                                            ()
                                 
                    */

                    Common.LowGroupMotion = 0.04f; 
                    Common.LowGroupMotionScaler = 0.1f;


                    Common.Shots = 1;

                    floorImage = "woodFloor.jpg";

                    startingWeapon = PowerupType.PlasmaBall;

                    // Cube 2, the value-4 crate resting on these two stones, is the box whose
                    // turns CheckVelocityChanges counts for this level.
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(0, 4, -10), 8), 1);
                   
                    AddBlockToCanvas(ObjectFactory.CreateStoneBlock(new Vector3(0, 12, -10), 8), 1);
                   
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 20, -10), 8, TextureFactory.Crate_S), 4);

                    AddAllToGroup();
                    break;

                case 14:
                    /*
                                            []
                                []                  []
                                        []
                     [] 
                                []
                                       [] 
                                []                  []
                                          []
                    */

                    Common.LowGroupMotion = 0.04f; 
                    Common.LowGroupMotionScaler = 0.1f;


                    Common.Shots =  4;

                    floorImage = "woodFloor.jpg";

                    startingWeapon = PowerupType.CannonBall;

                    // Five columns at x = -30, -15, 0, 15 and 30, each two crates and a value-4
                    // top. Indices run column by column, three per column.
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-30, 4, 10), 8, TextureFactory.Crate), 1);                
         
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-30, 12, 10), 8, TextureFactory.Crate), 1);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-30, 20, 10), 8, TextureFactory.StoneBlock_S, 100), 4);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-15, 4, 0), 8, TextureFactory.Crate), 1);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-15, 12, 0), 8, TextureFactory.Crate), 1);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-15, 20, 0), 8, TextureFactory.StoneBlock_S, 100), 4);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 4, -10), 8, TextureFactory.Crate), 1);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 12, -10), 8, TextureFactory.Crate), 1);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 20, -10), 8, TextureFactory.StoneBlock_S, 100), 4);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(15, 4, 0), 8, TextureFactory.Crate), 1);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(15, 12, 0), 8, TextureFactory.Crate), 1);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(15, 20, 0), 8, TextureFactory.StoneBlock_S, 100), 4);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(30, 4, 10), 8, TextureFactory.Crate), 1);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(30, 12, 10), 8, TextureFactory.Crate), 1);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(30, 20, 10), 8, TextureFactory.StoneBlock_S, 100), 4);


                    AddPowerupToCanvas(ObjectFactory.CreatePlasmaBallBonus(new Vector3(-30, 3, -10), 2), 1);
                    AddPowerupToCanvas(ObjectFactory.CreatePlasmaBallBonus(new Vector3(30, 3, -10), 2), 1);


                    // Four groups take the first four columns; the fifth column, cubes 12–14,
                    // joins no group.
                    _groups.Add(new ContactGroup());
                    _groups.Add(new ContactGroup());
                    _groups.Add(new ContactGroup());
                    _groups.Add(new ContactGroup());

                    for(int i = 0; i < 3; i++)
                    {
                        _groups[0].Add(_cubes[i].Body);
                    }

                    for (int i = 3; i < 6; i++)
                    {
                        _groups[1].Add(_cubes[i].Body);
                    }

                    for (int i = 6; i < 9; i++)
                    {
                        _groups[2].Add(_cubes[i].Body);
                    }

                    for (int i = 9; i < 12; i++)
                    {
                        _groups[3].Add(_cubes[i].Body);
                    }

                    break;

                case 15:
                    /*
                          
                                                     
                     [] 
              [] 
         [] 
   [] 
                                                  [] 
                    */

                    Common.LowGroupMotion = 0.04f; 
                    Common.LowGroupMotionScaler = 0.1f;


                    Common.Shots = 4;

                    floorImage = "woodFloor.jpg";

                    startingWeapon = PowerupType.CannonBall;

                    // Nine two-box stacks, each a crate under a value-4 crate, so stack k is cubes
                    // 2k and 2k + 1.
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-50, 4, 10), 8, TextureFactory.Crate), 1);
          
                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-50, 12, 10), 8, TextureFactory.Crate_S), 4);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-25, 4, 10), 8, TextureFactory.Crate), 1);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-25, 12, 10), 8, TextureFactory.Crate_S), 4);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 4, 10), 8, TextureFactory.Crate), 1);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(0, 12, 10), 8, TextureFactory.Crate_S), 4);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(25, 4, 10), 8, TextureFactory.Crate), 1);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(25, 12, 10), 8, TextureFactory.Crate_S), 4);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(50, 4, 10), 8, TextureFactory.Crate), 1);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(50, 12, 10), 8, TextureFactory.Crate_S), 4);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-25, 4, -10), 8, TextureFactory.Crate), 1);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-25, 12, -10), 8, TextureFactory.Crate_S), 4);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(25, 4, -10), 8, TextureFactory.Crate), 1);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(25, 12, -10), 8, TextureFactory.Crate_S), 4);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-25, 4, 30), 8, TextureFactory.Crate), 1);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(-25, 12, 30), 8, TextureFactory.Crate_S), 4);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(25, 4, 30), 8, TextureFactory.Crate), 1);

                    AddBlockToCanvas(ObjectFactory.CreateCrate(new Vector3(25, 12, 30), 8, TextureFactory.Crate_S), 4);

                    AddPowerupToCanvas(ObjectFactory.CreatePlasmaBallBonus(new Vector3(-35, 2, 0), 2), 1);
                    AddPowerupToCanvas(ObjectFactory.CreatePlasmaBallBonus(new Vector3(35, 2, 0), 2), 1);

                    // Group k holds the pair that makes up stack k.
                    _groups.Add(new ContactGroup());
                    _groups.Add(new ContactGroup());
                    _groups.Add(new ContactGroup());
                    _groups.Add(new ContactGroup());
                    _groups.Add(new ContactGroup());
                    _groups.Add(new ContactGroup());
                    _groups.Add(new ContactGroup());
                    _groups.Add(new ContactGroup());
                    _groups.Add(new ContactGroup());

                    _groups[0].Add(_cubes[0].Body);
                    _groups[0].Add(_cubes[1].Body);

                    _groups[1].Add(_cubes[2].Body);
                    _groups[1].Add(_cubes[3].Body);

                    _groups[2].Add(_cubes[4].Body);
                    _groups[2].Add(_cubes[5].Body);

                    _groups[3].Add(_cubes[6].Body);
                    _groups[3].Add(_cubes[7].Body);

                    _groups[4].Add(_cubes[8].Body);
                    _groups[4].Add(_cubes[9].Body);

                    _groups[5].Add(_cubes[10].Body);
                    _groups[5].Add(_cubes[11].Body);

                    _groups[6].Add(_cubes[12].Body);
                    _groups[6].Add(_cubes[13].Body);

                    _groups[7].Add(_cubes[14].Body);
                    _groups[7].Add(_cubes[15].Body);

                    _groups[8].Add(_cubes[16].Body);
                    _groups[8].Add(_cubes[17].Body);

                    break;
            }

            // Runs after the switch so that the level's chosen weapon takes effect. Both calls
            // write to UI the owner supplies.
            SetCurrentProjectile(startingWeapon);
            UpdateRemainingProjectiles();




            // The floor goes into _misc after any markers, so marker indices start at 0. Its
            // z-index is the lowest used here, so it draws behind everything else.
            Face plane = ObjectFactory.CreatePlane(new Vector3(0, 0, 0), 200, 200, floorImage, 1024, 1024);
            Canvas.SetZIndex(plane, -1000000);
            plane.Update();

            _misc.Add(plane);
            _gameModels.Children.Add(plane);
        }

        /// <summary>
        /// Creates a new group and fills it with every box that can sleep.
        /// </summary>
        private void AddAllToGroup()
        {
            // Levels that turn CanSleep off before calling this, like level 7 for cubes 0–3, keep
            // those boxes out of the group.
            ContactGroup group = new ContactGroup();
            _groups.Add(group);

            //Add them all to a group
            foreach (Box cube in _cubes)
            {
                if (cube.Body.CanSleep)
                {
                    group.Add(cube.Body);
                }
            }
        }

        /// <summary>
        /// Adds a thin marker face. Its z-index of -999999 sits just above the floor's -1000000, so
        /// it draws on top of the floor.
        /// </summary>
        private void AddLandingLineToCanvas(Vector3 position, double width, double depth)
        {
            Face plane = ObjectFactory.CreatePlane(position, width, depth, "landMarker2.png", 64, 2);
            Canvas.SetZIndex(plane, -999999);
            plane.Update();

            _misc.Add(plane);
            _gameModels.Children.Add(plane);
        }

        /// <summary>
        /// Square version of the landing line. Each MoveComplete check passes the same width and
        /// depth as the marker it tests.
        /// </summary>
        private void AddLandingMarkerToCanvas(Vector3 position, double width, double depth)
        {
            Face plane = ObjectFactory.CreatePlane(position, width, depth, "landMarker.png", 128, 128);
            Canvas.SetZIndex(plane, -999999);
            plane.Update();

            _misc.Add(plane);
            _gameModels.Children.Add(plane);
        }

        /// <summary>
        /// Draws a line between two boxes and keeps it in _lines, so OnRender refreshes it every
        /// frame.
        /// </summary>
        private void AddLineToCanvas(Box a, Box b, int index1, int index2)
        {
            ConnectingLine line = new ConnectingLine(a, b, index1, index2);
            line.Update();

            _lines.Add(line);
            _gameModels.Children.Add(line.Child);
        }

        
        /// <summary>
        /// Registers a box. StartPosition is where CalculatePoints measures movement from, and
        /// Value is the score multiplier; a Value of 4 also marks a target for MoveComplete. The
        /// body starts asleep.
        /// </summary>
        private void AddBlockToCanvas(Box block, int value)
        {
            block.StartPosition = new Vector3(block.Body.Position);
            block.Value = value;

            block.Body.SetAwake(false);
            // Index equals the box's position in _cubes, so it has to be read before the Add
            // below.
            block.Body.Index = _cubes.Count;
   
            block.Update();

            _cubes.Add(block);

            // Skips faces already on the canvas so that none is added twice.
            foreach (Face face in block.Children)
            {
                if (!_gameModels.Children.Contains(face))
                {
                    _gameModels.Children.Add(face);
                }
            }
        }

        /// <summary>
        /// Sphere counterpart of AddBlockToCanvas. The index counts from _spheres, a sequence
        /// separate from the boxes, and the sphere starts fully transparent.
        /// </summary>
        private void AddSphereToCanvas(Sphere sphere, int value)
        {
            sphere.StartPosition = new Vector3(sphere.Body.Position);
            sphere.Value = value;

            sphere.Body.SetAwake(false);
            sphere.Body.Index = _spheres.Count;

            sphere.Child.Opacity = 0;
            sphere.Update();

            _spheres.Add(sphere);

            _gameModels.Children.Add(sphere.Child);
        }

        /// <summary>
        /// Powerups join _spheres, so they are integrated and collided like other spheres. Both the
        /// inner and outer visuals go on the canvas, and collecting the powerup removes both.
        /// </summary>
        private void AddPowerupToCanvas(Powerup powerup, int value)
        {
            powerup.StartPosition = new Vector3(powerup.Body.Position);
            powerup.Value = value;

            powerup.Body.SetAwake(false);
            powerup.Body.Index = _spheres.Count;

            powerup.Child.Opacity = 0;
            powerup.Update();

            powerup.HasBeenCollected += new EventHandler(powerup_HasBeenCollected);

            _spheres.Add(powerup);

            _gameModels.Children.Add(powerup.Child);
            _gameModels.Children.Add(powerup.Outer);
        }

        /// <summary>
        /// Undoes AddPowerupToCanvas once a powerup reports that it has been collected.
        /// </summary>
        void powerup_HasBeenCollected(object sender, EventArgs e)
        {
            Powerup powerup = (Powerup)sender;
            _spheres.Remove(powerup);

            _gameModels.Children.Remove(powerup.Child);
            _gameModels.Children.Remove(powerup.Outer);
        }


        /// <summary>
        /// Per-frame entry point. It advances physics or playback, then refreshes every visual; the
        /// recorder frame advances even while disabled.
        /// </summary>
        public void OnRender()
        {
            if (!_disable)
            {

                if (!_recorder.IsPlaying)
                {
                    Update();
                    
                }
                else
                {
                    _recorder.Update();
                }

                // Dispose is the only place _misc is set to null, so this check stops the drawing
                // pass for a disposed world.
                if (_misc == null)
                {
                    return;
                }

                foreach (Face face in _misc)
                {
                    face.Update();
                }


                // Only boxes that are awake and moving at 0.1 or more get recorded.
                for (int i = _cubes.Count - 1; i >= 0; i--)
                {
                    if (_cubes[i].Body.IsAwake && _cubes[i].Body.CurrentMotion >= 0.1)
                    {
                        _recorder.Add(_cubes[i]);
                    }

                    _cubes[i].Update();
                }

                for (int i = _projectiles.Count - 1; i >= 0; i--)
                {
                    _projectiles[i].Update();
                }

                for (int i = _spheres.Count - 1; i >= 0; i--)
                {
                    _spheres[i].Update();
                }

                for (int i = _lines.Count - 1; i >= 0; i--)
                {
                    _lines[i].Update();
                }
            }

            _recorder.NextFrame();
        }

        /// <summary>
        /// Creates a projectile of the current weapon at (x, y, z) with the given velocity.
        /// PlasmaBall scales the velocity by 1.5, so (0, 10, 40) becomes (0, 15, 60). With
        /// PowerupType.None no sphere is made, though the throw sound still plays.
        /// </summary>
        public void Fire(double x, double y, double z, double powerX, double powerY, double powerZ)
        {
            Sphere sphere = null;

            Common.PlaySound("throw2.mp3");

            switch (_currentProjectile)
            {
                case PowerupType.Football:
                    sphere = ObjectFactory.CreateFootballFire(new Vector3(x,y,z));
                    break;

                case PowerupType.CannonBall:
                    sphere = ObjectFactory.CreateCannonBallFire(new Vector3(x, y, z));
                    break;

                case PowerupType.PlasmaBall:
                    sphere = ObjectFactory.CreatePlasmaFire(new Vector3(x, y, z));
                    powerX = powerX * 1.5;
                    powerY = powerY * 1.5;
                    powerZ = powerZ * 1.5;
                    break;
            }

            if (sphere != null)
            {
                sphere.Body.Velocity.X = powerX;
                sphere.Body.Velocity.Y = powerY;
                sphere.Body.Velocity.Z = powerZ;
                // Starts transparent like the other spheres. The fade-out handler subscribed next
                // removes it from the world later.
                sphere.Child.Opacity = 0;
                sphere.Update();
                sphere.FadeoutComplete += new EventHandler(sphere_FadeoutComplete);
                _projectiles.Add(sphere);
                _gameModels.Children.Add(sphere.Child);
            }
        }

        /// <summary>
        /// Removes a faded projectile and stirs the boxes near it. Any box whose centre lies within
        /// 3.2 half-sizes, such as 12.8 for HalfSize.X 4, is woken and has its Motion multiplied by
        /// 20, which raises the value UpdateGroups drains toward sleep.
        /// </summary>
        void sphere_FadeoutComplete(object sender, EventArgs e)
        {
            Sphere sphere = (Sphere)sender;

            _gameModels.Children.Remove(sphere.Child);
            _projectiles.Remove(sphere);
            _groups[0].Remove(sphere.Body);
            
            for(int i = 0; i < _cubes.Count; i++)
            {
                double slip = _cubes[i].HalfSize.X * 3.2;
                if (Common.GetDistanceBetweenPoints(sphere.Body.Position, _cubes[i].Body.Position) < slip)
                {
                    _cubes[i].Body.SetAwake(true);
                    _cubes[i].Body.Motion = _cubes[i].Body.Motion * 20;
                }
            }
        }

        /// <summary>
        /// One simulation tick: the physics sub-steps, then either bullet-time scoring or
        /// missed-shot handling, then the scoring countdown.
        /// </summary>
        public void Update()
        {
            if (Stage.SimulationSpeed > 0)
            {
                // 24 sub-steps of 0.005 advance 0.12 time units per call. The step length does not
                // depend on SimulationSpeed, which here only decides whether the sub-steps run.
                double simCycle = 0.005;
                for(int i = 0; i < 24; i++)
                {
                    // The order matters. Positions are integrated first, contacts are found on the
                    // new positions and resolved, and then group damping and impact sounds read
                    // the result.
                    UpdateObjects(simCycle);
                    GenerateContacts(simCycle);
                    Resolver.ResolveContacts(cData, simCycle);

                    UpdateGroups(simCycle);

                    CheckVelocityChanges();
                }


                
            }

            Common.Debug(ContactResolver.TestCount.ToString());

            if (Stage.IsBulletTime)
            {
                // In bullet time, every body able to sleep is counted if asleep; boxes with
                // CanSleep false are tallied separately as movingCubes.
                _totalObjectsAsleep = 0;

                int movingCubes = 0;
                foreach (Box cube in _cubes)
                {
                    if (cube.Body.CanSleep)
                    {
                        if (!cube.Body.IsAwake)
                        {
                            _totalObjectsAsleep++;
                        }
                    }
                    else
                    {
                        movingCubes++;
                    }
                }

                foreach (Sphere sphere in _spheres)
                {
                    if (!sphere.Body.IsAwake)
                    {
                        _totalObjectsAsleep++;
                    }
                }

                foreach (Sphere sphere in _projectiles)
                {
                    if (!sphere.Body.IsAwake)
                    {
                        _totalObjectsAsleep++;
                    }
                }

                // Compares asleep bodies with all bodies minus the unsleepable boxes. For example,
                // 7 cubes of which 1 cannot sleep, plus 1 projectile and no spheres, need 7 bodies
                // asleep.
                if (_totalObjectsAsleep == _cubes.Count + _projectiles.Count + _spheres.Count - movingCubes)
                {
                    // The _calculatePointsTimer == 0 test keeps scoring from repeating while an
                    // earlier countdown runs. A camera still moving to its target postpones
                    // scoring.
                    if (!Stage.Camera.UseTarget && _calculatePointsTimer == 0)
                    {
                        CalculatePoints();
                    }
                }
            }
            else if (!Stage.BulletTimeHasRun)
            {
                //Make sure the last shot doesnt go over the top
                int movingProjectiles = 0;
                // Bullet time starts only when a projectile comes near a box in GenerateContacts,
                // so this branch handles shots that came to rest without triggering it.
                foreach (Sphere sphere in _projectiles)
                {
                    if (sphere.Body.IsAwake)
                    {
                        movingProjectiles++;
                    }
                }

                // Once every projectile has stopped, the camera resets for the next throw if shots
                // remain; with no shots left, the level fails.
                if (!_gameOver && _projectiles.Count > 0 && movingProjectiles == 0)
                {
                    if (Common.Shots > 0)
                    {
                        ResetCamera();
                    }
                    else
                    {
                        FadeoutAllProjectiles();
                        _gameOver = true;
                        this.LevelFail(this, EventArgs.Empty);
                    }
                }
            }

            // CalculatePoints sets 20 and this same call brings it down to 19, so MoveComplete
            // runs 18 calls later, when the value reaches 1. If the camera is moving to a target
            // on that call, MoveComplete does not run for that score.
            if (_calculatePointsTimer > 0)
            {
                _calculatePointsTimer--;

                if (_calculatePointsTimer == 1)
                {
                    if (!Stage.Camera.UseTarget)
                    {
                        MoveComplete();
                    }
                }
            }
        }

        /// <summary>
        /// Plays the recording backwards. While it plays, OnRender routes frames to the recorder
        /// instead of Update, and PlaybackComplete fires when it finishes.
        /// </summary>
        public void Retry()
        {
            _recorder.BeginPlaybackReverse();
        }

        /// <summary>
        /// Decides the outcome after a scored move. It counts moved targets and applies the level's
        /// win rule, then raises LevelComplete, resets for another shot, or raises LevelFail when
        /// no shots remain. Once the game is over it does nothing.
        /// </summary>
        private void MoveComplete()
        {
            bool isLevelComplete = false;
            int markersFilled = 0;
            int targetsMoved = 0;

            if (!_gameOver)
            {
               
            foreach (Box cube in _cubes)
            {
                if (cube.Value == 4)
                {
                    // A value-4 box counts as moved when its total scored distance exceeds its
                    // full width, for example more than 8 for HalfSize.X 4.
                    if (cube.DistanceTravelled > cube.HalfSize.X * 2)
                    {
                        targetsMoved++;
                    }
                }
            }

            switch (_level)
            {

                case 1:
              

                    if (IsBoxInsidePosition(_cubes[9], _misc[0].X, _misc[0].Z, 40, 40))
                    {
                        SetBoxInsideFaceSuccess(_misc[0]);
                        isLevelComplete = true;
                    }

                    break;
                case 2:

                    // Level 2 checks only the tops of the first two columns: cube 9 in the marker
                    // at z = -14 and cube 10 in the marker at z = 16.
                    if (IsBoxInsidePosition(_cubes[9], _misc[0].X, _misc[0].Z, 20, 20))
                    {
                        SetBoxInsideFaceSuccess(_misc[0]);
                        markersFilled++;
                    }

                    if (IsBoxInsidePosition(_cubes[10], _misc[1].X, _misc[1].Z, 20, 20))
                    {
                        SetBoxInsideFaceSuccess(_misc[1]);
                        markersFilled++;
                    }

                    if (markersFilled >= 2)
                    {
                        isLevelComplete = true;
                    }
                    
                    break;
                case 3:
                    // All four of level 3's value-4 crates must have moved.
                    if (targetsMoved >= 4)
                    {
                        isLevelComplete = true;
                    }
                    break;
                case 4:

                    if (IsBoxInsidePosition(_cubes[6], _misc[0].X, _misc[0].Z, 20, 20))
                    {
                        SetBoxInsideFaceSuccess(_misc[0]);
                        isLevelComplete = true;
                    }
                    
                    break;
                case 5:
                    if (IsBoxInsidePosition(_cubes[3], _misc[0].X, _misc[0].Z, 20, 20))
                    {
                        SetBoxInsideFaceSuccess(_misc[0]);
                        isLevelComplete = true;
                    }
                    break;
                case 6:

                    // Each column's value-4 middle crate must still be at height 11.5 or more, and
                    // its top crate must have been pushed to z ≥ 4.
                    if (_cubes[1].Body.Position.Y >= 11.5 && _cubes[2].Body.Position.Z >= 4)
                    {
                        if (_cubes[4].Body.Position.Y >= 11.5 && _cubes[5].Body.Position.Z >= 4)
                        {
                            if (_cubes[7].Body.Position.Y >= 11.5 && _cubes[8].Body.Position.Z >= 4)
                            {
                                isLevelComplete = true;
                            }
                        }
                    }

                    break;
                case 7:

                    

                    if (IsBoxInsidePosition(_cubes[6], _misc[0].X, _misc[0].Z, 30, 30))
                    {
                        SetBoxInsideFaceSuccess(_misc[0]);
                        markersFilled++;
                    }

                   

                    if (IsBoxInsidePosition(_cubes[9], _misc[1].X, _misc[1].Z, 30, 30))
                    {
                        SetBoxInsideFaceSuccess(_misc[1]);
                        markersFilled++;
                    }

                    if (markersFilled >= 2)
                    {
                        isLevelComplete = true;
                    }
                    break;
                case 8:
                    if (IsBoxInsidePosition(_cubes[3], _misc[0].X, _misc[0].Z, 20, 20))
                    {
                        SetBoxInsideFaceSuccess(_misc[0]);
                        isLevelComplete = true;
                    }
                    break;
                case 9:
                    if (IsBoxInsidePosition(_cubes[5], _misc[0].X, _misc[0].Z, 30, 30))
                    {
                        SetBoxInsideFaceSuccess(_misc[0]);
                        isLevelComplete = true;
                    }
                    break;
                case 10:

                    if (IsBoxInsidePosition(_cubes[8], _misc[0].X, _misc[0].Z, 40, 40) && IsBoxInsidePosition(_cubes[9], _misc[0].X, _misc[0].Z, 40, 40))
                    {
                        SetBoxInsideFaceSuccess(_misc[0]);
                        isLevelComplete = true;
                    }
                    break;
               
                case 11:

                    if (IsBoxInsidePosition(_cubes[13], _misc[0].X, _misc[0].Z, 20, 20))
                    {
                        SetBoxInsideFaceSuccess(_misc[0]);
                        isLevelComplete = true;
                    }

                    break;

                case 12:
                    // The top box counts once its centre passes z = 58; no height check applies
                    // here.
                    if (_cubes[2].Body.Position.Z > 58)
                    {
                        SetBoxBeyondLineSuccess(_misc[0]);
                        isLevelComplete = true;
                    }
                    break;
                case 13:

                    // CalculatePoints resets Revolutions to 0 for sleepable boxes, so for such a
                    // box this counts the turns made since its last scoring.
                    if (_revolutionCount >= 5)
                    {
                        isLevelComplete = true;
                    }

                    break;

                case 14:
                    
                    // Score-target levels can finish only after the last shot: Shots must be 0 and
                    // Score at least the target.
                    if (Common.Shots == 0 && Common.Score >= 38000)
                    {
                        isLevelComplete = true;
                    }

                    break;

                case 15:

                    if (Common.Shots == 0 && Common.Score >= 90000)
                    {
                        isLevelComplete = true;
                    }

                    break;
            }

            // A level with no rule here, such as level 0, never completes in this method and ends
            // when the shots run out.
            if (isLevelComplete)
            {
                _gameOver = true;
                this.LevelComplete(this, EventArgs.Empty);
            }
            else
            {
                if (Common.Shots > 0)
                {
                    Common.PlaySound("whoosh.mp3");
                    ResetCamera();
                }
                else
                {
                    _gameOver = true;
                    this.LevelFail(this, EventArgs.Empty);
                }
            }
            }
        }

        /// <summary>
        /// Sends the camera back toward its start, ends bullet time and fades out the projectiles.
        /// BulletTimeHasRun stays true until Camera_TargetReached clears it, and until then it
        /// blocks new bullet time and the missed-shot check in Update.
        /// </summary>
        public void ResetCamera()
        {
            Stage.Camera.SetTarget(new Vector3(0, 24.3f  , -100), new Vector3(0, Stage.Camera.AutoRotateYLookatOffset, 0));
            Stage.IsBulletTime = false;
            Stage.BulletTimeHasRun = true;

            FadeoutAllProjectiles();
        }

        /// <summary>
        /// Starts a fade only on projectiles that are not already fading, so calling this again
        /// does not restart a running fade.
        /// </summary>
        private void FadeoutAllProjectiles()
        {
            foreach (Sphere sphere in _projectiles)
            {
                if (sphere.Fadeout == 0)
                {
                    sphere.Fadeout = 1;
                }
            }
        }

        private void SetBoxBeyondLineSuccess(Face face)
        {
            // IsHighlighted makes the sound and image swap happen once; later calls for the same
            // line do nothing.
            if (!face.IsHighlighted)
            {
                Common.PlaySound("markerLand.mp3");
                face.IsHighlighted = true;
                face.SetContent(new Image()
                {
                    Source = new BitmapImage(new Uri("images/landSuccessMarker2.png", UriKind.Relative)),
                    Width = 128,
                    Height = 4,
                    Stretch = System.Windows.Media.Stretch.None
                });
            }
        }
        private void SetBoxInsideFaceSuccess(Face face)
        {
            // Same one-time guard as the line version, but with a square success image.
            if (!face.IsHighlighted)
            {
                Common.PlaySound("markerLand.mp3");
                face.IsHighlighted = true;
                face.SetContent(new Image()
                {
                    Source = new BitmapImage(new Uri("images/landSuccessMarker.png", UriKind.Relative)),
                    Width = 128,
                    Height = 128,
                    Stretch = System.Windows.Media.Stretch.None
                });
            }
        }

        /// <summary>
        /// Treats (x, z) as the centre of a width by depth area. The box centre must lie at least
        /// one half-size inside every edge, and the box must be near the floor. For a 40 by 40
        /// marker at z = 28 and HalfSize 4, x must be in [-16, 16), z in [12, 44) and y at most 5.
        /// </summary>
        private bool IsBoxInsidePosition(Box box, double x, double z, double width, double depth)
        {
            x -= width * 0.5;
            z -= depth * 0.5;

            if (box.Body.Position.X >= x + box.HalfSize.X && box.Body.Position.X < x + width - box.HalfSize.X)
            {
                if (box.Body.Position.Z >= z + box.HalfSize.Z && box.Body.Position.Z < z + depth - box.HalfSize.Z)
                {
                    if (box.Body.Position.Y <= box.HalfSize.X + 1)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Clears BulletTimeHasRun so the next projectile can start bullet time and Update's
        /// missed-shot check runs again.
        /// </summary>
        void Camera_TargetReached(object sender, EventArgs e)
        {
            Stage.BulletTimeHasRun = false;
        }

        //The method calculates the points based on accumilated distance traveled and power level
        private int CalculatePoints()
        {
            // Distance points and revolution bonus are kept separate so the label can show them
            // apart; they are summed into Score at the end.
            int totalPoints = 0;
            int totalBonus = 0;

            double distance;
            Box big = null;
            foreach (Box cube in _cubes)
            {
                if (cube.Body.CanSleep)
                {
                    // Straight-line distance from StartPosition, which is the rest position
                    // recorded at the previous score.
                    distance = Common.GetDistanceBetweenPoints(cube.Body.Position, cube.StartPosition);

                    // Each whole turn adds 200 to the bonus, even when the box did not move far
                    // enough to score distance.
                    totalBonus += cube.Revolutions * 200;
                    cube.Revolutions = 0;
                    // Moves of 2 or less are ignored and leave StartPosition unchanged, so small
                    // shifts can add up across several shots.
                    if (distance > 2)
                    {
                        // DistanceTravelled collects each scored move, and MoveComplete's target
                        // count reads this running total.
                        cube.DistanceTravelled += distance;
                        // Points grow linearly with distance: a value-4 box moved 10 gives 4 ×
                        // 1000 × 0.3 = 1200. Value-0 stones score nothing but can still become
                        // big.
                        double points = cube.Value * 1000 * (distance * 0.03);
                        totalPoints += (int)points;

                        cube.Used = true;

                        // The first moved box in list order is the one the score label is placed
                        // over.
                        if (big == null)
                        {
                            big = cube;
                        }

                        cube.StartPosition = new Vector3(cube.Body.Position);
                    }
                }
            }

          
            if (big != null)
            {
                // Projects the box onto the screen. The label is centred horizontally on it and
                // then clamped to stay inside Stage.Dimensions.
                Vector3 position = MatrixUtility.TransformTo2D(big.Transformation, Stage.Camera.View * Stage.Camera.Projection, Stage.Dimensions);

                currentPoints.Text = "+" + totalPoints + "/" + totalBonus.ToString() + " pts";
                currentPoints.Visibility = Visibility.Visible;
                double left = position.X - currentPoints.ActualWidth * 0.5;

                if (left + currentPoints.ActualWidth > Stage.Dimensions.Width)
                {
                    left = Stage.Dimensions.Width - currentPoints.ActualWidth;
                }
                else if (left < 0)
                {
                    left = 0;
                }

                Canvas.SetLeft(currentPoints, left);
                
                showPointsGainedDoubleAnimationY.From = position.Y - 60;
                // Sets the label's depth order from the projected depth and the box's vertical
                // offset.
                int zIndex = (int)-(position.Z * 10 - big.Transformation.OffsetY * Common.ZIndexYMultipler);
                Canvas.SetZIndex(currentPoints, zIndex);

                Common.PlaySound("score.mp3");
                showPointsGained.Begin();                
            }

            // Score and HUD are updated only when something was earned.
            if (totalPoints != 0 || totalBonus != 0)
            {
                Common.Score += totalPoints + totalBonus;
                UpdateHUD(this, EventArgs.Empty);
            }
            
            // Starts the countdown that leads Update to call MoveComplete.
            _calculatePointsTimer = 20;
            return totalPoints;            
        }

        /// <summary>
        /// Integrates every body for one sub-step. Spring forces are applied on levels 0, 4 and
        /// 7, after integration, so the force takes effect on the next sub-step.
        /// </summary>
        public void UpdateObjects(double duration)
        {
            // Boxes integrate through the Box object and spheres through their bodies.
            // CalculateInternals follows each integration, before contacts are generated for this
            // sub-step.
            foreach (Box cube in _cubes)
            {
                cube.Integrate(duration);
                cube.CalculateInternals();
            }

            foreach (Sphere sphere in _projectiles)
            {
                sphere.Body.Integrate(duration);
                sphere.CalculateInternals();
            }

            foreach (Sphere sphere in _spheres)
            {
                sphere.Body.Integrate(duration);
                sphere.CalculateInternals();
            }

            // Each spring pairs with the body chosen in SetupLevel. On level 0, spring i, built on
            // stone i, acts on crate i + 9.
            switch (_level)
            {
                case 0:
                    for (int i = 0; i < 9; i++)
                    {
                        _springs[i].UpdateForce(_cubes[i + 9].Body, duration);
                    }
                    break;
                
                case 4:
                    _springs[0].UpdateForce(_cubes[1].Body, duration);
                    break;
                
                case 7:
                    _springs[0].UpdateForce(_cubes[1].Body, duration);
                    _springs[1].UpdateForce(_cubes[3].Body, duration);
                    break;

                case 15:
                    break;
            }
        }

        /// <summary>
        /// Fills cData for one sub-step. Order: level ceilings, box-ground, box-box, box-sphere,
        /// projectile-ground and pickups, then sphere-ground and sphere-sphere. Distance checks
        /// skip the exact test for pairs that are far apart.
        /// </summary>
        public void GenerateContacts(double duration)
        {
            // The ground is the plane y = 0 with an upward normal, rebuilt on every call.
            CollisionPlane cp = new CollisionPlane();
            cp.Direction = new Vector3(0, 1, 0);
            cp.Offset = 0;

            // Reset discards the previous sub-step's contacts. The friction, restitution and
            // tolerance set here apply to every contact added below.
            cData.Reset(MaxContacts);
            cData.Friction = 0.9f;
            cData.Restitution = 0.2f;
            cData.Tolerance = 0.1f;

            switch (_level)
            {
                case 0:
                    break;
                // Levels 4 and 7 also test cube 0 against a downward-facing plane at y = 60, above
                // its starting height of 56.
                case 4:
                    CollisionPlane ceiling = new CollisionPlane();
                    ceiling.Direction = new Vector3(0, -1, 0);
                    ceiling.Offset = -60;
                    IntersectionTests.BoxAndHalfSpace(_cubes[0], ceiling, cData);
                    break;

                case 7:
                    ceiling = new CollisionPlane();
                    ceiling.Direction = new Vector3(0, -1, 0);
                    ceiling.Offset = -60;
                    IntersectionTests.BoxAndHalfSpace(_cubes[0], ceiling, cData);
                    break;

                case 15:
                    break;
            }

            double calculatedSlip;
            for (int i = 0; i < _cubes.Count; i++)
            {
                calculatedSlip = _cubes[i].HalfSize.X * 3.2;
                // The ground test runs only for boxes lower than one full width, for example below
                // 8 for HalfSize.X 4.
                if (_cubes[i].Body.Position.Y < _cubes[i].HalfSize.X * 2)
                {
                    IntersectionTests.BoxAndHalfSpace(_cubes[i], cp, cData);
                }

                // Every box pair is tested once, with j > i and no distance filter, so 18 boxes
                // give 153 tests.
                for (int j = i + 1; j < _cubes.Count; j++)
                {
                    IntersectionTests.BoxAndBox(_cubes[i], _cubes[j], cData);
                }

                for (int j = 0; j < _spheres.Count; j++)
                {
                    // Spheres are tested only when within 3.2 half-sizes of the box centre.
                    if (Common.GetDistanceBetweenPoints(_cubes[i].Body.Position, _spheres[j].Body.Position) < calculatedSlip)
                    {
                        IntersectionTests.BoxAndSphere(_cubes[i], _spheres[j], cData);
                    }
                }

                for (int j = 0; j < _projectiles.Count; j++)
                {
                    if (Common.GetDistanceBetweenPoints(_cubes[i].Body.Position, _projectiles[j].Body.Position) <  calculatedSlip)
                    {
                            IntersectionTests.BoxAndSphere(_cubes[i], _projectiles[j], cData);
                            // A projectile coming near a box starts bullet time even before any
                            // actual contact, unless that box ignores the camera or bullet time
                            // has already run.
                            if (!_cubes[i].IgnoreCamera)
                            {
                                if (!Stage.BulletTimeHasRun)
                                {
                                    Stage.BeginBulletTime(_level);
                                }
                            }
                    }
                }
            }

            for (int i = 0; i < _projectiles.Count; i++)
            {
                 IntersectionTests.SphereAndHalfSpace(_projectiles[i], cp, cData);

                 // The loop runs backwards and breaks after a pickup because removing the
                 // projectile changes _projectiles; i steps back so the next projectile, now at
                 // index i, is still tested.
                 for (int j = _spheres.Count - 1; j >= 0; j--)
                 {
                     // The pickup uses a bool sphere test that adds no contact. A hit switches the
                     // weapon and removes the projectile from the world straight away.
                     if (Common.GetDistanceBetweenPoints(_projectiles[i].Body.Position, _spheres[j].Body.Position) < _spheres[j].Radius * 2)
                     {
                         if (_spheres[j] is Powerup)
                         {
                             if (IntersectionTests.SphereAndSphere(_projectiles[i], _spheres[j]))
                             {
                                 Powerup power = (Powerup)_spheres[j];
                                 PowerupPickedup(power);
                                 _gameModels.Children.Remove(_projectiles[i].Child);
                                 _projectiles.Remove(_projectiles[i]);
                                 i--;
                                 break;
                             }
                         }
                     }
                 }
            }

            // Static spheres and powerups collide with the ground and with each other. Pairs
            // further apart than twice the second sphere's radius are skipped.
            for (int i = 0; i < _spheres.Count; i++)
            {
                IntersectionTests.SphereAndHalfSpace(_spheres[i], cp, cData);

                for (int j = i + 1; j < _spheres.Count; j++)
                {
                    if (Common.GetDistanceBetweenPoints(_spheres[i].Body.Position, _spheres[j].Body.Position) < _spheres[j].Radius * 2)
                    {
                        IntersectionTests.SphereAndSphere(_spheres[i], _spheres[j], cData);
                    }
                }
            }
        }

        /// <summary>
        /// Switches the weapon, raises BonusPickup and animates the weapon icon from the powerup's
        /// first projected point. It then marks the powerup collected and adds its Count to
        /// Common.Shots before refreshing the HUD.
        /// </summary>
        private void PowerupPickedup(Powerup powerup)
        {
            string image = SetCurrentProjectile(powerup.PowerupType);
            Common.PlaySound("bonus.mp3");
            this.BonusPickup(this, EventArgs.Empty);

            bonusWeaponPickup.Source = new BitmapImage(new Uri("images/" + image, UriKind.Relative));
            bonusWeaponPickup.Visibility = Visibility.Visible;
            showPowerupPickupDoubleAnimationX.From = powerup.Child.TransformedPoints[0].X;
            showPowerupPickupDoubleAnimationY.From = powerup.Child.TransformedPoints[0].Y;
            showPowerupPickup.Begin();

            powerup.Collected();

            Common.Shots += powerup.Count;

            UpdateRemainingProjectiles();
        }

        /// <summary>
        /// Stores the weapon and shows its image. It returns the file name so the pickup animation
        /// uses the same picture.
        /// </summary>
        private string SetCurrentProjectile(PowerupType type)
        {
            string image = string.Empty;
            
            _currentProjectile = type;

            switch (_currentProjectile)
            {
                case PowerupType.Football:
                    image = "ball.png";
                    break;
                case PowerupType.CannonBall:
                    image = "ball2.png";
                    break;
                case PowerupType.PlasmaBall:
                    image = "ball3.png";
                    break;
            }

            currentWeapon.Source = new BitmapImage(new Uri("images/" + image, UriKind.Relative));

            return image;
        }

        /// <summary>
        /// Only raises UpdateHUD, which is invoked directly and so needs a subscriber.
        /// </summary>
        private void UpdateRemainingProjectiles()
        {
            UpdateHUD(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs on every sub-step. It plays impact sounds for sudden velocity changes and turns
        /// accumulated rotation into whole revolutions.
        /// </summary>
        private void CheckVelocityChanges()
        {
            Vector3 velocityChange;
            // 1440 in AccumulatedRotation's units counts as one revolution.
            double revoltionRounding = 360 * 4;

            foreach (Box cube in _cubes)
            {
                // Last velocity minus current velocity: a box falling at -12 that stops gives -12,
                // which is under -10, so the heaviest sound plays.
                velocityChange = cube.Body.LastFrameVelocity.SubtractNew(cube.Body.Velocity);

                if (velocityChange.Y < -10)
                {
                    Common.PlaySound("cratehit3.mp3");
                }
                else if (velocityChange.Y < -7)
                {
                    Common.PlaySound("cratehit1.mp3");
                }
                else if (velocityChange.Y < -2 || velocityChange.Z < -2 || velocityChange.Z > 2)
                {
                    // Smaller vertical changes, or sideways Z changes larger than 2 in either
                    // direction, play the light sound.
                    Common.PlaySound("cratehit2.mp3");
                }

                int revolution = cube.Revolutions;
                // A whole turn is taken off the body's own AccumulatedRotation, so each turn counts
                // once.
                if (cube.Body.AccumulatedRotation.Y > revoltionRounding)
                {
                    // For example, a Y total of 1500 becomes 60 and Revolutions rises by one.
                    cube.Body.AccumulatedRotation.Y -= revoltionRounding;
                    cube.Revolutions++;
                    
                }
                else if (cube.Body.AccumulatedRotation.Y < -revoltionRounding)
                {
                    cube.Body.AccumulatedRotation.Y += revoltionRounding;
                    cube.Revolutions++;
                }

                // Each axis can add one revolution per sub-step, so a box can gain two at once.
                if (cube.Body.AccumulatedRotation.X > revoltionRounding)
                {
                    cube.Body.AccumulatedRotation.X -= revoltionRounding;
                    cube.Revolutions++;
                }
                else if (cube.Body.AccumulatedRotation.X < -revoltionRounding)
                {
                    cube.Body.AccumulatedRotation.X += revoltionRounding;
                    cube.Revolutions++;
                }

                // On level 13, new turns of the target box are shown as +N above it and stored for
                // MoveComplete.
                if (_level == 13)
                {
                    if (_cubes[2] == cube)
                    {
                        if (cube.Revolutions > revolution)
                        {
                            Vector3 position = MatrixUtility.TransformTo2D(cube.Transformation, Stage.Camera.View * Stage.Camera.Projection, Stage.Dimensions);

                            currentPoints.Text = "+" + cube.Revolutions.ToString();
                            currentPoints.Visibility = Visibility.Visible;
                            double left = position.X - currentPoints.ActualWidth * 0.5;

                            if (left + currentPoints.ActualWidth > Stage.Dimensions.Width)
                            {
                                left = Stage.Dimensions.Width - currentPoints.ActualWidth;
                            }
                            else if (left < 0)
                            {
                                left = 0;
                            }

                            Canvas.SetLeft(currentPoints, left);

                            showPointsGainedDoubleAnimationY.From = position.Y - 60;
                            int zIndex = (int)-(position.Z * 10 - cube.Transformation.OffsetY * Common.ZIndexYMultipler);
                            Canvas.SetZIndex(currentPoints, zIndex);
                            showPointsGained.Begin();


                            _revolutionCount = cube.Revolutions;
                        }
                    }
                }
            }
            

            foreach (Sphere sphere in _projectiles)
            {
                velocityChange = sphere.Body.LastFrameVelocity.SubtractNew(sphere.Body.Velocity);

                // Projectile sounds follow the current weapon, not the sphere's own type.
                if (velocityChange.Y < -7 || velocityChange.Z > 7)
                {
                    switch (_currentProjectile)
                    {
                        case PowerupType.Football:
                            Common.PlaySound("fall1.mp3");
                            break;
                        case PowerupType.CannonBall:
                            Common.PlaySound("ball2.mp3");
                            break;
                        case PowerupType.PlasmaBall:
                            Common.PlaySound("ball2.mp3");
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Drains bodies toward sleep group by group. A group's motion is the summed CurrentMotion
        /// of its awake sleepable bodies divided by the group's full size, so 0.3 and 0.1 awake in
        /// a group of 4 give 0.1.
        /// </summary>
        private void UpdateGroups(double duration)
        {
            int total = 0;
            foreach (ContactGroup group in _groups)
            {
                group.CurrentMotion = 0;
                total = 0;
                foreach (RigidBody body in group.Bodies)
                {
                    if (body.CanSleep && body.IsAwake)
                    {
                        group.CurrentMotion += body.CurrentMotion;
                        total++;
                    }
                }


                // Dividing by every body, not only the awake ones, lowers the average as members
                // fall asleep.
                group.CurrentMotion = group.CurrentMotion / group.Bodies.Count;

                // When group.Update returns false, each awake sleepable body below LowGroupMotion
                // × SimulationSpeed loses SleepEpsilon × LowGroupMotionScaler × SimulationSpeed of
                // Motion on each sub-step. On level 2 at speed 1, the limit is 0.2 and each step
                // removes 0.18 SleepEpsilon.
                if (!group.Update(duration))
                {
                    foreach (RigidBody body in group.Bodies)
                    {
                        if (body.CanSleep && body.IsAwake)
                        {
                            if (body.CurrentMotion < Common.LowGroupMotion * Stage.SimulationSpeed)
                            {
                                body.Motion = body.Motion - RigidBody.SleepEpsilon * Common.LowGroupMotionScaler * Stage.SimulationSpeed;
                            }
                        }
                    }
                }
            }
        }
    }
}
