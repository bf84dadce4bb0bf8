/*
 * Drives the whole game flow as a table-driven state machine: Awake sizes the machine,
 * Setup_States binds enter, update, timer and message handlers to each state, and FirstBoot wires
 * the shared Tree_SC scene controller (held in the tree field) on start. From the main menu the
 * player goes through mode pages into an initial fade, normal play, bonus levels and the game-over
 * page, with pause, options, stats, credits and quit-confirm pages layered on a shared scroll.
 * Most transitions are decided from the global Game.State and Game.Type rather than from the
 * previous machine state. ExternalUpdate runs every frame in every state and turns Game.Balance
 * into lighting, fog, shader values and mood music.
 */
using Drakkar;
using UnityEngine;
using Drakkar.Plugins.Facebook;
using Drakkar.Plugins.Twitter;
using Drakkar.RateApp;

public class Tree_SM : StateMachine
{
    /// <summary>
    /// The byte value of each entry is its state id, so order matters: BONUS_LEVEL picks a random
    /// bonus by raw value 7 to 11, which only works while BONUSLEVEL_ROTATION through
    /// BONUSLEVEL_LUCKY_1 keep those positions. NUM_STATES must stay last because Awake passes it
    /// as the state count.
    /// </summary>
    public enum STATES
    {
        MAIN_MENU,
        INITIAL_FADE,
        PLAY,
        PLAY_MODE,
        CONTINUE_PLAY,
        DEATH,

        /// <summary>
        /// Entries from here to BONUSLEVEL_LUCKY_1 are, in order, values 7 to 11 after BONUS_LEVEL
        /// at 6. The random bonus draw in BONUSLevel_StateEnter casts a number in that range
        /// straight to a state.
        /// </summary>
        BONUS_LEVEL,
        BONUSLEVEL_ROTATION,
        BONUSLEVEL_1COLOR,
        BONUSLEVEL_TAPHEAL,
        BONUSLEVEL_TAPCHANGE,
        BONUSLEVEL_LUCKY_1,
        BONUSLEVEL_LUCKY_2,
        BONUSLEVEL_LUCKY_3,
        
        CONFIRM_QUIT,
        FADE_TO_MENU,
        FADE_TO_RETRY,
        MENU_PAUSE,
        MENU_OPTIONS,
        MENU_STATS,
        MENU_ACHIEVEMENTS,
        MENU_CREDITS,
        
        FACEBOOK,
        
        WARNING,
        
        NUM_STATES,
    };

    /// <summary>
    /// State the machine starts in; Awake passes it to the base class as a byte.
    /// </summary>
    public STATES InitialState = STATES.MAIN_MENU;
    /// <summary>
    /// Shared scene controller, cast from the base class's sc in FirstBoot; every handler
    /// dereferences it, so FirstBoot must run before any state logic.
    /// </summary>
    Tree_SC tree;
    /// <summary>
    /// Set on entering CONFIRM_QUIT and cleared when the player answers No, so
    /// ConfirmQuit_StateUpdate ignores input until the page has been entered again.
    /// </summary>
    bool confirmOn = false;

    #region StateMachineEngineImplementation

    /// <summary>
    /// Byte message ids for the per-state numeric message tables: msg_correct is 0 and msg_error is
    /// 1. States that accept them declare the table size with Set_State_Msg_Num first.
    /// </summary>
    public enum sm_messaggi
    {
        msg_correct,
        msg_error,
    };

    /// <summary>
    /// The state count and initial state are narrowed to byte, so the enum must stay within byte
    /// range.
    /// </summary>
    void Awake()
    {
        Init_StateMachine((byte)STATES.NUM_STATES, (byte)InitialState);
    }

    /// <summary>
    /// Each Edit_State call selects a state, and the Set_State_Event, Set_State_Msg_Num and
    /// Register_State_Msg calls after it attach to that state until the next Edit_State. Moving a
    /// registration above its Edit_State would bind it to the wrong state. Several states register
    /// the same Close_Menu string with different handlers, so the reaction to that message depends
    /// on the current state.
    /// </summary>
    protected override void Setup_States()
    {
        // FUNZIONI PER TUTTA LA MACCHINA A STATI

        // Accendi la macchina a stati
        Set_Event(SM_MACHINE_EVENT.SM_START, FirstBoot);
        // Aggiorna quello che fanno tutti
        Set_Event(SM_MACHINE_EVENT.SM_UPDATE, ExternalUpdate);

        // INITIALIZA TUTTI GLI STATI
        Edit_State((byte)STATES.INITIAL_FADE);
        // INITIAL_FADE has only an enter handler; it leaves through the timed change that handler
        // schedules.
        Set_State_Event(SM_STATE_EVENT.SM_STATE_START, InitialFade_StateEnter);

        Edit_State((byte)STATES.PLAY);
        // PLAY counts simultaneous correct and error reports through two numeric messages, so its
        // table size is 2.
        Set_State_Event(SM_STATE_EVENT.SM_STATE_START, Play_StateEnter);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_UPDATE, Play_StateUpdate);
        Set_State_Msg_Num(2);
        Register_State_Msg((byte)sm_messaggi.msg_correct, GetCorrect);
        Register_State_Msg((byte)sm_messaggi.msg_error, GetError);

        Edit_State((byte)STATES.DEATH);
        // DEATH uses a timer event so the game-over page opens after the delay set in
        // Death_StateEnter instead of at once.
        Set_State_Event(SM_STATE_EVENT.SM_STATE_START, Death_StateEnter);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_UPDATE, Death_StateUpdate);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_TIMER_X, Death_StateTimer);
        Register_State_Msg("CloseAchievements", MSG_CloseAchievements);

        // BONUS_LEVEL is a dispatcher state: its enter handler only chooses which bonus state to
        // move to after a delay.
        Edit_State((byte)STATES.BONUS_LEVEL);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_START, BONUSLevel_StateEnter);

        Edit_State((byte)STATES.BONUSLEVEL_ROTATION);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_START, BONUS_Rotation_StateEnter);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_UPDATE, BONUS_Rotation_StateUpdate);

        Edit_State((byte)STATES.BONUSLEVEL_1COLOR);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_START, BONUS_1Color_StateEnter);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_UPDATE, BONUS_1Color_StateUpdate);

        Edit_State((byte)STATES.BONUSLEVEL_TAPHEAL);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_START, BONUS_TapHeal_StateEnter);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_UPDATE, BONUS_TapHeal_StateUpdate);
        // Tap-to-heal only listens for correct reports, so its message table holds one entry.
        Set_State_Msg_Num(1);
        Register_State_Msg((byte)sm_messaggi.msg_correct, GetCorrectHeal);

        // The slot-machine bonus runs as three consecutive states: LUCKY_1 waits for a tap,
        // LUCKY_2 spins while lastrot stays above a threshold, LUCKY_3 turns to the chosen stone
        // and scores on the correct or error reports it receives.
        Edit_State((byte)STATES.BONUSLEVEL_LUCKY_1);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_START, BONUS_Lucky1_StateEnter);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_UPDATE, BONUS_Lucky1_StateUpdate);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_TIMER_X, BONUS_Lucky1_StateTimer);

        Edit_State((byte)STATES.BONUSLEVEL_LUCKY_2);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_START, BONUS_Lucky2_StateEnter);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_UPDATE, BONUS_Lucky2_StateUpdate);

        Edit_State((byte)STATES.BONUSLEVEL_LUCKY_3);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_START, BONUS_Lucky3_StateEnter);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_UPDATE, BONUS_Lucky3_StateUpdate);
        Set_State_Msg_Num( 2 );
        Register_State_Msg((byte)sm_messaggi.msg_correct, GetCorrectLucky);
        Register_State_Msg((byte)sm_messaggi.msg_error, GetErrorLucky);

        Edit_State((byte)STATES.BONUSLEVEL_TAPCHANGE);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_START, BONUS_TapChange_StateEnter);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_UPDATE, BONUS_TapChange_StateUpdate);
        Set_State_Msg_Num(1);
        Register_State_Msg((byte)sm_messaggi.msg_correct, GetCorrectChange);

        // Pause closes through MSG_ClosePause, which returns to the running level, whereas the
        // other menu pages close through MSG_CloseOptions, which goes back to the pause page or
        // the main menu.
        Edit_State((byte)STATES.MENU_PAUSE);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_START, MenuPause_StateEnter);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_UPDATE, MenuPause_StateUpdate);
        Register_State_Msg("Close_Menu", MSG_ClosePause);

        Edit_State((byte)STATES.MENU_STATS);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_START, MenuStats_StateEnter);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_UPDATE, MenuStats_StateUpdate);
        Register_State_Msg("Close_Menu", MSG_CloseOptions);
        Register_State_Msg("CloseAchievements", MSG_CloseAchievements);

        Edit_State((byte)STATES.MENU_CREDITS);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_START, MenuCredits_StateEnter);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_UPDATE, MenuCredits_StateUpdate);
        Register_State_Msg("Close_Menu", MSG_CloseOptions);

        Edit_State((byte)STATES.MENU_OPTIONS);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_START, MenuOptions_StateEnter);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_UPDATE, MenuOptions_StateUpdate);
        Register_State_Msg("Close_Menu", MSG_CloseOptions);

        Edit_State((byte)STATES.MAIN_MENU);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_START, MainMenu_StateEnter);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_UPDATE, MainMenu_StateUpdate);

        Edit_State((byte)STATES.PLAY_MODE);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_START, PlayMode_StateEnter);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_UPDATE, PlayMode_StateUpdate);
        Register_State_Msg("Close_Menu", MSG_CloseOptions);

        Edit_State((byte)STATES.CONTINUE_PLAY);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_START, ContinuePlay_StateEnter);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_UPDATE, ContinuePlay_StateUpdate);
        Register_State_Msg("Close_Menu", MSG_CloseOptions);

        Edit_State((byte)STATES.FADE_TO_MENU);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_START, FadeToMenu_StateEnter);

        Edit_State((byte)STATES.FADE_TO_RETRY);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_START, FadeToRetry_StateEnter);

        Edit_State((byte)STATES.CONFIRM_QUIT);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_START, ConfirmQuit_StateEnter);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_UPDATE, ConfirmQuit_StateUpdate);

        // The FACEBOOK state posts on enter and goes back to DEATH only when an FBClose message
        // arrives.
        Edit_State((byte)STATES.FACEBOOK);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_START, Facebook_StateEnter);
        Register_State_Msg("FBClose", FacebookClose);

        // The WARNING page reuses MSG_CloseOptions, so closing it returns to MAIN_MENU while
        // Game.State is Main_Menu.
        Edit_State((byte)STATES.WARNING);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_START, Warning_StateEnter);
        Set_State_Event(SM_STATE_EVENT.SM_STATE_UPDATE, Warning_StateUpdate);
        Register_State_Msg("Close_Menu", MSG_CloseOptions);
    }

    #endregion

    #region StateFunctions
    /// <summary>
    /// Gives focus back to the Stats and GameOver pages and reapplies volumes after the
    /// achievements view closes, whether it was opened from the stats page or from the game-over
    /// page.
    /// </summary>
    void MSG_CloseAchievements()
    {
        D_DrakkarGUI.Table["Stats"].Focus = true;
        D_DrakkarGUI.Table["GameOver"].Focus = true;
        tree.SetVolumes();
    }

    /// <summary>
    /// Runs once on machine start. It caches the controller and its GUI sprites, hooks the shadow
    /// mode events, resets the game into the Init state and applies the saved volumes. Later
    /// handlers assume every reference set here is present.
    /// </summary>
    void FirstBoot()
    {
        // Published as a static instance so code without a reference to this machine can reach the
        // controller.
        tree = (Tree_SC)sc;
        Tree_SC.instance = tree;

        // Audio handlers across the machine use channel indices 0 to 4, so the manager is built
        // with five channels.
        tree.Audio = new AudioManager(tree._gameObject, 5);

        tree.s_Score = D_DrakkarGUI.MainGUI.GetSprite("Score");
        tree.s_NewLevel = D_DrakkarGUI.MainGUI.GetSprite("NewLevel");
        tree.s_Combo = D_DrakkarGUI.MainGUI.GetSprite("Combo");
        tree.s_Time = D_DrakkarGUI.MainGUI.GetSprite("Time");
        tree.s_FuzzyFrame = D_DrakkarGUI.MainGUI.GetSprite("FuzzyFrame");
        tree.s_BonusText = D_DrakkarGUI.MainGUI.GetSprite("Bonus");

        Shader.WarmupAllShaders();

        // The gizmo's shared material and its starting colour are kept so the controller can
        // change and restore them later; both gizmos start hidden.
        tree.RotationGizmoMaterial = tree.RotationGizmo.renderer.sharedMaterial;
        tree.RotationGizmoColor = tree.RotationGizmoMaterial.color;
        tree.RotationGizmo.active=false;
        tree.RotationGizmo2.active=false;

        tree.PageContainer = D_DrakkarGUI.Table["GUI_Scroll"].SpriteTable["child"];

        // These += subscriptions are never removed in this class, so a second FirstBoot would
        // subscribe the handlers twice.
        ShadowManager.ShadowModeEvent += tree.ShadowMode;
        ShadowManager.NormalModeEvent += tree.NormalMode;

        tree.MainCamera = Camera.mainCamera;

        tree.SetupScreenAspect();

        // -1 is the sentinel the Get* message handlers read as no report received yet.
        tree.lastCorrectTime = -1f;
        tree.lastErrorTime = -1f;
        
        tree.Spawnings = 0;

        // The reset happens before UpdateScore so the first score shown is the reset one.
        Game.Reset();
         Game.State = Game.GAMESTATES.Init;
        tree.UpdateScore();

        tree.TurnOffFlashes(0);

        tree.SetVolumes();
        
        tree.GamecenterAuthenticate();
    }
    /// <summary>
    /// Starts a run: it unpauses, restarts the graphics level from saved settings, counts the play,
    /// fades the white overlay out over 1.5 s and schedules PLAY for the end of that fade. The
    /// neutral loop on channel 3 is faded in over the same 1.5 s.
    /// </summary>
    void InitialFade_StateEnter()
    {
        DrakkarTime.SetPause(false);

        // Stops coroutines left on the controller by the previous run or menu so they don't act on
        // the new run.
        tree.StopAllCoroutines();

        tree.localLod = (int)Game.Stats.Lod;
        tree.SetGraphics();

        Game.Stats.PlayNum++;
        tree.MainCamera.enabled = true;

        D_DrakkarGUI.FadeOut("GUI_White", 1.5f, true);
        Set_Timer_ChangeState(1.5f, (byte)STATES.PLAY);

        D_DrakkarGUI.MainGUI.FadeIn(0.5f);
        D_DrakkarGUI.MainGUI.SetRender(true);

        // Keeps ExternalUpdate from overwriting channel 3 volume while FadeInMusic is ramping it;
        // Level1 hands control back when the ramp ends.
        tree.CanSetMusicVolume = false;

        tree.Audio.PlaySound(tree.Sounds.NeutralLoop, 3);
        // LerpCall calls FadeInMusic with t rising from 0 to 1 over 1.5 s, then calls Level1 once.
        Tweener.LerpCall(tree,FadeInMusic, Level1, 1.5f);
        
        // With tutorials off, the rotation hint gizmos and text are hidden and NeverRotated is
        // cleared, so the rotate prompt does not appear.
        if (!Game.Stats.Tutorials)
        {
            tree.RotationGizmo.active = false;
            tree.RotationGizmo2.active = false;

            Game.NeverRotated = false;
            D_DrakkarGUI.MainGUI.SpriteTable["RotateText"].SetEnable(false);
        }

        // Both particle systems are emptied and their objects switched off and back on before play
        // begins.
        tree.Order.Particles.Clear();
        tree.Chaos.Particles.Clear();

        tree.Order.Particles.gameObject.active = false;
        tree.Chaos.Particles.gameObject.active = false;

        tree.Order.Particles.gameObject.active = true;
        tree.Chaos.Particles.gameObject.active = true;
    }
    /// <summary>
    /// Ramps channel 3 from silence to the saved music volume as t goes 0 to 1; at t = 0.5 with
    /// MusicVolume 0.8 it sets 0.4.
    /// </summary>
    void FadeInMusic(float t)
    {
        tree.Audio.SetVolume(3, Game.Stats.MusicVolume * t);
    }
    /// <summary>
    /// Completion callback of the initial music fade; t is unused. Level settings are applied here
    /// so they start together with the music handover.
    /// </summary>
    void Level1(float t)
    {
        tree.ApplyLevelDetails();
        tree.CanSetMusicVolume = true;
    }
    /// <summary>
    /// Whites the screen over 1 s and switches to MAIN_MENU at the end of that second, while the
    /// main theme starts on channel 3 and ramps up over 0.5 s.
    /// </summary>
    void FadeToMenu_StateEnter()
    {
        D_DrakkarGUI.FadeIn("GUI_White", 1.0f);
        Set_Timer_ChangeState(1.0f, (byte)STATES.MAIN_MENU);

        D_DrakkarGUI.MainGUI.SetRender(false);

        tree.Audio.PlaySound(tree.Sounds.MainTheme, 3);
        tree.CanSetMusicVolume = false;
        Tweener.LerpCall(tree, FadeInMusic, MenuOpened, 0.5f);
    }

    /// <summary>
    /// End of the menu music ramp: ExternalUpdate may set channel 3 again, and the in-game GUI is
    /// switched off a second time in case it was turned back on during the fade.
    /// </summary>
    void MenuOpened(float t)
    {
        tree.CanSetMusicVolume = true;
        D_DrakkarGUI.MainGUI.SetRender(false);
    }
    /// <summary>
    /// Retry path from the game-over page. Game.State is set to Main_Menu right away, so
    /// ExternalUpdate stops driving balance visuals and mood music during the 1.1 s white fade and
    /// music fade-out.
    /// </summary>
    void FadeToRetry_StateEnter()
    {
        D_DrakkarGUI.FadeIn("GUI_White", 1.0f);

        Game.State = Game.GAMESTATES.Main_Menu;

        // After 1.1 s, eased by curveTime, FadeToReplay resets the game and re-enters
        // INITIAL_FADE.
        Tweener.LerpCall(tree, FadeOutMusic, FadeToReplay, 1.1f, null, TimeSlices.curveTime);

        tree.Chaos.Particles.Clear();
        D_DrakkarGUI.MainGUI.FadeIn(0.5f);
        Scroll_SC.Close();
    }

    /// <summary>
    /// Completion callback of the retry fade. It resets the game as a fresh normal level, clears
    /// the unforeseen-event timers and the spawner, then restarts through INITIAL_FADE, which fades
    /// back in.
    /// </summary>
    void FadeToReplay(float t)
    {
        Game.Reset();
        Game.State = Game.GAMESTATES.Play;
        Game.Type = Game.LEVELTYPE.Normal;
        tree.lastUnforseenTime = 0f;
        tree.nextUnforseenTime = 0f;
        tree.UpdateScore();

        Debug.Log("game reset");
        D_MainSpawner.reset();

        Change_State((byte)STATES.INITIAL_FADE);
    }
    /// <summary>
    /// Entered from INITIAL_FADE, from a finished bonus through BackToPlay, and from pause. It
    /// hides the bonus combo and timer HUD and forces Game.Type back to Normal, which lets the next
    /// bonus of any type run its first-time setup again.
    /// </summary>
    void Play_StateEnter()
    {
        Achievements.CheckPlay();
        tree.s_Combo.SetEnable(false);
        tree.s_Time.SetEnable(false);

        tree.SetGraphics();
        DrakkarTime.SetPause(false);

        tree.localLod = (int)Game.Stats.Lod;
        D_DrakkarGUI.MainGUI.Focus = true;

        Game.State = Game.GAMESTATES.Play;
        Game.Type = Game.LEVELTYPE.Normal;
        tree.UpdateScore();

        Game.Gameplay = true;

        // lastrot is cleared on entering play; the slot-machine spin also uses it.
        tree.lastrot = 0.0f;

        D_DrakkarGUI.MainGUI.SetRender(true);
    }
    /// <summary>
    /// Touch and rotation handling run before the early returns, so the tree still responds while
    /// pieces are stopped or the game is paused. Spawning, simultaneous-correct handling and death
    /// checks run only while pieces move, time is unpaused and Game.Gameplay is set.
    /// </summary>
    void Play_StateUpdate()
    {

        tree.HandleTreeRotationPointInertiaSnap(!tree.Handle_Touch());

        if (!Piece.Move)
            return;

        if (DrakkarTime.Pause)
            return;

        if (Game.Gameplay)
        {
            tree.Handle_Spawn();
            tree.Handle_SimCorrect();
            tree.Handle_Death();
        }
        // L advances one level and K advances fifty; each applies the new level's settings and
        // destroys the pieces on screen.
        if (Input.GetKeyDown(KeyCode.L))
        {
            Game.CurrentLevel += 1;
            tree.ApplyLevelDetails();
            tree.PieceBroadCastDestroy();
        }
        if (Input.GetKeyDown(KeyCode.K))
        {
            Game.CurrentLevel += 50;
            tree.ApplyLevelDetails();
            tree.PieceBroadCastDestroy();
        }

        // Tapping the Pause sprite or pressing the platform back button opens the pause page.
        if (DrakkarInput.IsInside(D_DrakkarGUI.MainGUI.SpriteTable["Pause"], 1, 0) || DrakkarInput.GetBack())
        {
            Change_State((byte)STATES.MENU_PAUSE);
        }
    }

    /// <summary>
    /// Counts correct reports that arrive close together. The first report after a reset counts. A
    /// later one counts only if it arrives under 0.05 s after the previous report, measured in
    /// unscaled real time: reports at 10.00 s and 10.03 s count twice, a third at 10.20 s does not.
    /// The timestamp is updated every time.
    /// </summary>
    void GetCorrect()
    {
        if (tree.lastCorrectTime != -1f)
        {
            if (Time.realtimeSinceStartup - tree.lastCorrectTime < 0.05f)
                tree.sim_Corrects++;
        }
        else
            tree.sim_Corrects++;

        tree.lastCorrectTime = Time.realtimeSinceStartup;
    }
    /// <summary>
    /// Same timing rule as GetCorrect for error reports, except that the first report after a reset
    /// sets the count to 1 rather than adding to it.
    /// </summary>
    void GetError()
    {
        if (tree.lastErrorTime != -1f)
        {
            if (Time.realtimeSinceStartup - tree.lastErrorTime < 0.05f)
                tree.sim_Error++;
        }
        else
            tree.sim_Error = 1;

        tree.lastErrorTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// The GameOver check keeps the rumble, resume-dialog setup, score submission and the 1.5 s
    /// page timer to one run per game over. DEATH is entered again when returning from the Facebook
    /// post, the quit prompt or the replay page, and on those entries only the cleanup below runs.
    /// </summary>
    void Death_StateEnter()
    {

        if (Game.State != Game.GAMESTATES.GameOver)
        {
            Rumbler.Play_Rumble(tree, tree.MainCamera.transform, 1, 0.05f);
            tree.SetUpResumeDialog();
            Game.State = Game.GAMESTATES.GameOver;
            Set_Timer(1.5f);

            tree.GCSendScore();
        }

        // Each entry ends any active bonus, stops channel 4, switches to the GameOver GUI and
        // destroys remaining pieces.
        tree.BonusTime = false;
        tree.BonusLife = 0.0f;
        tree.Audio.StopSound(4);
        D_DrakkarGUI.SetGUI("GameOver");
        tree.PieceBroadCastDestroy();

        D_DrakkarGUI.SPRITE("LB").SetEnableButton(false);
    }
    /// <summary>
    /// Fires 1.5 s after the first entry. It sets the share buttons from the saved options, saves,
    /// opens the game-over page on the scroll and calls the rate-app prompt.
    /// </summary>
    void Death_StateTimer()
    {
        D_DrakkarGUI.Table["GameOver"].SpriteTable["FB"].SetEnableButton(Game.Stats.FB);
        D_DrakkarGUI.Table["GameOver"].SpriteTable["TW"].SetEnableButton(Game.Stats.Twitter);

        D_DrakkarGUI.Table["GameOver"].SpriteTable["TW"].SetEnableButton(false);

        Game.Save();
        Scroll_SC.Show(D_DrakkarGUI.Table["GameOver"]);

        RateApp.Show();
    }

    /// <summary>
    /// Page buttons are only polled once the scroll is open. Retry restarts at once when there is
    /// no replay level; otherwise it goes to the replay page so the player can pick a start point.
    /// </summary>
    void Death_StateUpdate()
    {
        if (!Scroll_SC.Open)
            return;

        if (tree.PageButton("Retry"))
        {
            if (Game.Stats.ReplayLevel == 0)
                Change_State((byte)STATES.FADE_TO_RETRY);
            else
                Change_State((byte)STATES.CONTINUE_PLAY);
        }
        if (tree.PageButton("Exit"))
        {
            Change_State((byte)STATES.CONFIRM_QUIT);
        }

        if (tree.PageButton("FB"))
        {
            // The posted score is Game.Score rounded down, so 1234.9 points is shown as 1234.
            FacebookComponent.FacebookWantToPostFeed(new FacebookFeed()
            {
                caption = "Zen Training Score",
                description = "I've just scored " + Mathf.FloorToInt(Game.Score).ToString() + " point playing Zen Training!",
                link = "http://www.publisher.example/zen-training/",
                name = "Zen Training",
                picture = "http://www.studio.example/wp-content/uploads/2012/12/ZT_Featured.png"
            });
        }
        if (tree.PageButton("TW"))
        {
            TwitterComponent.TwitterWantToPostFeed(new TwitterFeed()
            {
                link = "http://www.publisher.example/zen-training/",
                text = "I've just scored " + Mathf.FloorToInt(Game.Score).ToString() + " point playing Zen Training! #zentraining",
                picture = string.Empty
            });
        }
        if (tree.PageButton("LB"))
        {
            tree.ShowLeaderboard();
        }
        if (tree.PageButton("Achi"))
        {
            tree.ShowAchievements();
        }
    }
    /// <summary>
    /// Posts a fixed feed on entering this state; the machine leaves only through the FBClose
    /// message.
    /// </summary>
    void Facebook_StateEnter()
    {
        FacebookComponent.FacebookWantToPostFeed(new FacebookFeed()
        {
            caption = "caption",
            description = "description",
            link = "http://www.studio.example",
            name = "Name",
            picture = "http://www.studio.example/wp-content/uploads/2012/07/Monkey.jpg"
        });
    }

    void FacebookClose()
    {
        Change_State((byte)STATES.DEATH);
    }

    #region Bonus
    #region BonusLevels
    /// <summary>
    /// Chooses the bonus for the level just finished. Levels 0 to 9 read the type from the Levels
    /// table. From level 10 on, level 12 is always the slot machine, every third level counted from
    /// 9 (15, 18, 21...) is a random bonus, and the rest are Normal. For example, level 10 gives
    /// (10 - 9) % 3 = 1 and is Normal, level 15 gives 6 % 3 = 0 and is random. Each bonus type
    /// moves to its state after a 2 s timer.
    /// </summary>
    void BONUSLevel_StateEnter(){
        byte bonusState = 0;

        tree.SetGraphics();
        DrakkarTime.SetPause(false);

        tree.localLod = (int)Game.Stats.Lod;
        D_DrakkarGUI.MainGUI.Focus = true;

        tree.BonusLife = 0.0f;
        tree.BonusFX = Piece.BonusType.NONE;
        tree.BonusTime = false;

        // The Game.State check lets NewBonusLevel run once per bonus, even if this state is
        // entered again while already in Bonus.
        if (Game.State != Game.GAMESTATES.Bonus)
        {
            tree.NewBonusLevel();
            Game.State = Game.GAMESTATES.Bonus;
        }

        tree.UpdateScore();

        // Both bonus counters start at zero so the bonus states score only what is earned inside
        // them.
        tree.currentBonusCounter = 0;
        tree.lastBonusCounter = 0;

        Game.LEVELTYPE type;

        if (Game.CurrentLevel <= 9)
        {
            type = tree.Levels[Game.CurrentLevel].EndOfLevel;
        }
        else
        {
            if (Game.CurrentLevel == 12)
                type = Game.LEVELTYPE.Slot_Machine;
            else if ((Game.CurrentLevel - 9) % 3 == 0)
                type = Game.LEVELTYPE.Random;
            else
                type = Game.LEVELTYPE.Normal;
        }
        
        // A Normal type, or any type without a case here, schedules no transition from this state.
        switch (type)
        {
            case Game.LEVELTYPE.Turn_The_Tree:
                Set_Timer_ChangeState(2, (byte)STATES.BONUSLEVEL_ROTATION);
                break;

            case Game.LEVELTYPE.Single_Color:
                Set_Timer_ChangeState(2, (byte)STATES.BONUSLEVEL_1COLOR);
                break;

            case Game.LEVELTYPE.Tap_To_Heal:
                Set_Timer_ChangeState(2, (byte)STATES.BONUSLEVEL_TAPHEAL);
                break;

            case Game.LEVELTYPE.Tap_To_Change:
                Set_Timer_ChangeState(2, (byte)STATES.BONUSLEVEL_TAPCHANGE);
                break;

            case Game.LEVELTYPE.Slot_Machine:
                Set_Timer_ChangeState(2, (byte)STATES.BONUSLEVEL_LUCKY_1);
                break;
            // The seed is 12345 times the whole seconds since startup, so two draws in the same
            // second give the same result. Range(7, 12) excludes 12 and gives 7 to 11, which cast
            // to the five bonus states from BONUSLEVEL_ROTATION to BONUSLEVEL_LUCKY_1.
            case Game.LEVELTYPE.Random:
                UnityEngine.Random.seed = 12345 * Mathf.FloorToInt(Time.realtimeSinceStartup);
                bonusState = (byte)UnityEngine.Random.Range(7, 12);
                Set_Timer_ChangeState(2, bonusState);
                break;
        }
    }

    /// <summary>
    /// Shared end of every bonus. It moves to the next level, applies that level's settings, clears
    /// both combo counters and returns to PLAY.
    /// </summary>
    void BackToPlay(float t)
    {
        Game.CurrentLevel++;
        tree.ApplyLevelDetails();

        Game.ComboCorrect = Game.lastComboCorrect = 0;

        Change_State((byte)STATES.PLAY);

    }
    /// <summary>
    /// The Game.Type guard separates the first entry from a return through pause: setup (10 s
    /// timer, starting yaw, revolution count, counters, tutorial page) runs only on the first
    /// entry, while HUD, balance and the tick sound are restored on every entry.
    /// </summary>
    void BONUS_Rotation_StateEnter()
    {
        tree.SetGraphics();
        DrakkarTime.SetPause(false);

        tree.localLod = (int)Game.Stats.Lod;
        D_DrakkarGUI.MainGUI.Focus = true;
        if (Game.Type != Game.LEVELTYPE.Turn_The_Tree)
        {
            Game.Type = Game.LEVELTYPE.Turn_The_Tree;
            tree.NewBonusLevel("<turn_the_tree>");

            tree.TimeCounter = 10.0f;
            tree.s_Combo.SetText("X 0");
            // The starting yaw and a zero revolution count give Handle_Turn_The_Tree its reference
            // for measuring turns.
            tree.lastTreeRotation = tree._transform.rotation.eulerAngles.y;
            tree.TreeRevolutions = 0f;

            tree.currentBonusCounter = tree.lastBonusCounter = 0;

            if (Game.Stats.Tutorials)
            {
                Scroll_SC.Show(D_DrakkarGUI.Table["TurnTheTree"]);
                D_DrakkarGUI.currentGUI = D_DrakkarGUI.Table["TurnTheTree"];
            }
        }

        tree.UpdateScore();

        tree.s_Combo.SetEnable(true);
        tree.s_Combo.SetAlpha(1);
        tree.s_Time.SetEnable(true);

        // Balance is reset to the midpoint for the bonus, and ExternalUpdate's visuals follow.
        Game.Balance = 0.5f;

        // With tutorials on the tick waits until the tutorial page's Resume button; without them
        // it starts at once.
        if (!Game.Stats.Tutorials)
            tree.Audio.PlaySound(tree.Sounds.TimeTic, 2);
    }

    /// <summary>
    /// While the tutorial page is open, Resume closes it and starts the HUD and tick sound.
    /// Gameplay runs only while unpaused. When the timer reaches zero, play stops and the payout is
    /// scheduled 2 s later. The timer is then pinned at zero so this branch fires only once, since
    /// Gameplay is also cleared.
    /// </summary>
    void BONUS_Rotation_StateUpdate()
    {
        if (Scroll_SC.Open)
        {
            if (tree.PageButton("Resume"))
            {
                Scroll_SC.Close();
                tree.s_Combo.SetText("X 0");
                tree.s_Combo.SetEnable(true);
                tree.s_Combo.SetAlpha(1);
                tree.FadeMultiplier();
                tree.Audio.PlaySound(tree.Sounds.TimeTic, 2);
            }
        }

        if (DrakkarTime.Pause)
            return;

        if (Game.Gameplay)
        {
            tree.Handle_Turn_The_Tree();
            if (tree.TimeCounter <= 0.0f)
            {
                tree.Audio.PlaySound(tree.Sounds.TimeOver, 2);
                tree.RotationGizmo.active = false;
                Game.Gameplay = false;
                tree.FadeMultiplier();
                Tweener.DelayCall(tree, ShowTurnTreeBonus, 2.0f);

                tree.TimeCounter = 0f;
                tree.s_Time.SetEnable(false);
            }
            else if (DrakkarInput.IsInside(D_DrakkarGUI.MainGUI.SpriteTable["Pause"], 1, 0) || DrakkarInput.GetBack())
            {
                Change_State((byte)STATES.MENU_PAUSE);
            }
        }
    }
    
    /// <summary>
    /// Scores Turn the Tree. Each unit of currentBonusCounter pays TURN_THE_TREE_BONUS_POINTS plus
    /// 5 for every earlier Turn the Tree bonus, so the fourth such bonus (TurnTheTree = 3) with a
    /// count of 2 pays 2 × (base + 15). The same product is shown as +N, BackToPlay follows 2 s
    /// later, and TurnTheTree goes up only after the payout.
    /// </summary>
    void ShowTurnTreeBonus(float t)
    {
        tree.s_Time.SetEnable(false);

        Game.Score += (Tree_SC.TURN_THE_TREE_BONUS_POINTS + 5 * tree.TurnTheTree) * tree.currentBonusCounter;
        Game.lastLevelScore = Mathf.FloorToInt(Game.Score);
        tree.UpdateScore();
        tree.s_Combo.SetText("+" + (tree.currentBonusCounter * (Tree_SC.TURN_THE_TREE_BONUS_POINTS + 5 * tree.TurnTheTree)).ToString());
        tree.FadeMultiplier();

        Tweener.DelayCall(tree, BackToPlay, 2.0f);

        tree.Audio.AddSound(tree.Sounds.BonusScore, 2);
        tree.TurnTheTree++;
    }

    /// <summary>
    /// First-entry setup picks one of five colours (Range(0, 5) gives 0 to 4), removes fuzzy
    /// pieces, divides SpawnFrequency by 1.4 and multiplies GameSpeed by 1.2. These changes
    /// compound if the setup runs again before the level settings are reapplied; the Game.Type
    /// guard limits it to once per bonus.
    /// </summary>
    void BONUS_1Color_StateEnter()
    {
        tree.SetGraphics();
        DrakkarTime.SetPause(false);

        tree.localLod = (int)Game.Stats.Lod;
        D_DrakkarGUI.MainGUI.Focus = true;
        if (Game.Type != Game.LEVELTYPE.Single_Color)
        {
            Game.Type = Game.LEVELTYPE.Single_Color;
            tree.NewBonusLevel("<color_collector>");

            tree.TimeCounter = 20.0f;

            Game.Balance = 0.5f;
            tree.FuzzyCount = 0;
            tree.FuzzyChance = 0.0f;

            tree.SpawnFrequency /= 1.4f;
            Game.GameSpeed *= 1.2f;

            tree.UpdateScore();

            tree.Single_Color = UnityEngine.Random.Range(0, 5);

            tree.s_Combo.SetText("X 0");

            if (Game.Stats.Tutorials)
            {
                Scroll_SC.Show(D_DrakkarGUI.Table["1Color"]);
                D_DrakkarGUI.currentGUI = D_DrakkarGUI.Table["1Color"];
            }
        }

        tree.s_Combo.SetEnable(true);
        tree.s_Combo.SetAlpha(1);
        tree.s_Time.SetEnable(true);

        if (!Game.Stats.Tutorials)
            tree.Audio.PlaySound(tree.Sounds.TimeTic, 2);
    }
    /// <summary>
    /// Same control flow as the rotation bonus. The difference is that pieces left on screen are
    /// destroyed when the timer runs out.
    /// </summary>
    void BONUS_1Color_StateUpdate()
    {
        if (Scroll_SC.Open)
        {
            if (tree.PageButton("Resume"))
            {
                Scroll_SC.Close();
                tree.s_Combo.SetText("X 0");
                tree.s_Combo.SetEnable(true);
                tree.s_Combo.SetAlpha(1);
                tree.FadeMultiplier();
                tree.Audio.PlaySound(tree.Sounds.TimeTic, 2);
            }
        }

        if (DrakkarTime.Pause)
            return;


        if (Game.Gameplay)
        {
            tree.Handle_1Color();
            if (tree.TimeCounter <= 0.0f)
            {
                tree.Audio.PlaySound(tree.Sounds.TimeOver, 2);
                tree.PieceBroadCastDestroy();
                Game.Gameplay = false;
                tree.FadeMultiplier();
                Tweener.DelayCall(tree, Show1ColorBonus, 2.0f);

                tree.TimeCounter = 0f;
                tree.s_Time.SetEnable(false);
            }
            else if (DrakkarInput.IsInside(D_DrakkarGUI.MainGUI.SpriteTable["Pause"], 1, 0) || DrakkarInput.GetBack())
            {
                Change_State((byte)STATES.MENU_PAUSE);
            }
        }
    }

    /// <summary>
    /// Pays (ONE_COLOR_BONUS_POINTS + 5 × OneColor) per collected unit, shows the amount, returns
    /// to play after 2 s and then raises OneColor for the next time.
    /// </summary>
    void Show1ColorBonus(float t)
    {
        tree.s_Time.SetEnable(false);

        Game.Score += (Tree_SC.ONE_COLOR_BONUS_POINTS + 5 * tree.OneColor) * tree.currentBonusCounter;
        Game.lastLevelScore = Mathf.FloorToInt(Game.Score);
        tree.UpdateScore();
        tree.s_Combo.SetText("+" + (tree.currentBonusCounter * (Tree_SC.ONE_COLOR_BONUS_POINTS + 5 * tree.OneColor)).ToString());
        tree.FadeMultiplier();

        Tweener.DelayCall(tree, BackToPlay, 2.0f);

        tree.Audio.AddSound(tree.Sounds.BonusScore, 2);
        tree.OneColor++;
    }
    /// <summary>
    /// First-entry setup picks a front stone from 0 to 4, gives 20 s, allows one fuzzy piece at an
    /// 80% chance and divides SpawnFrequency by 1.2. Multiplying GameSpeed by 1 leaves it
    /// unchanged.
    /// </summary>
    void BONUS_TapHeal_StateEnter()
    {
        tree.SetGraphics();
        DrakkarTime.SetPause(false);

        tree.localLod = (int)Game.Stats.Lod;
        D_DrakkarGUI.MainGUI.Focus = true;
        if (Game.Type != Game.LEVELTYPE.Tap_To_Heal)
        {
            Game.Type = Game.LEVELTYPE.Tap_To_Heal;
            tree.NewBonusLevel("<stone_healer>");

            tree.frontStone = UnityEngine.Random.Range(0, 5);
            tree.TimeCounter = 20.0f;

            tree.FuzzyCount = 1;
            tree.FuzzyChance = 0.80f;

            tree.SpawnFrequency /= 1.2f;
            Game.GameSpeed *= 1f;

            tree.UpdateScore();

            if (Game.Stats.Tutorials)
            {
                Scroll_SC.Show(D_DrakkarGUI.Table["StoneHealer"]);
                D_DrakkarGUI.currentGUI = D_DrakkarGUI.Table["StoneHealer"];
            }
        }

        tree.s_Combo.SetEnable(true);
        tree.s_Combo.SetAlpha(1);
        tree.s_Combo.SetText("X 0");
        tree.s_Time.SetEnable(true);
        Game.Balance = 0.5f;

        if (!Game.Stats.Tutorials)
            tree.Audio.PlaySound(tree.Sounds.TimeTic, 2);
    }

    /// <summary>
    /// Same control flow as the other timed bonuses, with Handle_StoneHealer as the per-frame rule.
    /// </summary>
    void BONUS_TapHeal_StateUpdate()
    {
        if (Scroll_SC.Open)
        {
            if (tree.PageButton("Resume"))
            {
                Scroll_SC.Close();
                tree.s_Combo.SetText("X 0");
                tree.s_Combo.SetEnable(true);
                tree.s_Combo.SetAlpha(1);
                tree.FadeMultiplier();
                tree.Audio.PlaySound(tree.Sounds.TimeTic, 2);
            }
        }

        if (DrakkarTime.Pause)
            return;

        if (Game.Gameplay)
        {
            tree.Handle_StoneHealer();
            if (tree.TimeCounter <= 0.0f)
            {
                tree.Audio.PlaySound(tree.Sounds.TimeOver, 2);
                tree.PieceBroadCastDestroy();
                Game.Gameplay = false;
                tree.FadeMultiplier();
                Tweener.DelayCall(tree, ShowStoneHealerBonus, 2.0f);

                tree.TimeCounter = 0f;
                tree.s_Time.SetEnable(false);
            }
            else if (DrakkarInput.IsInside(D_DrakkarGUI.MainGUI.SpriteTable["Pause"], 1, 0) || DrakkarInput.GetBack())
            {
                Change_State((byte)STATES.MENU_PAUSE);
            }
        }
    }
    /// <summary>
    /// Same timing rule as GetCorrect: the first report after a reset counts, and later reports
    /// count only when they arrive within 0.05 s of the previous one.
    /// </summary>
    void GetCorrectHeal()
    {
        if (tree.lastCorrectTime != -1f)
        {
            if (Time.realtimeSinceStartup - tree.lastCorrectTime < 0.05f)
                tree.sim_Corrects++;
        }
        else
            tree.sim_Corrects++;

        tree.lastCorrectTime = Time.realtimeSinceStartup;
    }
    /// <summary>
    /// Pays (HEALER_BONUS_POINTS + 5 × StoneHealer) per counted unit and then raises StoneHealer.
    /// </summary>
    void ShowStoneHealerBonus(float t)
    {
        tree.s_Time.SetEnable(false);

        Game.Score += (Tree_SC.HEALER_BONUS_POINTS + 5 * tree.StoneHealer) * tree.currentBonusCounter;
        Game.lastLevelScore = Mathf.FloorToInt(Game.Score);
        tree.UpdateScore();
        tree.s_Combo.SetText("+" + (tree.currentBonusCounter * (Tree_SC.HEALER_BONUS_POINTS + 5 * tree.StoneHealer)).ToString());
        tree.FadeMultiplier();

        Tweener.DelayCall(tree, BackToPlay, 2.0f);

        tree.Audio.AddSound(tree.Sounds.BonusScore, 2);
        tree.StoneHealer++;
    }
    /// <summary>
    /// First-entry setup picks a front stone from 0 to 4, gives the longest timer of the bonuses at
    /// 40 s, removes fuzzy pieces and slows GameSpeed to 60%.
    /// </summary>
    void BONUS_TapChange_StateEnter()
    {
        tree.SetGraphics();
        DrakkarTime.SetPause(false);

        tree.localLod = (int)Game.Stats.Lod;
        D_DrakkarGUI.MainGUI.Focus = true;

        if (Game.Type != Game.LEVELTYPE.Tap_To_Change)
        {
            Game.Type = Game.LEVELTYPE.Tap_To_Change;
            tree.NewBonusLevel("<color_switch>");

            tree.frontStone = UnityEngine.Random.Range(0, 5);
            tree.TimeCounter = 40.0f;
            tree.FuzzyCount = 0;
            tree.FuzzyChance = 0.00f;

            Game.GameSpeed *= 0.6f;

            tree.UpdateScore();

            if (Game.Stats.Tutorials)
            {
                Scroll_SC.Show(D_DrakkarGUI.Table["ColorSwitch"]);
                D_DrakkarGUI.currentGUI = D_DrakkarGUI.Table["ColorSwitch"];
            }
        }

        tree.s_Combo.SetEnable(true);
        tree.s_Combo.SetAlpha(1);
        tree.s_Combo.SetText("X 0");
        tree.s_Time.SetEnable(true);
        Game.Balance = 0.5f;

        if (!Game.Stats.Tutorials)
            tree.Audio.PlaySound(tree.Sounds.TimeTic, 2);
    }
    /// <summary>
    /// Same control flow as the other timed bonuses, with Handle_ColorSwitch as the per-frame rule.
    /// </summary>
    void BONUS_TapChange_StateUpdate()
    {
        if (Scroll_SC.Open)
        {
            if (tree.PageButton("Resume"))
            {
                Scroll_SC.Close();
                tree.s_Combo.SetText("X 0");
                tree.s_Combo.SetEnable(true);
                tree.s_Combo.SetAlpha(1);
                tree.FadeMultiplier();
                tree.Audio.PlaySound(tree.Sounds.TimeTic, 2);
            }
        }

        if (DrakkarTime.Pause)
            return;

        if (Game.Gameplay)
        {
            tree.Handle_ColorSwitch();
            if (tree.TimeCounter <= 0.0f)
            {
                tree.Audio.PlaySound(tree.Sounds.TimeOver, 2);
                tree.PieceBroadCastDestroy();
                Game.Gameplay = false;
                tree.FadeMultiplier();
                Tweener.DelayCall(tree, ShowChangerBonus, 2.0f);

                tree.TimeCounter = 0f;
                tree.s_Time.SetEnable(false);
            }
            else if (DrakkarInput.IsInside(D_DrakkarGUI.MainGUI.SpriteTable["Pause"], 1, 0) || DrakkarInput.GetBack())
            {
                Change_State((byte)STATES.MENU_PAUSE);
            }
        }

    }
    /// <summary>
    /// Same timing rule as GetCorrect, bound to the colour-switch state's message table.
    /// </summary>
    void GetCorrectChange()
    {
        if (tree.lastCorrectTime != -1f)
        {
            if (Time.realtimeSinceStartup - tree.lastCorrectTime < 0.05f)
                tree.sim_Corrects++;
        }
        else
            tree.sim_Corrects++;

        tree.lastCorrectTime = Time.realtimeSinceStartup;
    }
    /// <summary>
    /// The per-repeat step here is 10 points instead of the 5 the other timed bonuses use: the
    /// second colour switch (ColorSwitch = 1) with a count of 3 pays 3 × (base + 10).
    /// </summary>
    void ShowChangerBonus(float t)
    {
        tree.s_Time.SetEnable(false);

        Game.Score += (Tree_SC.COLOR_SWITCH_BONUS_POINTS + 10 * tree.ColorSwitch) * tree.currentBonusCounter;
        Game.lastLevelScore = Mathf.FloorToInt(Game.Score);
        tree.UpdateScore();
        tree.s_Combo.SetText("+" + (tree.currentBonusCounter * (Tree_SC.COLOR_SWITCH_BONUS_POINTS + 10 * tree.ColorSwitch)).ToString());
        tree.FadeMultiplier();

        Tweener.DelayCall(tree, BackToPlay, 2.0f);

        tree.Audio.AddSound(tree.Sounds.BonusScore, 2);
        tree.ColorSwitch++;
    }
    /// <summary>
    /// Opens the slot machine. The in-game GUI is hidden, channel 4 stops, and on first entry the
    /// speed is set to a fixed 0.8 (not scaled) and pieces are allowed to move. Handle_Lucky1 runs
    /// once, and a 2 s timer then enables spinning; LuckyCanSpin stays false until that timer
    /// fires.
    /// </summary>
    void BONUS_Lucky1_StateEnter()
    {
        tree.SetGraphics();
        DrakkarTime.SetPause(false);

        tree.localLod = (int)Game.Stats.Lod;
        D_DrakkarGUI.MainGUI.Focus = false;
        D_DrakkarGUI.MainGUI.SetRender(false);

        tree.Audio.StopSound(4);

        if (Game.Type != Game.LEVELTYPE.Slot_Machine)
        {
            Game.Type = Game.LEVELTYPE.Slot_Machine;
            tree.NewBonusLevel("<slot_machine>");

            tree.FuzzyCount = 0;
            tree.FuzzyChance = 0.00f;

            Game.GameSpeed = 0.8f;
            
            tree.UpdateScore();
            
            if (Game.Stats.Tutorials)
            {
                Scroll_SC.Show(D_DrakkarGUI.Table["SlotMachine"]);
                D_DrakkarGUI.currentGUI = D_DrakkarGUI.Table["SlotMachine"];
            }

            Piece.Move = true;
        }

        tree.UpdateScore();

        tree.s_Combo.SetEnable(false);
        tree.s_Time.SetEnable(false);

        Game.Balance = 0.5f;

        tree.Handle_Lucky1();

        Set_Timer(2.0f);

        tree.LuckyCanSpin = false;
    }

    /// <summary>
    /// After 2 s pieces are frozen, spinning is allowed and the GUI and Tap to spin text are shown
    /// again.
    /// </summary>
    void BONUS_Lucky1_StateTimer()
    {
        Piece.Move = false;
        tree.LuckyCanSpin = true;
        D_DrakkarGUI.MainGUI.SetRender(true);
        D_DrakkarGUI.MainGUI.SpriteTable["TapToSpinText"].SetEnable(true);
    }
    /// <summary>
    /// No bonus HUD is restored on Resume here. A touch while spinning is allowed uses the
    /// permission once, hides the prompt, plays the heal sound on channel 1 and starts the spin in
    /// LUCKY_2.
    /// </summary>
    void BONUS_Lucky1_StateUpdate()
    {
        if (Scroll_SC.Open)
        {
            if (tree.PageButton("Resume"))
            {
                Scroll_SC.Close();
            }
        }

        if (DrakkarTime.Pause)
            return;


        if (Game.Gameplay)
        {
            if (tree.LuckyCanSpin)
            {
                if (DrakkarInput.GetTouchDown())
                {
                    tree.LuckyCanSpin = false;
                    D_DrakkarGUI.MainGUI.SpriteTable["TapToSpinText"].SetEnable(false);
                    tree.Audio.AddSound(tree.Sounds.Heal, 1);
                    Change_State((byte)STATES.BONUSLEVEL_LUCKY_2);
                }
            }
        }
    }
    /// <summary>
    /// The spin starts with a random lastrot between 0.1 and 0.3 and turns tree rotation on.
    /// </summary>
    void BONUS_Lucky2_StateEnter()
    {
        tree.lastrot = Random.Range(0.1f, 0.3f);
        tree.TreeRotation = true;

    }
    /// <summary>
    /// Handle_Lucky3 runs every unpaused frame while lastrot is above 0.002; once lastrot is at or
    /// below that value the machine moves to LUCKY_3.
    /// </summary>
    void BONUS_Lucky2_StateUpdate()
    {
        if (DrakkarTime.Pause)
            return;


        if (Game.Gameplay)
        {
            if (tree.lastrot > 0.002)
            {
                tree.Handle_Lucky3();
            }
            else
            {
                Change_State((byte)STATES.BONUSLEVEL_LUCKY_3);
            }
        }
    }
    /// <summary>
    /// The stone facing the front when the spin stops becomes the target, and pieces move again so
    /// a result can be reported.
    /// </summary>
    void BONUS_Lucky3_StateEnter()
    {
        tree.frontStone = tree.GetFrontStone();
        Piece.Move = true;
    }
    void BONUS_Lucky3_StateUpdate()
    {
        if (Game.Gameplay)
        {
            tree.RotateToStone();
        }
    }

    /// <summary>
    /// A win needs two correct reports less than 0.05 s apart; the payout then follows after 0.5 s.
    /// The timestamp is then set to 0 rather than -1, so the next report is measured against
    /// startup time and only restarts the window. A single report just records its time.
    /// </summary>
    void GetCorrectLucky()
    {
        if (tree.lastCorrectTime != -1f)
            if (Time.realtimeSinceStartup - tree.lastCorrectTime < 0.05f)
            {
                tree.lastCorrectTime = 0f;
                Tweener.DelayCall(tree, ShowLuckyBonus, 0.5f);
            }
            else
                tree.lastCorrectTime = Time.realtimeSinceStartup;
        else
            tree.lastCorrectTime = Time.realtimeSinceStartup;
    }
    /// <summary>
    /// Two error reports less than 0.05 s apart end the slot machine with no payout. The score
    /// baseline is kept, the GUI comes back, balance returns to the midpoint and BackToPlay runs
    /// after 2 s. The timestamp becomes 0 the same way as in GetCorrectLucky.
    /// </summary>
    void GetErrorLucky()
    {
        if (tree.lastErrorTime != -1f)
            if (Time.realtimeSinceStartup - tree.lastErrorTime < 0.05f)
            {
                tree.lastErrorTime = 0f;
                Game.lastLevelScore = Mathf.FloorToInt(Game.Score);
                tree.UpdateScore();
                D_DrakkarGUI.MainGUI.Focus = true;
                D_DrakkarGUI.MainGUI.SetRender(true);
                Game.Balance = 0.5f;
                Tweener.DelayCall(tree, BackToPlay, 2.0f);
            }
            else
                tree.lastErrorTime = Time.realtimeSinceStartup;
        else
            tree.lastErrorTime = Time.realtimeSinceStartup;
    }
    /// <summary>
    /// The win is 1000 plus 500 per earlier slot-machine win in this game: 1000 the first time and
    /// 1500 the second. LuckTest and the lifetime LuckyTests stat both rise after the payout, and
    /// the lucky achievements are checked with the new count.
    /// </summary>
    void ShowLuckyBonus(float t)
    {
        Game.Score += 1000 + 500 * tree.LuckTest;
        Game.lastLevelScore = Mathf.FloorToInt(Game.Score);
        tree.UpdateScore();
        tree.s_Combo.SetText("+" + (1000 + 500 * tree.LuckTest).ToString());
        tree.FadeMultiplier();

        Tweener.DelayCall(tree, BackToPlay, 2.0f);

        tree.Audio.AddSound(tree.Sounds.BonusScore, 2);
        tree.LuckTest++;
        Game.Stats.LuckyTests++;
        D_DrakkarGUI.MainGUI.Focus = true;
        D_DrakkarGUI.MainGUI.SetRender(true);
        Game.Balance = 0.5f;
        Achievements.CheckLucky();
    }

    #endregion

    #endregion

    #region Menus
    /// <summary>
    /// The Game.State check separates arriving from play or the game-over page from re-entering
    /// from another menu page. Only the first case runs the logo and menu fade-in, hides the
    /// in-game HUD and destroys pieces. The bonus is cleared, channels 4 and 2 are stopped and the
    /// game camera is turned off on every entry.
    /// </summary>
    void MainMenu_StateEnter()
    {
        tree.BonusTime = false;
        tree.BonusLife = 0.0f;
        tree.Audio.StopSound(4);

        if (Game.State != Game.GAMESTATES.Main_Menu)
        {
            // After 2 s FadeLogo fades the menu in and then, 1 s later, gives it focus; until then
            // the menu stays unfocused.
            Tweener.LerpCall(tree, null, FadeLogo, 2.0f);

            D_DrakkarGUI.FadeOut("GUI_White", 1.5f, true);
            D_DrakkarGUI.Show("GUI_Menu_back");
            D_DrakkarGUI.FadeOut("GUI_Menu", 0.001f, true);
            D_DrakkarGUI.MainGUI.FadeOut(0.01f, false);
            D_DrakkarGUI.MainGUI.SpriteTable["RotateText"].SetEnable(false);
            D_DrakkarGUI.MainGUI.SpriteTable["FuzzyText"].SetEnable(false);
            tree.PieceBroadCastDestroy();

            tree.s_Time.SetEnable(false);
            tree.s_BonusText.SetEnable(false);
        }

        Game.State = Game.GAMESTATES.Main_Menu;

        tree.MainCamera.enabled = false;
        tree.Audio.StopSound(2);
        D_DrakkarGUI.MainGUI.Focus = false;
        D_DrakkarGUI.Table["GUI_Menu"].Focus = false;
        D_DrakkarGUI.SetGUI("GUI_Menu");

        // The warning page is shown on every menu entry until the player dismisses it once and
        // FirstWarn is saved.
        if (!Game.Stats.FirstWarn)
        {
            Change_State((byte)STATES.WARNING);
        }
    }

    /// <summary>
    /// oldGui is cleared each frame so closing a menu page does not return to a page that was open
    /// earlier. Each button moves to its page state, and the back button asks before quitting. A
    /// key press on A shows the combo1 achievement popup.
    /// </summary>
    void MainMenu_StateUpdate()
    {
        if (Scroll_SC.instance)
        {
            Scroll_SC.instance.oldGui = null;
        }

        if (DrakkarInput.IsInside(D_DrakkarGUI.SPRITE("Play")))
        {
            Change_State((byte)STATES.PLAY_MODE);
        }

        if (DrakkarInput.IsInside(D_DrakkarGUI.SPRITE("Options")))
        {
            tree.Audio.AddSound(tree.Sounds.Button, 0);
            Change_State((byte)STATES.MENU_OPTIONS);
        }

        if (DrakkarInput.IsInside(D_DrakkarGUI.SPRITE("Credits")))
        {
            tree.Audio.AddSound(tree.Sounds.Button, 0);
            Change_State((byte)STATES.MENU_CREDITS);
        }
        if (DrakkarInput.IsInside(D_DrakkarGUI.SPRITE("Stats")))
        {
            tree.Audio.AddSound(tree.Sounds.Button, 0);
            Change_State((byte)STATES.MENU_STATS);
        }

        if (DrakkarInput.GetBack())
        {
            tree.Audio.AddSound(tree.Sounds.Button, 0);
            Change_State((byte)STATES.CONFIRM_QUIT);
        }

        if (Input.GetKeyDown(KeyCode.A))
            Achi_Show.Set(ACHIEVEMENTS.combo1);
    }

    /// <summary>
    /// Fades both channel 3 (music) and channel 2 (mood loop or timer tick) from the saved music
    /// volume to silence as t goes 0 to 1.
    /// </summary>
    void FadeOutMusic(float t)
    {
        tree.Audio.SetVolume(3, Game.Stats.MusicVolume * (1f - t));
        tree.Audio.SetVolume(2, Game.Stats.MusicVolume * (1f - t));
    }
    /// <summary>
    /// Not bound as a state event; the start buttons pass it as the callback of a 0.5 s timer. It
    /// hides both menu layers and starts the run through INITIAL_FADE once the white overlay is
    /// opaque.
    /// </summary>
    void MainMenu_StateTimer()
    {
        D_DrakkarGUI.Hide("GUI_Menu");
        D_DrakkarGUI.Hide("GUI_Menu_back");

        Change_State((byte)STATES.INITIAL_FADE);
    }
    /// <summary>
    /// Runs once as the completion callback of the 2 s delay started in MainMenu_StateEnter.
    /// </summary>
    void FadeLogo(float t)
    {
        D_DrakkarGUI.FadeIn("GUI_Menu", 1.0f);
        Tweener.LerpCall(tree, null, ActivateMainMenu, 1.0f,null,TimeSlices.curveTime);
    }

    /// <summary>
    /// Focus is given only after the 1 s menu fade so taps during the fade reach no button.
    /// </summary>
    void ActivateMainMenu(float t)
    {

        D_DrakkarGUI.Table["GUI_Menu"].Focus = true;
    }
    void Warning_StateEnter()
    {
        Scroll_SC.Show(D_DrakkarGUI.Table["Warning"]);
        D_DrakkarGUI.currentGUI = D_DrakkarGUI.Table["Warning"];
    }
    /// <summary>
    /// Dismissing the warning marks it as seen and saves that at once, so it does not show again
    /// after a restart. Close_Menu is then handled by the close handler registered for this state,
    /// which returns to MAIN_MENU.
    /// </summary>
    void Warning_StateUpdate()
    {
        if (!Scroll_SC.Open)
            return;

        if (tree.PageButton("Resume") || DrakkarInput.GetBack())
        {
            Game.Stats.FirstWarn = true;
            tree.Get_Msg("Close_Menu", tree);
            Game.Save();
        }
    }
    /// <summary>
    /// Each menu page opens the same scroll: Show when it is closed, Swap to replace the current
    /// page when it is already open.
    /// </summary>
    void PlayMode_StateEnter()
    {
        Scroll_SC.instance.oldGui = null;

        if (!Scroll_SC.Open)
        {
            Scroll_SC.Show(D_DrakkarGUI.Table["PlayMode"]);
        }
        else
        {
            Scroll_SC.Swap(D_DrakkarGUI.Table["PlayMode"]);
        }
        D_DrakkarGUI.Table["GUI_Menu"].Focus = false;

        D_DrakkarGUI.currentGUI = D_DrakkarGUI.Table["PlayMode"];
    }

    /// <summary>
    /// Zen and Challenge share a start sequence: the white overlay fades in for 0.5 s, the game and
    /// spawner are reset, Game.State becomes Play and music fades out, and the timer then starts
    /// the run through MainMenu_StateTimer. ExternalUpdate is called once at once so the visuals
    /// match the reset balance before the next frame.
    /// </summary>
    void PlayMode_StateUpdate()
    {
        if (!Scroll_SC.Open)
            return;

        if (tree.PageButton("Zen"))
        {
            Scroll_SC.Close();
            tree.GameMode = GAMEMODE.ZEN;

            tree.Audio.AddSound(tree.Sounds.Button, 0);
            D_DrakkarGUI.currentGUI.Focus = false;
            D_DrakkarGUI.FadeIn("GUI_White", 0.5f);
            Set_Timer(0.5f, MainMenu_StateTimer);

            Game.Reset();
            D_MainSpawner.reset();

            Game.State = Game.GAMESTATES.Play;
            DrakkarTime.SetPause(false);
            ExternalUpdate();
            Tweener.LerpCall(tree, FadeOutMusic, null, 0.5f);
            tree.BonusActive = false;
            tree.BonusFX = Piece.BonusType.NONE;
            tree.BonusTime = false;
            tree.lastUnforseenTime = 0f;
            tree.nextUnforseenTime = 0f;
        }

        if (tree.PageButton("Challenge"))
        {
            tree.GameMode = GAMEMODE.CHALLENGE;

            tree.Audio.AddSound(tree.Sounds.Button, 0);
            tree.lastUnforseenTime = 0f;
            tree.nextUnforseenTime = 0f;

            // With a saved replay level, Challenge goes to the replay page instead of starting.
            // Open is forced true so ContinuePlay_StateEnter swaps the page rather than opening a
            // new scroll.
            if (Game.Stats.ReplayLevel == 0)
            {
                Scroll_SC.Close();
                D_DrakkarGUI.currentGUI.Focus = false;
                D_DrakkarGUI.FadeIn("GUI_White", 0.5f);
                Set_Timer(0.5f, MainMenu_StateTimer);

                Game.Reset();
                D_MainSpawner.reset();

                Game.State = Game.GAMESTATES.Play;
                DrakkarTime.SetPause(false);
                ExternalUpdate();
                Tweener.LerpCall(tree, FadeOutMusic, null, 0.5f);
            }
            else
            {
                Scroll_SC.Open = true;
                Change_State((byte)STATES.CONTINUE_PLAY);
            }
        }

        // Back goes to the main menu or the game-over page depending on where play mode was opened
        // from; other game states give no transition here.
        if (tree.PageButton("Resume") || DrakkarInput.GetBack())
        {
            Scroll_SC.instance.oldGui = null;
            tree.Get_Msg("Close_Menu", tree);
            switch (Game.State)
            {
                case Game.GAMESTATES.Main_Menu:
                    Change_State((byte)STATES.MAIN_MENU);
                    break;

                case Game.GAMESTATES.GameOver:
                    Change_State((byte)STATES.DEATH);
                    break;
            }
        }
    }
    /// <summary>
    /// Shows the replay page. The From label is the localized continue text followed by the saved
    /// replay level, trimmed.
    /// </summary>
    void ContinuePlay_StateEnter()
    {
        if (!Scroll_SC.Open)
        {
            Scroll_SC.Show(D_DrakkarGUI.Table["Replay"]);
            Drakkar.DDebug.Log("CERCA DI APRIRE");
        }

        else
        {
            Scroll_SC.Swap(D_DrakkarGUI.Table["Replay"]);
            Drakkar.DDebug.Log("CERCA DI SWAPPARE");
        }

        D_DrakkarGUI.currentGUI = D_DrakkarGUI.Table["Replay"];
        D_DrakkarGUI.SPRITE("From").SetText(DrakkarText.Tables["Menu"][0]["<continue>"] + Game.Stats.ReplayLevel.ToString().Trim());
    }

    /// <summary>
    /// Completion callback of the music fade started from the replay page. It hides every menu
    /// layer and the replay and play-mode pages. The switch only changes state when Game.State is
    /// still Main_Menu or GameOver; the buttons that schedule it set Game.State to Play first, so
    /// in that path the 0.5 s timer to MainMenu_StateTimer performs the transition.
    /// </summary>
    void playGame(float t)
    {
        D_DrakkarGUI.Table["GUI_Menu"].Hide();
        D_DrakkarGUI.Table["GUI_Menu_back"].Hide();
        D_DrakkarGUI.Table["Replay"].Hide();
        D_DrakkarGUI.Table["PlayMode"].Hide();
        Scroll_SC.instance.oldGui = null;
        switch (Game.State)
        {
            case Game.GAMESTATES.Main_Menu:
                Change_State((byte)STATES.INITIAL_FADE);
                break;

            case Game.GAMESTATES.GameOver:
                Change_State((byte)STATES.FADE_TO_RETRY);
                break;
         }
    }
    /// <summary>
    /// From resumes at the saved replay level: CurrentLevel is set one below it and the saved score
    /// is restored. The fuzzy and bonus tutorials are marked as done. New starts a fresh game. Both
    /// reset the game and the spawner, fade out music, and run the start timer.
    /// </summary>
    void ContinuePlay_StateUpdate()
    {
        if (!Scroll_SC.Open)
            return;

        if (tree.PageButton("From"))
        {
            Scroll_SC.Hide();

            tree.Audio.AddSound(tree.Sounds.Button, 0);
            D_DrakkarGUI.currentGUI.Focus = false;
            D_DrakkarGUI.FadeIn("GUI_White", 0.5f);
            Set_Timer(0.5f, MainMenu_StateTimer);

            Game.Reset();
            // One below the saved level; for example, ReplayLevel 5 sets CurrentLevel to 4.
            Game.CurrentLevel = Game.Stats.ReplayLevel - 1;
            Game.Score = Game.Stats.ReplayScore;
            Game.Stats.FuzzyTut = true;
            Game.Stats.BonusTut = true;
            D_MainSpawner.reset();

            Game.State = Game.GAMESTATES.Play;
            ExternalUpdate();
            DrakkarTime.SetPause(false);
            Tweener.LerpCall(tree, FadeOutMusic,playGame, 0.5f);
            Game.BonusActive = true;

            tree.BonusFX = Piece.BonusType.NONE;
            tree.BonusTime = false;
            tree.BonusLife = 0.0f;

            tree.lastUnforseenTime = 0f;
            tree.nextUnforseenTime = 0f;

        }
        if (tree.PageButton("New"))
        {
            Scroll_SC.Hide();

            tree.Audio.AddSound(tree.Sounds.Button, 0);
            D_DrakkarGUI.currentGUI.Focus = false;
            D_DrakkarGUI.FadeIn("GUI_White", 0.5f);
            Set_Timer(0.5f, MainMenu_StateTimer);

            Game.Reset();
            D_MainSpawner.reset();

            Game.State = Game.GAMESTATES.Play;
            ExternalUpdate();
            DrakkarTime.SetPause(false);
            Tweener.LerpCall(tree, FadeOutMusic,playGame, 0.5f);
            tree.lastUnforseenTime = 0f;
            tree.nextUnforseenTime = 0f;
        }

        // Back returns to the play-mode page from the menu, or to the game-over page after a lost
        // game.
        if (tree.PageButton("Resume") || DrakkarInput.GetBack())
        {
            tree.Get_Msg("Close_Menu", tree);
            switch (Game.State)
            {
                case Game.GAMESTATES.Main_Menu:
                    Change_State((byte)STATES.PLAY_MODE);
                    break;

                case Game.GAMESTATES.GameOver:
                    Change_State((byte)STATES.DEATH);
                    break;
            }
        }
    }
    /// <summary>
    /// Hides the rotation gizmos and in-game HUD, opens or swaps in the stats page, and fills the
    /// best score, best Zen score and best combo from the saved stats.
    /// </summary>
    void MenuStats_StateEnter()
    {
        tree.RotationGizmo.active=false;
	    tree.RotationGizmo2.active=false;
        tree.s_Combo.SetEnable(false);
        tree.s_Time.SetEnable(false);
        tree.s_NewLevel.SetEnable(false);
        
        if (!Scroll_SC.Open)
        {
            Scroll_SC.Show(D_DrakkarGUI.Table["Stats"]);
        }
        else
        {
            Scroll_SC.Swap(D_DrakkarGUI.Table["Stats"]);
        }
        D_DrakkarGUI.currentGUI = D_DrakkarGUI.Table["Stats"];
        D_DrakkarGUI.SPRITE("BestScore").SetText(Game.Stats.BestScore.ToString());
        D_DrakkarGUI.SPRITE("BestZen").SetText(Game.Stats.BestZenScore.ToString());
        D_DrakkarGUI.SPRITE("BestCombo").SetText(Game.Stats.MaxCorrect.ToString());

        D_DrakkarGUI.SPRITE("LB").SetEnableButton(false);

    }
    /// <summary>
    /// The stats page has no open check; Resume sends Close_Menu, which MSG_CloseOptions handles
    /// for this state.
    /// </summary>
    void MenuStats_StateUpdate()
    {
        if (tree.PageButton("LB"))
        {
            tree.ShowLeaderboard();
        }
        if (tree.PageButton("Achi"))
        {
            tree.ShowAchievements();
        }
        if (tree.PageButton("Resume"))
        {
            tree.Get_Msg("Close_Menu", tree);
        }
    }
    /// <summary>
    /// Same page-opening pattern as the stats page, with no values to fill.
    /// </summary>
    void MenuCredits_StateEnter()
    {
        tree.RotationGizmo.active=false;
	    tree.RotationGizmo2.active=false;
        tree.s_Combo.SetEnable(false);
        tree.s_Time.SetEnable(false);
        tree.s_NewLevel.SetEnable(false);
        
        if (!Scroll_SC.Open)
        {
            Scroll_SC.Show(D_DrakkarGUI.Table["Credits"]);
        }
        else
        {
            Scroll_SC.Swap(D_DrakkarGUI.Table["Credits"]);
        }
        D_DrakkarGUI.currentGUI = D_DrakkarGUI.Table["Credits"];
    }

    void MenuCredits_StateUpdate()
    {
        if (tree.PageButton("Resume"))
        {
            tree.Get_Msg("Close_Menu", tree);
        }
    }

    /// <summary>
    /// Hides gizmos and HUD and stops the controller's coroutines. The in-game GUI fades out almost
    /// at once before the pause page opens or is swapped in.
    /// </summary>
    void MenuPause_StateEnter()
    {
        tree.RotationGizmo.active=false;
	    tree.RotationGizmo2.active=false;
        tree.StopAllCoroutines();
        tree.s_Combo.SetEnable(false);
        tree.s_Time.SetEnable(false);
        tree.s_NewLevel.SetEnable(false);

        D_DrakkarGUI.MainGUI.FadeOut(0.001f, false);

        if (!Scroll_SC.Open)
        {
            Scroll_SC.Show(D_DrakkarGUI.Table["Pause"]);
        }
        else
        {
            Scroll_SC.Swap(D_DrakkarGUI.Table["Pause"]);
        }
        D_DrakkarGUI.currentGUI = D_DrakkarGUI.Table["Pause"];
    }

    /// <summary>
    /// Resume sends Close_Menu to MSG_ClosePause, which returns to the running level. Options and
    /// Stats open their pages, and those pages close back here because MSG_CloseOptions sends Play
    /// and Bonus to MENU_PAUSE.
    /// </summary>
    void MenuPause_StateUpdate()
    {
        Scroll_SC.instance.oldGui = null;
        if (tree.PageButton("Resume"))
        {
            tree.Get_Msg("Close_Menu", tree);
        }
        if (tree.PageButton("Options"))
        {
            Change_State((byte)STATES.MENU_OPTIONS);
        }
        if (tree.PageButton("Stats"))
        {
            Change_State((byte)STATES.MENU_STATS);
        }
        if (tree.PageButton("Exit"))
        {
            Change_State((byte)STATES.CONFIRM_QUIT);
        }
    }

    /// <summary>
    /// Returns from pause to whatever Game.State and Game.Type say is running. Each bonus state's
    /// Game.Type guard then skips the first-time setup. The slot-machine type and game states other
    /// than Play or Bonus have no branch here and leave the state unchanged.
    /// </summary>
    void MSG_ClosePause()
    {
        Scroll_SC.Close();
        switch (Game.State)
        {
            case Game.GAMESTATES.Play:
                Change_State((byte)STATES.PLAY);
                break;

            case Game.GAMESTATES.Bonus:
                switch (Game.Type)
                {
                    case Game.LEVELTYPE.Turn_The_Tree:
                        Change_State((byte)STATES.BONUSLEVEL_ROTATION);
                        break;

                    case Game.LEVELTYPE.Single_Color:
                        Change_State((byte)STATES.BONUSLEVEL_1COLOR);
                        break;

                    case Game.LEVELTYPE.Tap_To_Heal:
                        Change_State((byte)STATES.BONUSLEVEL_TAPHEAL);
                        break;

                    case Game.LEVELTYPE.Tap_To_Change:
                        Change_State((byte)STATES.BONUSLEVEL_TAPCHANGE);
                        break;
                }
                break;
        }
    }

    /// <summary>
    /// localLod is the slider position from 0 to 3, set from the saved level: HIGH gives 3, MID 2,
    /// LOW 1, POOR 0. The Twitter entry and toggle are disabled on entry.
    /// </summary>
    void MenuOptions_StateEnter()
    {
        if (!Scroll_SC.Open)
        {
            Scroll_SC.Show(D_DrakkarGUI.Table["Options"]);
        }
        else
        {
            Scroll_SC.Swap(D_DrakkarGUI.Table["Options"]);
        }
        D_DrakkarGUI.currentGUI = D_DrakkarGUI.Table["Options"];

        D_DrakkarGUI.SPRITE("Twitter").SetEnable(false);
        D_DrakkarGUI.SPRITE("TW_Toggle").SetEnableButton(false);

        switch (Game.Stats.Lod)
        {
            case GFX_LOD.HIGH:
                tree.localLod = 3;
                break;

            case GFX_LOD.MID:
                tree.localLod = 2;
                break;

            case GFX_LOD.LOW:
                tree.localLod = 1;
                break;

            case GFX_LOD.POOR:
                tree.localLod = 0;
                break;
        }
    }

    /// <summary>
    /// Each frame the slider position is turned back into a level through lod_nums. The graphics
    /// level is saved and applied only when it changes, so dragging the Quality slider changes
    /// quality live. Sliders and toggles are read only while the Options page is the current GUI,
    /// and volumes are applied every frame so slider changes are heard at once.
    /// </summary>
    void MenuOptions_StateUpdate()
    {
        if (!Scroll_SC.Open)
            return;

        if(tree.lod_nums[tree.localLod] != (int)Game.Stats.Lod ) {
            Game.Stats.Lod = (GFX_LOD)tree.lod_nums[tree.localLod];
            tree.SetGraphics();
        }

        if (D_DrakkarGUI.currentGUI.name == "Options")
        {
            Game.Stats.MusicVolume = DrakkarInput.Slider(D_DrakkarGUI.SPRITE("MusicVolume"), Game.Stats.MusicVolume, 0, tree.PageContainer);
            Game.Stats.SfxVolume = DrakkarInput.Slider(D_DrakkarGUI.SPRITE("SfxVolume"), Game.Stats.SfxVolume, 0, tree.PageContainer);
            tree.localLod = DrakkarInput.Slider(D_DrakkarGUI.SPRITE("Quality"), tree.localLod, 4, tree.PageContainer);
            Game.Stats.Tutorials = DrakkarInput.ToggleButton(D_DrakkarGUI.SPRITE("Tut_Toggle"), Game.Stats.Tutorials, 1, 0, tree.PageContainer);
            Game.Stats.FB = DrakkarInput.ToggleButton(D_DrakkarGUI.SPRITE("FB_Toggle"), Game.Stats.FB, 1, 0, tree.PageContainer);
            Game.Stats.Twitter = DrakkarInput.ToggleButton(D_DrakkarGUI.SPRITE("TW_Toggle"), Game.Stats.Twitter, 1, 0, tree.PageContainer);
        }

        tree.SetVolumes();

        if (tree.PageButton("Resume") || DrakkarInput.GetBack())
        {
            tree.Get_Msg("Close_Menu", tree);
            Game.Save();
        }
    }

    /// <summary>
    /// Closes the scroll and returns to the pause page during play or a bonus, or to the main menu
    /// from the menu; game states without a case here give no transition.
    /// </summary>
    void MSG_CloseOptions()
    {
        Scroll_SC.Close();

        switch (Game.State)
        {
            case Game.GAMESTATES.Play:
            case Game.GAMESTATES.Bonus:
                Change_State((byte)STATES.MENU_PAUSE);
                break;

            case Game.GAMESTATES.Main_Menu:
                Change_State((byte)STATES.MAIN_MENU);
                break;
        }
    }



    /// <summary>
    /// Arms the prompt and opens or swaps in the confirm page.
    /// </summary>
    void ConfirmQuit_StateEnter()
    { 
        confirmOn = true;
        if (!Scroll_SC.Open)
        {
            Scroll_SC.Show(D_DrakkarGUI.Table["Confirm"]);
        }
        else
        {
            Scroll_SC.Swap(D_DrakkarGUI.Table["Confirm"]);
        }
        D_DrakkarGUI.currentGUI = D_DrakkarGUI.Table["Confirm"];
    }

    /// <summary>
    /// Yes during play, a bonus or after a game over saves records and returns to the main menu
    /// through FADE_TO_MENU; from the main menu it quits the application. No and back return to
    /// where the prompt came from: pause, the game-over page or the main menu.
    /// </summary>
    void ConfirmQuit_StateUpdate()
    {
        if (!confirmOn)
            return;

        if (!Scroll_SC.Open)
            return;

        if (tree.PageButton("Yes"))
        {
            if (Game.State == Game.GAMESTATES.Play || Game.State == Game.GAMESTATES.Bonus || Game.State == Game.GAMESTATES.GameOver)
            {
                Scroll_SC.instance.oldGui = null;
                Scroll_SC.Close();

                tree.SetRecords();
                Game.Save();
                Scroll_SC.Hide();
                Change_State((byte)STATES.FADE_TO_MENU);
            }
            else
            {
                Application.Quit();
            }
        }

        if (tree.PageButton("No") || DrakkarInput.GetBack())
        {
            confirmOn = false;
            switch (Game.State)
            {
                case Game.GAMESTATES.Play:
                case Game.GAMESTATES.Bonus:
                    Change_State((byte)STATES.MENU_PAUSE);
                    break;

                case Game.GAMESTATES.GameOver:
                    Scroll_SC.Close();
                    Change_State((byte)STATES.DEATH);
                    break;

                case Game.GAMESTATES.Main_Menu:
                    Scroll_SC.instance.oldGui = null;
                    Scroll_SC.Close();
                    Change_State((byte)STATES.MAIN_MENU);
                    break;
            }
        }
    }
    #endregion

    /// <summary>
    /// Machine-wide per-frame update, run in every state. The GUI delta time always advances.
    /// Outside the main menu the balance value drives the day cycle, particles, bonus text, skins,
    /// fog, tint, specular, sun and ambient light and the mood music. In the main menu only the
    /// music volume is kept at the saved level.
    /// </summary>
    void ExternalUpdate()
    {
        Drakkar.DrakkarTime.Update_GUI_DeltaTime();
 
        if (Game.State != Game.GAMESTATES.Main_Menu)
        {
            ShadowRotation();

            HandleParticlesFX();

            tree.HandleBonusText();

            // Balance is clamped to [-0.2, 1] and curBalance follows it through SmoothDamp,
            // clamped to [0, 1]. The velocity starts at zero every call, so no speed carries over
            // between frames.
            float dummy = 0.0f;
            Game.Balance = Mathf.Clamp(Game.Balance, -0.2f, 1);
            Game.curBalance = Mathf.Clamp01(Mathf.SmoothDamp(Game.curBalance, Game.Balance, ref dummy, 0.1f));

            // The global fog vector's z component swings between -0.5 and 0.5 at 8 radians per
            // real second.
            Shader.SetGlobalVector("Vfog", new Vector3(0, 0, Mathf.Sin(Time.realtimeSinceStartup * 8.0f)*0.5f));

            // Below HIGH detail the tree skin follows which half of the balance range the target
            // is in.
            if (Game.Stats.Lod != GFX_LOD.HIGH)
            {
                if (Game.Balance < 0.5f)
                {
                    tree._skin.SetSkin(1);
                }
                else
                {
                    tree._skin.SetSkin(2);
                }
            }

            // The branch uses the target Balance, while the blend factor uses the smoothed
            // curBalance, stretched to 0–1 inside each half. Below 0.5 the look goes from Chaos
            // toward Balance: curBalance 0.25 gives factor 0.5. Above, curBalance 0.75 gives (0.75
            // - 0.5) × 2 = 0.5 between Balance and Order. A factor outside 0 to 1, possible while
            // curBalance lags behind, is clamped by the Unity Lerp calls.
            if (Game.Balance < 0.5f)
            {
                tree.Sky.SetSkin(0);
                tree.TreeSkin = 1;
                Shader.SetGlobalFloat("_Balance", Game.curBalance * 2);
                Shader.SetGlobalColor("_fog", Color.Lerp(tree.Chaos.FogColor, tree.Balance.FogColor, Game.curBalance * 2));
                Shader.SetGlobalColor("_Tint", Color.Lerp(tree.Chaos.LeavesTint, tree.Balance.LeavesTint, Game.curBalance * 2));
                Shader.SetGlobalFloat("_fstart", Mathf.Lerp(tree.Chaos.FogOffset, tree.Balance.FogOffset, Game.curBalance * 2));
                Shader.SetGlobalFloat("_fmult", Mathf.Lerp(tree.Chaos.FogScale, tree.Balance.FogScale, Game.curBalance * 2));

                // The material's current vector is read first so only x, y and the w shimmer,
                // which swings between -0.5 and 0.5, are changed.
                Vector4 Spec1 = tree.TreeMaterial1.GetVector("_Shininess");
                Spec1.x = Mathf.Lerp(tree.Chaos.SpecSettings.x, tree.Balance.SpecSettings.x, Game.curBalance * 2);
                Spec1.y = Mathf.Lerp(tree.Chaos.SpecSettings.y, tree.Balance.SpecSettings.y, Game.curBalance * 2);
                Spec1.w = Mathf.Sin(Time.realtimeSinceStartup * 4.0f) * 0.5f;
                tree.TreeMaterial1.SetVector("_Shininess", Spec1);

                tree.Sun.color = Color.Lerp(tree.Chaos.LightColor, tree.Balance.LightColor, Game.curBalance * 2);
                tree.Sun.intensity = Mathf.Lerp(tree.Chaos.LightIntensity, tree.Balance.LightIntensity, Game.curBalance * 2);
                RenderSettings.ambientLight = Color.Lerp(tree.Chaos.Ambient, tree.Balance.Ambient, Game.curBalance * 2);
                tree.Sun.color = Color.Lerp(tree.Chaos.LightColor, tree.Balance.LightColor, Game.curBalance * 2);
            }
            else
            {
                tree.Sky.SetSkin(1);
                tree.TreeSkin = 2;
                Shader.SetGlobalFloat("_Balance", (Game.curBalance - 0.5f) * 2);
                Shader.SetGlobalColor("_fog", Color.Lerp(tree.Balance.FogColor, tree.Order.FogColor, (Game.curBalance - 0.5f) * 2));
                Shader.SetGlobalColor("_Tint", Color.Lerp(tree.Balance.LeavesTint, tree.Order.LeavesTint, (Game.curBalance - 0.5f) * 2));
                Shader.SetGlobalFloat("_fstart", Mathf.Lerp(tree.Balance.FogOffset, tree.Order.FogOffset, (Game.curBalance - 0.5f) * 2));
                Shader.SetGlobalFloat("_fmult", Mathf.Lerp(tree.Balance.FogScale, tree.Order.FogScale, (Game.curBalance - 0.5f) * 2));
                Vector4 Spec2 = tree.TreeMaterial2.GetVector("_Shininess");
                Spec2.x = Mathf.Lerp(tree.Balance.SpecSettings.x, tree.Order.SpecSettings.x, (Game.curBalance - 0.5f) * 2);
                Spec2.y = Mathf.Lerp(tree.Balance.SpecSettings.y, tree.Order.SpecSettings.y, (Game.curBalance - 0.5f) * 2);
                Spec2.w = Mathf.Sin(Time.realtimeSinceStartup * 4.0f) * 0.5f;
                tree.TreeMaterial2.SetVector("_Shininess", Spec2);

                tree.Sun.color = Color.Lerp(tree.Balance.LightColor, tree.Order.LightColor, (Game.curBalance - 0.5f) * 2);
                tree.Sun.intensity = Mathf.Lerp(tree.Balance.LightIntensity, tree.Order.LightIntensity, (Game.curBalance - 0.5f) * 2);
                RenderSettings.ambientLight = Color.Lerp(tree.Balance.Ambient, tree.Order.Ambient, (Game.curBalance - 0.5f) * 2);
            }
            // Mood loop on channel 2: evil below 0.35, good above 0.65, silence between them.
            // MoodSound holds the current choice so each loop starts only when the band changes,
            // and inside a band only its volume curve, evaluated at Balance, is applied each
            // frame.
            if (Game.Balance < 0.35f)
            {
                if (tree.MoodSound != -1)
                {
                    tree.MoodSound = -1;
                    tree.Audio.PlaySound(tree.Sounds.EvilLoop, 2);
                }
                tree.Audio.SetVolume(2, Game.Stats.MusicVolume * tree.Sounds.EvilVolume.Evaluate(Game.Balance));
            }
            else if (Game.Balance > 0.65f)
            {
                if (tree.MoodSound != 1)
                {
                    tree.MoodSound = 1;
                    tree.Audio.PlaySound(tree.Sounds.GoodLoop, 2);
                }
                tree.Audio.SetVolume(2, Game.Stats.MusicVolume * tree.Sounds.GoodVolume.Evaluate(Game.Balance));
            }
            else
            {
                if (tree.MoodSound != 0)
                {
                    tree.Audio.StopSound(2);
                    tree.MoodSound = 0;
                }
            }
            // The neutral loop on channel 3 follows its volume curve only while no music fade
            // holds CanSetMusicVolume false.
            if(tree.CanSetMusicVolume)
                tree.Audio.SetVolume(3, Game.Stats.MusicVolume * tree.Sounds.NeutralVolume.Evaluate(Game.Balance));
            // Shadow materials take the ambient colour computed above, so they must be set after
            // the lighting block.
            tree.ShadowMaterial.color = RenderSettings.ambientLight;
            tree.ShadowMaterialAlpha.color = RenderSettings.ambientLight;
        }
        else
            if(tree.CanSetMusicVolume)
                tree.Audio.SetVolume(3, Game.Stats.MusicVolume);
    }
    /// <summary>
    /// Particles run only at HIGH detail: Order emits when curBalance is above 0.8, Chaos when it
    /// is below 0.3, and neither in between. Lower detail turns both off.
    /// </summary>
    void HandleParticlesFX()
    {
        if (Game.Stats.Lod == GFX_LOD.HIGH)
        {
            tree.Order.Particles.enableEmission = (Game.curBalance > 0.8f);
            tree.Chaos.Particles.enableEmission = (Game.curBalance < 0.3f);
        }
        else
        {
            tree.Order.Particles.enableEmission = false;
            tree.Chaos.Particles.enableEmission = false;
        }
    }

    /// <summary>
    /// DayCycle grows by DAY_SPEED per second of Drakkar time and is used as a cosine angle. The
    /// light's yaw is 30 - 80·cos(DayCycle), so it swings between -50 and 110 degrees.
    /// </summary>
    void ShadowRotation()
    {
        tree.DayCycle += DrakkarTime.DeltaTime() * Tree_SC.DAY_SPEED;
        tree.LightRotation.localRotation = Quaternion.Euler(0, 30 - 80 * Mathf.Cos(tree.DayCycle), 0);
    }
    #endregion
}
