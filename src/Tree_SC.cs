/*
 * Per-scene controller of the tree game, reached through the static instance. It holds tuning
 * constants, inspector references and the running state for spawning pieces, rotating the tree
 * model and scoring. Frame handlers called from elsewhere drive play: Handle_Spawn counts down and
 * places pieces at three spawn points, and Handle_SimCorrect settles batched hits and misses into
 * Balance and Score. UpdateScore then advances levels through ApplyLevelDetails or enters a bonus
 * level through Change_State. Several rotation handlers share and overwrite the same drag fields
 * (pos, oldpos, currRot, rot, lastrot, currentRotationVelocity, frontStone, rotDegree). The
 * controller also authenticates with the Social API, syncs achievements both ways and reports
 * scores.
 */
using UnityEngine;
using Drakkar;
using System;

public class Tree_SC : State_Controller {
    /// <summary>
    /// Hides the base class's static instance with a Tree_SC-typed one; the static helpers below
    /// (GetMsg, FBClose, SignalFirstFuzzy and the rest) all dereference it.
    /// </summary>
    new public static Tree_SC instance;

    public const float TURN_THE_TREE_BONUS_POINTS = 10f;
    public const float ONE_COLOR_BONUS_POINTS = 10f;
    public const float HEALER_BONUS_POINTS = 10f;
    public const float COLOR_SWITCH_BONUS_POINTS = 20f;
    public const float LUCK_TEST_BONUS_POINTS = 1000f;

    /// <summary>
    /// Leaderboard ID passed to Social.ReportScore by GCSendScore.
    /// </summary>
    [NonSerialized]
    public string GCLeaderboardID = "com.velnevel.gcl.zentraining";
    /// <summary>
    /// Set from the results of authentication and score reporting: true after a success, false
    /// after a failure.
    /// </summary>
    internal bool GCEnable;
    internal bool TreeRotation = true;
    /// <summary>
    /// Skin index that NormalMode restores; ShadowMode switches to skin 0.
    /// </summary>
    internal int TreeSkin = 1;
    public Transform TreeModel;
    public Material ShadowMaterial;
    public Material ShadowMaterialAlpha;
    public Material TreeMaterial1;
    public Material TreeMaterial2;
	public GameObject RotationGizmo;
	public GameObject RotationGizmo2;
    public Skin_Manager Sky;
    public Transform SpawnCarrier;
    /// <summary>
    /// Handle_Spawn and HandleUnforseen index entries 0 to 2, so at least three are needed; Triple
    /// spawns put the first colour at index 1, the second at 0 and the third at 2.
    /// </summary>
    public Transform[] SpawnPoints;
    public Transform LightRotation;
    public AnimationCurve RumbleCurve;
    public AnimationCurve FlashCurve;
    public AnimationCurve MessageCurve;
    public AnimationCurve BonusTextCurve;
    public Material FlashMaterial;
    /// <summary>
    /// Indexed by (int)Piece.Type in Play_Correct_VFX, so it needs one renderer per piece type, in
    /// the same order.
    /// </summary>
    public Renderer[] Flashes;
    public Light Sun;
    public LightingCondition Order;
    public LightingCondition Balance;
    public LightingCondition Chaos;
    public TreeSounds Sounds;
    /// <summary>
    /// Entries 0 to 9 are read directly; every level past 9 reuses entry 9, with speed, spawn rate
    /// and fuzzy chance extrapolated in ApplyLevelDetails.
    /// </summary>
    public Game.LevelDetails[] Levels;
    public Color GoodBonusColor;
    public Color BadBonusColor;
    /// <summary>
    /// Spawner names of the five piece colours; the integer values in CombinationTable and
    /// ChoosePiece index this array.
    /// </summary>
    [NonSerialized]
    public string[] Pieces = new string[] { "Piece_1", "Piece_2", "Piece_3", "Piece_4", "Piece_5" };
    /// <summary>
    /// Four repeats of 0..4 let colour arithmetic wrap without a modulo. Code reads index 5 + start
    /// + offset, with start from -1 to 4 and offsets from -2 to 4, which keeps the index between 2
    /// and 13. For example, start 4 with direction 2 reads index 11, which holds colour 1.
    /// </summary>
    [NonSerialized]
    public int[] CombinationTable =
                {
                        0,1,2,3,4,
                        0,1,2,3,4,
                        0,1,2,3,4,
                        0,1,2,3,4,
                };
    /// <summary>
    /// Base points for correctly resolving one, two or three pieces at once; Handle_SimCorrect
    /// scales them by (1 + SCORE_MOOD_BONUS × Balance) and by Game.PointMultiplier.
    /// </summary>
    public const float SINGLE_SCORE = 5f;
    public const float DOUBLE_SCORE = 8f;
    public const float TRIPLE_SCORE = 10f;
    public const float HEAL_SCORE = 10f;
    public const float SCORE_MOOD_BONUS = 0.5f;
    /// <summary>
    /// One-off bonuses that HandleComboCorrectBonus adds when the combo first reaches 10, 20, 30
    /// and 50.
    /// </summary>
    public const float BONUS_10X = 30;
    public const float BONUS_20X = 50;
    public const float BONUS_30X = 100;
    public const float BONUS_50X = 500;
    /// <summary>
    /// Per-level increments applied past level 9, multiplied by the number of levels beyond 9.
    /// </summary>
    public const float MAXLEVEL_SPEED_INCREMENT = 0.003f;
    public const float MAXLEVEL_SPAWNFREQUENCY_INCREMENT = 0.003f;
    public const float MAXLEVEL_FUZZYCHANCE_INCREMENT = 0.003f;
    public const float DAY_SPEED = 0.05f;
    /// <summary>
    /// GetRotationDrag scales a drag spanning the whole screen width to 300.
    /// </summary>
    public const float DRAG_SPEED = 300f;
    public const float MIN_SPEED = 0.7f;
    public const float MAX_SPEED = 2.0f;
    public const float GAMEMAXLIFE = 460f;
    /// <summary>
    /// Random thresholds in ChooseSpawn. On a Double level, a roll above 0.6 yields two pieces. On
    /// a Triple level, a roll above 0.7 yields three, above 0.37 two, and one otherwise.
    /// </summary>
    public const float MULTSPAWN_DOUBLE_SPLIT = 0.6f;
    public const float MULTSPAWN_TRIPLE_SPLIT1 = 0.37f;
    public const float MULTSPAWN_TRIPLE_SPLIT2 = 0.7f;

    /// <summary>
    /// Balance changes used by Handle_SimCorrect: a correct single pushes +0.05, scaled by
    /// DOUBLE_MULTIPLIER or TRIPLE_MULTIPLIER for doubles and triples, and each miss in a batch
    /// adds BACK_TO_CHAOS, -1/7.
    /// </summary>
    public const float PUSH_TO_ORDER = 0.05f;
    public const float BACK_TO_ORDER = 0.2f;
    public const float BACK_TO_CHAOS = -1 / 7f;
    public const float BACK_TO_CHAOS_2 = -1.3f / 7f;
    public const float BACK_TO_CHAOS_3 = -1.7f / 7f;
    public const float PUSH_TO_CHAOS = - 0.05f;
    public const float DOUBLE_MULTIPLIER = 1.2f;
    public const float TRIPLE_MULTIPLIER = 1.7f;

    internal int[] lod_nums = new int[] { 20, 50, 80, 100 };

    internal bool CanSetMusicVolume = true;

    internal GAMEMODE GameMode = GAMEMODE.ZEN;

    internal AudioManager Audio;
    internal Camera MainCamera;
    internal Touch[] IDs = new Touch[10];
    internal float currentDrag = 0f;
    internal float rotDegree = 0;
    internal float lastrot = 0;
    /// <summary>
    /// Index 0 to 4 of the stone facing front, taken from the tree's yaw in 72-degree sectors
    /// centred on multiples of 72.
    /// </summary>
    internal int frontStone = 0;
    /// <summary>
    /// Spawn interval; WaitToSpawn counts it down at Game.GameSpeed, and it is divided by
    /// Game.GameSpeedMod when the countdown is reset.
    /// </summary>
    internal float SpawnFrequency = 2.0f;
    internal float DayCycle = 0;
    internal Material RotationGizmoMaterial;
    internal float lastTreeRotation = 0;
    internal float currentRotationVelocity = 0;
    /// <summary>
    /// Degrees accumulated while spinning in Turn_The_Tree; each whole 360 raises
    /// currentBonusCounter by one.
    /// </summary>
    internal float TreeRevolutions = 0f;
    internal int lastBonusCounter = 0;
    internal int currentBonusCounter = 0;
    internal float currRot = 0f;
    internal float drag = 0f;
    internal float rot = 0f;
    internal float delta = 0f;
    internal float pos = 0f;
    internal float oldpos = 0f;
    /// <summary>
    /// Consecutive frames the finger has not moved; above 3, releasing leaves no inertia.
    /// </summary>
    internal int lastFrameStill = 0;
    internal int touchNum = 0;
    internal bool AlignMode = false;

    internal float WaitToSpawn = 0;
    internal GameObject go = null;
    internal int[] spawnPoints = new int[2];
    internal SpawnType spawnType = SpawnType.Center;
    /// <summary>
    /// FuzzyChance is the roll for marking a piece fuzzy; FuzzyCount is how many pieces are skipped
    /// between rolls, and FuzzyCurrent counts them.
    /// </summary>
    internal float FuzzyChance = 0;
    internal int FuzzyCount = 0;
    internal int FuzzyCurrent = 0;
    internal int CombinationStart = 0;
    internal int CombinationDir = 0;
    internal int Spawnings = 0;
    /// <summary>
    /// Batch times for hits and misses; Handle_SimCorrect settles a batch once 0.05 s of real time
    /// has passed since its time, then resets the count and sets the time to -1.
    /// </summary>
    internal float lastCorrectTime = 0;
    internal float lastErrorTime = 0;
    internal int sim_Error = 0;
    internal int sim_Corrects = 0;
    internal int Single_Color = 0;
    /// <summary>
    /// GameLife times of the last and next surprise piece; a lastUnforseenTime of 0 means no timer
    /// has started.
    /// </summary>
    internal float lastUnforseenTime = 0;
    internal float nextUnforseenTime = 0;
    /// <summary>
    /// Seconds left on the active bonus; HandleBonusText counts it down and clears the bonus once
    /// it drops below zero.
    /// </summary>
    internal float BonusLife = 0;
    internal bool BonusActive = false;
    internal bool BonusTime = false;
    new internal Piece.BonusType BonusFX = Piece.BonusType.NONE;
    internal int localLod = 0;
    internal Sprite PageContainer;
    internal bool newRecord = false;
    internal Game.LevelDetails furtherLevels;
    internal float GizmoAlpha = 0f;
    internal float TimeCounter = 0f;
    internal int MoodSound = 0;
    internal bool LuckyCanSpin;

    internal Sprite s_Score;
    internal Sprite s_NewLevel;
    internal Sprite s_BonusText;
    internal Sprite s_Combo;
    internal Sprite s_Time;
    internal Sprite s_FuzzyFrame;

    internal Color RotationGizmoColor;

    //LUCKY MOMENTS ACHIEVEMENTS INDEXES
    internal int TurnTheTree, OneColor, StoneHealer, ColorSwitch, LuckTest;

    /// <summary>
    /// The result goes to ProcessAuthentication, which loads achievements only on success.
    /// </summary>
    public void GamecenterAuthenticate()
    {
        Social.localUser.Authenticate(ProcessAuthentication);
    }

    private void ProcessAuthentication(bool success)
    {
        if (success)
        {
            DDebug.Log("TEST_____Connesso");

            GCEnable = true;

            Social.Active.LoadAchievements(AchiLoaded);          
        }
        else
        {
            DDebug.Log("TEST_____Non connesso");
            GCEnable = false;
        }
    }

    /// <summary>
    /// Syncs achievements in two passes: server progress is merged into the local flags, then local
    /// progress is pushed to the server.
    /// </summary>
    private void AchiLoaded(UnityEngine.SocialPlatforms.IAchievement[] achi)
    {
        DDebug.Log("Achievements Sync");

        foreach (var g in achi)
        {
            DDebug.Log("ACHIEVEMENT: " + g.id + " -->" + g.percentCompleted);

            //Sincronizzo gli achievements salvati con quelli ricevuti dal server
            string s = g.id.Substring(g.id.LastIndexOf(".") + 1);
            // Enum.Parse throws when the text after the last dot is not an ACHIEVEMENTS name; an
            // ID with no dot is used whole.
            int i = (int)Enum.Parse(typeof(ACHIEVEMENTS), s);

            // This pass only promotes: a server entry under 100% never clears a flag earned
            // locally.
            if (!Game.Achievements[i] && g.percentCompleted >= 100)
                Game.Achievements[i] = true;
        }

        // Covers enum values 0 to 41, reporting 100% under Achi_Show.instance.bundle plus the enum
        // name for each locally earned one the server does not show as complete.
        for (int i = 0; i < 42; i++)
        {
            if (Game.Achievements[i])
            {
                if (!SearchAchievement(achi, ((ACHIEVEMENTS)i).ToString().Trim()))
                {
                    Social.Active.ReportProgress(Achi_Show.instance.bundle + ((ACHIEVEMENTS)i).ToString().Trim(), 100f, (result) =>
                    {
                        DDebug.Log("Sending: " + result);
                    });
                }
            }
        }
    }

    /// <summary>
    /// True only when an ID with the same last-dot suffix is found and is at least 100% complete;
    /// an incomplete match counts as missing.
    /// </summary>
    private bool SearchAchievement(UnityEngine.SocialPlatforms.IAchievement[] achi, string ac)
    {
        foreach (var g in achi)
        {
            string s = g.id.Substring(g.id.LastIndexOf(".") + 1);

            if (s == ac && g.percentCompleted >= 100)
            {
                return true;
            }
        }

        return false;
    }

    public void GCSendScore()
    {
        // Reports the score rounded down, e.g. 1234.9 becomes 1234.
        Social.ReportScore(Mathf.FloorToInt(Game.Score), GCLeaderboardID, ProcessReportScore);
    }

    private void ProcessReportScore(bool success)
    {
        if (success)
        {
            DDebug.Log("TEST_____Punteggio inviato " + Mathf.FloorToInt(Game.Score).ToString());
            GCEnable = true;
        }
        else
        {
            DDebug.Log("TEST_____Non connesso");
            GCEnable = false;
        }
    }

    public void ShowLeaderboard()
    {
        Social.ShowLeaderboardUI();
    }

    public void ShowAchievements()
    {
        // Lowers music to a fifth of the saved volume behind the achievements view, e.g. 0.8
        // becomes 0.16; SetVolumes restores the saved levels.
        AudioManager.SetTypeVolume(SoundFX.TYPE.Music, Game.Stats.MusicVolume * 0.2f);

        // Unfocuses the Stats and GameOver GUIs so they ignore input while the view is open.
        D_DrakkarGUI.Table["Stats"].Focus = false;
        D_DrakkarGUI.Table["GameOver"].Focus = false;
        AchieView.Show(this);
    }

    /// <summary>
    /// Maps the tree's yaw to a stone index, each stone covering 72 degrees centred on a multiple
    /// of 72: 100 degrees gives 1 and 330 gives 0. The final -1 is reached only for an angle
    /// outside 0 to 360. The angle is also stored in rotDegree.
    /// </summary>
    public int GetFrontStone()
    {
        rotDegree = TreeModel.rotation.eulerAngles.y;
        if (rotDegree < 36f || rotDegree >= 324f)
        {
            return 0;
        }
        if (rotDegree < 108f && rotDegree >= 36f)
        {
            return 1;
        }
        if (rotDegree < 180f && rotDegree >= 108f)
        {
            return 2;
        }
        if (rotDegree < 252f && rotDegree >= 180f)
        {
            return 3;
        }
        if (rotDegree < 324f && rotDegree >= 252f)
        {
            return 4;
        }

        return -1;
    }

    public void SetVolumes()
    {
        AudioManager.SetTypeVolume(SoundFX.TYPE.Music, Game.Stats.MusicVolume);
        AudioManager.SetTypeVolume(SoundFX.TYPE.Sfx, Game.Stats.SfxVolume);
    }

    new public static event Action Piece_BroadCast;

    /// <summary>
    /// Raises Piece_BroadCast for its subscribers; UpdateScore calls it just before entering a
    /// bonus level.
    /// </summary>
    public void PieceBroadCastDestroy()
    {
        if (Piece_BroadCast != null)
            Piece_BroadCast();
    }

    public void SetRecords()
    {
        if (GameMode == GAMEMODE.CHALLENGE)
        {
            // Challenge and Zen keep separate best scores. newRecord compares against the old best
            // before it is raised.
            newRecord = Mathf.FloorToInt(Game.Score) > Game.Stats.BestScore;
            Game.Stats.BestScore = Mathf.Max(Game.Stats.BestScore, Mathf.FloorToInt(Game.Score));
        }
        else
        {
            newRecord = Mathf.FloorToInt(Game.Score) > Game.Stats.BestZenScore;
            Game.Stats.BestZenScore = Mathf.Max(Game.Stats.BestZenScore, Mathf.FloorToInt(Game.Score));
        }

        // Combo and error maxima are kept across modes; MaxLevel and the level achievements update
        // only in Challenge.
        Game.Stats.MaxCorrect = Mathf.Max(Game.Stats.MaxCorrect, Game.localMaxCorrect);
        Game.Stats.MaxErrors = Mathf.Max(Game.Stats.MaxErrors, Game.Errors);

        if (GameMode == GAMEMODE.CHALLENGE)
        {
            Game.Stats.MaxLevel = Mathf.Max(Game.Stats.MaxLevel, Game.CurrentLevel);

            Achievements.CheckLevels();
        }
    }

    /// <summary>
    /// SetRecords runs first so the best-score fields shown below already include this game.
    /// </summary>
    public void SetUpResumeDialog()
    {
        SetRecords();

        D_DrakkarGUI.SetGUI("GameOver");
        D_DrakkarGUI.SPRITE("Score").SetText(Mathf.FloorToInt(Game.Score).ToString());
        D_DrakkarGUI.SPRITE("BestScore").SetText(Game.Stats.BestScore.ToString());
        D_DrakkarGUI.SPRITE("MaxCombo").SetText(Game.localMaxCorrect.ToString());
        D_DrakkarGUI.SPRITE("BestCombo").SetText(Game.Stats.MaxCorrect.ToString());
        D_DrakkarGUI.SPRITE("Errors").SetText(Game.Errors.ToString());
    }

    /// <summary>
    /// Each threshold is tested separately, so a combo jumping from 9 to 21 in one call pays both
    /// the 10 and 20 bonuses. lastComboCorrect stops a threshold from paying twice;
    /// Handle_SimCorrect resets it to 0 on a miss, so the bonuses can be earned again.
    /// </summary>
    public void HandleComboCorrectBonus()
    {
        if (Game.ComboCorrect > Game.lastComboCorrect)
        {
            if (Game.ComboCorrect >= 10 && Game.lastComboCorrect < 10)
            {
                NewCombo(10, BONUS_10X);
                Game.Score += BONUS_10X;
                UpdateScore();

                Game.lastComboCorrect = Game.ComboCorrect;
            }

            if (Game.ComboCorrect >= 20 && Game.lastComboCorrect < 20)
            {
                NewCombo(20, BONUS_20X);
                Game.Score += BONUS_20X;
                UpdateScore();

                Game.lastComboCorrect = Game.ComboCorrect;
            }

            if (Game.ComboCorrect >= 30 && Game.lastComboCorrect < 30)
            {
                NewCombo(30, BONUS_30X);
                Game.Score += BONUS_30X;
                UpdateScore();

                Game.lastComboCorrect = Game.ComboCorrect;
            }

            if (Game.ComboCorrect >= 50 && Game.lastComboCorrect < 50)
            {
                NewCombo(50, BONUS_50X);
                Game.Score += BONUS_50X;
                UpdateScore();

                Game.lastComboCorrect = Game.ComboCorrect;
            }

            // localMaxCorrect holds this game's best combo, shown in the game-over dialog and
            // merged by SetRecords.
            Game.localMaxCorrect = Mathf.Max(Game.localMaxCorrect, Game.ComboCorrect);
        }
    }

    public void UpdateScore()
    {
        // Level thresholds compare against the floored score.
        int score = Mathf.FloorToInt(Game.Score);

        s_Score.SetText(score.ToString());

        Achievements.CheckScore();

        // Level progression and record saving happen only in Normal-type levels.
        if (Game.Type != Game.LEVELTYPE.Normal) return;

        SetRecords();

        // Levels 0 to 9 advance when the score passes that level's ScoreCap above lastLevelScore;
        // e.g. cap 200 with lastLevelScore 300 needs 501. A level whose EndOfLevel is not Normal
        // leads to a bonus level instead of incrementing.
        if (Game.CurrentLevel <= 9)
        {
            if (score > Levels[Game.CurrentLevel].ScoreCap + Game.lastLevelScore)
            {
                if (Levels[Game.CurrentLevel].EndOfLevel != Game.LEVELTYPE.Normal)
                {
                    PieceBroadCastDestroy();
                    GoToBonusLevel();
                }
                else
                {
                    Game.CurrentLevel++;
                    ApplyLevelDetails();
                }
            }
        }
        else
        {
            // Past level 9 every level uses level 9's cap. Outside Zen, levels 12, 15, 18 and so
            // on lead to a bonus level; otherwise the level rises and Save_Replay runs.
            if (score > (Levels[9].ScoreCap + Game.lastLevelScore))
            {
                if ((Game.CurrentLevel - 9) % 3 == 0 && GameMode != GAMEMODE.ZEN)
                {
                    PieceBroadCastDestroy();
                    GoToBonusLevel();
                }
                else
                {
                    Game.CurrentLevel++;
                    Save_Replay();
                    ApplyLevelDetails();
                }
            }
        }
    }

    /// <summary>
    /// Checkpoints are multiples of 5 from 10 up, counted only while the saved ReplayLevel is not
    /// beyond the current level; Zen has none. Cases 10 to 100 repeat one test and the default
    /// applies it above 100, so 105 qualifies and 107 does not.
    /// </summary>
    public bool IsCheckPoint()
    {
        if (GameMode == GAMEMODE.ZEN)
            return false;

        switch (Game.CurrentLevel)
        {
            case 10:
                if (Game.Stats.ReplayLevel <= Game.CurrentLevel)
                    return true;
                break;
            case 15:
                if (Game.Stats.ReplayLevel <= Game.CurrentLevel)
                    return true;
                break;
            case 20:
                if (Game.Stats.ReplayLevel <= Game.CurrentLevel)
                    return true;
                break;
            case 25:
                if (Game.Stats.ReplayLevel <= Game.CurrentLevel)
                    return true;
                break;
            case 30:
                if (Game.Stats.ReplayLevel <= Game.CurrentLevel)
                    return true;
                break;
            case 35:
                if (Game.Stats.ReplayLevel <= Game.CurrentLevel)
                    return true;
                break;
            case 40:
                if (Game.Stats.ReplayLevel <= Game.CurrentLevel)
                    return true;
                break;
            case 45:
                if (Game.Stats.ReplayLevel <= Game.CurrentLevel)
                    return true;
                break;
            case 50:
                if (Game.Stats.ReplayLevel <= Game.CurrentLevel)
                    return true;
                break;
            case 55:
                if (Game.Stats.ReplayLevel <= Game.CurrentLevel)
                    return true;
                break;
            case 60:
                if (Game.Stats.ReplayLevel <= Game.CurrentLevel)
                    return true;
                break;
            case 65:
                if (Game.Stats.ReplayLevel <= Game.CurrentLevel)
                    return true;
                break;
            case 70:
                if (Game.Stats.ReplayLevel <= Game.CurrentLevel)
                    return true;
                break;
            case 75:
                if (Game.Stats.ReplayLevel <= Game.CurrentLevel)
                    return true;
                break;
            case 80:
                if (Game.Stats.ReplayLevel <= Game.CurrentLevel)
                    return true;
                break;
            case 85:
                if (Game.Stats.ReplayLevel <= Game.CurrentLevel)
                    return true;
                break;
            case 90:
                if (Game.Stats.ReplayLevel <= Game.CurrentLevel)
                    return true;
                break;
            case 95:
                if (Game.Stats.ReplayLevel <= Game.CurrentLevel)
                    return true;
                break;
            case 100:
                if (Game.Stats.ReplayLevel <= Game.CurrentLevel)
                    return true;
                break;
            default:
                if (Game.CurrentLevel > 100 && Game.CurrentLevel % 5 == 0 && Game.Stats.ReplayLevel <= Game.CurrentLevel)
                    return true;
                break;
        }

        return false;
    }

    void Save_Replay()
    {
        // In Challenge at a checkpoint, saves the current level as the replay start and raises
        // ReplayScore to the floored score if higher.
        if (GameMode == GAMEMODE.CHALLENGE && IsCheckPoint())
        {
            Game.Stats.ReplayLevel = Game.CurrentLevel;

            if (Game.Stats.ReplayScore < Mathf.FloorToInt(Game.Score))
                Game.Stats.ReplayScore = Mathf.FloorToInt(Game.Score);
        }
    }

    /// <summary>
    /// Stores the floored score as the base for the next level's cap before switching state.
    /// </summary>
    public void GoToBonusLevel()
    {
        Game.lastLevelScore = Mathf.FloorToInt(Game.Score);
        Change_State((byte)Tree_SM.STATES.BONUS_LEVEL);
    }

    public void ApplyLevelDetails()
    {
        // Flooring first keeps lastLevelScore, set below, equal to the score.
        Game.Score = Mathf.Floor(Game.Score);

        // In Zen, speed and spawn rate always come from level 0, while spawn type, bonus and fuzzy
        // settings still follow the level.
        if (Game.CurrentLevel <= 9)
        {
            spawnType = Levels[Game.CurrentLevel].Spawn;
            Game.BonusActive = Levels[Game.CurrentLevel].HasBonus;

            if (GameMode == GAMEMODE.CHALLENGE)
            {
                Game.GameSpeed = Levels[Game.CurrentLevel].GameSpeed;
                SpawnFrequency = Levels[Game.CurrentLevel].SpawnFrequency;
            }
            else 
            {
                Game.GameSpeed = Levels[0].GameSpeed;
                SpawnFrequency = Levels[0].SpawnFrequency;
            }

            FuzzyCount = Levels[Game.CurrentLevel].FuzzyCount;
            FuzzyChance = Levels[Game.CurrentLevel].FuzzyChance;
        }
        else
        {
            furtherLevels = Levels[9];
            spawnType = furtherLevels.Spawn;

            if (GameMode == GAMEMODE.CHALLENGE)
            {
                // Beyond level 9, Challenge grows linearly. Level 19 runs at level 9's speed plus
                // 0.03 and spawns 0.03 sooner, limited to 1.5 to 10, and its fuzzy chance rises
                // 0.03, capped at 0.9.
                Game.GameSpeed = furtherLevels.GameSpeed + (MAXLEVEL_SPEED_INCREMENT * (Game.CurrentLevel - 9));
                SpawnFrequency = Mathf.Clamp(Levels[9].SpawnFrequency - (MAXLEVEL_SPAWNFREQUENCY_INCREMENT * (Game.CurrentLevel - 9)), 1.5f, 10f);
            }
            else 
            {
                Game.GameSpeed = Levels[0].GameSpeed;
                SpawnFrequency = Levels[0].SpawnFrequency;
            }
            FuzzyCount = Levels[9].FuzzyCount;
            FuzzyChance = Mathf.Clamp(Levels[9].FuzzyChance + (MAXLEVEL_FUZZYCHANCE_INCREMENT * (Game.CurrentLevel - 9)), 0f, 0.9f);
            // Bonuses are always enabled past level 9.
            Game.BonusActive = true;
        }

        Game.lastLevelScore = Mathf.FloorToInt(Game.Score);
        // The new level's first spawn waits one full interval.
        WaitToSpawn = SpawnFrequency;

        NewLevel();
    }

    public void NewLevel()
    {
        // Level numbers are shown one higher than CurrentLevel, which starts at 0; checkpoint
        // levels add a second line.
        if (IsCheckPoint())        
            s_NewLevel.SetText( DrakkarText.Tables["Menu"][0]["<level>"] + " " + (Game.CurrentLevel + 1).ToString() + "\nCheckpoint");        
        else        
            s_NewLevel.SetText( DrakkarText.Tables["Menu"][0]["<level>"] + " " + (Game.CurrentLevel + 1).ToString());        

        s_NewLevel.SetEnable(true);
        // ShowNewLevel animates the text for 3 seconds, then TurnOffNewLevel hides it.
        Tweener.LerpCall(this, ShowNewLevel, TurnOffNewLevel, 3f, null);

        Audio.AddSound(Sounds.NewLevel, 1);

		Save_Replay ();
    }

    public void NewBonusLevel()
    {
        s_NewLevel.SetText( DrakkarText.Tables["Menu"][0]["<bonuslevel>"]);
        s_NewLevel.SetEnable(true);
        Tweener.LerpCall(this, ShowNewLevel, TurnOffNewLevel, 2f, null);

        Audio.AddSound(Sounds.BonusLevel, 0);
    }

    /// <summary>
    /// Overload that shows a message from the Tutorials table, keyed by name, with no sound.
    /// </summary>
    public void NewBonusLevel(string name)
    {
        s_NewLevel.SetText( DrakkarText.Tables["Tutorials"][0][name]);
        s_NewLevel.SetEnable(true);
        Tweener.LerpCall(this, ShowNewLevel, TurnOffNewLevel, 2f, null);
    }

    void ShowNewLevel(float t)
    {
        s_NewLevel.SetEnable(true);
        // Shrinks from 1.25 at t = 0 to 1 at t = 1, with alpha read from MessageCurve in reverse.
        s_NewLevel.SetScale(1f + (1f - t ) * 0.25f, 1f + (1f - t) * 0.25f);
        s_NewLevel.SetAlpha(MessageCurve.Evaluate(1f-t));
    }

    void TurnOffNewLevel(float t)
    {
        s_NewLevel.SetEnable(false);
    }

    public void NewCombo(int combo, float bonus)
    {
        // Shows text such as "X20 +50".
        s_Combo.SetText("X" + combo.ToString() + " +" + bonus.ToString());
        s_Combo.SetEnable(true);
        Audio.AddSound(Sounds.BonusScore, 0);

        Tweener.LerpCall(this, ShowNewCombo, TurnOffNewCombo, 2f, null);
    }

    /// <summary>
    /// Replays the combo fade without changing its text.
    /// </summary>
    public void FadeMultiplier()
    {
        s_Combo.SetEnable(true);

        Tweener.LerpCall(this, ShowNewCombo, TurnOffNewCombo, 2f, null);
    }

    void ShowNewCombo(float t)
    {
        // Unlike the level message, the combo text grows from 1 to 1.25 as it fades.
        s_Combo.SetScale(1f + t * 0.25f, 1f + t * 0.25f);
        s_Combo.SetAlpha(MessageCurve.Evaluate(1f - t));
    }

    void TurnOffNewCombo(float t)
    {
        s_Combo.SetEnable(false);
    }

    public bool PageButton(string button)
    {
        // Plays the button sound only when the input lies inside the named sprite within
        // PageContainer.
        if (DrakkarInput.IsInside(D_DrakkarGUI.SPRITE(button), PageContainer, 1, 0))
        {
            Audio.AddSound(Sounds.Button, 0);
            return true;
        }
        return false;
    }

    public void SetGraphics()
    {
        // Game.Stats.Lod is cast to the integer that Shader.globalMaximumLOD takes.
        Shader.globalMaximumLOD = (int)Game.Stats.Lod;
    }

    /// <summary>
    /// Static helpers forward to the shared instance, so they need it set.
    /// </summary>
    new public static void GetMsg(Tree_SM.sm_messaggi msg, State_Controller sender = null)
    {
        instance.Get_Msg((byte)msg, sender);
    }

    internal void ShadowMode()
    {
        _skin.SetSkin(0);
    }

    internal void NormalMode()
    {
        _skin.SetSkin(TreeSkin);
    }

    /// <summary>
    /// Removes the ShadowManager handlers so its static events stop calling this destroyed
    /// controller.
    /// </summary>
    void OnDestroy()
    {
        ShadowManager.ShadowModeEvent -= ShadowMode;
        ShadowManager.NormalModeEvent -= NormalMode;
    }

    /// <summary>
    /// Tests run in order, and a later match overrides an earlier one; a ratio matching none leaves
    /// the field of view and carrier scale unchanged. Taller screens get a wider view and a
    /// slightly taller carrier, e.g. 9:16 gives 55 degrees and a 1.05 vertical scale.
    /// </summary>
    public void SetupScreenAspect()
    {
        if (DrakkarVideo.IsAspectRatio(2f/3f))
        {
            MainCamera.fov = 50f;
            SpawnCarrier.localScale = new Vector3(1f, 1f, 1f);
        }

        if (DrakkarVideo.IsAspectRatio(3f/4f))
        {
            MainCamera.fov = 50f;
            SpawnCarrier.localScale = new Vector3(1f, 1f, 1f);
        }

        if (DrakkarVideo.IsAspectRatio(10f/16f))
        {
            MainCamera.fov = 53f;
            SpawnCarrier.localScale = new Vector3(1f, 1.03f, 1f);
        }

        if (DrakkarVideo.IsAspectRatio(9f/16f) || DrakkarVideo.IsAspectRatio(640f/1136f))
        {
            MainCamera.fov = 55f;
            SpawnCarrier.localScale = new Vector3(1f, 1.05f, 1f);
        }

        if (DrakkarVideo.IsAspectRatio(0.6f))
        {
            MainCamera.fov = 55f;
            SpawnCarrier.localScale = new Vector3(1f, 1.05f, 1f);
        }

        if (DrakkarVideo.IsAspectRatio(600f/1024f))
        {
            MainCamera.fov = 55f;
            SpawnCarrier.localScale = new Vector3(1f, 1.05f, 1f);
        }
    }

    /// <summary>
    /// Drag as a fraction of screen width times DRAG_SPEED, e.g. a tenth of the width gives 30.
    /// </summary>
    float GetRotationDrag()
    {
        return DrakkarInput.drag.x / Screen.width * DRAG_SPEED;
    }

    /// <summary>
    /// Turns the tree by where the finger is now relative to where it went down. Positions are
    /// screen x divided by width, and the yaw is rot + (pos - currRot) × 270, so a drag across the
    /// whole screen turns 270 degrees. On release, lastrot, the last frame's movement, keeps the
    /// tree spinning and is damped towards zero.
    /// </summary>
    public void HandleTreeRotationPointInertia(bool canDrag)
    {
        // Zeroed first so the early returns report no rotation.
        currentRotationVelocity = 0;

        if (!TreeRotation)
            return;

        if (DrakkarTime.Pause)
            return;

        // A second finger cancels dragging and re-anchors the drag at the current angle, so the
        // tree does not jump.
        if (DrakkarInput.GetTouchNum() > 1)
        {
            canDrag = false;
            touchNum = DrakkarInput.GetTouchNum();
            currentDrag = 0f;
            currRot = pos;
            rot = TreeModel.rotation.eulerAngles.y;
            delta = 0f;
            oldpos = pos;
        }

        if (Game.Stats.Tutorials && Game.NeverRotated)
        {
            RotationGizmo.active = true;
            RotationGizmo2.active = true;
            D_DrakkarGUI.MainGUI.SpriteTable["RotateText"].SetEnable(true);
        }

        if (canDrag && Piece.Move)
        {
            oldpos = pos;
            pos = DrakkarInput.GetPosition().x / Screen.width;
            // A new touch, or a finger lifting, re-anchors currRot and rot so the next delta
            // starts from zero.
            if (DrakkarInput.GetTouchDown() || touchNum > DrakkarInput.GetTouchNum())
            {
                touchNum = DrakkarInput.GetTouchNum();
                currentDrag = 0f;
                currRot = pos;
                rot = TreeModel.rotation.eulerAngles.y;
                delta = 0f;
                oldpos = pos;

            }
        }
        else
        {
            // Without dragging, the anchor follows the finger, so a later drag starts fresh.
            lastrot = 0f;
            pos = DrakkarInput.GetPosition().x / Screen.width;
            oldpos = pos;
            currRot = pos;
            currentRotationVelocity = 0;
        }


        if (DrakkarInput.GetTouchNum() > 0 && canDrag)
        {
            align = false;
            if (pos != oldpos)
            {
                // E.g. anchor 0.4 and finger at 0.6 give delta 0.2, turning 54 degrees from rot.
                delta = pos - currRot;
                // With several fingers the drag is cancelled and counted as a still frame.
                if (DrakkarInput.GetTouchNum() > 1)
                {
                    delta = 0f;
                    pos = currRot;
                    oldpos = pos;
                    lastFrameStill++;
                }
                else
                    lastFrameStill = 0;

                // Turn_The_Tree lets the tree turn only one way: negative drags are clamped to 0.
                if (Game.Type == Game.LEVELTYPE.Turn_The_Tree)
                    delta = Mathf.Clamp(delta, 0f, 1000f);

                TreeModel.rotation = Quaternion.Euler(0, (rot + (delta * 270f)) % 360f, 0);
                lastrot = pos - oldpos;
                currentRotationVelocity = delta * 270f;


                // The tutorial hint fades only after an absolute drag velocity above 50, so that
                // small accidental moves do not dismiss it.
                if (Game.Stats.Tutorials && Game.NeverRotated && Mathf.Abs(currentRotationVelocity) > 50f)
                {
                    Game.NeverRotated = false;
                    Tweener.LerpCall(this, FadeRotationGizmos, HideRotationGizmos, 1f, null, TimeSlices.GUI);
                    D_DrakkarGUI.MainGUI.SpriteTable["RotateText"].SetEnable(false);
                }
                else
                {
                    // Otherwise the gizmos and text are hidden for this frame; while the tutorial
                    // flags stay set, the block above shows them again on the next call.
                    instance.RotationGizmo.active = false;
                    instance.RotationGizmo2.active = false;
                    D_DrakkarGUI.MainGUI.SpriteTable["RotateText"].SetEnable(false);
                }
            }
            else
                lastFrameStill++;
        }
        else
        {
            if (!canDrag)
            {
                // When dragging is disallowed, the tree is held at rot and inertia is cleared.
                TreeModel.rotation = Quaternion.Euler(0, rot % 360f, 0);
                lastrot = 0f;

            }
            if (!align)
            {
                // A finger that rested more than 3 frames before lifting gives no spin.
                if (lastFrameStill > 3)
                    lastrot = 0;
                rot = TreeModel.rotation.eulerAngles.y;
                // Inertia step of lastrot × 270 × frame time × 16 degrees, e.g. lastrot 0.01 in a
                // 1/60 s frame adds 0.72 degrees.
                rot += lastrot * 270f * DrakkarTime.DeltaTime() * 16f;
                TreeModel.rotation = Quaternion.Euler(0f, rot % 360, 0f);

                // lastrot eases to zero over about 0.2 s. Because currentRotationVelocity was
                // zeroed on entry, SmoothDamp starts from rest on each call, and its result times
                // 270 is left in the field.
                lastrot = Mathf.SmoothDamp(lastrot, 0, ref currentRotationVelocity, 0.2f);
                currentRotationVelocity *= 270f;
            }
        }

        touchNum = DrakkarInput.GetTouchNum();
    }

    /// <summary>
    /// Same drag and inertia as HandleTreeRotationPointInertia, with the drag multiplied by
    /// Game.RotDir and a shorter damping time. Once the coasting speed falls to 5 or less,
    /// AlignMode is set, and from then on each call only eases the nearest stone to the front until
    /// a new drag is allowed.
    /// </summary>
    public void HandleTreeRotationPointInertiaSnap(bool canDrag)
    {
        currentRotationVelocity = 0;

        if (!TreeRotation)
            return;

        if (DrakkarTime.Pause)
            return;

        if (AlignMode)
        {
            lastrot = 0f;
            pos = DrakkarInput.GetPosition().x / Screen.width;
            oldpos = pos;
            currRot = pos;
            currentRotationVelocity = 0;

            // Recomputes frontStone with the same 72-degree sectors as GetFrontStone before easing
            // towards it.
            rotDegree = TreeModel.rotation.eulerAngles.y;
            if (rotDegree < 108f && rotDegree >= 36f)
                frontStone = 1;
            if (rotDegree < 180f && rotDegree >= 108f)
                frontStone = 2;
            if (rotDegree < 252f && rotDegree >= 180f)
                frontStone = 3;
            if (rotDegree < 36f || rotDegree >= 324f)
                frontStone = 0;
            if (rotDegree < 324f && rotDegree >= 252f)
                frontStone = 4;

            RotateToStone();

            // A touch that may drag leaves align mode and carries on in the same call; otherwise
            // the call ends here.
            if (DrakkarInput.GetTouchNum() > 0 && canDrag)
                AlignMode = false;
            else
                return;
        }


        if (DrakkarInput.GetTouchNum() > 1)
        {
            canDrag = false;
            touchNum = DrakkarInput.GetTouchNum();
            currentDrag = 0f;
            currRot = pos;
            rot = TreeModel.rotation.eulerAngles.y;
            delta = 0f;
            oldpos = pos;
        }

        if (Game.Stats.Tutorials && Game.NeverRotated)
        {
            RotationGizmo.active = true;
            RotationGizmo2.active = true;
            D_DrakkarGUI.MainGUI.SpriteTable["RotateText"].SetEnable(true);
        }

        if (canDrag && Piece.Move && !AlignMode)
        {
            oldpos = pos;
            pos = DrakkarInput.GetPosition().x / Screen.width;
            if (DrakkarInput.GetTouchDown() || touchNum > DrakkarInput.GetTouchNum())
            {
                touchNum = DrakkarInput.GetTouchNum();
                currentDrag = 0f;
                currRot = pos;
                rot = TreeModel.rotation.eulerAngles.y;
                delta = 0f;
                oldpos = pos;

            }
        }
        else
        {
            lastrot = 0f;
            pos = DrakkarInput.GetPosition().x / Screen.width;
            oldpos = pos;
            currRot = pos;
            currentRotationVelocity = 0;
        }


        if (DrakkarInput.GetTouchNum() > 0 && canDrag && !AlignMode)
        {
            if (pos != oldpos)
            {
                // Game.RotDir returns to 1 when a bonus ends in HandleBonusText; a negative value
                // mirrors the drag.
                delta = (pos - currRot) * Game.RotDir;
                if (DrakkarInput.GetTouchNum() > 1)
                {
                    delta = 0f;
                    pos = currRot;
                    oldpos = pos;
                    lastFrameStill++;
                }
                else
                    lastFrameStill = 0;

                if (Game.Type == Game.LEVELTYPE.Turn_The_Tree)
                    delta = Mathf.Clamp(delta, 0f, 1000f);

                TreeModel.rotation = Quaternion.Euler(0, (rot + (delta * 270f)) % 360f, 0);
                lastrot = pos - oldpos;
                currentRotationVelocity = delta * 270f;


                if (Game.Stats.Tutorials && Game.NeverRotated && Mathf.Abs(currentRotationVelocity) > 50f)
                {
                    Game.NeverRotated = false;
                    Tweener.LerpCall(this, FadeRotationGizmos, HideRotationGizmos, 1f, null, TimeSlices.GUI);
                    D_DrakkarGUI.MainGUI.SpriteTable["RotateText"].SetEnable(false);
                }
                else
                {
                    instance.RotationGizmo.active = false;
                    instance.RotationGizmo2.active = false;
                    D_DrakkarGUI.MainGUI.SpriteTable["RotateText"].SetEnable(false);
                }
            }
            else
                lastFrameStill++;
        }
        else
        {
            if (!canDrag)
            {
                TreeModel.rotation = Quaternion.Euler(0, rot % 360f, 0);
                lastrot = 0f;

            }
            if (lastFrameStill > 3)
                lastrot = 0;

            if (!AlignMode)
            {
                rot = TreeModel.rotation.eulerAngles.y;
                rot += lastrot * 270f * DrakkarTime.DeltaTime() * 16f;
                TreeModel.rotation = Quaternion.Euler(0f, rot % 360, 0f);

                // The damping time is 0.15 s, three quarters of the non-snapping version.
                lastrot = Mathf.SmoothDamp(lastrot, 0, ref currentRotationVelocity, 0.2f * 0.75f);
                currentRotationVelocity *= 270f;


                // Switches to aligning as soon as the spin has nearly stopped.
                if (Mathf.Abs(currentRotationVelocity) <= 5f)
                {
                    AlignMode = true;
                    lastrot = 0f;
                    RotateToStone();
                }
            }
        }
        touchNum = DrakkarInput.GetTouchNum();
    }

    /// <summary>
    /// Fades the gizmo material's alpha from 1 to 0 over the tween.
    /// </summary>
    void FadeRotationGizmos(float t)
    {
        RotationGizmoColor.a = 1f - t;
        RotationGizmoMaterial.color = RotationGizmoColor;
    }

    void HideRotationGizmos(float t)
    {
        RotationGizmo.active = false;
        RotationGizmo2.active = false;
    }

    /// <summary>
    /// Absolute mapping without inertia: a full-width drag turns 360 degrees from the angle at
    /// touch-down.
    /// </summary>
    public void HandleTreeRotationPoint()
    {
        if (!TreeRotation)
            return;

        pos = DrakkarInput.GetPosition().x / Screen.width;
        if (DrakkarInput.GetTouchDown())
        {
            currentDrag = 0f;
            currRot = pos;
            rot = TreeModel.rotation.eulerAngles.y;
            delta = 0f;
        }

        if (DrakkarInput.GetTouch() && pos != currRot)
        {
            delta = pos-currRot;
            TreeModel.rotation = Quaternion.Euler(0, (rot + (delta*360f)) % 360f, 0);
        }
    }

    /// <summary>
    /// Velocity-style rotation: each frame the tree turns by the drag amount, clamped to ±8
    /// degrees. Drags of 1.5 or less count as zero, and after release the turn decays by 5% per
    /// frame towards zero, e.g. 8, 7.6, 7.22.
    /// </summary>
    public void HandleTreeRotation()
    {
        if (!TreeRotation)
            return;

        if (DrakkarInput.GetTouchDown())
        {
            currentDrag = 0f;
            currRot = 0f;
        }

        if (DrakkarInput.GetTouch())
        {
            currentDrag = 0f;
            if (DrakkarInput.IsDragging(0)) currentDrag = GetRotationDrag();
            if (Mathf.Abs(currentDrag) <= 1.5f)
            {
                currentDrag = 0f;
            }
        }
        else
        {
            currentDrag = Mathf.Lerp(currRot, 0f, 0.05f);
        }

        TreeModel.Rotate(0, Mathf.Clamp(currentDrag, -8f, 8f), 0);
        currRot = currentDrag;
    }

    /// <summary>
    /// After release, the remaining turn is damped until it drops below 0.1. Then a pull of
    /// (frontStone × 72 - rotDegree) × 3 × frame time degrees draws the front stone in, and
    /// frontStone is recomputed from the new angle.
    /// </summary>
    public void HandleTreeRotationSnap()
    {
        if (!TreeRotation)
            return;

        if (DrakkarInput.GetTouchNum() == 0)
        {
            if (Mathf.Abs(currentDrag) >= 0.1f)
            {
                currentDrag = Mathf.SmoothDamp(currentDrag, 0f, ref currentRotationVelocity, 0.02f);
            }
            else
            {
                currentDrag = (frontStone * 72 - rotDegree) * 3f * DrakkarTime.DeltaTime();
            }
        }

        TreeModel.Rotate(0, Mathf.Clamp(currentDrag, -8f, 8f), 0);
        rotDegree = TreeModel.rotation.eulerAngles.y;

        if (rotDegree < 36f || rotDegree >= 324f)
            frontStone = 0;
        if (rotDegree < 108f && rotDegree >= 36f)
            frontStone = 1;
        if (rotDegree < 180f && rotDegree >= 108f)
            frontStone = 2;
        if (rotDegree < 252f && rotDegree >= 180f)
            frontStone = 3;
        if (rotDegree < 324f && rotDegree >= 252f)
            frontStone = 4;
    }

    /// <summary>
    /// Eases towards the front stone by (target - angle) × 3 × frame time degrees, clamped to ±8;
    /// stone 2 at 130 degrees in a 1/60 s frame turns 0.7 degrees. It reads rotDegree as the caller
    /// left it and stores the new angle after turning.
    /// </summary>
    public void RotateToStone()
    {
        float angle = rotDegree;

        if (!TreeRotation)
            return;

        // Stone 0's sector wraps past 360, so 350 is treated as -10 and the pull is +30 × frame
        // time rather than a turn the long way round.
        if (frontStone == 0 && rotDegree >= 324f)
            angle = rotDegree - 360f;
        currentDrag = (frontStone * 72 - angle) * 3f * DrakkarTime.DeltaTime();
        TreeModel.Rotate(0, Mathf.Clamp(currentDrag, -8f, 8f), 0);
        rotDegree = TreeModel.rotation.eulerAngles.y;
    }

    new public static void FBClose()
    {
        instance.Get_Msg("FBClose", instance);
    }

    /// <summary>
    /// Freezes piece movement and frames the first fuzzy piece on screen, recording in stats that
    /// this tutorial was shown.
    /// </summary>
    new public static void SignalFirstFuzzy(Transform tr)
    {
        Piece.Move = false;

        instance.s_FuzzyFrame.SetEnable(true);
        D_DrakkarGUI.MainGUI.SpriteTable["FuzzyText"].SetEnable(true);
        Vector2 vt = new Vector2(instance.MainCamera.WorldToScreenPoint(tr.position).x, instance.MainCamera.WorldToScreenPoint(tr.position).y);
        // WorldToScreenPoint counts y from the bottom; the flip makes it count from the top before
        // SetPixelPosition.
        vt.y = Screen.height - vt.y;
        instance.s_FuzzyFrame.SetPixelPosition(vt);

        Game.Stats.FuzzyTut = true;
    }

    new public static void SignalFirstBonus(Transform tr)
    {
        Piece.Move = false;

        instance.s_FuzzyFrame.SetEnable(true);
        D_DrakkarGUI.MainGUI.SpriteTable["BonusText"].SetEnable(true);
        Vector2 vt = new Vector2(instance.MainCamera.WorldToScreenPoint(tr.position).x, instance.MainCamera.WorldToScreenPoint(tr.position).y);
        vt.y = Screen.height - vt.y;
        instance.s_FuzzyFrame.SetPixelPosition(vt);

        Game.Stats.BonusTut = true;
    }

    /// <summary>
    /// Resumes pieces and hides the frame and both tutorial texts, whichever one was shown.
    /// </summary>
    new public static void UnsignalFuzzy()
    {
        Piece.Move = true;

        instance.s_FuzzyFrame.SetEnable(false);
        D_DrakkarGUI.MainGUI.SpriteTable["FuzzyText"].SetEnable(false);
        D_DrakkarGUI.MainGUI.SpriteTable["BonusText"].SetEnable(false);
    }

    public void Play_Correct_VFX(Piece.Type type)
    {
        // A lit flash means a fade tween is already running; this flash just joins it, and
        // TurnOffFlashes at its end clears them all. Otherwise a new 1-second tween starts, shaped
        // by FlashCurve.
        bool initialized = false;
        foreach (Renderer fl in Flashes)
        {
            if (fl.enabled)
            {
                initialized = true;
                break;
            }
        }

        Flashes[(int)type].enabled = true;

        if (!initialized)
            Tweener.LerpCall(null, FadeFlashColor, TurnOffFlashes, 1f, FlashCurve);
    }

    void FadeFlashColor(float t)
    {
        FlashMaterial.color = Color.Lerp(Color.black, Color.white, t);
    }

    new public void TurnOffFlashes(float t)
    {
        foreach (Renderer fl in Flashes)
        {
            fl.enabled = false;
        }
        FlashMaterial.color = Color.black;
    }

    /// <summary>
    /// Hits and misses landing within 0.05 s of real time are settled as one event. A batch of one,
    /// two or three correct pieces scores as a single, double or triple and grows the combo. In the
    /// Tap_To_Heal and Tap_To_Change levels only a triple counts, and it raises the bonus counter
    /// instead.
    /// </summary>
    public void Handle_SimCorrect()
    {
        if (Time.realtimeSinceStartup - lastCorrectTime > 0.05f)
        {
            if (Game.Type == Game.LEVELTYPE.Tap_To_Heal || Game.Type == Game.LEVELTYPE.Tap_To_Change)
            {
                if (sim_Corrects == 3)
                {
                    currentBonusCounter++;
                }
            }
            else
            {
                switch (sim_Corrects)
                {
                    case 1:
                        {
                            Game.Correct++;
                            Game.Balance += PUSH_TO_ORDER;
                            // Balance is raised before scoring, so the new value counts: Balance
                            // 0.35 becomes 0.4, and a single scores 5 × (1 + 0.5 × 0.4) = 6 at
                            // multiplier 1.
                            Game.Score += SINGLE_SCORE * (1f + SCORE_MOOD_BONUS * Game.Balance) * Game.PointMultiplier;
                            Game.ComboCorrect++;
                            Achievements.CheckCombo();
                            HandleComboCorrectBonus();
                            UpdateScore();
                            break;
                        }
                    case 2:
                        {
                            Game.Correct++;
                            Game.CorrectDouble++;
                            Game.Balance += PUSH_TO_ORDER * DOUBLE_MULTIPLIER;
                            Game.Score += DOUBLE_SCORE * (1f + SCORE_MOOD_BONUS * Game.Balance) * Game.PointMultiplier;
                            Game.ComboCorrect++;
                            Achievements.CheckCombo();
                            HandleComboCorrectBonus();
                            UpdateScore();
                            break;
                        }
                    case 3:
                        {
                            Game.Correct++;
                            Game.CorrectTriple++;
                            Game.Balance += PUSH_TO_ORDER * TRIPLE_MULTIPLIER;
                            Game.Score += TRIPLE_SCORE * (1f + SCORE_MOOD_BONUS * Game.Balance) * Game.PointMultiplier;
                            Game.ComboCorrect++;
                            Achievements.CheckCombo();
                            HandleComboCorrectBonus();
                            UpdateScore();
                            break;
                        }
                }
            }

            sim_Corrects = 0;
            // A time of -1 keeps the window open, so this block runs and resets the count on every
            // call until the time is set again.
            lastCorrectTime = -1f;
        }

        if (Time.realtimeSinceStartup - lastErrorTime > 0.05f)
        {
            // A batch of misses counts one error but lowers Balance by 1/7 per miss and ends the
            // combo.
            if (sim_Error > 0)
            {
                Game.Errors++;
                Game.Balance += BACK_TO_CHAOS * sim_Error;

                if (GameMode == GAMEMODE.ZEN)
                {
					// Zen also costs points: 2 misses at Balance 0 remove 2 × 5 × 0.5 = 5, and the
					// score is kept at or above 0.
					Game.Score -= sim_Error * SINGLE_SCORE * (0.5f - SCORE_MOOD_BONUS * Game.Balance);
                    if (Game.Score < 0) Game.Score = 0;
                    UpdateScore();
                }

                Game.ComboCorrect = 0;
                Game.lastComboCorrect = 0;
            }

            sim_Error = 0;
            lastErrorTime = -1f;
        }

    }

    public void Handle_Death()
    {
        // Challenge ends the game when Balance reaches -0.2 or below.
        if (GameMode == GAMEMODE.CHALLENGE && Game.Balance <= -0.2f)
        {
            Change_State((byte)Tree_SM.STATES.DEATH);
        }
    }

    /// <summary>
    /// Bonus level types force the pattern; otherwise the level's spawnType sets the most pieces
    /// and one roll picks the count. Double gives two pieces 40% of the time; Triple gives three
    /// 30%, two 33% and one 37% of the time.
    /// </summary>
    SpawnType ChooseSpawn()
    {
        switch (Game.Type)
        {
            case Game.LEVELTYPE.Single_Color:
                return SpawnType.Single;

            case Game.LEVELTYPE.Tap_To_Heal:
            case Game.LEVELTYPE.Tap_To_Change:
            case Game.LEVELTYPE.Slot_Machine:
                return SpawnType.Triple;
        }

        float roll = UnityEngine.Random.value;
        switch (spawnType)
        {
            case SpawnType.Center:
                {
                    return SpawnType.Center;
                }
            case SpawnType.Single:
                {
                    return SpawnType.Single;
                }
            case SpawnType.Double:
                {
                    return (roll > MULTSPAWN_DOUBLE_SPLIT ? SpawnType.Double : SpawnType.Single);
                }
            case SpawnType.Triple:
                {
                    if (roll > MULTSPAWN_TRIPLE_SPLIT2)
                        return SpawnType.Triple;
                    else
                        if (roll > MULTSPAWN_TRIPLE_SPLIT1)
                            return SpawnType.Double;
                        else
                            return SpawnType.Single;
                }
        }
        return SpawnType.Single;
    }

    float ChooseNextUnforseen()
    {
        // The next surprise comes 13 to 18 seconds of game life after the last.
        return lastUnforseenTime + 15f + UnityEngine.Random.Range(-2f, 3f);
    }

    /// <summary>
    /// Adds a surprise piece carrying a random bonus, only while bonuses are on, none is active and
    /// the game is in Play. The first call starts the timer and spawns at once; later calls wait
    /// for nextUnforseenTime.
    /// </summary>
    void HandleUnforseen(int spawn_point)
    {
        if (!Game.BonusActive) return;
        if (BonusFX != Piece.BonusType.NONE) return;
        if (Game.State != Game.GAMESTATES.Play) return;

        if (lastUnforseenTime == 0)
        {
            lastUnforseenTime = Game.GameLife;
            nextUnforseenTime = ChooseNextUnforseen();
        }
        else
        {
            if (Game.GameLife < nextUnforseenTime) return;
            
            lastUnforseenTime = Game.GameLife;
            nextUnforseenTime = ChooseNextUnforseen();
        }

        Piece piece;
        int point = 0;
        // Uses one of the two spawn points other than the one just used, e.g. 1 gives 0 or 2; any
        // other index leaves point 0.
        switch (spawn_point)
        {
            case 0: point = (UnityEngine.Random.Range(0, 2) == 0 ? 1 : 2); break;
            case 1: point = (UnityEngine.Random.Range(0, 2) == 0 ? 0 : 2); break;
            case 2: point = (UnityEngine.Random.Range(0, 2) == 0 ? 0 : 1); break;
        }
        if (D_MainSpawner.spawn("Unforseen", SpawnPoints[point]) != null)
        {
            D_MainSpawner.instance.tr.rotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 359f), 0f);
            D_MainSpawner.instance.tr.parent = SpawnCarrier;
            piece = D_MainSpawner.instance.tr.GetComponent<Piece>();
            // Integer Random.Range excludes its upper bound, so the cast receives 1 to 12.
            piece.Bonus = (Piece.BonusType)UnityEngine.Random.Range(1, 13);
        }
    }

    /// <summary>
    /// While a bonus runs, each call pulses its text and, for timed bonuses, shows the seconds left
    /// rounded up (2.3 shows 3); BonusLife then drops by the frame time. Once it falls below zero
    /// the bonus ends, and the multiplier, rotation direction and speed modifier return to 1.
    /// </summary>
    public void HandleBonusText()
    {
        if (!BonusActive)
        {
            return;
        }
        s_BonusText.SetEnable(BonusLife > 0);

        if (BonusLife < 0)
        {
            if (BonusTime) instance.Audio.PlaySound(instance.Sounds.TimeOver, 4);
            BonusActive = false;
            BonusLife = 0;
            BonusTime = false;
            if (Game.State == Game.GAMESTATES.Play)
                s_Time.SetEnable(false);
            BonusFX = Piece.BonusType.NONE;
            Game.PointMultiplier = 1.0f;
            Game.RotDir = 1.0f;
            Game.GameSpeedMod = 1.0f;
        }
        else
        {
            BonusActive = true;
            // Pulses the scale by ±5% with sin(5 × BonusLife).
            float scale = 1f + Mathf.Sin(BonusLife * 5f) * 0.05f;
            s_BonusText.SetScale(scale, scale);
            s_BonusText.SetAlpha(BonusTextCurve.Evaluate(BonusLife));

            if (BonusTime)
            {
                s_Time.SetEnable(BonusTime);
                s_Time.SetText(Mathf.CeilToInt(BonusLife).ToString());
            }

            if (BonusActive)
                BonusLife -= DrakkarTime.DeltaTime();
        }
    }

    public void Handle_Spawn()
    {
        int[] offsets = new int[3];
        int point = 0;

        // Game life advances on every call; the spawn countdown runs at Game.GameSpeed, e.g. speed
        // 1.5 consumes 1.5 s of countdown per second.
        Game.GameLife += DrakkarTime.DeltaTime();
        WaitToSpawn -= DrakkarTime.DeltaTime() * Game.GameSpeed;

        // Slot_Machine spawns on every call.
        if (Game.Type == Game.LEVELTYPE.Slot_Machine) WaitToSpawn = 0;

        if (WaitToSpawn <= 0)
        {
            Spawnings++;
            // GameSpeedMod shortens the next interval, e.g. frequency 2 with modifier 2 waits 1.
            WaitToSpawn = SpawnFrequency / Game.GameSpeedMod;

            switch (ChooseSpawn())
            {
                case SpawnType.Center:
                    {
                        if (D_MainSpawner.spawn(ChoosePiece(), SpawnPoints[0]) != null)
                            SetupPiece();
                        // Only Center and Single spawns can add a surprise piece.
                        HandleUnforseen(0);
                        break;
                    }
                case SpawnType.Single:
                    {
                        point = UnityEngine.Random.Range(0, 3);
                        if (D_MainSpawner.spawn(ChoosePiece(), SpawnPoints[point]) != null)
                            SetupPiece();
                        HandleUnforseen(point);
                        break;
                    }
                case SpawnType.Double:
                    {
                        // Double spawns use two of the three points, and the second colour is
                        // CombinationDir steps from the first through CombinationTable; e.g. start
                        // 4 with direction 2 gives colours 4 and 1.
                        CombinationStart = UnityEngine.Random.Range(0, 5);

                        switch (UnityEngine.Random.Range(0, 3))
                        {
                            case 0:
                                {
                                    spawnPoints[0] = 0;
                                    spawnPoints[1] = 1;
                                    CombinationDir = -1;
                                    break;
                                }
                            case 1:
                                {
                                    spawnPoints[0] = 0;
                                    spawnPoints[1] = 2;
                                    CombinationDir = 1;
                                    break;
                                }
                            case 2:
                                {
                                    spawnPoints[0] = 1;
                                    spawnPoints[1] = 2;
                                    CombinationDir = 2;
                                    break;
                                }
                        }

                        if (D_MainSpawner.spawn(Pieces[CombinationTable[5 + CombinationStart]], SpawnPoints[spawnPoints[0]]) != null)
                            SetupPiece();
                        if (D_MainSpawner.spawn(Pieces[CombinationTable[5 + CombinationStart + CombinationDir]], SpawnPoints[spawnPoints[1]]) != null)
                            SetupPiece();
                        break;
                    }
                case SpawnType.Triple:
                    {
                        switch (Game.Type)
                        {
                            case Game.LEVELTYPE.Tap_To_Heal:
                            case Game.LEVELTYPE.Tap_To_Change:
                                // Heal and change levels start the colour sequence from the stone
                                // facing front, through GetStoneFrom.
                                CombinationStart = GetStoneFrom(this.frontStone);
                                break;

                            default:
                                CombinationStart = UnityEngine.Random.Range(0, 5);
                                break;
                        }

                        if (Game.Type == Game.LEVELTYPE.Tap_To_Change)
                        {
                            // Each piece gets a random offset of -2 to 2 from its colour;
                            // SetupPiece marks an offset of 0 as already matching and stores the
                            // rail -1, 0 or 1.
                            offsets[0] = UnityEngine.Random.Range(-2, 3);
                            offsets[1] = UnityEngine.Random.Range(-2, 3);
                            offsets[2] = UnityEngine.Random.Range(-2, 3);
                            if (D_MainSpawner.spawn(Pieces[CombinationTable[5 + CombinationStart + offsets[0]]], SpawnPoints[1]) != null)
                                SetupPiece(-1, offsets[0]);
                            if (D_MainSpawner.spawn(Pieces[CombinationTable[5 + CombinationStart + 1 + offsets[1]]], SpawnPoints[0]) != null)
                                SetupPiece(0, offsets[1]);
                            if (D_MainSpawner.spawn(Pieces[CombinationTable[5 + CombinationStart + 2 + offsets[2]]], SpawnPoints[2]) != null)
                                SetupPiece(1, offsets[2]);
                        }
                        else
                        {
                            // Three consecutive colours go to points 1, 0 and 2, e.g. start 3
                            // gives 3, 4 and 0.
                            if (D_MainSpawner.spawn(Pieces[CombinationTable[5 + CombinationStart]], SpawnPoints[1]) != null)
                                SetupPiece();
                            if (D_MainSpawner.spawn(Pieces[CombinationTable[5 + CombinationStart + 1]], SpawnPoints[0]) != null)
                                SetupPiece();
                            if (D_MainSpawner.spawn(Pieces[CombinationTable[5 + CombinationStart + 2]], SpawnPoints[2]) != null)
                                SetupPiece();
                        }

                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Start colour for the front stone. Front 0 gives -1, which reads CombinationTable index 4,
    /// colour 4; front 1 gives start 3 and colours 3, 4, 0. Any other value gives -1.
    /// </summary>
    internal int GetStoneFrom(int front)
    {
        switch (front)
        {
            case 0: return -1;
            case 1: return 3;
            case 2: return 2;
            case 3: return 1;
            case 4: return 0;
        }

        return -1;
    }

    private Ray raggio;
    private RaycastHit hit;
    private Piece piece;
    private bool touch, currentTouch;
    private bool align;
    private Vector2 v2;

    /// <summary>
    /// Each finger that goes down this frame is sphere-cast (radius 0.2, range 10) against layer 11
    /// only. A fuzzy piece is defuzzed and the tutorial frame removed; otherwise Tap_To_Heal makes
    /// the piece fuzzy and Tap_To_Change recolours it. The result stays true from such a hit until
    /// every finger lifts.
    /// </summary>
    public bool Handle_Touch()
    {
        for (int i = 0; i < DrakkarInput.GetTouchNum(); i++)
        {
            if (DrakkarInput.GetTouchDown(i))
            {
                raggio = MainCamera.ScreenPointToRay(DrakkarInput.GetPositionV3(i));
                if (Physics.SphereCast(raggio, 0.2f, out hit, 10f, 1 << 11))
                {
                    piece = hit.collider.GetComponent<Piece>();
                    if (piece.Fuzzy)
                    {
                        piece.Defuzz();
                        UnsignalFuzzy();
                        currentTouch = true;
                    }
                    else
                        switch (Game.Type)
                        {
                            case Game.LEVELTYPE.Tap_To_Heal:
                                {
                                    piece.MakeFuzz();
                                    currentTouch = true;
                                    break;
                                }
                            case Game.LEVELTYPE.Tap_To_Change:
                                {
                                    piece.ChangeColor();
                                    currentTouch = true;
                                    break;
                                }
                        }
                }
            }
        }

        if (DrakkarInput.GetTouchNum() == 0)
            currentTouch = false;

        return currentTouch;
    }

    /// <summary>
    /// Parents the new piece under SpawnCarrier with a random yaw. With FuzzyCount 2, the counter
    /// skips two pieces and the third gets the FuzzyChance roll; Tap_To_Heal rolls for every piece.
    /// </summary>
    void SetupPiece()
    {
        D_MainSpawner.instance.tr.rotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 359f), 0f);
        D_MainSpawner.instance.tr.parent = SpawnCarrier;
        if (FuzzyCount > 0 || Game.Type == Game.LEVELTYPE.Tap_To_Heal)
        {
            if (FuzzyCurrent >= FuzzyCount || Game.Type == Game.LEVELTYPE.Tap_To_Heal)
            {
                FuzzyCurrent = 0;
                if (UnityEngine.Random.value <= FuzzyChance)
                    D_MainSpawner.instance.tr.GetComponent<Piece>().Fuzzy = true;
            }
            else
                FuzzyCurrent++;
        }
    }

    /// <summary>
    /// Tap_To_Change version: stores the rail and marks the piece changed when its offset is 0,
    /// with no fuzzy roll.
    /// </summary>
    void SetupPiece(int rail, int offset)
    {
        D_MainSpawner.instance.tr.rotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 359f), 0f);
        D_MainSpawner.instance.tr.parent = SpawnCarrier;
        Piece p = D_MainSpawner.instance.tr.GetComponent<Piece>();
        p.rail = rail;
        p.changed = (offset == 0);
    }

    string ChoosePiece()
    {
        // Single_Color levels always spawn the colour in Single_Color; others pick uniformly from
        // the five.
        if (Game.Type == Game.LEVELTYPE.Single_Color) return Pieces[Single_Color];
        return Pieces[UnityEngine.Random.Range(0, 5)];
    }

    /// <summary>
    /// Per-frame logic of the spin bonus level: one-way drag rotation, a counter of whole turns and
    /// a countdown.
    /// </summary>
    public void Handle_Turn_The_Tree()
    {
        s_Combo.SetEnable(true);
        s_Combo.SetAlpha(1);
        HandleTreeRotationPointInertia(true);

        // DeltaAngle(current, last) is negative when the yaw grew, so subtracting it adds the
        // degrees turned to TreeRevolutions.
        currentRotationVelocity = Mathf.DeltaAngle(_transform.rotation.eulerAngles.y, lastTreeRotation);
        lastTreeRotation = _transform.rotation.eulerAngles.y;

        lastrot = Mathf.Clamp(lastrot, 0f, 1000f);

        if (currentRotationVelocity < -5f || lastrot > 0.1f)
        {
            // The counter is taken before this frame's turn is added, e.g. 750 degrees gives 2.
            currentBonusCounter = Mathf.FloorToInt(TreeRevolutions / 360f);
            // The gizmo fades out while spinning and back in once the spin stops.
            RotationGizmoColor.a = Mathf.Clamp01(RotationGizmoColor.a - DrakkarTime.DeltaTime());
            RotationGizmoMaterial.color = RotationGizmoColor;
            RotationGizmo.active = false;

            TreeRevolutions -= currentRotationVelocity;
        }
        else
        {
            RotationGizmoColor.a = Mathf.Clamp01(RotationGizmoColor.a + DrakkarTime.DeltaTime());
            RotationGizmoMaterial.color = RotationGizmoColor;
            RotationGizmo.active = true;
        }

        // Each change in the counter plays a sound and counts one tree rotation in stats.
        if (currentBonusCounter != lastBonusCounter) 
        {
            s_Combo.SetText ("X " + currentBonusCounter.ToString ());
            lastBonusCounter = currentBonusCounter;
            Audio.AddSound (Sounds.Heal, 1);

            Game.Stats.TreeRotations++;
            Achievements.CheckTreeRotations();
        }

        // The countdown runs on GUI time and stops while DrakkarTime is paused; "##" rounds to
        // whole seconds, e.g. 4.6 shows 5.
        if (!DrakkarTime.Pause) TimeCounter -= DrakkarTime.GUIdeltaTime;
        s_Time.SetText (TimeCounter.ToString ("##"));
    }

    /// <summary>
    /// Single-colour bonus: snapping rotation, then spawning and batch settlement, with the same
    /// counter and countdown display as Turn_The_Tree.
    /// </summary>
    public void Handle_1Color()
    {
        s_Combo.SetEnable(true);
        s_Combo.SetAlpha(1);
        HandleTreeRotationPointInertiaSnap(true);

        Handle_Spawn();

        Handle_SimCorrect();

        if (currentBonusCounter != lastBonusCounter)
        {
            s_Combo.SetText("X " + currentBonusCounter.ToString());
            lastBonusCounter = currentBonusCounter;
        }

        if (!DrakkarTime.Pause) TimeCounter -= DrakkarTime.GUIdeltaTime;
        s_Time.SetText(TimeCounter.ToString("##"));
    }

    /// <summary>
    /// The tree keeps easing to its front stone while Handle_Touch acts on tapped pieces according
    /// to the level type; spawning and batch settlement follow.
    /// </summary>
    public void Handle_StoneHealer()
    {
        s_Combo.SetEnable(true);
        s_Combo.SetAlpha(1);
        RotateToStone();

        Handle_Touch();

        Handle_Spawn();

        Handle_SimCorrect();

        if (currentBonusCounter != lastBonusCounter)
        {
            s_Combo.SetText("X " + currentBonusCounter.ToString());
            lastBonusCounter = currentBonusCounter;
        }

        if (!DrakkarTime.Pause) TimeCounter -= DrakkarTime.GUIdeltaTime;
        s_Time.SetText(TimeCounter.ToString("##"));
    }

    /// <summary>
    /// Same loop as Handle_StoneHealer; the level type decides whether Handle_Touch fuzzes or
    /// recolours a piece.
    /// </summary>
    public void Handle_ColorSwitch()
    {
        s_Combo.SetEnable(true);
        s_Combo.SetAlpha(1);
        RotateToStone();

        Handle_Touch();

        Handle_Spawn();

        Handle_SimCorrect();

        if (currentBonusCounter != lastBonusCounter)
        {
            s_Combo.SetText("X " + currentBonusCounter.ToString());
            lastBonusCounter = currentBonusCounter;
        }

        if (!DrakkarTime.Pause) TimeCounter -= DrakkarTime.GUIdeltaTime;
        s_Time.SetText(TimeCounter.ToString("##"));
    }

    /// <summary>
    /// Only spawning runs, with no rotation or touch handling.
    /// </summary>
    public void Handle_Lucky1()
    {
        Handle_Spawn();
    }

    /// <summary>
    /// Coasts on whatever lastrot holds with no input, damped over 2.5 s so the spin slows
    /// gradually.
    /// </summary>
    public void Handle_Lucky3()
    {
        rot = TreeModel.rotation.eulerAngles.y;
        rot += lastrot * 270f * DrakkarTime.DeltaTime() * 16f;
        TreeModel.rotation = Quaternion.Euler(0f, rot % 360, 0f);

        lastrot = Mathf.SmoothDamp(lastrot, 0, ref currentRotationVelocity, 2.5f);
    }
}
