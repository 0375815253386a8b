/*
 * Loads one level from a JSON file into tile grids (walls, perimeter, hunter path, wall
 * connections, revealed tiles) and a list of entities, then steps and draws that level every
 * frame. The static constructor builds the wall glyph tables and the entity factory, and Run must
 * be called before Update or RenderToView because it allocates the grids, the scan region and the
 * coroutine runner. Run applies entity values and nodes only after every entity is added, sorts
 * the entities, starts them and launches the level script from RunLevel. Each frame, Update steps
 * the effect lists (sounds, flickers, focuses, blood), the entities and the routines, and
 * RenderToView draws walls, entities and effects into the shared view in a fixed order. Skip,
 * restart, reset, disconnect and fax each stop the level script and run a routine that ends in a
 * Game call that loads another level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gaia.Engine;


namespace Terminal
{
    /// <summary>
    /// Update, RunLevel, RenderToView and PostRender are virtual, so a derived level can replace
    /// its script or add drawing after the entities without copying the loading code.
    /// </summary>
    public class Level
    {
        /// <summary>
        /// MaxW sets the width of the area-name header: dashes and the name fill columns 1 to MaxW
        /// - 2.
        /// </summary>
        public const int MaxW = 25;
        public const int MaxH = 21;

        /// <summary>
        /// Maps the "name" field of each item in the entities layer to a constructor. The ordinal
        /// comparer makes the names case-sensitive, and the static constructor fills it once
        /// through AddType.
        /// </summary>
        private static Dictionary<string, Func<Entity>> factory = new Dictionary<string, Func<Entity>>(StringComparer.Ordinal);
        /// <summary>
        /// Both tables are indexed by a four-bit neighbour mask (right 1, left 2, down 4, up 8),
        /// giving 16 entries. engBits is used instead of wallBits when AreaIndex is 5.
        /// </summary>
        private static char[] wallBits;
        private static char[] engBits;

        // Condition for entities that block vision
        private static Predicate<Entity> blocksVision = (e) => e.BlocksVision;

        /// <summary>
        /// Linear search by the first tuple element. It returns the first match, or -1 when no
        /// entry has that name.
        /// </summary>
        public static int IndexOf(string name)
        {
            for (int i = 0; i < Levels.Length; i++)
            {
                if (Levels[i].Item1 == name)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Indexed by AreaIndex, which comes from the level file's "area" value. Index 5 is ENGINE,
        /// the case RenderToView checks to switch to engBits.
        /// </summary>
        public static string[] AreaNames =
        {
            "BRIG",
            "CORRIDORS",
            "QUARANTINE",
            "FACILITY",
            "LABORATORY",
            "ENGINE",
            "BAY",
            "ESCAPE POD"
        };

        /// <summary>
        /// The order of this array is the order of the entries, and IndexOf finds an entry by its
        /// name. Each lambda builds a new object every time it is called, so loading an entry again
        /// starts from fresh state.
        /// </summary>
        public static (string, LevelFunc)[] Levels =
        {
            ("TITLE", () => new Title()),
            ("BRIG1", () => new Brig1Start()),
            ("BRIG2", () => new Brig2TwoHalls()),
            ("BRIG3", () => new Brig3UseSound()),
            ("BRIG4", () => new Brig4TakeTurns()),

            ("CORR1", () => new Corr1SneakAcross()),
            ("CORR2", () => new Corr2SingleDoor()),
            ("CORR3", () => new Corr3FirstHack()),
            ("CORR4", () => new Corr4HackSound()),
            ("CORR5", () => new Corr5OvalHack()),
            ("CORR7", () => new Corr7LongHack()),

            ("QUAR1", () => new Quar1Camera()),
            ("QUAR2", () => new Quar2TwoCameras()),
            ("QUAR3", () => new Quar3Threeway()),
            ("QUAR4", () => new Quar4OvalHall()),
            ("QUAR5", () => new Quar5Specimen()),

            ("WARE1", () => new Ware1Laser()),
            ("WARE2", () => new Ware2Laser2()),
            ("WARE3", () => new Ware3Windows()),
            ("WARE4", () => new Ware4Circle()),
            ("WARE5", () => new Ware5Security()),
            ("WARE6", () => new Ware6Circle()),

            ("LAB1", () => new Lab1Experiment()),
            ("LAB2", () => new Lab2Aftermath()),
            ("LAB3", () => new Lab3Decision()),
            ("LAB4", () => new Lab4Hunt()),
            ("LAB5", () => new Lab5Hunt2()),
            ("LAB6", () => new Lab6StopGo()),
            ("LAB7", () => new Lab7Distract()),
            ("LAB8", () => new Lab8Divert()),
            ("LAB9", () => new Lab9Doors()),
            ("LAB10", () => new Lab10Hack3()),

            ("ENG1", () => new Eng1Destroy()),
            ("ENG2", () => new Eng2Ping()),
            ("ENG3", () => new Eng3()),
            ("ENG4", () => new Eng4()),
            ("ENG5", () => new Eng5()),
            ("ENG6", () => new Eng6()),
            ("ENG7", () => new Eng7()),
            ("ENG8", () => new Eng8()),

            ("HANG1", () => new Hang1()),
            ("HANG2", () => new Hang2()),

            ("POD1", () => new Pod1())
        };

        /// <summary>
        /// Runs once, before the first use of Level, so the glyph tables and factory exist before
        /// any level loads.
        /// </summary>
        static Level()
        {
            // Wall connection bits
            int right = 1;
            int left = 2;
            int down = 4;
            int up = 8;

            // 15 + 1 = 16 slots, one per mask. For example, walls to the right and below give 1 |
            // 4 = 5, which maps to WallRD. A single neighbour uses the straight piece along its
            // axis.
            wallBits = new char[(right | left | down | up) + 1];
            wallBits[right | left | down | up] = Chars.WallRLDU;
            wallBits[right | left | down] = Chars.WallDRL;
            wallBits[right | left | up] = Chars.WallURL;
            wallBits[up | down | left] = Chars.WallLDU;
            wallBits[up | down | right] = Chars.WallRDU;
            wallBits[right | up] = Chars.WallRU;
            wallBits[right | down] = Chars.WallRD;
            wallBits[left | up] = Chars.WallLU;
            wallBits[left | down] = Chars.WallLD;
            wallBits[right | left] = wallBits[right] = wallBits[left] = Chars.WallRL;
            wallBits[up | down] = wallBits[up] = wallBits[down] = Chars.WallDU;
            wallBits[0] = Chars.Wall;

            // Engine walls only connect straight, corners otherwise
            engBits = new char[wallBits.Length];
            // Every mask starts as EngCorner. Only the horizontal masks (1, 2, 3) and the vertical
            // masks (4, 8, 12) are overwritten, so T-junctions, crosses and isolated walls (mask
            // 0) all draw EngCorner in engine areas.
            Array.Fill(engBits, Chars.EngCorner);
            engBits[right | left] = engBits[right] = engBits[left] = Chars.WallRL;
            engBits[up | down] = engBits[up] = engBits[down] = Chars.WallDU;

            // Entity types
            AddType<Player>("player");
            // Each name must match the "name" value used in the level files. Registering a name
            // twice throws inside AddType.
            AddType<Door>("door");
            AddType<Guard>("guard");
            AddType<Terminal>("terminal");
            AddType<Elevator>("elevator");
            AddType<WideDoor>("wide_door");
            AddType<TallDoor>("tall_door");
            AddType<Button>("button");
            AddType<Crate>("crate");
            AddType<Window>("window");
            AddType<Laser>("laser");
            AddType<Camera>("camera");
            AddType<Specimen>("specimen");
            AddType<Hunter>("hunter");
            AddType<Gun>("gun");
        }




        /// <summary>
        /// Every grid is indexed [x, y] and sized Width by Height in Run. Before Run they are null.
        /// </summary>
        bool[,] walls;            // TRUE for walls / non-movable solid tiles
        /// <summary>
        /// Read only by TestWall when choosing wall glyphs. Perimeter tiles are solid but are never
        /// put in this grid, so walls next to the perimeter don't draw a joint toward it.
        /// </summary>
        bool[,] wallConnects;     // TRUE for wall border-connecting tiles
        bool[,] perimeter;        // TRUE for map perimeter tiles
        bool[,] huntPath;         // TRUE for hunter pathing
        /// <summary>
        /// Gates both wall and entity drawing. Run creates it all false, so nothing is drawn until
        /// something reveals tiles.
        /// </summary>
        bool[,] revealed;         // TRUE if a room has been scanned or is within guard or camera sight

        bool hasNulls;            // TRUE if entities has any null elements

        /// <summary>
        /// Stays false while Run adds entities from the file, so Add does not call Start on them.
        /// Run then starts them all in sorted order.
        /// </summary>
        bool started;             // TRUE after Start() called on all entities
        CoroutineHandle runRoutine;  // Handle for level running routine (for cancellation purposes)

        /// <summary>
        /// Created in Run. The Scanning property reads it directly, so Scanning can only be queried
        /// after Run.
        /// </summary>
        ScanRegion scan;          // Region of level being scanned.

        /// <summary>
        /// The level file is read from Assets/Levels/&lt;FileName&gt;.json.
        /// </summary>
        public string FileName { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        /// <summary>
        /// These three flags are true only when the level values hold the exact string "true".
        /// </summary>
        public bool SingleDoorOpen { get; private set; }
        public bool SingleDoorClosed { get; private set; }
        public bool SingleLaserOff { get; private set; }

        public bool RevealOnScan = true;            // TRUE if should reveal room contents on scan, else camera sight only
        public bool ShowAreaName = false;           // TRUE if should show facility name at top of view

        public CoroutineRunner Routines { get; private set; }

        /// <summary>
        /// Ordered by SortPriority when Run sorts it, then by order of addition. That order drives
        /// update order, draw order and which entity Find&lt;T&gt; returns first.
        /// </summary>
        List<Entity> entities = new List<Entity>();
        /// <summary>
        /// Holds only entities whose ID is 0 or greater. A duplicate ID makes Add throw.
        /// </summary>
        Dictionary<int, Entity> entitiesByID = new Dictionary<int, Entity>();

        /// <summary>
        /// Parsed from the "area" level value (default 0) and used to index AreaNames and to pick
        /// engine wall glyphs.
        /// </summary>
        public int AreaIndex { get; private set; }

        public void SetHuntPath(int x, int y, bool value)
        {
            huntPath[x, y] = value;
        }

        /// <summary>
        /// When false, sounds and entities stop updating and RenderToView draws only the scan.
        /// Blood, flickers, focuses, the scan and routines keep running, which lets the transition
        /// routines finish.
        /// </summary>
        public bool Running { get; private set; }
        public bool Disconnected { get; private set; }
        /// <summary>
        /// Set by LockDown, which returns at once if already set. Disconnect clears it.
        /// </summary>
        public bool LockedDown { get; private set; }
        /// <summary>
        /// While true, Update skips every entity. Sounds and routines still advance.
        /// </summary>
        public bool Faxing { get; private set; }
        public bool Scanning { get { return scan.Scanning; } }

        /// <summary>
        /// Each LevelFocus loses one tile of radius per focusDelay seconds.
        /// </summary>
        const float focusDelay = 0.1f;                  // Delay between focus size changes
        bool restartingOrSkipping = false;              // Prevent double-press breaking stuff

        /// <summary>
        /// Player, Specimen, Elevator and Hunter are cached once in Run after sorting. If a level
        /// has several of one type, the first in list order is kept, and entities added later are
        /// not picked up here.
        /// </summary>
        public Player Player { get; private set; }
        public Specimen Specimen { get; private set; }
        public Elevator Elevator { get; private set; }
        public Hunter Hunter { get; private set; }
        public Log Log { get { return Game.Log; } }
        public View View { get { return Game.View; } }
        public Input Input { get { return Game.Input; } }

        // Queue of sounds currently playing in the level
        List<LevelSound> sounds = new List<LevelSound>();

        // Flickering tiles
        List<LevelFlicker> flickers = new List<LevelFlicker>();

        // Focus positions
        List<LevelFocus> focuses = new List<LevelFocus>();

        // Blood tiles
        List<LevelBlood> blood = new List<LevelBlood>();

        // Junk tiles
        List<LevelJunk> junk = new List<LevelJunk>();





        // The constructor only stores the file name; Run loads the level layers, entities and values.
        public Level(string fileName)
        {
            FileName = fileName;
        }

        /// <summary>
        /// Counter for this level instance, starting at 1. Each AutoSave call takes the next value,
        /// so a level's autosaves are numbered in the order they run.
        /// </summary>
        int saveID = 1;

        /// <summary>
        /// The steps run in this order: read the file, build the grids, create entities, apply
        /// values and nodes, build wall connections, sort, cache key entities, start entities, add
        /// commands, start the script. LoadJson and Start both rely on this order.
        /// </summary>
        public void Run()
        {
            JsonObject json = Json.ParseObject(File.ReadAllText(Path.Combine("Assets", "Levels", FileName + ".json")));
            // The file stores sizes and positions at eight times tile scale, so a width of 200
            // gives 25 tiles (MaxW) and a height of 168 gives 21 (MaxH).
            Width = json.Get<int>("width") / 8;
            Height = json.Get<int>("height") / 8;
            revealed = new bool[Width, Height];
            scan = new ScanRegion(Width, Height);

            // Get values and read into fields
            JsonObject values = json.Get<JsonObject>("values");
            // If "area" is absent, the default "0" parses to area 0. A value that is not an
            // integer makes int.Parse throw.
            AreaIndex = int.Parse(values.Get<string>("area", "0"));
            SingleDoorOpen = values.Get<string>("singleDoorOpen") == "true";
            SingleDoorClosed = values.Get<string>("singleDoorClosed") == "true";
            SingleLaserOff = values.Get<string>("singleLaserOff") == "true";

            // Iterate layers for walls, tiles, decals, entities
            JsonArray layers = json.Get<JsonArray>("layers");
            // Flags
            walls = new bool[Width, Height];
            wallConnects = new bool[Width, Height];
            perimeter = new bool[Width, Height];
            huntPath = new bool[Width, Height];
            JsonObject entitiesLayer = null;
            // Layers with any other name are ignored. If two layers share a name, the later one
            // overwrites the grid, or for entities replaces the layer that is used.
            foreach (JsonObject layer in layers.Objects)
            {
                JsonArray grid = layer.Get<JsonArray>("grid");
                bool[,] boolGrid = null;
                switch (layer.Get<string>("name"))
                {
                    // Solid walls
                    case "walls":
                        boolGrid = walls;
                        break;

                    // Hunter path for hunt
                    case "hunt_path":
                        boolGrid = huntPath;
                        break;

                    // Perimeter is solid, but doesn't render as wall (used for brig)
                    case "perimeter":
                        boolGrid = perimeter;
                        break;

                    // Determine level entities
                    case "entities":
                        entitiesLayer = layer;
                        break;
                }

                if (boolGrid != null)
                {
                    int index = 0;
                    // The grid is a flat row-major list, so cell (x, y) is item y * Width + x.
                    // With Width 25, tile (3, 2) is item 53. A cell is set only when its item
                    // equals "1".
                    for (int y = 0; y < Height; y++)
                    {
                        for (int x = 0; x < Width; x++)
                        {
                            // List of bools
                            boolGrid[x, y] = grid.Get(index++).Equals("1");
                        }
                    }
                }
            }

            // Handle entities
            Dictionary<Entity, JsonObject> entityValues = new Dictionary<Entity, JsonObject>();
            // Values and nodes are collected here and applied only after the whole entities layer
            // has been added.
            Dictionary<Entity, JsonArray> entityNodes = new Dictionary<Entity, JsonArray>();
            // The file must have a layer named "entities". Otherwise entitiesLayer is still null
            // here.
            foreach (JsonObject eobj in entitiesLayer.Get<JsonArray>("entities").Objects)
            {
                // Create using factory.
                string type = eobj.Get<string>("name");
                // An unknown type name throws and stops loading the level.
                if (!factory.TryGetValue(type, out var func))
                {
                    throw new Exception("No entity type found with name: " + type);
                }
                Entity entity = func();

                // Set position
                entity.Pos.X = eobj.Get<int>("x") / 8;
                // Positions are divided by 8 like the map size, so x = 96 puts the entity at tile
                // 12.
                entity.Pos.Y = eobj.Get<int>("y") / 8;

                // Set entity specific values after added (ID also)
                entity.ID = eobj.Get<int>("id");
                JsonObject evalues = eobj.Get<JsonObject>("values");
                if (evalues != null)
                {
                    entityValues[entity] = evalues;
                }

                // Handle nodes after added (guards)
                JsonArray enodes = eobj.Get<JsonArray>("nodes");
                if (enodes != null)
                {
                    entityNodes[entity] = enodes;
                }

                // Add to level
                Add(entity);
            }

            // Now set values
            foreach (var kvp in entityValues)
            {
                // When LoadJson runs, every entity from the file is already in the list and in the
                // ID index. Start has not run yet, because started is still false.
                kvp.Key.LoadJson(kvp.Value);
            }

            // Now set nodes
            foreach (var kvp in entityNodes)
            {
                // Node coordinates are scaled by 8 like positions and passed to LoadNodes in the
                // order the file lists them.
                List<Point2> posList = new List<Point2>();
                foreach (JsonObject pobj in kvp.Value.Objects)
                {
                    posList.Add(new Point2(pobj.Get<int>("x") / 8, pobj.Get<int>("y") / 8));
                }
                kvp.Key.LoadNodes(posList);
            }





            // Determine wall-bordering tiles
            for (int y = 0; y < Height; y++)
            {
                // wallConnects starts as a copy of walls. The next loop adds tiles made solid by
                // wall-connecting entities.
                for (int x = 0; x < Width; x++)
                {
                    if (walls[x, y])
                    {
                        wallConnects[x, y] = true;
                    }
                }
            }

            // Next process entities that connect to walls (e.g. windows)
            foreach (Entity e in Entities)
            {
                // Only an 11 by 11 box around the entity's position is tested, five tiles each
                // way, so solid tiles of the entity outside that box do not connect to walls.
                if (e.ConnectsToWalls)
                {
                    for (int y = e.Y - 5; y <= e.Y + 5; y++)
                    {
                        for (int x = e.X - 5; x <= e.X + 5; x++)
                        {
                            if (x >= 0 && y >= 0 && x < Width && y < Height && e.IsSolid(x, y))
                            {
                                wallConnects[x, y] = true;
                            }
                        }
                    }
                }
            }





            // Sort entities
            entities.Sort((a, b) => a.SortPriority.CompareTo(b.SortPriority));

            // Find specific entities
            Player = Find<Player>();
            // These run after the sort, so each lookup returns the first entity of that type by
            // SortPriority.
            Specimen = Find<Specimen>();
            Elevator = Find<Elevator>();
            Hunter = Find<Hunter>();

            // Start level
            started = true;
            // started is set before this loop, so an entity that Adds another during Start gets
            // Start called from Add. The Entities iterator captures the count when it begins, so
            // that new entity is not started a second time here.
            foreach (Entity e in Entities)
            {
                e.Start();
            }

            // Enable some core commands
            Input.Add<Reset>();
            // Reset and Disconnect are available on every level. The other commands come from the
            // Add*Commands helpers that level scripts call.
            Input.Add<Disconnect>();

            // Start level coroutine
            Running = true;
            // Per-level frame and time counters restart at zero on each Run.
            Game.LevelFrame = 0;
            Game.LevelTime = 0;

            // Run level & entity routines
            Routines = new CoroutineRunner();
            // Update and every transition method use Routines and runRoutine, so they need Run
            // first. Keeping the handle lets a skip, reset, lockdown, disconnect or fax stop only
            // the level script while other routines continue.
            runRoutine = Routines.Run(RunLevel());

            // Mark player vision for update
            Actor.InvalidateVision();
        }

        // For quick null element removal
        private static Predicate<Entity> entityIsNull = (e) => e == null;
        /// <summary>
        /// Compacts the list only when Remove has left null slots. RenderToView calls this at the
        /// start of each draw, so the list is rebuilt outside the index loops of Update.
        /// </summary>
        void RemoveNullEntities()
        {
            if (hasNulls)
            {
                hasNulls = false;
                entities.RemoveAll(entityIsNull);
            }
        }

        /// <summary>
        /// The effect lists are stepped every frame whatever the level state. The rest depends on
        /// Running and Faxing, and routines always advance last.
        /// </summary>
        public virtual void Update()
        {
            scan.Update();
            UpdateBlood();
            UpdateFlickers();
            UpdateFocuses();

            if (Running)
            {
                UpdateSounds();
                if (!Faxing)
                {
                    // NOTE: Don't use foreach, because entities may be added to list during update
                    int count = entities.Count;
                    // The count is read once, so entities added during this loop first update on
                    // the next frame. The ?. skips slots that Remove has set to null.
                    for (int i = 0; i < count; i++)
                    {
                        entities[i]?.Update();
                    }
                }
            }

            // Runs even when Running is false, which the skip, restart, reset, disconnect and fax
            // routines depend on.
            Routines.Update(Time.Delta);
        }

        /// <summary>
        /// The base script ends at once. Run wraps the returned enumerator in runRoutine, which
        /// every transition stops.
        /// </summary>
        public virtual IEnumerator RunLevel()
        {
            yield break;
        }

        /// <summary>
        /// Same set as AddQuarCommands without Turn.
        /// </summary>
        public void AddBrigCommands()
        {
            Input.Add<Ping>();
            Input.Add<Scan>();
            Input.Add<Open>();
            Input.Add<Close>();
            Input.Add<Noise>();
        }

        public void AddQuarCommands()
        {
            Input.Add<Ping>();
            Input.Add<Scan>();
            Input.Add<Open>();
            Input.Add<Close>();
            Input.Add<Noise>();
            Input.Add<Turn>();
        }

        /// <summary>
        /// Builds on AddQuarCommands, adding movement and on/off commands.
        /// </summary>
        public void AddQuarCommands2()
        {
            AddQuarCommands();
            Input.Add<Go>();
            Input.Add<Stop>();
            Input.Add<TurnOff>();
            Input.Add<TurnOn>();
        }

        /// <summary>
        /// AddWareCommands, AddLabCommands and AddEngCommands each only call the previous helper,
        /// so all three give the same command set as AddQuarCommands2.
        /// </summary>
        public void AddWareCommands()
        {
            AddQuarCommands2();
        }

        public void AddLabCommands()
        {
            AddWareCommands();
        }

        public void AddEngCommands()
        {
            AddLabCommands();
        }

        /// <summary>
        /// The engine command set plus Shoot.
        /// </summary>
        public void AddHangCommands()
        {
            AddEngCommands();
            Input.Add<Shoot>();
        }


        /// <summary>
        /// The flag stays set for the rest of this level instance, so a second skip or restart
        /// press is ignored. The level is replaced when SkipRoutine calls Game.NextLevel.
        /// </summary>
        public void SkipLevel()
        {
            if (restartingOrSkipping)
            {
                return;
            }
            restartingOrSkipping = true;

            Running = false;
            runRoutine.Stop();
            Routines.Run(SkipRoutine());
        }

        /// <summary>
        /// Shares the restartingOrSkipping guard with SkipLevel, so only the first of the two
        /// requests takes effect.
        /// </summary>
        public void RestartGame()
        {
            if (restartingOrSkipping)
            {
                return;
            }
            restartingOrSkipping = true;

            Running = false;
            runRoutine.Stop();
            Routines.Run(RestartGameRoutine());
        }

        /// <summary>
        /// Unlike SkipLevel and RestartGame, this does not check restartingOrSkipping.
        /// DisconnectRoutine calls it after the disconnect delay.
        /// </summary>
        public void Reset()
        {
            Running = false;
            runRoutine.Stop();
            Routines.Run(ResetRoutine());
        }

        /// <summary>
        /// Calling this again after a lockdown does nothing. Running stays true, so entities keep
        /// updating and drawing while input and the level script are stopped.
        /// </summary>
        public void LockDown()
        {
            if (LockedDown)
            {
                return;
            }

            Log.Add(Chars.ErrorPrefix, "System locked down, commands disabled", Colors.Error);
            LockedDown = true;
            ForEach<Symbolled>(s =>
            {
                // Every Symbolled entity that is not an Actor is disabled, and Cameras are
                // disabled even though they are Actors. Other Actors stay enabled.
                if (!(s is Actor) || s is Camera)
                {
                    s.Disable();
                }
            });
            Input.Disable();
            runRoutine.Stop();
        }

        /// <summary>
        /// Clears LockedDown and starts a scan. Running is already false, so after this call only
        /// the scan is drawn.
        /// </summary>
        public void Disconnect()
        {
            Game.StopSkipping();
            Running = false;
            Disconnected = true;
            LockedDown = false;
            Scan();
            runRoutine.Stop();
            Routines.Run(DisconnectRoutine());
        }


        /// <summary>
        /// The draw order matters: header, quest, sounds, walls, entities, junk, blood, PostRender,
        /// flickers, focuses, then the scan. Each later step can overwrite or recolour what earlier
        /// steps wrote.
        /// </summary>
        public virtual void RenderToView()
        {
            // A neighbour joins a wall only if it is in bounds, revealed and wall-connecting.
            // Unrevealed walls therefore don't draw a joint toward them.
            bool TestWall(int x, int y)
            {
                if (x < 0 || y < 0 || x >= Width || y >= Height)
                {
                    return false;
                }

                return revealed[x, y] && wallConnects[x, y];
            }

            // The entity loop below indexes entities without a null check, so the null slots left
            // by Remove must be cleared first.
            RemoveNullEntities();

            View v = Game.View;
            if (Running)
            {
                if (ShowAreaName)
                {
                    // Area type name
                    string name = AreaNames[AreaIndex];
                    // For "BRIG" (4 letters): offset = (25 - 4) / 2 = 10. Dashes go in columns 1
                    // to 9, the name in 10 to 13, and dashes in 14 to 23.
                    int offset = (MaxW - name.Length) / 2;
                    Color4 col = Colors.Wall;
                    for (int i = 1; i < offset; i++)
                    {
                        View.Set(i, 1, '-', col);
                    }
                    View.Text(offset, 1, name, col);
                    for (int i = offset + name.Length; i < MaxW - 1; i++)
                    {
                        View.Set(i, 1, '-', col);
                    }
                }

                // Player quest
                Player?.RenderQuest();

                // Sounds rendered under everything else (e.g. floors)
                for (int i = 0; i < sounds.Count; i++)
                {
                    // Sounds are drawn first, so walls, entities and effects written later replace
                    // them on shared tiles.
                    sounds[i].Render();
                }

                // Render walls (basic atlas connect)
                char[] bits = AreaIndex == 5 ? engBits : wallBits;
                // Wall glyphs come from the neighbour mask. In the engine area, index 5, only
                // straight runs differ and every other shape is EngCorner.
                for (int y = 0; y < Height; y++)
                {
                    for (int x = 0; x < Width; x++)
                    {
                        if (revealed[x, y] && walls[x, y])
                        {
                            // Determine bit state
                            int bit = 0;
                            // For example, a wall with revealed connecting walls to the left and
                            // above gets 2 | 8 = 10, which maps to WallLU.
                            if (TestWall(x + 1, y)) { bit |= 1; }
                            if (TestWall(x - 1, y)) { bit |= 2; }
                            if (TestWall(x, y + 1)) { bit |= 4; }
                            if (TestWall(x, y - 1)) { bit |= 8; }
                            v.Set(x, y, bits[bit], Colors.Wall);
                        }
                    }
                }

                // Entities
                for (int i = 0; i < entities.Count; i++)
                {
                    // Entities are drawn only when the tile at their position is revealed. Their X
                    // and Y must be inside the map, since revealed is indexed without a bounds
                    // check.
                    if (entities[i].Visible && revealed[entities[i].X, entities[i].Y])
                    {
                        entities[i].RenderToView();
                    }
                }

                // Junk and blood are drawn after the entities because both only draw on tiles that
                // are still empty, and blood also draws on tiles showing the vision character.
                RenderJunk();

                RenderBlood();

                // PostRender is an empty hook that a derived level can use to draw over the
                // entities and decals. Flickers and focuses are still drawn on top of it.
                PostRender();

                // Render flickers last
                RenderFlickers();

                // Focus outlines go above flickering tiles
                RenderFocuses();
            }

            // The scan is drawn even when Running is false, so transition scans stay visible.
            scan.Render();
        }

        public virtual void PostRender()
        {
        }


        /// <summary>
        /// Adds the line to the log at once, in the stranger colour.
        /// </summary>
        public void Say(string text)
        {
            Log.Add(Chars.MessagePrefix, text, Colors.Stranger);
        }

        /// <summary>
        /// Markup of the form $tag{text} is left out of the count: a '$' jumps to just after the
        /// next '{', and every '}' is skipped. "$red{hi} there" counts 8 characters, which gives 8
        /// / 20 = 0.4 and is raised to the 1 second minimum. A 60-character line waits 3 seconds.
        /// </summary>
        public IEnumerator SayDelayed(string text)
        {
            int count = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '$')
                {
                    i = text.IndexOf('{', i) + 1;
                }
                if (text[i] != '}')
                {
                    count++;
                }
            }
            // The wait uses the visible count, but the log gets the original text with its
            // markup.
            yield return Math.Max(1f, count / 20f);

            Log.Add(Chars.MessagePrefix, text, Colors.Stranger);
        }

        /// <summary>
        /// Counts and waits the same way as SayDelayed, but logs in the specimen colour.
        /// </summary>
        public IEnumerator SpecSay(string text)
        {
            int count = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '$')
                {
                    i = text.IndexOf('{', i) + 1;
                }
                if (text[i] != '}')
                {
                    count++;
                }
            }
            yield return Math.Max(1f, count / 20f);

            Log.Add(Chars.MessagePrefix, text, Colors.Specimen);
        }

        /// <summary>
        /// Counts and waits the same way as SayDelayed, but uses the '%' prefix and the hunter
        /// colour.
        /// </summary>
        public IEnumerator HuntSay(string text)
        {
            int count = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '$')
                {
                    i = text.IndexOf('{', i) + 1;
                }
                if (text[i] != '}')
                {
                    count++;
                }
            }
            yield return Math.Max(1f, count / 20f);

            Log.Add('%', text, Colors.Hunter);
        }








        /// <summary>
        /// Each registered lambda builds a new T on every call. Registering the same name twice
        /// throws instead of replacing the first entry.
        /// </summary>
        public static void AddType<T>(string name) where T : Entity, new()
        {
            if (factory.ContainsKey(name))
            {
                throw new Exception("Factory already has entity type with name: " + name);
            }
            factory[name] = () => new T();
        }

        // Check if location is a hunt tile
        public bool IsHuntPath(Point2 p)
        {
            // No bounds check is made, so the point must be inside the map.
            return huntPath[p.X, p.Y];
        }

        // Check if wall or map perimeter
        public bool IsWallOrPerimeter(int x, int y)
        {
            // Bounding
            if (x < 0 || y < 0 || x >= Width || y >= Height)
            {
                // Off-map points count as not wall here, unlike IsSolid, which treats them as
                // solid.
                return false;
            }

            // Safe, faster to check stored value than to iterate entities
            if (walls[x, y] || perimeter[x, y])
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Point2 overload of the check above, with the same bounds behaviour.
        /// </summary>
        public bool IsWallOrPerimeter(Point2 p)
        {
            return IsWallOrPerimeter(p.X, p.Y);
        }

        // Check if perimeter
        public bool IsPerimeter(int x, int y)
        {
            // Bounding
            if (x < 0 || y < 0 || x >= Width || y >= Height)
            {
                return false;
            }

            // Perimeter tiles are solid for movement through IsSolid, but never drawn as walls.
            return perimeter[x, y];
        }
        public bool IsPerimeter(Point2 p)
        {
            return IsPerimeter(p.X, p.Y);
        }

        // Check if wall
        public bool IsWall(int x, int y)
        {
            // Bounding
            if (x < 0 || y < 0 || x >= Width || y >= Height)
            {
                return false;
            }

            // Checks the walls grid only. A perimeter tile returns false here.
            return walls[x, y];
        }
        public bool IsWall(Point2 p)
        {
            return IsWall(p.X, p.Y);
        }

        // Check if tile blocks vision as well as solid
        public bool BlocksVision(Point2 p)
        {
            // Walls and perimeter always block sight. An entity blocks only if its BlocksVision is
            // true and it is solid at that tile. No bounds check is made.
            return IsSolidConditional(p, blocksVision);
        }

        // Check if tile is solid (unable to be occupied / moved through)
        public bool IsSolid(Point2 p)
        {
            return IsSolid(p.X, p.Y);
        }
        /// <summary>
        /// Off-map counts as solid, so movement checks never step outside the grid. Inside the map,
        /// a tile is solid if it is a wall, a perimeter tile, or covered by any entity that reports
        /// IsSolid there.
        /// </summary>
        public bool IsSolid(int x, int y)
        {
            // Bounds check & walls
            if (x < 0 || y < 0 || x >= Width || y >= Height || walls[x, y] || perimeter[x, y])
            {
                return true;
            }

            // Check entities
            for (int i = 0; i < entities.Count; i++)
            {
                // Each call scans every entity, so the cost grows with the entity count. Null
                // slots from Remove are skipped.
                if (entities[i] != null && entities[i].IsSolid(x, y))
                {
                    return true;
                }
            }

            return false;
        }

        // Same as above, but doesn't do bounds checking first
        public bool IsSolidUnsafe(Point2 p)
        {
            // Walls
            if (walls[p.X, p.Y] || perimeter[p.X, p.Y])
            {
                // Same result as IsSolid for in-range points. An out-of-range point makes the
                // array access throw instead of returning true.
                return true;
            }

            // Check entities
            for (int i = 0; i < entities.Count; i++)
            {
                if (entities[i] != null && entities[i].IsSolid(p.X, p.Y))
                {
                    return true;
                }
            }

            return false;
        }





        /// <summary>
        /// Walls and perimeter always count, but an entity counts only if pred accepts it and it is
        /// solid at the point. Like IsSolidUnsafe, it has no bounds check.
        /// </summary>
        public bool IsSolidConditional(Point2 p, Predicate<Entity> pred)
        {
            // Walls
            if (walls[p.X, p.Y] || perimeter[p.X, p.Y])
            {
                return true;
            }

            // Check entities
            for (int i = 0; i < entities.Count; i++)
            {
                if (entities[i] != null && pred(entities[i]) && entities[i].IsSolid(p.X, p.Y))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Hides every tile, so walls and entities stop drawing until they are revealed again.
        /// </summary>
        public void UnRevealAll()
        {
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    revealed[x, y] = false;
                }
            }
        }

        public void SetRevealed(int x, int y, bool value)
        {
            revealed[x, y] = value;
        }

        /// <summary>
        /// Covers columns x to x + w - 1 and rows y to y + h - 1. SetRevealed(2, 3, 2, 1, true)
        /// reveals (2,3) and (3,3). Nothing is clamped, so the rectangle must fit the map.
        /// </summary>
        public void SetRevealed(int x, int y, int w, int h, bool value)
        {
            for (int xx = 0; xx < w; xx++)
            {
                for (int yy = 0; yy < h; yy++)
                {
                    revealed[x + xx, y + yy] = value;
                }
            }
        }

        public void RevealAll()
        {
            SetRevealed(0, 0, Width, Height, true);
        }

        /// <summary>
        /// Both corners are inclusive, so RevealFromTo(2, 3, 4, 3) reveals three tiles. It does
        /// nothing when x2 &lt; x1 or y2 &lt; y1.
        /// </summary>
        public void RevealFromTo(int x1, int y1, int x2, int y2)
        {
            for (int x = x1; x <= x2; x++)
            {
                for (int y = y1; y <= y2; y++)
                {
                    revealed[x, y] = true;
                }
            }
        }

        public bool IsRevealed(int x, int y)
        {
            return revealed[x, y];
        }

        /// <summary>
        /// Returns false at the first hidden tile. A fully revealed map is scanned in full each
        /// time.
        /// </summary>
        public bool IsAllRevealed()
        {
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    // Any false tile means not all revealed
                    if (revealed[x, y] == false)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Checks every 0.25 seconds instead of every frame.
        /// </summary>
        public IEnumerator WaitUntilAllRevealed()
        {
            while (!IsAllRevealed())
            {
                yield return 0.25f;
            }
        }

        /// <summary>
        /// Only IDs &gt;= 0 are indexed, so negative IDs mark entities that cannot be found by ID.
        /// Added runs before Start, and Start only runs once the level has started.
        /// </summary>
        public T Add<T>(T ent) where T : Entity
        {
            // A new entity is appended at the end whatever its SortPriority. Only the sort in Run
            // orders the list.
            entities.Add(ent);

            // An entity with a negative ID is stored in the list but cannot be found with
            // Find(int).
            if (ent.ID >= 0)
            {
                if (entitiesByID.ContainsKey(ent.ID))
                {
                    throw new Exception("Level already contains entity with id: " + ent.ID);
                }

                entitiesByID[ent.ID] = ent;
            }

            // Added is always called. Start is called here only after Run has started the level.
            ent.Added();
            if (started)
            {
                ent.Start();
            }
            return ent;
        }

        /// <summary>
        /// The slot is set to null instead of removed, so index-based loops in progress stay valid.
        /// Nulls are cleared later in RemoveNullEntities. The entity must be in the list, or
        /// IndexOf returns -1 and the write throws.
        /// </summary>
        public void Remove(Entity ent)
        {
            // ent.Removed runs after the entity is out of the list and the ID index.
            hasNulls = true;
            entities[entities.IndexOf(ent)] = null;

            if (ent.ID >= 0)
            {
                entitiesByID.Remove(ent.ID);
            }

            ent.Removed();
        }

        /// <summary>
        /// Null items in the sequence are skipped. Each other item goes through Remove, so each
        /// must be in the level.
        /// </summary>
        public void Remove(IEnumerable<Entity> entities)
        {
            foreach (Entity e in entities)
            {
                if (e != null)
                {
                    Remove(e);
                }
            }
        }

        /// <summary>
        /// Returns the first match in list order, or null. Null slots fail the type test and are
        /// skipped.
        /// </summary>
        public T Find<T>() where T : class
        {
            for (int i = 0, count = entities.Count; i < count; i++)
            {
                if (entities[i] is T)
                {
                    return entities[i] as T;
                }
            }
            return null;
        }

        /// <summary>
        /// Lookup in the ID index only, so entities with negative IDs or removed entities give
        /// null.
        /// </summary>
        public Entity Find(int id)
        {
            return entitiesByID.TryGetValue(id, out var ent) ? ent : null;
        }

        /// <summary>
        /// Returns null both when no entity has the ID and when the entity is not a T.
        /// </summary>
        public T Find<T>(int id) where T : class
        {
            return Find(id) as T;
        }

        /// <summary>
        /// Returns the first T in list order that pred accepts, or null. pred is called only for
        /// entities that are T.
        /// </summary>
        public T Find<T>(Predicate<T> pred) where T : class
        {
            for (int i = 0, count = entities.Count; i < count; i++)
            {
                if (entities[i] is T && pred(entities[i] as T))
                {
                    return entities[i] as T;
                }
            }
            return null;
        }

        /// <summary>
        /// The results are produced lazily. The count is read when enumeration begins, so entities
        /// added during the loop are not returned, and slots removed before they are reached are
        /// skipped.
        /// </summary>
        public IEnumerable<T> FindAll<T>() where T : class
        {
            for (int i = 0, count = entities.Count; i < count; i++)
            {
                if (entities[i] is T)
                {
                    yield return (entities[i] as T);
                }
            }
        }

        /// <summary>
        /// Like FindAll&lt;T&gt;() but filters with pred, calling it only for non-null items of
        /// type T.
        /// </summary>
        public IEnumerable<T> FindAll<T>(Predicate<T> pred) where T : class
        {
            for (int i = 0, count = entities.Count; i < count; i++)
            {
                T item = (entities[i] as T);
                if (item != null && pred(item))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Runs func on every Symbolled entity.
        /// </summary>
        public void ForEach(Action<Symbolled> func) => ForEach<Symbolled>(func);

        /// <summary>
        /// Calls func only for entities of type T, in list order. Null slots fail the type test,
        /// and entities added during the loop are not visited.
        /// </summary>
        public void ForEach<T>(Action<T> func) where T : class
        {
            for (int i = 0, count = entities.Count; i < count; i++)
            {
                if (entities[i] is T)
                {
                    func(entities[i] as T);
                }
            }
        }

        /// <summary>
        /// Yields only non-null entries, reading the count when enumeration starts.
        /// </summary>
        public IEnumerable<Entity> Entities
        {
            get
            {
                for (int i = 0, count = entities.Count; i < count; i++)
                {
                    if (entities[i] != null)
                    {
                        yield return entities[i];
                    }
                }
            }
        }





        // Can sound penetrate the specified tile?
        public bool CanSoundPenetrate(Point2 p)
        {
            // Bounds check
            if (p.X < 0 || p.Y < 0 || p.X >= Width || p.Y >= Height)
            {
                // Off-map tiles block sound, so sound never spreads outside the grid.
                return false;
            }

            // Test walls
            if (walls[p.X, p.Y] || perimeter[p.X, p.Y])
            {
                return false;
            }

            // Test all entities
            for (int i = 0; i < entities.Count; i++)
            {
                // Only solid entities that block sound stop it. A solid entity whose BlocksSound
                // is false lets sound through.
                if (entities[i] != null && entities[i].BlocksSound && entities[i].IsSolid(p.X, p.Y))
                {
                    return false;
                }
            }

            // Free
            return true;
        }

        // Create a sound in the world
        public LevelSound SpawnSound(Entity source, Point2 pos, int volume)
        {
            // CheckSound is subscribed before Init, so any Notify raised from Init already reaches
            // the listeners. The sound is updated by UpdateSounds while the level runs.
            LevelSound sound = new LevelSound();
            sound.Notify += new NotifySound(CheckSound);
            sound.Init(source, pos, volume);
            sounds.Add(sound);
            return sound;
        }

        /// <summary>
        /// Every listener standing on the tile is asked, with no early exit, and the sound counts
        /// as heard if any of them returns true.
        /// </summary>
        void CheckSound(LevelSound sound, Point2 pos, int vol)
        {
            // Check all listeners at any point sound enters
            foreach (var e in Entities)
            {
                if (e.Pos == pos && e is ISoundListener)
                {
                    if (((ISoundListener)e).HearSound(sound, vol))
                    {
                        sound.Heard = true;
                    }
                }
            }
        }

        /// <summary>
        /// The colour to restore is read from the view when Flicker is called. The duration is
        /// returned so a caller can yield it and wait for the flicker to finish.
        /// </summary>
        public float Flicker(Point2 pos, Color4 col, float time)
        {
            LevelFlicker inst = default;
            inst.Pos = pos;
            inst.OrigCol = View.Tiles[pos.X, pos.Y].Color;
            inst.AnimCol = col;
            inst.Timer = time;
            flickers.Add(inst);
            return time;
        }
        public float Flicker(Point2 pos, float time)
        {
            return Flicker(pos, Color4.White, time);
        }
        public float Flicker(Point2 pos)
        {
            return Flicker(pos, Color4.White, 0.2f);
        }

        /// <summary>
        /// The count is read once, so sounds added during the loop wait until the next call.
        /// Finished sounds are set to null in the loop and removed afterwards in one pass.
        /// </summary>
        void UpdateSounds()
        {
            for (int i = 0, count = sounds.Count; i < count; i++)
            {
                sounds[i].Update();
                if (!sounds[i].Playing)
                {
                    // Kill if not playing anymore
                    sounds[i] = null;
                }
            }

            // Quick removal of nulls
            if (sounds.Contains(null))
            {
                sounds.RemoveAll(s => s == null);
            }
        }

        /// <summary>
        /// Entries are copied out, changed and written back. Expired entries are removed only in
        /// RenderFlickers, which runs only while Running is true.
        /// </summary>
        void UpdateFlickers()
        {
            for (int i = 0; i < flickers.Count; i++)
            {
                LevelFlicker f = flickers[i];
                f.Timer -= Time.Delta;
                flickers[i] = f;
            }
        }

        void RenderFlickers()
        {
            if (flickers.Count == 0)
            {
                return;
            }

            // One blink state is shared by every flicker in this frame, so all flickering tiles
            // switch together.
            bool blink = Time.Flicker(0.05f);
            for (int i = 0; i < flickers.Count; i++)
            {
                LevelFlicker f = flickers[i];
                if (f.Timer <= 0)
                {
                    View.SetColor(f.Pos, f.OrigCol);
                    // i-- makes up for the removal, so the next entry is not skipped.
                    flickers.RemoveAt(i--);
                }
                else
                {
                    View.SetColor(f.Pos, blink ? f.AnimCol : f.OrigCol);
                }
            }
        }

        /// <summary>
        /// Focus boxes queue independently, and several can shrink at once.
        /// </summary>
        public float Focus(Point2 pos, int radius)
        {
            LevelFocus f = default;
            f.Pos = pos;
            f.Radius = radius;
            f.Timer = 0;
            focuses.Add(f);
            // The box shrinks one tile every focusDelay, so the returned time is how long it
            // takes to shrink to a single tile: a radius of 6 gives 0.6 s.
            return radius * focusDelay;
        }
        public float Focus(Point2 pos)
        {
            return Focus(pos, 6);
        }
        public float Focus(int x, int y)
        {
            return Focus(new Point2(x, y));
        }

        public void UpdateFocuses()
        {
            // The loop runs backwards so RemoveAt does not shift entries that are not yet visited.
            for (int i = focuses.Count - 1; i >= 0; i--)
            {
                LevelFocus f = focuses[i];
                f.Timer += Time.Delta;
                // Radius drops by at most one step per call, even after a long frame. With radius
                // 6 the box is a single tile after about 0.6 seconds and is removed at the next
                // step, once radius goes below 0.
                if (f.Timer > focusDelay)
                {
                    f.Timer -= focusDelay;
                    f.Radius--;
                    if (f.Radius < 0)
                    {
                        focuses.RemoveAt(i);
                        continue;
                    }
                }

                focuses[i] = f;
            }
        }

        /// <summary>
        /// A radius above 0 draws a box outline. Radius 0 draws a single wall glyph at the centre.
        /// </summary>
        public void RenderFocuses()
        {
            if (focuses.Count == 0)
            {
                return;
            }

            // Parts of the box that fall outside the map are skipped instead of written.
            void Check(int x, int y, char chr)
            {
                if (x < 0 || y < 0 || x >= Width || y >= Height)
                {
                    return;
                }

                View.Set(x, y, chr, Color4.White);
            }

            foreach (LevelFocus f in focuses)
            {
                if (f.Radius > 0)
                {
                    int cx = f.Pos.X;
                    int cy = f.Pos.Y;
                    int r = f.Radius;
                    // For centre (5,5) and r = 2, the corners are (3,3), (7,3), (7,7) and (3,7).
                    // The edge loop runs from -1 to 1 and fills the tiles between them, drawing a
                    // 5 by 5 outline.
                    Check(cx - r, cy - r, Chars.WallRD);
                    Check(cx + r, cy - r, Chars.WallLD);
                    Check(cx + r, cy + r, Chars.WallLU);
                    Check(cx - r, cy + r, Chars.WallRU);

                    int r2 = r - 1;
                    for (int x = -r2; x <= r2; x++)
                    {
                        Check(cx + x, cy - r, Chars.WallRL);
                        Check(cx + x, cy + r, Chars.WallRL);
                        Check(cx - r, cy + x, Chars.WallDU);
                        Check(cx + r, cy + x, Chars.WallDU);
                    }
                }
                else
                {
                    View.Set(f.Pos, Chars.Wall, Color4.White);
                }
            }
        }

        /// <summary>
        /// A dur of 0 makes the blood permanent, and UpdateBlood ignores it. LevelBlood is declared
        /// without new, so it is a value type filled field by field.
        /// </summary>
        public void AddBlood(Point2 pos, char chr, float dur = 0f)
        {
            LevelBlood dec;
            dec.Pos = pos;
            dec.Char = chr;
            // Each tile gets a random brightness between half and full blood colour.
            dec.Color = Colors.Blood * Rand.Float(0.5f, 1.0f);
            dec.Timer = 0;
            dec.Duration = dur;
            blood.Add(dec);
        }

        /// <summary>
        /// Flood.BreadthFirst starts at pos and is given count and the test below. Blood characters
        /// are handed out in visit order, wrapping around Chars.Blood.
        /// </summary>
        public void BloodSplatter(Point2 pos, int count, float dur = 0f)
        {
            // Walls and perimeter stop the spread, and so do solid entities that connect to walls
            // or block sound. Other solid entities do not stop it.
            Predicate<Point2> test = (p) => !IsSolidConditional(p, (e) => e.ConnectsToWalls || e.BlocksSound);

            int i = 0;
            Flood.BreadthFirst(pos, count, test, (p) =>
            {
                AddBlood(p, Chars.Blood[i++ % Chars.Blood.Length], dur);
            });
        }

        /// <summary>
        /// Uses the same flood and test as BloodSplatter, but each piece appears after its own
        /// delay, and junk is never removed.
        /// </summary>
        public void SpawnJunk(Point2 pos, int count)
        {
            Predicate<Point2> test = (p) => !IsSolidConditional(p, (e) => e.ConnectsToWalls || e.BlocksSound);

            int i = 0;
            Flood.BreadthFirst(pos, count, test, (p) =>
            {
                int ind = i++;
                // ind keeps this piece's index for the delayed routine. The nth piece appears
                // after n * 0.01 seconds, so 30 pieces finish after 0.29 seconds.
                float delay = ind * 0.01f;
                Routines.Run(Delayed());
                IEnumerator Delayed()
                {
                    yield return delay;
                    LevelJunk j;
                    j.Pos = p;
                    j.Char = Chars.Junk[ind % Chars.Junk.Length];
                    junk.Add(j);
                }
            });
        }

        /// <summary>
        /// Only timed blood advances. It is removed once its timer reaches its duration, and i--
        /// keeps the next entry from being skipped.
        /// </summary>
        public void UpdateBlood()
        {
            for (int i = 0; i < blood.Count; i++)
            {
                LevelBlood b = blood[i];
                if (b.Duration > 0)
                {
                    b.Timer += Time.Delta;
                    if (b.Timer >= b.Duration)
                    {
                        blood.RemoveAt(i--);
                    }
                    else
                    {
                        blood[i] = b;
                    }
                }
            }
        }

        public void RenderBlood()
        {
            foreach (LevelBlood b in blood)
            {
                AtlasGlyph glyph = View.Tiles[b.Pos.X, b.Pos.Y].Glyph;
                if (glyph == null || glyph.Char == Chars.Vision)
                {
                    Color4 col;
                    if (b.Duration > 0)
                    {
                        // Timed blood stays at full colour for 80% of its duration, then fades to
                        // zero. With a duration of 5 s it is full until 4 s, half at 4.5 s and
                        // gone at 5 s.
                        col = b.Color * Calc.MapClamp(b.Timer, b.Duration * 0.8f, b.Duration, 1, 0);
                    }
                    else
                    {
                        col = b.Color;
                    }
                    View.Set(b.Pos, b.Char, col);
                }
            }
        }

        /// <summary>
        /// Junk is drawn at half the wall brightness, and only on tiles that nothing earlier in the
        /// frame has drawn on.
        /// </summary>
        public void RenderJunk()
        {
            Color4 col = Colors.Wall * 0.5f;
            foreach (LevelJunk j in junk)
            {
                if (View.Tiles[j.Pos.X, j.Pos.Y].Glyph == null)
                {
                    View.Set(j.Pos, j.Char, col);
                }
            }
        }

        /// <summary>
        /// Starts the scan effect, turns on the area header, and calls Scan on every entity.
        /// </summary>
        public void Scan()
        {
            scan.Scan();

            // Area name appears on first scan
            if (!ShowAreaName)
            {
                ShowAreaName = true;
            }

            // Flicker all entities
            foreach (var e in Entities)
            {
                e.Scan();
            }
        }

        public IEnumerator WaitForScan()
        {
            while (scan.Scanning)
            {
                yield return null;
            }
        }

        /// <summary>
        /// This is not an iterator, so the scan and the reveal happen when the method is called,
        /// not when the result is enumerated. ShowAreaName is set after Scan, so a false argument
        /// hides the header that Scan has just turned on.
        /// </summary>
        public IEnumerator RevealScan(int x1, int y1, int x2, int y2, bool showAreaName)
        {
            Scan();
            ShowAreaName = showAreaName;
            RevealFromTo(x1, y1, x2, y2);
            return WaitForScan();
        }

        public IEnumerator RevealScan(int x1, int y1, int x2, int y2)
        {
            Scan();
            RevealFromTo(x1, y1, x2, y2);
            return WaitForScan();
        }

        /// <summary>
        /// Same as RevealScan, but for the whole map. ShowAreaName is again set after Scan so the
        /// argument wins.
        /// </summary>
        public IEnumerator RevealAllScan(bool showAreaName)
        {
            Scan();
            RevealAll();
            ShowAreaName = showAreaName;
            return WaitForScan();
        }

        public IEnumerator RevealAllScan()
        {
            Scan();
            RevealAll();
            return WaitForScan();
        }

        /// <summary>
        /// Faxing pauses entity updates and input at once. The level script is stopped, and
        /// FaxRoutine ends by loading the next level.
        /// </summary>
        public void Fax(Elevator fax)
        {
            Game.StopSkipping();
            Faxing = true;
            Input.Disable();

            // Make sure these get reset to avoid some problems being destroys
            Player player = Find<Player>();
            if (player != null)
            {
                player.Pos = fax.Pos;
                fax.Char = player.Char;
                // '\0' hides the player while the elevator tile shows the player's character.
                player.Char = '\0';
            }
            Specimen specimen = Find<Specimen>();
            if (specimen != null)
            {
                // If the specimen is moved too, its character replaces the player's on the
                // elevator.
                if (specimen.Questing || specimen.CarryingPlayer)
                {
                    // Specimen will requeue setting position after carrying is removed
                    specimen.CarryingPlayer = false;
                    specimen.Pos = fax.Pos;
                    fax.Char = specimen.Char;
                    specimen.Char = '\0';
                }
            }

            // Do a hard stop here? If not, can get exceptions perhaps
            runRoutine.Stop();
            // FaxRoutine runs on Routines, which Update keeps stepping even though runRoutine has
            // stopped.
            Routines.Run(FaxRoutine());
            IEnumerator FaxRoutine()
            {
                // Show timing bar for fax
                float faxTime = 1.5f;
                // endTime stays far in the future until the loading bar's callback sets the real
                // end time, so the wait below lasts as long as the bar.
                float endTime = Time.Total + 1000;   // Just set to large amount and skip
                Routines.Run(Log.LoadingBar("Faxing", faxTime, () =>
                {
                    // Flicker elevator once the bar is full
                    Flicker(fax.Pos, faxTime);
                    Flicker(fax.Left, faxTime + 0.5f);
                    Flicker(fax.Right, faxTime + 0.5f);

                    // A focus box shrinks onto the elevator
                    Focus(fax.Pos, 15);
                    // The radius 15 focus takes 15 * 0.1 = 1.5 seconds to close, matching faxTime,
                    // so the box reaches the elevator as the flicker ends.
                    endTime = Time.Total + faxTime;
                }));

                // Wait until load is complete
                while (Time.Total < endTime)
                {
                    yield return null;
                }

                // Present blank elevator platform
                fax.Char = Chars.ElevatorCenter;
                // The elevator shows an empty platform for faxTime before the level stops drawing.
                fax.Color = Colors.Wall;
                yield return faxTime;

                // Reset level
                Running = false;

                // The scan runs with Running false, so only the scan is drawn until
                // Game.NextLevel.
                Scan();
                Log.TimeoutAll(1);
                yield return WaitForScan();
                yield return 1.0f;
                Game.NextLevel();
            }
        }

        public void Fax()
        {
            Fax(Find<Elevator>());
        }

        /// <summary>
        /// While Game.Skipping, nothing is saved. Skipping stops when this call's ID matches
        /// Game.AutoSaveID. If a level calls AutoSave three times, the calls get IDs 1, 2 and 3.
        /// </summary>
        public void AutoSave()
        {
            // Get ID, will match only on the final level's save if still skipping when reached.
            int id = saveID++;
            if (Game.Skipping)
            {
                if (Game.AutoSaveID == id)
                {
                    Game.StopSkipping();
                }
            }
            else
            {
                Game.AutoSave(id);
            }
        }

        /// <summary>
        /// Checks Input.Command once per frame and ends in the first frame where it is a T.
        /// </summary>
        public IEnumerator WaitFor<T>() where T : CommandType
        {
            while (!(Input.Command is T))
            {
                yield return null;
            }
        }

        public IEnumerator WaitFor<T>(string param) where T : CommandType
        {
            // The parameter must equal param exactly, with a case-sensitive string comparison.
            while (!(Input.Command is T) || Input.Param != param)
            {
                yield return null;
            }
        }

        public IEnumerator WaitFor<T>(Predicate<string> pred) where T : CommandType
        {
            // pred receives Input.Param and is only reached after the command type matches.
            while (!(Input.Command is T) || !pred(Input.Param))
            {
                yield return null;
            }
        }

        // Bit of a hack for final hack level, really wanted all hack terminals disabled
        List<Terminal> terminals = null;
        /// <summary>
        /// The terminal list is cached on the first call, so terminals added later are not checked.
        /// With no terminals it returns true.
        /// </summary>
        public bool AllTerminalsHacked()
        {
            if (terminals == null)
            {
                terminals = new List<Terminal>(FindAll<Terminal>());
            }

            foreach (Terminal t in terminals)
            {
                if (t.RequiresHacking)
                {
                    return false;
                }
            }
            return true;
        }





        // Skips the level and times out everything in the output (log).
        IEnumerator SkipRoutine()
        {
            // Waits at least 2 seconds from the start of the skip and until the scan ends,
            // whichever is later, before loading the next level.
            float time = Time.Total;
            Log.Command("Skipping level...");
            Log.TimeoutAll(2);
            Scan();
            while (Scanning) { yield return null; }
            while (Time.Total < time + 2) { yield return null; }
            Game.NextLevel();
        }

        // Restart whole game
        IEnumerator RestartGameRoutine()
        {
            // When connected, this waits for the scan and at least 2 seconds. After a disconnect
            // it waits a flat second. Either way it ends by loading TITLE.
            float time = Time.Total;
            Log.Command("Restarting game...");
            if (!Disconnected)
            {
                Log.TimeoutAll(2);
                Scan();
                while (Scanning) { yield return null; }
                while (Time.Total < time + 2) { yield return null; }
            }
            else
            {
                // Faster restart when disconnected
                Log.TimeoutAll(1);
                yield return 1.0f;
            }
            Game.RunLevel("TITLE", 0);
        }

        // Resets the level back to initial state (no whole-game reload)
        IEnumerator ResetRoutine()
        {
            // Has the same timing as RestartGameRoutine, but ends with Game.ResetLevel instead of
            // loading TITLE.
            float time = Time.Total;
            Log.Command("Resetting level...");
            if (!Disconnected)
            {
                Log.TimeoutAll(2);
                Scan();
                while (Scanning) { yield return null; }
                while (Time.Total < time + 2) { yield return null; }
            }
            else
            {
                // Faster restart when disconnected
                Log.TimeoutAll(1);
                yield return 1.0f;
            }
            Game.ResetLevel();
        }


        /// <summary>
        /// After 2 seconds this calls Reset. Disconnected is true by then, so ResetRoutine takes
        /// its one-second path, and the level reloads about 3 seconds after the connection is lost.
        /// </summary>
        IEnumerator DisconnectRoutine()
        {
            Log.TimeoutAll(2);
            Log.Add(Chars.ErrorPrefix, "Connection has been lost", Colors.Error);
            yield return 2.0f;
            Reset();
        }
    }
}
