/*
 * Handles one update of the title-screen menus, with titleScreenMenu choosing which page's labels,
 * input rules and pending message dialog apply, and menuItemSelected holding the highlight. Page
 * changes are deferred. A confirm or back press sets animationLoopCounter to a negative target,
 * the counter rises by one on each call, and when it lands exactly on a trigger value such as
 * -2970, the matching page switch, save, player select or test drive runs. Menu input is ignored
 * while the counter is below 110, so a transition finishes before the next page reacts. Choices
 * are written into mainStorage.gameSaveData and the Race and Tournament statics for later screens.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;

namespace AvatarGrandPrix
{
    public partial class Game1
    {
        /// <summary>
        /// Takes no arguments and returns nothing. Everything it reads and changes lives in Game1
        /// fields and the static members of Input, Audio, Race, Tournament and Storage, so a second
        /// call in the same update would advance the counters twice and could fire a trigger early.
        /// </summary>
        private static void updateTitleScreen()
        {
            // Every transition depends on this increment. A target like -1869 - Math.Min(counter,
            // 130) starts 9 to 29 frames below -1970 and reaches -1970 on the way up. For example,
            // a counter of 130 gives -1999, which hits -1970 after 29 frames.
            animationLoopCounter++;
            // Advances on every call, including calls that return early below.
            animationLoopCounter2++;

            // The labels are rewritten on every call so that page 0's option count follows the
            // trial state. In trial mode slots 7 and 8 both hold text and the page has nine
            // options. In the full game slot 8 is empty, which the scan further down treats as the
            // end, leaving eight. Slots 16 and 17 are the texts that sit nine places after slots 7
            // and 8.
            if (Guide.IsTrialMode)
            {
                menuItems[7] = "Purchase Full Game";
                menuItems[8] = "Quit Game";
                menuItems[16] = "Purchase the full version of Avatar Grand Prix";
                menuItems[17] = "Return to the XBox 360 Dashboard";
            }
            else
            {
                menuItems[7] = "Quit Game";
                menuItems[8] = "";
                menuItems[16] = "Return to the XBox 360 Dashboard";
                menuItems[17] = "";
            }

            // With no controller bound to slot 0, only joining is checked. A join sets the counter
            // to 95, so input opens 15 calls later when it reaches 110, instead of waiting out the
            // rest of the intro count.
            if (Input.playerControllers[0] == -1) // no controller connected to player 1's spot
            {
                if (Input.detectControllerJoiningGame() == true)
                    animationLoopCounter = 95; // so players wont have to wait to go to the next screen

                return;
            }

            // Counts slot 0 plus each of slots 1 to 3 that holds a controller, so the result is 1
            // to 4. The statistics page uses it to size its list of players.
            int numberOfPlayers = 1;
            for (int i = 1; i < 4; i++)
            {
                if (Input.playerControllers[i] != -1)
                    numberOfPlayers++;
            }

            // animationLoopCounter is initially zero...it increases till it reaches 110, at which time it waits until a "start" or "a" is pressed to proceed
            // at that point the animationLoopCounter is set to below zero, and its counter goes up until it reaches zero, and then finally above zero, resetting

            if (titleScreenMenu == 0)
            {
                // On the first visit to page 0 with the flag unset, the test-drive question is
                // shown once and the flag is set in the in-memory save data. The return skips the
                // rest of this call.
                if (mainStorage.gameSaveData.askedAboutInitialTestDrive == false)
                {
                    message.setMessage("Test Drive", "Would you like to do a quick test drive before you begin?", "A test drive is a short tutorial on how to play the game so", "you can familiarize yourself with the controls.", "Yes Please!", "Not Now Thanks!", 0, true, false);
                    mainStorage.gameSaveData.askedAboutInitialTestDrive = true;
                    return;
                }
                // While the question is up, its response is polled on each call. Response 1 goes
                // straight to goToTestDrive with no counter transition. Response 2 replaces the
                // question with a notice whose different title stops this branch from running
                // again.
                if (message.getTitle() == "Test Drive")
                {
                    int response = message.getResponse();

                    if (response == 1)
                    {
                        goToTestDrive();
                    }
                    else if (response == 2)
                    {
                        message.setMessage("If You Change Your Mind...", "You can select the Test Drive option from the main menu", "at any time in the future.", "", "OK", "", 0, true, false);
                        return;
                    }
                }
            }
            else if (titleScreenMenu == 1)
            {
                // The trial-lock notice on track select is polled on each call. Response 1 opens
                // the marketplace and ends the call.
                if (message.getTitle() == "Track Locked in Trial Mode")
                {
                    if (message.getResponse() == 1) // player wants to purchase game
                    {
                        showMarketplace();
                        return;
                    }
                }
                // Track preview: all models are switched off and the highlighted track's model,
                // sky and shadow are switched on, so the preview follows the highlight. A
                // highlight at totalTracks or above leaves the previous preview showing.
                if (menuItemSelected < TrackConstants.totalTracks)
                {
                    GameModel.deactivateAllModels();
                    trackModels[menuItemSelected].active = true;
                    trackModelSkies[menuItemSelected].active = true;
                    trackModelShadows[menuItemSelected].active = true;
                }
            }
            else if (titleScreenMenu == 5 || titleScreenMenu == 8 || titleScreenMenu == 10) // apply 'Return to Main Menu' warning message 
            {
                // On pages 5, 8 and 10, a response of 1 to the warning starts the climb to -2970,
                // which reopens page 0.
                if (message.getTitle() == "Return To Main Menu")
                {
                    if (message.getResponse() == 1)
                        animationLoopCounter = -2869 - Math.Min(animationLoopCounter, 130); // go back to title screen
                }
                // On page 8, once the track index is 2 or more and the counter is positive, trial
                // players are held by the End of Trial notice. Its response is read first, so an
                // answer is acted on. Otherwise the notice is set again and the call ends, which
                // keeps the page waiting. Once the game is no longer in trial mode, the check lets
                // the page run normally.
                if (titleScreenMenu == 8 && Race.track >= 2 && animationLoopCounter > 0) // trial mode must return to title after 3rd track completed
                {
                    if (message.getTitle() == "End of Trial")
                    {
                        int endOfTrialMessageResponse = message.getResponse();
                        if (endOfTrialMessageResponse == 1)
                        {
                            showMarketplace();
                            return;
                        }
                        if (endOfTrialMessageResponse == 2)
                        {
                            animationLoopCounter = -2869 - Math.Min(animationLoopCounter, 130); // go back to title screen
                            return;
                        }
                    }
                    // check for trial mode after 3rd track completed
                    if (Guide.IsTrialMode)
                    {
                        message.setMessage("End of Trial", "Only the first 2 tracks are available in the trial mode of Avatar Grand Prix.", "You can continue this tournament now if you purchase the full game.", "", "Purchase", "Return to Main Menu", 0, true, true);
                        return;
                    }
                }
            }
            else if (titleScreenMenu == 6) // play a little bingo sound
            {
                // With the sound-effect volume item highlighted, itemSound plays every 40 ticks of
                // the global counter, so the level can be heard while it is being changed.
                if (menuItemSelected == 1 && globalAnimationLoopCounter % 40 == 0)
                    Audio.playSoundEffect(itemSound);
            }
            // start counting up the animationLoop once it has reached zero...doing various things along the way
            if (animationLoopCounter == -970)
            {
                // Targets built from -869 minus the capped counter climb to this value. The jump
                // to -1000000 means no other trigger can match and input stays shut while the
                // counter climbs, and performSave(true) runs this one time.
                animationLoopCounter = -1000000; // make sure this option is only executed once
                Storage.performSave(true);
            }
            else if (animationLoopCounter == -1970)
            {
                // The number passed matches the titleScreenMenu value of the page handled further
                // down in this method, for example 4 for the quick race settings.
                backToTitleScreen(false, 4); // quick race options
            }
            else if (animationLoopCounter == -2970)
            {
                backToTitleScreen(false, 0); // main menu
            }
            else if (animationLoopCounter == -3970)
            {
                backToTitleScreen(false, 2); // mirror/reverse
            }
            else if (animationLoopCounter == -4970)
            {
                // Returns right after player select starts, skipping the volume fade and all menu
                // input for this call.
                goToPlayerSelect();
                return;
            }
            else if (animationLoopCounter == -5970)
            {
                backToTitleScreen(false, 1); // track select
            }
            else if (animationLoopCounter == -6970)
            {
                goToOptionsMenu();
            }
            else if (animationLoopCounter == -7970)
            {
                Input.clearControllersInGame(false);
                // Reached from Back on page 0 through the -7869 base. It clears the controllers
                // from the game and ends the call.
                return;
            }
            else if (animationLoopCounter == -8970)
            {
                backToTitleScreen(false, 7); // mirror/reverse GP
            }
            else if (animationLoopCounter == -9970)
            {
                backToTitleScreen(false, 9); // mirror/reverse TT
            }
            else if (animationLoopCounter == -10970)
            {
                // The volume fade below brackets this trigger, so music fades as the counter
                // passes through it.
                goToTestDrive();
            }
            else if (animationLoopCounter == -11970)
            {
                backToTitleScreen(false, 11); // controls
            }
            else if (animationLoopCounter == -12970)
            {
                // The tournament type selects page 12 for Grand Prix and page 13 otherwise. Both
                // are handled as the difficulty page further down.
                backToTitleScreen(false, 12 + (Tournament.tournamentType == Tournament.TournamentType.GrandPrix ? 0 : 1)); // grand prix vs time trial
            }
            else if (animationLoopCounter == -13970)
            {
                goToStatisticsMenu();
            }
            else if (animationLoopCounter == -14970)
            {
                // Reached from Back on track select when Tournament.canChangePlayers is false.
                backToTitleScreen(false, 3); // back to the after-race menu (Race Again / Change Track)
            }
            if (animationLoopCounter >= -10999 && animationLoopCounter <= -10960)
            {
                // The argument falls as the counter rises. At -10999 it is 39 * 2.56 = 99.84,
                // giving 99. At the -10970 trigger it is 10 * 2.56, giving 25. At -10960 it is 0.
                Audio.setMediaPlayerVolumeRelativeToGameVolume((int)(Math.Abs(animationLoopCounter + 10960) * 2.56f));
            }

            // only begin scrolling menu options when animationLoopCounter has reached 110
            if (animationLoopCounter < 110)
                return;

            // Each page owns 18 consecutive entries of menuItems starting at titleScreenMenu * 18,
            // and the first nine are labels. The option count is the index of the first empty
            // label, or 9 if none is empty. For example, page 0 in the full game has slot 8 empty,
            // so its count is 8.
            int menuOptionCount = 9;
            for (int i = 0; i < 9; i++)
            {
                if (menuItems[titleScreenMenu * 18 + i] == "")
                {
                    menuOptionCount = i;
                    break;
                }
            }

            // Moves at most one step per call. Past either end the index wraps: with 8 options, Up
            // from 0 gives -1, which becomes 7.
            if (Input.movingUp(true, 0))
            {
                menuItemSelected--;
                Audio.playSoundEffect(menuItemSound);
            }
            else if (Input.movingDown(true, 0))
            {
                menuItemSelected++;
                Audio.playSoundEffect(menuItemSound);
            }
            if (menuItemSelected < 0)
                menuItemSelected = menuOptionCount - 1;
            if (menuItemSelected >= menuOptionCount)
                menuItemSelected = 0;

            // skip to different entries on certain statistics entries
            if (titleScreenMenu == 14)
            {
                // For these statistics, items 2 and 3 are skipped. Down from 1 lands on 2 and is
                // moved to 4. Up from 4 lands on 3 and is moved to 1.
                if (statisticsSelected <= 1 || statisticsSelected == 10 || statisticsSelected == 13) // player stat or player crashed by character
                {
                    if (menuItemSelected == 2)
                    {
                        menuItemSelected = 4;
                    }
                    else if (menuItemSelected == 3)
                    {
                        menuItemSelected = 1;
                    }
                }
            }

            // lapStep holds +1 or -1 when a lap change is asked for on this call. The lap value is
            // stepped and snapped only after all input branches, so A and both shoulders share one
            // ladder.
            int lapStep = 0;
            bool playSelectSound=false; // set by confirmed choices that should play menuSelectSound

            // If a controller joins while the player entry is highlighted, the rest of the call is
            // skipped, including confirm handling.
            if (titleScreenMenu == 14 && menuItemSelected == 1 && Input.detectControllerJoiningGame() == true) // joining in on stats view
                return;

            // Confirm, Back, X and the two shoulder checks form one else-if chain, so at most one
            // of them is handled per call, in this order.
            if (Input.stateStart(true) || Input.stateA(true))
            {
                if (titleScreenMenu == 0) // main menu
                {
                    // Each choice sets a base minus the capped counter so that its trigger fires
                    // shortly afterwards. Quick Race, Grand Prix and Time Trial also reset the
                    // tournament to that type before the page changes.
                    switch (menuItemSelected)
                    {
                        case 0: // quick race
                            animationLoopCounter = -1869 - Math.Min(animationLoopCounter, 130);
                            Tournament.resetTournament(Tournament.TournamentType.QuickRace);
                            break;
                        case 1: // grand prix
                            animationLoopCounter = -8869 - Math.Min(animationLoopCounter, 130);
                            Tournament.resetTournament(Tournament.TournamentType.GrandPrix);
                            break;
                        case 2: // time trial
                            animationLoopCounter = -9869 - Math.Min(animationLoopCounter, 130);
                            Tournament.resetTournament(Tournament.TournamentType.TimeTrial);
                            break;
                        case 3: // test drive
                            animationLoopCounter = -10869 - Math.Min(animationLoopCounter, 130);
                            break;
                        case 4: // options
                            animationLoopCounter = -6869 - Math.Min(animationLoopCounter, 130);
                            break;
                        case 5: // controls
                            animationLoopCounter = -11869 - Math.Min(animationLoopCounter, 130);
                            break;
                        case 6: // statistics
                            animationLoopCounter = -13869 - Math.Min(animationLoopCounter, 130);
                            break;
                        case 7: // quit game
                            if (Guide.IsTrialMode)
                            {
                                showMarketplace(); // go to XBox Live Marketplace if this hidden Quit Game option is the 'Purchase Full Game' option
                                menuItemSelected = 0; // so when player comes back from marketplace, it won't appear as though they selected an option by accident
                                return;
                            }
                            else
                                animationLoopCounter = -869 - Math.Min(animationLoopCounter, 130); // go to the quit game confirmation menu
                            break;
                        // Reachable only in trial mode, because only then does slot 8 have a
                        // label.
                        case 8:
                            animationLoopCounter = -869 - Math.Min(animationLoopCounter, 130); // quit game confirmation menu, just in case player gets here with 'Purchase Full Game' option
                            break;
                    }
                    // Runs for every choice on page 0 except the trial marketplace path, which
                    // returns first.
                    playSelectSound = true;
                }
                else if (titleScreenMenu == 1) // track select
                {
                    // Checks run in order: the back item, then the unlockable tracks 6 and 7, then
                    // the trial limit on indexes above 1. Only a track that passes all of them
                    // becomes Race.track and leads to mirror/reverse select at -3970. The select
                    // sound plays even when a lock notice is shown.
                    if (menuItemSelected == (menuOptionCount - 1)) // go back
                    {
                        animationLoopCounter = -2869 - Math.Min(animationLoopCounter, 130); // go back to title screen
                    }
                    else if (menuItemSelected == 6 && mainStorage.gameSaveData.track6Unlocked == false)
                    {
                        message.setMessage("Track Locked!", "Track 7 - " + trackNames[6] + " is locked!", "You must win a Time Trial race to unlock this track.", "", "OK", "", 0, true, true);
                    }
                    else if (menuItemSelected == 7 && mainStorage.gameSaveData.track7Unlocked == false)
                    {
                        message.setMessage("Track Locked!", "Track 8 - " + trackNames[7] + " is locked!", "You must win a Grand Prix race to unlock this track.", "", "OK", "", 0, true, true);
                    }
                    else if (Guide.IsTrialMode && menuItemSelected > 1)
                    {
                        message.setMessage("Track Locked in Trial Mode", "Only the first 2 tracks are available in the trial mode of Avatar Grand Prix.", "You can race this track now if you purchase the full game.", "", "Purchase", "Not Now Thanks", 0, true, true);
                    }
                    else
                    {
                        Race.track = menuItemSelected;
                        animationLoopCounter = -3869 - Math.Min(animationLoopCounter, 130); // go to mirror/reverse select
                    }
                    playSelectSound = true;
                }
                else if (titleScreenMenu == 2 || titleScreenMenu == 7 || titleScreenMenu == 9) // mirror mode?
                {
                    // Pages 2, 7 and 9 share this logic. mirrorAndReverseUnlocked works as a
                    // level, and option n needs a level of at least n. Lock notices here play no
                    // select sound.
                    if (menuItemSelected == (menuOptionCount - 1)) // go back
                    {
                        animationLoopCounter = -2869 - Math.Min(animationLoopCounter, 130); // go back to title screen
                        playSelectSound = true;
                    }
                    else if (menuItemSelected == 1 && mainStorage.gameSaveData.mirrorAndReverseUnlocked < 1)
                    {
                        message.setMessage("Mirror Locked!", "Mirror mode is unlocked when you come in the top three", "in a grand prix, or win a time trial.", "", "OK", "", 0, true, true);
                    }
                    else if (menuItemSelected == 2 && mainStorage.gameSaveData.mirrorAndReverseUnlocked < 2)
                    {
                        message.setMessage("Reverse Locked!", "Reverse mode is unlocked when you come in the top three", "in a mirror grand prix, or win a mirror time trial.", "", "OK", "", 0, true, true);
                    }
                    else if (menuItemSelected == 3 && mainStorage.gameSaveData.mirrorAndReverseUnlocked < 3)
                    {
                        message.setMessage("Reverse Mirror Locked!", "Reverse mirror mode is unlocked when you come in the top three", "in a reverse grand prix, or win a reverse time trial.", "", "OK", "", 0, true, true);
                    }
                    else
                    {
                        // Worked values: item 0 gives no mirror and reverseMode 1; item 1 gives
                        // mirror and 1; item 2 gives no mirror and -1; item 3 gives mirror and -1.
                        Race.mirrorMode = (menuItemSelected % 2 == 1);
                        Race.reverseMode = 1 - (menuItemSelected / 2) * 2; // divides down to 0 or 1, then multiplies up by 2 and subtracts 1
                        // Grand Prix and Time Trial pass through difficulty select (the -12970
                        // trigger, pages 12 and 13). Quick races go straight to player select.
                        if (Tournament.tournamentType == Tournament.TournamentType.GrandPrix || Tournament.tournamentType == Tournament.TournamentType.TimeTrial)// tournament mode
                        {
                            animationLoopCounter = -12869 - Math.Min(animationLoopCounter, 130); // select difficulty
                        }
                        else
                        {
                            animationLoopCounter = -4869 - Math.Min(animationLoopCounter, 130); // proceed to player select
                        }
                        playSelectSound = true;
                    }
                }
                else if (titleScreenMenu == 3) // after-race menu: Race Again / Change Track
                {
                    // On page 3, item 0 reaches player select through -4970, item 1 reaches track
                    // select through -5970, and any other item returns to page 0.
                    switch (menuItemSelected)
                    {
                        case 0: // player select
                            animationLoopCounter = -4869 - Math.Min(animationLoopCounter, 130);
                            break;
                        case 1: // track select
                            animationLoopCounter = -5869 - Math.Min(animationLoopCounter, 130);
                            break;
                        default: // back to title menu
                            animationLoopCounter = -2869 - Math.Min(animationLoopCounter, 130);
                            break;
                    }
                    playSelectSound = true;
                }
                else if (titleScreenMenu == 4) // quick race menu
                {
                    switch (menuItemSelected)
                    {
                        case 0: // track select
                            animationLoopCounter = -5869 - Math.Min(animationLoopCounter, 130);
                            break;
                        case 1: // number of cpu cars
                            // Each setting cycles upward and wraps. CPU cars run 0 to 5 through %
                            // 6 and the other settings run 0 to 2 through % 3; for example, 5 + 1
                            // = 6, and 6 % 6 = 0.
                            mainStorage.gameSaveData.quickRaceCPUCars = (mainStorage.gameSaveData.quickRaceCPUCars + 1) % 6; // 0 to 5 cpu cars
                            break;
                        case 2: // power-ups?
                            mainStorage.gameSaveData.quickRacePowerUps = (mainStorage.gameSaveData.quickRacePowerUps + 1) % 3;
                            break;
                        case 3: // starting grid
                            mainStorage.gameSaveData.quickRaceStartingGrid = (mainStorage.gameSaveData.quickRaceStartingGrid + 1) % 3;
                            break;
                        case 4: // number of laps
                            // The lap count is not changed here; the ladder at the end of the
                            // method applies lapStep.
                            lapStep = 1;
                            break;
                        case 5: // CC
                            mainStorage.gameSaveData.quickRaceCC = (mainStorage.gameSaveData.quickRaceCC + 1) % 3;
                            break;
                        // Any index not listed above returns to page 0.
                        default: // go back
                            animationLoopCounter = -2869 - Math.Min(animationLoopCounter, 130);
                            break;
                    }
                    playSelectSound = true;
                }
                else if (titleScreenMenu == 6)
                {
                    // On the options page, A toggles items 2 and 3, opens calibration on item 4
                    // and leaves on item 5. Items 0 and 1 ignore A; the volume shoulder checks
                    // below handle them.
                    switch (menuItemSelected)
                    {
                        case 2: // music in game
                            mainStorage.gameSaveData.inGameMusic = !mainStorage.gameSaveData.inGameMusic;
                            // Setting optionsChanged makes either way of leaving the page save.
                            optionsChanged = true;
                            break;
                        case 3: // vertical splitscreen
                            mainStorage.gameSaveData.verticalSplitScreen = !mainStorage.gameSaveData.verticalSplitScreen;
                            optionsChanged = true;
                            break;
                        case 4: // recalibrate screen
                            // Setting gameState to 5 opens the TV safe-area screen.
                            gameState = 5; // TV safe-area screen
                            break;
                        case 5: // back
                            // The save happens only when an option changed. optionsChanged is set
                            // by toggles, by X and by the volume helpers (adjustMusicVolume and
                            // adjustSoundEffectVolume).
                            if (optionsChanged == true)
                            {
                                Storage.performSave();
                            }
                            animationLoopCounter = -2869 - Math.Min(animationLoopCounter, 130); // back to main menu
                            playSelectSound = true;
                            break;
                    }
                }
                else if (titleScreenMenu == 5 || titleScreenMenu == 8 || titleScreenMenu == 10) // apply 'Return to Main Menu' warning message 
                {
                    // On pages 5, 8 and 10, item 0 continues to player select. Any other item asks
                    // for confirmation first, and the answer is handled near the top of the method
                    // on later calls.
                    if (menuItemSelected == 0)
                    {
                        animationLoopCounter = -4869 - Math.Min(animationLoopCounter, 130); // no
                    }
                    else
                    {
                        message.setMessage("Return To Main Menu", "You will lose all progress in the current tournament", "if you return to the main menu.", "Are you sure you want to return to the main menu?", "Yes", "No", 0, true, true);
                    }
                    playSelectSound = true;
                }
                else if (titleScreenMenu == 11) // controls page
                {
                    // The controls page offers no choice, so any confirm returns to page 0.
                    animationLoopCounter = -2869 - Math.Min(animationLoopCounter, 130);
                    playSelectSound = true;
                }
                else if (titleScreenMenu == 12 || titleScreenMenu == 13) // grand prix/time trial: choose difficulty
                {
                    if (menuItemSelected == (menuOptionCount - 1)) // go back
                    {
                        animationLoopCounter = -2869 - Math.Min(animationLoopCounter, 130);
                        playSelectSound = true;
                    }
                    else
                    {
                        // The highlighted index becomes Race.CC directly, so the order of
                        // difficulties on the page is the CC order.
                        Race.CC = menuItemSelected;

                        animationLoopCounter = -4869 - Math.Min(animationLoopCounter, 130);
                        playSelectSound = true;
                    }
                }
                else if (titleScreenMenu == 14)
                {
                    // On page 14, A cycles values instead of leaving the page, and only the back
                    // item plays the select sound. The player choice wraps at
                    // Math.Min(numberOfPlayers + 2, 5): with 2 players there are 4 choices, 0 to
                    // 3.
                    if (menuItemSelected == (menuOptionCount - 1)) // go back
                    {
                        animationLoopCounter = -2869 - Math.Min(animationLoopCounter, 130); // back to main menu
                        playSelectSound = true;
                    }                   
                    else if (menuItemSelected == 0) // choose another stat option
                        statisticsSelected = (statisticsSelected + 1) % 14;
                    else if (menuItemSelected == 1) // choose another player
                        statisticsPlayerSelected = (statisticsPlayerSelected + 1) % Math.Min(numberOfPlayers + 2, 5);
                    else if (menuItemSelected == 2) // choose orientation
                        statisticsOrientationSelected = (statisticsOrientationSelected + 1) % 4;
                    else if (menuItemSelected == 3) // choose speed
                        statisticsSpeedSelected = (statisticsSpeedSelected + 1) % 3;
                }
                if (playSelectSound == true)
                {
                    Audio.playSoundEffect(menuSelectSound);
                }
            }
            else if (Input.stateBack(true) || Input.stateB(true))
            {
                // Back depends on the page. Pages holding tournament progress (5, 8, 10) show the
                // same warning as confirm. Pages 12 and 13 return to the mirror page for their
                // mode. Most others return to page 0. menuBackSound plays afterwards for every
                // page.
                switch (titleScreenMenu)
                {
                    case 0:
                        // The menu is recorded before going to the quit screen. drawTitleScreen
                        // reads it to scale the logo back up during this transition.
                        previousTitleScreenMenu = titleScreenMenu;

                        animationLoopCounter = -7869 - Math.Min(animationLoopCounter, 130); // go to 'Quit game' menu
                        break;
                    case 1: // track select?
                        // Quick races, where players can still change, go back to the quick-race
                        // menu. Otherwise (after a race, when the line-up is fixed) Back returns
                        // to the after-race menu 3 through the -14970 trigger.
                        if (Tournament.canChangePlayers == true)
                            animationLoopCounter = -1869 - Math.Min(animationLoopCounter, 130); // to quick race menu
                        else
                            animationLoopCounter = -14869 - Math.Min(animationLoopCounter, 130); // back to the after-race menu (menu 3)
                        break;
                    // From the mirror/reverse page 2, Back reopens track select through -5970.
                    case 2: // mirror mode?
                        animationLoopCounter = -5869 - Math.Min(animationLoopCounter, 130);
                        break;
                    case 3:
                        animationLoopCounter = -2869 - Math.Min(animationLoopCounter, 130); // back to title screen
                        break;
                    case 4:
                        animationLoopCounter = -2869 - Math.Min(animationLoopCounter, 130); // back to title screen
                        break;
                    case 5:
                        message.setMessage("Return To Main Menu", "You will lose all progress in the current tournament", "if you return to the main menu.", "Are you sure you want to return to the main menu?", "Yes", "No", 0, true, true);
                        break;
                    // Leaving options with Back saves under the same rule as the back item.
                    case 6:
                        if (optionsChanged == true)
                        {
                            Storage.performSave();
                        }
                        animationLoopCounter = -2869 - Math.Min(animationLoopCounter, 130); // back to main menu
                        break;
                    case 7:
                        animationLoopCounter = -2869 - Math.Min(animationLoopCounter, 130); // back to main menu
                        break;
                    case 8:
                        message.setMessage("Return To Main Menu", "You will lose all progress in the current tournament", "if you return to the main menu.", "Are you sure you want to return to the main menu?", "Yes", "No", 0, true, true);
                        break;
                    case 9:
                        animationLoopCounter = -2869 - Math.Min(animationLoopCounter, 130); // back to main menu
                        break;
                    case 10:
                        message.setMessage("Return To Main Menu", "You will lose all progress in the current tournament", "if you return to the main menu.", "Are you sure you want to return to the main menu?", "Yes", "No", 0, true, true);
                        break;
                    case 11:
                        animationLoopCounter = -2869 - Math.Min(animationLoopCounter, 130); // back to main menu
                        break;
                    // From difficulty, Back returns to the mirror page of the same mode: page 7
                    // for Grand Prix through -8970 and page 9 for Time Trial through -9970.
                    case 12:
                        animationLoopCounter = -8869 - Math.Min(animationLoopCounter, 130); // back to mirror mode select for GP
                        break;
                    case 13:
                        animationLoopCounter = -9869 - Math.Min(animationLoopCounter, 130); // back to mirror mode select for TT
                        break;
                    case 14:
                        animationLoopCounter = -2869 - Math.Min(animationLoopCounter, 130); // back to main menu
                        break;
                }
                Audio.playSoundEffect(menuBackSound);
            }
            else if (Input.stateX(true))
            {
                // X restores the option defaults. setMediaPlayerVolume is called right after the
                // music volume changes, and optionsChanged makes the later leave save the new
                // values.
                if (titleScreenMenu == 6) // reset volume to 50 and music in-game to true
                {
                    mainStorage.gameSaveData.musicVolume = 50;
                    Audio.setMediaPlayerVolume();
                    mainStorage.gameSaveData.soundEffectVolume = 50;
                    mainStorage.gameSaveData.inGameMusic = true;
                    mainStorage.gameSaveData.verticalSplitScreen = false;

                    optionsChanged = true;
                }
            }
            else if (Input.stateRightShoulder(true))
            {
                // Right shoulder cycles the same settings forward as A, but without leaving the
                // page and without the select sound. The back item on page 4 has no case here.
                if (titleScreenMenu == 4)
                {
                    switch (menuItemSelected)
                    {
                        case 1: // cpu cars
                            mainStorage.gameSaveData.quickRaceCPUCars = (mainStorage.gameSaveData.quickRaceCPUCars + 1) % 6; // 0 to 5 cpu cars
                            break;
                        case 2: // power-ups?
                            mainStorage.gameSaveData.quickRacePowerUps = (mainStorage.gameSaveData.quickRacePowerUps + 1) % 3;
                            break;
                        case 3: // starting grid
                            mainStorage.gameSaveData.quickRaceStartingGrid = (mainStorage.gameSaveData.quickRaceStartingGrid + 1) % 3;
                            break;
                        case 4: // number of laps
                            lapStep = 1;
                            break;
                        case 5: // CC
                            mainStorage.gameSaveData.quickRaceCC = (mainStorage.gameSaveData.quickRaceCC + 1) % 3;
                            break;
                    }
                }
                else if (titleScreenMenu == 6)
                {
                    switch (menuItemSelected)
                    {
                        case 2: // music in game
                            mainStorage.gameSaveData.inGameMusic = !mainStorage.gameSaveData.inGameMusic;
                            optionsChanged = true;
                            break;
                        case 3: // vertical splitscreen
                            mainStorage.gameSaveData.verticalSplitScreen = !mainStorage.gameSaveData.verticalSplitScreen;
                            optionsChanged = true;
                            break;
                    }
                }
                else if (titleScreenMenu == 14)
                {
                    if (menuItemSelected == 0) // choose another stat option
                        statisticsSelected = (statisticsSelected + 1) % 14;
                    else if (menuItemSelected == 1) // choose another player
                        statisticsPlayerSelected = (statisticsPlayerSelected + 1) % Math.Min(numberOfPlayers + 2, 5);
                    else if (menuItemSelected == 2) // choose orientation
                        statisticsOrientationSelected = (statisticsOrientationSelected + 1) % 4;
                    else if (menuItemSelected == 3) // choose speed
                        statisticsSpeedSelected = (statisticsSpeedSelected + 1) % 3;
                }
            }
            else if (Input.stateLeftShoulder(true))
            {
                // Left shoulder steps backward by adding the modulus minus one, which avoids the
                // negative remainders that C#'s % gives for negative numbers. For example, CPU
                // cars at 0: 0 + 5 = 5, and 5 % 6 = 5.
                if (titleScreenMenu == 4)
                {
                    switch (menuItemSelected)
                    {
                        case 1: // cpu cars
                            mainStorage.gameSaveData.quickRaceCPUCars = (mainStorage.gameSaveData.quickRaceCPUCars + 5) % 6; // 0 to 5 cpu cars
                            break;
                        case 2: // power-ups?
                            mainStorage.gameSaveData.quickRacePowerUps = (mainStorage.gameSaveData.quickRacePowerUps + 2) % 3; // equivalent to subtracting 1, due to above mod 
                            break;
                        case 3: // starting grid
                            mainStorage.gameSaveData.quickRaceStartingGrid = (mainStorage.gameSaveData.quickRaceStartingGrid + 2) % 3;
                            break;
                        case 4: // number of laps
                            lapStep = -1;
                            break;
                        case 5: // CC
                            mainStorage.gameSaveData.quickRaceCC = (mainStorage.gameSaveData.quickRaceCC + 2) % 3;
                            break;
                    }
                }
                else if (titleScreenMenu == 6)
                {
                    switch (menuItemSelected)
                    {
                        case 2: // music in game
                            mainStorage.gameSaveData.inGameMusic = !mainStorage.gameSaveData.inGameMusic;
                            optionsChanged = true;
                            break;
                        case 3: // vertical splitscreen
                            mainStorage.gameSaveData.verticalSplitScreen = !mainStorage.gameSaveData.verticalSplitScreen;
                            optionsChanged = true;
                            break;
                    }
                }
                else if (titleScreenMenu == 14)
                {
                    // The player choice steps back by adding the count minus one. With 2 players
                    // the step is Math.Min(3, 4) = 3 and the count is 4, so choice 0 moves to 3.
                    if (menuItemSelected == 0) // choose another stat option
                        statisticsSelected = (statisticsSelected + 13) % 14;
                    else if (menuItemSelected == 1) // choose another player
                        statisticsPlayerSelected = (statisticsPlayerSelected + Math.Min(numberOfPlayers + 1, 4)) % Math.Min(numberOfPlayers + 2, 5);
                    else if (menuItemSelected == 2) // choose orientation
                        statisticsOrientationSelected = (statisticsOrientationSelected + 3) % 4;
                    else if (menuItemSelected == 3) // choose speed
                        statisticsSpeedSelected = (statisticsSpeedSelected + 2) % 3;
                }
            }
            // Volume is a separate if, outside the chain above, so a shoulder press that cycles a
            // setting still reaches this check. These calls pass (false, 0) to Input instead of
            // (true).
            if (Input.stateRightShoulder(false, 0))
            {
                if (titleScreenMenu == 6)
                {
                    switch (menuItemSelected)
                    {
                        case 0:
                            adjustMusicVolume(true);
                            break;
                        case 1:
                            adjustSoundEffectVolume(true);
                            break;
                    }
                }
            }
            else if (Input.stateLeftShoulder(false, 0))
            {
                if (animationLoopCounter > 0)
                {
                    if (titleScreenMenu == 6)
                    {
                        switch (menuItemSelected)
                        {
                            case 0:
                                adjustMusicVolume(false);
                                break;
                            case 1:
                                adjustSoundEffectVolume(false);
                                break;
                        }
                    }
                }
            }
            // loop number of laps around to beginning if "left" or "right" caused it to go too high
            if (lapStep == 1)
                mainStorage.gameSaveData.quickRaceNumberOfLaps++;
            else if (lapStep == -1)
                mainStorage.gameSaveData.quickRaceNumberOfLaps--;
            // Snaps the lap count onto the ladder 1 to 6, 8, 10, 15, 20 and so on up to 50,
            // wrapping at both ends: 50 + 1 = 51 becomes 1, and 1 - 1 = 0 becomes 50. It runs on
            // every call, so a stored 0, 7 or 9 with no step pending is also moved, to 50, 6 or 8.
            switch (mainStorage.gameSaveData.quickRaceNumberOfLaps)
            {
                case 0:
                    mainStorage.gameSaveData.quickRaceNumberOfLaps = 50;
                    break;
                // 7 and 9 fall between rungs, and the step direction decides where they go: 6 + 1
                // = 7 becomes 8, and 8 - 1 = 7 becomes 6.
                case 7:
                    if (lapStep == 1)
                        mainStorage.gameSaveData.quickRaceNumberOfLaps = 8;
                    else
                        mainStorage.gameSaveData.quickRaceNumberOfLaps = 6;
                    break;
                case 9:
                    if (lapStep == 1)
                        mainStorage.gameSaveData.quickRaceNumberOfLaps = 10;
                    else
                        mainStorage.gameSaveData.quickRaceNumberOfLaps = 8;
                    break;
                // Above 10 the ladder moves in fives. Each step lands one past or one short of a
                // rung and is pushed to the next rung in that direction; for example, 10 + 1 = 11
                // becomes 15, and 15 - 1 = 14 becomes 10.
                case 14:
                    mainStorage.gameSaveData.quickRaceNumberOfLaps = 10;
                    break;
                case 11:
                case 19:
                    mainStorage.gameSaveData.quickRaceNumberOfLaps = 15;
                    break;
                case 16:
                case 24:
                    mainStorage.gameSaveData.quickRaceNumberOfLaps = 20;
                    break;
                case 21:
                case 29:
                    mainStorage.gameSaveData.quickRaceNumberOfLaps = 25;
                    break;
                case 26:
                case 34:
                    mainStorage.gameSaveData.quickRaceNumberOfLaps = 30;
                    break;
                case 31:
                case 39:
                    mainStorage.gameSaveData.quickRaceNumberOfLaps = 35;
                    break;
                case 36:
                case 44:
                    mainStorage.gameSaveData.quickRaceNumberOfLaps = 40;
                    break;
                // 46 and 49 mark the top of the ladder: 45 + 1 = 46 becomes 50, and 50 - 1 = 49
                // becomes 45.
                case 46:
                    mainStorage.gameSaveData.quickRaceNumberOfLaps = 50;
                    break;
                case 41:
                case 49:
                    mainStorage.gameSaveData.quickRaceNumberOfLaps = 45;
                    break;
                case 51:
                    mainStorage.gameSaveData.quickRaceNumberOfLaps = 1;
                    break;
            }
        }

    }
}
