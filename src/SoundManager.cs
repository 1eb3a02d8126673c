/*
 * Plays the game's audio through XNA's SoundEffect API: background tracks or random wind gusts,
 * one-shot effects placed in 3D, footsteps, and a river loop that fades with distance. LoadContent
 * must run first, since it creates the shared instance array and the water loop; LoadLevelContent
 * or LoadAllContent then adds level sounds, and an effect whose asset is not yet loaded cannot
 * play. Each frame Update moves the listener to the character, refreshes the water volume and
 * starts a queued song or a wind gust once the current track has stopped. It also times footsteps
 * by walk mode. Music, wind and effects share four instance slots, so when all four are busy new
 * effects are dropped and the next track waits. The playSong variants only queue an id for Update
 * to start.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

namespace Labyrinth
{
    /// <summary>
    /// Holds every loaded SoundEffect, plus the listener, the emitter and the timing state shared
    /// by the update, playback and loading methods.
    /// </summary>
    public class SoundManager
    {
        SoundEffect ambient_light;
        SoundEffect ambient_dark;
        SoundEffect theme;
		SoundEffect finale;
        SoundEffect buildupdown;

        /// <summary>
        /// Index into sounds of the slot started last by the music/wind logic; Update checks this
        /// slot to tell when the track has ended.
        /// </summary>
        int songIndex;
        /// <summary>
        /// Id of the last queued song that started, or -1 after a wind gust; playSong refuses to
        /// queue this id again straight away.
        /// </summary>
        int lastSong;
        /// <summary>
        /// Only Stopped and Playing are assigned here; Stopped means Update may start a new track
        /// on its next call.
        /// </summary>
        PlayState playing;

        /// <summary>
        /// Song id 0 to 4 waiting to be started by Update, or -1 when nothing is queued.
        /// </summary>
        int queuesong;

        Random rand;

        /// <summary>
        /// Volume given to a queued song when it starts; wind gusts always use 1.
        /// </summary>
        float volume;
        /// <summary>
        /// Last listener position as given to Update, already raised by 5 on Y.
        /// </summary>
        Vector3 charposition;

        /// <summary>
        /// Four playback slots shared by songs, wind and one-shot effects; a slot is reusable when
        /// it is null or its instance has stopped.
        /// </summary>
        SoundEffectInstance[] sounds;
        AudioListener listener;
        AudioEmitter emitter;

        SoundEffect[] wind;
        SoundEffect[] steps;
        TimeSpan walktime;
        /// <summary>
        /// 0 means standing, 1 means walking with a step every 0.66667 s, 2 means a step every 0.5
        /// s.
        /// </summary>
        int walkmode;
        /// <summary>
        /// Latest footstep instance, kept only so Stop can halt it.
        /// </summary>
        SoundEffectInstance feet;
        SoundEffect gate;

        SoundEffect water;
        SoundEffectInstance waterInstance;
        /// <summary>
        /// Centre and radius of the water source currently chosen by registerWater; a radius of 0
        /// means no source is registered.
        /// </summary>
        Vector3 waterPosition;
        float waterRadius;
        /// <summary>
        /// Volume last computed for the water loop; it drops by 0.01 on every Update so that a
        /// quieter source can take over through registerWater.
        /// </summary>
        float waterVolume;

        SoundEffect click, page_right, page_left;
        SoundEffect adultRoar;
        SoundEffect ravenscream;
        SoundEffect grinding;
        SoundEffect lever;
        SoundEffect metalwheel;
        SoundEffect door;
        SoundEffect growl;

        SoundEffect minotaur;
        SoundEffect beach;
        SoundEffect shatter;
        SoundEffect branchBreak, treeBreak;
        SoundEffect metalscreech;
        SoundEffect breakVase;
        SoundEffect fwoosh1, fwoosh2;
        SoundEffect shadowpit;
        SoundEffect trap;
        SoundEffect boardcreek;
        SoundEffect cawing;
        SoundEffect gasp;
        SoundEffect drama;

        /// <summary>
        /// Started is never assigned in this class.
        /// </summary>
        enum PlayState
        {
            Stopped=0,
            Playing,
            Started
        }

        /// <summary>
        /// The listener and emitter are created once and reused, and song, queue and history ids
        /// start at -1 to mean none.
        /// </summary>
        public SoundManager()
        {
            rand = new Random();
            playing = PlayState.Stopped;
            listener = new AudioListener();
            emitter = new AudioEmitter();
            queuesong = songIndex = -1;
            walkmode = 0;
            walktime = new TimeSpan();
            charposition = new Vector3();
            waterPosition = new Vector3();
            waterRadius = waterVolume = 0;
            // DistanceScale is a static setting, so it changes distance attenuation for every 3D
            // sound in the process, not just this manager's.
            SoundEffect.DistanceScale = 5f;
            lastSong = -1;
        }

        /// <summary>
        /// Loads the sounds every level needs, creates the water loop instance and allocates the
        /// four slots; Update, Stop and playSoundEffect all use these, so this must be called
        /// first. It always returns true.
        /// </summary>
        public bool LoadContent(ContentManager content)
        {
            ambient_light = content.Load<SoundEffect>("audio/Z AMBIENCE LIGHT");
            ambient_dark = content.Load<SoundEffect>("audio/Z AMBIENCE DARK N");
            theme = content.Load<SoundEffect>("audio/ZMAIN THEME VAR2");
            finale = content.Load<SoundEffect>("audio/labrynend");
            buildupdown = content.Load<SoundEffect>("audio/buildup_down");
            wind = new SoundEffect[5];
            wind[0] = content.Load<SoundEffect>("audio/AfternoonAmbientWindOneShot_01");
            wind[1] = content.Load<SoundEffect>("audio/AfternoonAmbientWindOneShot_02");
            wind[2] = content.Load<SoundEffect>("audio/AfternoonAmbientWindOneShot_03");
            wind[3] = content.Load<SoundEffect>("audio/AfternoonAmbientWindOneShot_04");
            wind[4] = content.Load<SoundEffect>("audio/AfternoonAmbientWindOneShot_05");

            steps = new SoundEffect[5];
            steps[0] = content.Load<SoundEffect>("audio/Footstep01");
            steps[1] = content.Load<SoundEffect>("audio/Footstep02");
            steps[2] = content.Load<SoundEffect>("audio/Footstep03");
            steps[3] = content.Load<SoundEffect>("audio/Footstep04");
            steps[4] = content.Load<SoundEffect>("audio/Footstep05");

            gate = content.Load<SoundEffect>("audio/Large Metal Rusty Door");
            water = content.Load<SoundEffect>("audio/River Noise");
            gasp = content.Load<SoundEffect>("audio/gasp");
            drama = content.Load<SoundEffect>("audio/drama");
            // A single water instance is reused for the whole run; Update restarts it and only its
            // volume changes.
            waterInstance = water.CreateInstance();
            sounds = new SoundEffectInstance[4];
            volume = 1;

            click = content.Load<SoundEffect>("audio/Click");
            page_right = content.Load<SoundEffect>("audio/page_right");
            page_left = content.Load<SoundEffect>("audio/page_left");

            return true;
        }


        /// <summary>
        /// Loads the extra effects for a level id, skipping any already loaded, so assets build up
        /// across levels and are never reloaded. Ids not listed here, such as 1, load nothing, and
        /// the method always returns true.
        /// </summary>
        public bool LoadLevelContent(ContentManager content, int levelid)
        {
            switch (levelid)
            {
                case 2:
                    if (grinding == null)
                    {
                        try
                        {
                            grinding = content.Load<SoundEffect>("audio/grind2");
                        }
                        catch (Exception)
                        {
                            grinding = content.Load<SoundEffect>("audio/grind2");
                        }       
                    }
                    if (treeBreak == null)
                    {
                        treeBreak = content.Load<SoundEffect>("audio/Tree Stress Cracking");
                    }
                    if (boardcreek == null)
                    {
                        boardcreek = content.Load <SoundEffect>("audio/shortboardcreek");
                    }
                    break;
                
                case 3:
                    if (door == null)
                    {
                        door = content.Load<SoundEffect>("audio/Old Door");
                    }
                    if (shatter == null)
                    {
                        shatter = content.Load<SoundEffect>("audio/Light Bulb Breaking");
                    }
                    break;
                case 4:
                    if (metalscreech == null)
                    {
                        metalscreech = content.Load<SoundEffect>("audio/break metal wall");
                    }
                    if (adultRoar == null)
                    {
                        adultRoar = content.Load<SoundEffect>("audio/adult");
                    }
                    break;
                case 5:
                    if (metalwheel == null)
                    {
                        metalwheel = content.Load<SoundEffect>("audio/metal wheel squeak");
                    }
                    if (lever == null)
                    {
                        lever = content.Load<SoundEffect>("audio/Metal Latch");
                    }
                    break;
                case 6:
                    if (metalwheel == null)
                    {
                        metalwheel = content.Load<SoundEffect>("audio/metal wheel squeak");
                    }
                    if (breakVase == null)
                    {
                        breakVase = content.Load<SoundEffect>("audio/Car Explosion");
                    }
                    if (door == null)
                    {
                        door = content.Load<SoundEffect>("audio/Old Door");
                    }
                    if (lever == null)
                    {
                        lever = content.Load<SoundEffect>("audio/Metal Latch");
                    }
                    break;
                case 7:
                    if (beach == null)
                    {
                        beach = content.Load<SoundEffect>("audio/Beach Waves");
                    }
                    if (fwoosh1 == null)
                    {
                        // fwoosh2 is loaded under the fwoosh1 null check, so the two are always
                        // set together.
                        fwoosh1 = content.Load<SoundEffect>("audio/med_whoosh_00");
                        fwoosh2 = content.Load<SoundEffect>("audio/short_whoosh_02");
                    }
                    if (trap == null)
                    {
                        trap = content.Load<SoundEffect>("audio/trap");
                    }
                    break;
                case 8:
                    if (fwoosh1 == null)
                    {
                        fwoosh1 = content.Load<SoundEffect>("audio/med_whoosh_00");
                        fwoosh2 = content.Load<SoundEffect>("audio/short_whoosh_02");
                    }
                    if (trap == null)
                    {
                        trap = content.Load<SoundEffect>("audio/trap");
                    }
                    if (breakVase == null)
                    {
                        breakVase = content.Load<SoundEffect>("audio/Car Explosion");
                    }
                    break;
                case 9:
                    if (grinding == null)
                    {
                        grinding = content.Load<SoundEffect>("audio/grind2");
                    }
                    if (shadowpit == null)
                    {
                        shadowpit = content.Load<SoundEffect>("audio/shadowpit");
                    }
                    if (branchBreak == null)
                    {
                        branchBreak = content.Load<SoundEffect>("audio/Branch Wood Stress Cracking");
                    }
                    if (growl == null)
                    {
                        growl = content.Load<SoundEffect>("audio/Monster Growl");
                    }
                    if (cawing == null)
                    {
                        cawing = content.Load<SoundEffect>("audio/cawing");
                    }
                    if (minotaur == null)
                    {
                        minotaur = content.Load<SoundEffect>("audio/dinosaur");
                    }
                    break;
                 case 10:
                    if (cawing == null)
                    {
                        cawing = content.Load<SoundEffect>("audio/cawing");
                    }
                    if (ravenscream == null)
                    {
                        ravenscream = content.Load<SoundEffect>("audio/Pterodactyl Scream v2");
                    }
                    if (fwoosh1 == null)
                    {
                        fwoosh1 = content.Load<SoundEffect>("audio/med_whoosh_00");
                        fwoosh2 = content.Load<SoundEffect>("audio/short_whoosh_02");
                    }
                    if (shadowpit == null)
                    {
                        shadowpit = content.Load<SoundEffect>("audio/shadowpit");
                    }
                    break;
            }

            return true;
        }

        /// <summary>
        /// Loads every level-specific effect not yet loaded, so every name handled by
        /// playSoundEffect can be played no matter which levels were loaded before.
        /// </summary>
        public void LoadAllContent(ContentManager content)
        {
            if (minotaur == null)
            {
                minotaur = content.Load<SoundEffect>("audio/dinosaur");
            }
            if (adultRoar == null)
            {
                adultRoar = content.Load<SoundEffect>("audio/adult");
            }
            if (grinding == null)
            {
                grinding = content.Load<SoundEffect>("audio/grind2");
            }
            if (treeBreak == null)
            {
                treeBreak = content.Load<SoundEffect>("audio/Tree Stress Cracking");
            }
            if (boardcreek == null)
            {
                boardcreek = content.Load<SoundEffect>("audio/shortboardcreek");
            }
            if (door == null)
            {
                door = content.Load<SoundEffect>("audio/Old Door");
            }
            if (shatter == null)
            {
                shatter = content.Load<SoundEffect>("audio/Light Bulb Breaking");
            }
            if (metalscreech == null)
            {
                metalscreech = content.Load<SoundEffect>("audio/break metal wall");
            }
            if (metalwheel == null)
            {
                metalwheel = content.Load<SoundEffect>("audio/metal wheel squeak");
            }
            if (lever == null)
            {
                lever = content.Load<SoundEffect>("audio/Metal Latch");
            }
            if (breakVase == null)
            {
                breakVase = content.Load<SoundEffect>("audio/Car Explosion");
            }
            if (beach == null)
            {
                beach = content.Load<SoundEffect>("audio/Beach Waves");
            }
            if (shadowpit == null)
            {
                shadowpit = content.Load<SoundEffect>("audio/shadowpit");
            }
            if (branchBreak == null)
            {
                branchBreak = content.Load<SoundEffect>("audio/Branch Wood Stress Cracking");
            }
            if (growl == null)
            {
                growl = content.Load<SoundEffect>("audio/Monster Growl");
            }
            if (ravenscream == null)
            {
                ravenscream = content.Load<SoundEffect>("audio/Pterodactyl Scream v2");
            }
            if (fwoosh1 == null)
            {
                fwoosh1 = content.Load<SoundEffect>("audio/med_whoosh_00");
                fwoosh2 = content.Load<SoundEffect>("audio/short_whoosh_02");
            }
            if (shadowpit == null)
            {
                shadowpit = content.Load<SoundEffect>("audio/shadowpit");
            }
            if (trap == null)
            {
                trap = content.Load<SoundEffect>("audio/trap");
            }
            if (cawing == null)
            {
                cawing = content.Load<SoundEffect>("audio/cawing");
            }
        }
        
        /// <summary>
        /// Call once per frame after LoadContent. position is the character position; it is raised
        /// by 5 on Y for the listener and lowered again before a footstep is placed.
        /// </summary>
        public void Update(Vector3 position, ref GameTime gametime)
        {
            walktime = walktime + gametime.ElapsedGameTime;
            position.Y += 5;
            // The listener and water volume are only recomputed when the character has moved, so
            // while it stands still waterInstance keeps its last volume even though waterVolume
            // keeps decaying.
            if (position != charposition)
            {
                listener.Position = position;
                charposition = position;
                waterVolume = computeWaterVolume(ref waterPosition, waterRadius);
                waterInstance.Volume = waterVolume;
            }

            // Play is called whenever the water is audible or its loop has stopped, so the river
            // restarts after each pass.
            if (waterVolume > 0 || waterInstance.State == SoundState.Stopped)
            {
                waterInstance.Play();
            }
            // Decays the stored volume by 0.01 per frame, clamped at 0; registerWater compares new
            // sources against this value, so a source that has not been refreshed loses priority
            // over time.
            waterVolume -= 0.01f;
            if (waterVolume < 0)
            {
                waterVolume = 0;
            }

            // The track counts as finished when its slot's instance reports Stopped.
            if (playing == PlayState.Playing)
            {
                if (sounds[songIndex].State == SoundState.Stopped)
                {
                    playing = PlayState.Stopped;
                }
            }
            if (playing == PlayState.Stopped)
            {
                //find wind instance slot
                int slot = -1;
                // Takes the first slot that is empty or stopped; if none is free, nothing starts
                // this frame and the check runs again on the next Update.
                for (int i = 0; i < sounds.Length && slot == -1; i++)
                {
                    if (sounds[i] == null || sounds[i].State == SoundState.Stopped)
                    {
                        slot = i;
                    }
                }
                // A queued song has priority over wind; lastSong records it so the same id can't
                // be queued again right after it plays.
                if (queuesong != -1 && slot != -1)
                {
                    switch (queuesong)
                    {
                        case 0:
                            sounds[slot] = ambient_light.CreateInstance();
                            break;
                        case 1:
                            sounds[slot] = ambient_dark.CreateInstance();
                            break;
                        case 2:
                            sounds[slot] = theme.CreateInstance();
                            break;
                        case 3: //finale
                            sounds[slot] = finale.CreateInstance();
                            break;
                        case 4:
                            sounds[slot] = buildupdown.CreateInstance();
                            break;
                    }
                    lastSong = queuesong;
                    queuesong = -1;
                    
                    playing = PlayState.Playing;
                    sounds[slot].Volume = volume;
                    sounds[slot].Play();
                    songIndex = slot;
                }
                else if (slot != -1)
                {
                    // With no song queued a random gust from the five wind clips fills the gap,
                    // and lastSong is cleared so any song may be queued next.
                    lastSong = -1;
                    sounds[slot] = wind[rand.Next(wind.Length)].CreateInstance();
                    playing = PlayState.Playing;
                    sounds[slot].Volume = 1;
                    sounds[slot].Play();
                    songIndex = slot;
                }
            }

            // walktime grows every frame; once it passes the mode's interval it resets and a
            // random footstep sounds at the unraised character position.
            if (walkmode == 1)
            {
                // walking
                if (walktime.TotalSeconds > 0.66667)
                {
                    walktime = new TimeSpan(0);
                    position.Y -= 5;
                    playStep(rand.Next(5), ref position);
                }
            }
            else if (walkmode == 2)
            {
                if (walktime.TotalSeconds > .5)
                {
                    walktime = new TimeSpan(0);
                    position.Y -= 5;
                    playStep(rand.Next(5), ref position);
                }
            }
        }

        /// <summary>
        /// Halts all slot instances, the last footstep and the water loop, and clears the water
        /// source and the queue. Update then sees the track as stopped and may start a wind gust on
        /// the next frame.
        /// </summary>
        public void Stop()
        {
            for (int i = 0; i < sounds.Length; i++)
            {
                if (sounds[i] != null)
                {
                    sounds[i].Stop();
                }
            }
            if (feet != null)
            {
                feet.Stop();
            }
            waterInstance.Stop();
            // A zero radius makes the next registerWater call take its source whatever its volume.
            waterRadius = 0;
            queuesong = -1;
        }

        /// <summary>
        /// rand.Next(12) yields 0 to 11 and only 0, 1 or 2 queue a song, so there is a 3 in 12
        /// chance of queuing ambient light, ambient dark or the theme.
        /// </summary>
        public void pickSong()
        {
            int song = rand.Next(12);
            if (song < 3)
            {
                playSong(song);
            }
        }

        /// <summary>
        /// Queues songid with a 1 in 10 chance; vol is stored only on that chance and is applied
        /// when Update starts the song.
        /// </summary>
        public void chancePlaySong(int songid, float vol)
        {
            if (rand.Next(10) == 0)
            {
                playSong(songid);
                volume = vol;
            }
        }

        /// <summary>
        /// vol is stored even when the song is not queued because it matches lastSong, so it will
        /// apply to whichever song starts next.
        /// </summary>
        public void playSong(int songid, float vol)
        {
            playSong(songid);
            volume = vol;
        }

        // songid selects the queued song - 0 to 4
        public void playSong(int songid)
        {
            // do not queue the song if it just played
            if (songid != lastSong)
            {
                queuesong = songid;
            }
        }

        /// <summary>
        /// Stops everything first, so the current track ends at once, then queues songid without
        /// the lastSong check; the next Update starts it in a freed slot.
        /// </summary>
        public void forcePlaySong(int songid)
        {
            Stop();
            queuesong = songid;
        }

        /// <summary>
        /// Creates a new instance for each step at the emitter position, then applies the fixed low
        /// volume after Apply3D.
        /// </summary>
        private void playStep(int step, ref Vector3 spot)
        {
            feet = steps[step].CreateInstance();
            emitter.Position = spot;
            feet.Apply3D(listener, emitter);

            feet.Volume = .15f; // volume down a bit
            feet.Play();
        }

        /// <summary>
        /// Plays a named effect in a free slot, or drops it when all four slots are busy. The click
        /// and page sounds play unpositioned at a fixed volume and return early; every other name
        /// is placed at source through the shared emitter at default volume. Level sounds must
        /// already be loaded.
        /// </summary>
        public void playSoundEffect(string soundname, Vector3 source)
        {
            int slot = -1;
            for (int i = 0; i < sounds.Length && slot == -1; i++)
            {
                if (sounds[i] == null || sounds[i].State == SoundState.Stopped)
                {
                    slot = i;
                }
            }
            if (slot == -1)
            {
                // no open slot for instance for the sound effect
                return;
            }
            switch (soundname)
            {
                case "click":
                case "Click":
                    sounds[slot] = click.CreateInstance();
                    sounds[slot].Volume = 0.3f;
                    sounds[slot].Play();
                    return;
                case "page_right":
                    sounds[slot] = page_right.CreateInstance();
                    sounds[slot].Volume = 0.5f;
                    sounds[slot].Play();
                    return;
                case "page_left":
                    sounds[slot] = page_left.CreateInstance();
                    sounds[slot].Volume = 0.5f;
                    sounds[slot].Play();
                    return;


                // These cases fall through to the 3D placement below the switch; several names map
                // to the same asset, such as "roar" and "minotaur".
                case "drama":
                    sounds[slot] = drama.CreateInstance();
                    break;
                case "adult":
                    sounds[slot] = adultRoar.CreateInstance();
                    break;
                case "roar":
                case "minotaur":
                    sounds[slot] = minotaur.CreateInstance();
                    break;
                case "caw":
                case "cawing":
                    sounds[slot] = cawing.CreateInstance();
                    break;
                case "gate":
                    sounds[slot] = gate.CreateInstance();
                    break;
                case "ravenscream":
                    sounds[slot] = ravenscream.CreateInstance();
                    break;
                case "grinding":
                    sounds[slot] = grinding.CreateInstance();
                    break;
                case "lever":
                    sounds[slot] = lever.CreateInstance();
                    break;
                case "metalwheel":
                    sounds[slot] = metalwheel.CreateInstance();
                    break;
                case "door":
                    sounds[slot] = door.CreateInstance();
                    break;
                case "growl":
                    sounds[slot] = growl.CreateInstance();
                    break;
                case "beach":
                    sounds[slot] = beach.CreateInstance();
                    break;
                case "shatter":
                    sounds[slot] = shatter.CreateInstance();
                    break;
                case "branchbreak":
                    sounds[slot] = branchBreak.CreateInstance();
                    break;
                case "treebreak":
                    sounds[slot] = treeBreak.CreateInstance();
                    break;
                case "metalscreech":
                    sounds[slot] = metalscreech.CreateInstance();
                    break;
                case "breakvase":
                    sounds[slot] = breakVase.CreateInstance();
                    break;
                case "fwoosh1":
                    sounds[slot] = fwoosh1.CreateInstance();
                    break;
                case "fwoosh2":
                    sounds[slot] = fwoosh2.CreateInstance();
                    break;
                case "shadowpit":
                    sounds[slot] = shadowpit.CreateInstance();
                    break;
                case "trap":
                    sounds[slot] = trap.CreateInstance();
                    break;
                case "boardcreek":
                case "boardcreak":
                    sounds[slot] = boardcreek.CreateInstance();
                    break;
                case "gasp":
                    sounds[slot] = gasp.CreateInstance();
                    // The gasp is placed 10 units below the given point.
                    source.Y -= 10;
                    break;
            }
            // The shared emitter is moved for each call; Apply3D reads it at that moment, so later
            // moves do not affect sounds already started.
            emitter.Position = source;
            sounds[slot].Apply3D(listener, emitter);
            sounds[slot].Play();
        }

        /// <summary>
        /// Maps an object id and action to an effect played at source. Action 0 never plays
        /// anything; id 4 plays only with action 2 and id 6 only with action 3; unknown ids play
        /// nothing. A busy slot array drops the sound as in the named overload.
        /// </summary>
        public void playSoundEffect(int objid, int action, Vector3 source)
        {
            if (action == 0) return;
            int slot = -1;
            for (int i = 0; i < sounds.Length && slot == -1; i++)
            {
                if (sounds[i] == null || sounds[i].State == SoundState.Stopped)
                {
                    slot = i;
                }
            }
            if (slot == -1)
            {
                // no open slot for instance for the sound effect
                return;
            }
            switch (objid)
            {
                case 203:
                    sounds[slot] = grinding.CreateInstance();
                    break;
                case 204:
                    sounds[slot] = treeBreak.CreateInstance(); // wood breaking 
                    break;
                case 306:
                    sounds[slot] = door.CreateInstance();
                    break;
                case 3:
                    sounds[slot] = gate.CreateInstance();
                    break;
                case 4:
                    if (action == 2)
                    {
                        sounds[slot] = trap.CreateInstance();
                        break;
                    }
                    else
                    {
                        // Setting slot to -1 marks no sound to play; the check after the switch
                        // then returns without touching the emitter.
                        slot = -1;
                        break;
                    }
                case 309:
                    sounds[slot] = shatter.CreateInstance();
                    break;
                case 13: // metal screek
                    sounds[slot] = metalscreech.CreateInstance();
                    break;
                case 505:
                    sounds[slot] = metalwheel.CreateInstance();
                    break;
                case 506:
                case 507:
                case 509:
                    sounds[slot] = lever.CreateInstance();
                    break;
                case 15:
                    sounds[slot] = shadowpit.CreateInstance();
                    break;
                case 6:
                    if (action == 3)
                    {
                        sounds[slot] = ravenscream.CreateInstance();
                        break;
                    }
                    else
                    {
                        slot = -1;
                        break;
                    }
                    
                case 603:
                    sounds[slot] = breakVase.CreateInstance();
                    break;
                case 909:
                    sounds[slot] = branchBreak.CreateInstance();
                    break;
                case 908:
                    sounds[slot] = grinding.CreateInstance();
                    break;
                default:
                    slot = -1;
                    break;
            }
            if (slot == -1)
            {
                return;
            }
            emitter.Position = source;
            sounds[slot].Apply3D(listener, emitter);
            sounds[slot].Play();
        }

        /// <summary>
        /// Only acts when the mode changes. Values 0 to 2 are stored and values of 3 or more become
        /// 0. Negative values are stored too but match neither moving branch in Update, so no steps
        /// play.
        /// </summary>
        public void setWalkMode(int wm)
        {
            if (walkmode != wm)
            {
                if (wm < 3)
                {
                    walkmode = wm;
                    if (wm !=0)
                    {
                        // Starting walktime at 433 ms makes the first step come sooner: after
                        // about 0.234 s in mode 1 (0.66667 - 0.433) or 0.067 s in mode 2.
                        walktime = new TimeSpan(0, 0, 0, 0, 433);
                    }
                    else
                    {
                        walktime = new TimeSpan(0);
                    }
                }
                else if (wm >= 3)
                {
                    walkmode = 0;
                }
            }
        }

        /// <summary>
        /// Returns 1 inside radius, a linear fade to 0 between radius and twice radius, and 0
        /// beyond that or when radius is 0. With radius 10 and a distance of 15 it gives 1 - (15 -
        /// 10) / 10 = 0.5.
        /// </summary>
        private float computeWaterVolume(ref Vector3 pos, float radius)
        {
            if(radius == 0)
            {
                return 0;
            }
            // charposition carries the +5 listener offset, so it is lowered for the distance and
            // restored afterwards to keep Update's change check exact.
            charposition.Y -= 5;
            float dist = (float)Math.Sqrt((pos.X - charposition.X) * (pos.X - charposition.X) +
                (pos.Y - charposition.Y) * (pos.Y - charposition.Y) +
                (pos.Z - charposition.Z) * (pos.Z - charposition.Z));
            charposition.Y += 5;
            if (dist < radius)
            {
                return 1;
            }
            else if (dist < radius * 2)
            {
                return (1 - (dist - radius) / radius);
            }
            return 0;
        }

        /// <summary>
        /// Offers a water source whose volume is measured from the last listener position. It
        /// replaces the current source when it is louder than the decayed stored volume or when
        /// none is registered. Update applies the new volume the next time the character moves.
        /// </summary>
        public void registerWater(ref Vector3 wpos, float radius)
        {
            float sourceVolume = computeWaterVolume(ref wpos, radius);
            if (sourceVolume > waterVolume || waterRadius == 0)
            {
                waterRadius = radius;
                waterPosition = wpos;
                waterVolume = sourceVolume;
            }
        }
    }
}
