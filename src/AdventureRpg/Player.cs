/*
 * Runs the player character each frame and draws it. Update reads the keyboard and gamepad once.
 * It counts down the millisecond timers, then handles movement, selection, pickup, talking, melee
 * swings, charging, casting and item use. After that it resolves weapon and magick projectiles
 * against tiles, enemies and NPCs, applies enemy hits, clamps the position to the map and pushes
 * the player out of collidable tiles. UpdateScene replaces input with scripted walking from the
 * active scene. LevelUp is reached from Update's hit handling whenever xp meets neededXp. The
 * countdown timers are the shared state: attackTimer locks out the whole input block, and
 * recastTimer gates both magicks and items.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;

namespace AdventureRpg {
    public class Player : Sprite {
        /// <summary>
        /// Magicks the player can cast. selectedMagick indexes this list, and Update walks all of
        /// it every frame to test and update each magick's particles.
        /// </summary>
        public List<Magick> magicks;
        /// <summary>
        /// Raised by LevelUp at levels 10, 25 and 40. Nothing in this class compares magicks.Count
        /// against it.
        /// </summary>
        public int maxMagicks;

        /// <summary>
        /// Update rebuilds this list each frame without entries whose count is 0, so it holds only
        /// usable items.
        /// </summary>
        public List<Item> items;
        /// <summary>
        /// Raised by LevelUp at levels 5, 20 and 35. It is not consulted anywhere in this class.
        /// </summary>
        public int maxItems;

        /// <summary>
        /// Millisecond cooldown shared by magick casting and item use. A cast sets it to the
        /// magick's recastTime and an item use sets it to 750, so neither kind of action can follow
        /// the other until it reaches 0.
        /// </summary>
        public int recastTimer;
        /// <summary>
        /// Adds up the milliseconds the flee input is held during a battle that has enemies. Any
        /// attack, charge, magick or item press clears it, and so does leaving the battle state.
        /// </summary>
        public int battleFleeTimer;

        /// <summary>
        /// Index into magicks. It wraps to 0 past the end and is forced to 0 when the list is
        /// empty.
        /// </summary>
        public int selectedMagick;
        /// <summary>
        /// Index into items. Update clamps it after expired items are removed, so it stays valid
        /// whenever items is non-empty.
        /// </summary>
        public int selectedItem;
        /// <summary>
        /// Index into the two-slot weapons array. It cycles 0, 1, 0 and is used for the swing, the
        /// hitbox, drawing and particle display.
        /// </summary>
        public int selectedWeapon;

        /// <summary>
        /// Millisecond cooldown between selection changes. Without it a held key would move the
        /// selection on every frame.
        /// </summary>
        public int switchTimer;

        /// <summary>
        /// Starts every current resource equal to its max and buffed value, so UpdateStats has
        /// nothing to clamp at first. The weapons array is created with both slots empty. Update
        /// reads weapons[0] and weapons[1] unconditionally, so both must be assigned before the
        /// first Update.
        /// </summary>
        public Player() {
            name = "Zachary Rickettz";

            texPath = "Rickettz";

            maxHp = 12;
            hp = maxHp;
            buffedHp = maxHp;

            maxMp = 12;
            mp = maxMp;
            buffedMp = maxMp;

            maxSp = 100;
            sp = maxSp;
            buffedSp = maxSp;

            level = 1;

            xp = 0;

            // XP is cumulative and never reset. LevelUp raises this threshold instead, so the
            // first level-up happens at 20 total xp.
            neededXp = 20;

            magicks = new List<Magick>();
            maxMagicks = 1;

            items = new List<Item>();
            maxItems = 1;

            // Two slots. The speed formula in Update weights slot 0 fully and slot 1 by half.
            weapons = new Weapon[2];

            pos = new Vector2(0, 0);

            walkSpeed = 2;

            // power counts hits landed and is capped by maxPower. Charging needs at least 32, and
            // powerLevel is only raised by LevelUp.
            powerLevel = 1;
            power = 0;


            // Keys are a state prefix (Walk, Run, Stand, Swing, Stun) followed by a direction.
            // Update builds keys by replacing the prefix and tests direction with Contains, so
            // every direction needs an entry for each prefix it can be switched to. The weapons
            // are given the same key, so their animation tables must match.
            animations = new Dictionary<string, Animation>();

            // Each direction uses its own 32-pixel row of the sheet: south, east, north and west
            // at y 0, 32, 64 and 96. The cells are 32 by 32.
            animations.Add("WalkSouth", new Animation(4, 100, new Vector2(0, 0), new Vector2(32, 32)));
            animations.Add("WalkEast", new Animation(4, 100, new Vector2(0, 32), new Vector2(32, 32)));
            animations.Add("WalkNorth", new Animation(4, 100, new Vector2(0, 64), new Vector2(32, 32)));
            animations.Add("WalkWest", new Animation(4, 100, new Vector2(0, 96), new Vector2(32, 32)));

            // Same rows as the Walk entries. They differ only in the second argument, 50 here
            // against 100.
            animations.Add("RunSouth", new Animation(4, 50, new Vector2(0, 0), new Vector2(32, 32)));
            animations.Add("RunEast", new Animation(4, 50, new Vector2(0, 32), new Vector2(32, 32)));
            animations.Add("RunNorth", new Animation(4, 50, new Vector2(0, 64), new Vector2(32, 32)));
            animations.Add("RunWest", new Animation(4, 50, new Vector2(0, 96), new Vector2(32, 32)));

            // Single-frame poses that use the first cell of each walking row.
            animations.Add("StandSouth", new Animation(1, 100, new Vector2(0, 0), new Vector2(32, 32)));
            animations.Add("StandEast", new Animation(1, 100, new Vector2(0, 32), new Vector2(32, 32)));
            animations.Add("StandNorth", new Animation(1, 100, new Vector2(0, 64), new Vector2(32, 32)));
            animations.Add("StandWest", new Animation(1, 100, new Vector2(0, 96), new Vector2(32, 32)));

            // Single-frame poses that use the second column of the sheet, apart from north. Their
            // shorter second argument feeds the attackTimer length computed when a swing starts.
            animations.Add("SwingSouth", new Animation(1, 40, new Vector2(32, 0), new Vector2(32, 32)));
            animations.Add("SwingEast", new Animation(1, 40, new Vector2(32, 32), new Vector2(32, 32)));
            animations.Add("SwingNorth", new Animation(1, 40, new Vector2(96, 64), new Vector2(32, 32)));
            animations.Add("SwingWest", new Animation(1, 40, new Vector2(32, 96), new Vector2(32, 32)));

            // Reuse the standing cells, so a stunned player looks like a standing one.
            animations.Add("StunSouth", new Animation(1, 100, new Vector2(0, 0), new Vector2(32, 32)));
            animations.Add("StunEast", new Animation(1, 100, new Vector2(0, 32), new Vector2(32, 32)));
            animations.Add("StunNorth", new Animation(1, 100, new Vector2(0, 64), new Vector2(32, 32)));
            animations.Add("StunWest", new Animation(1, 100, new Vector2(0, 96), new Vector2(32, 32)));

            // Facing south at rest. The attack hitbox and the slide both take their direction from
            // this name.
            currentAnimation = "StandSouth";
        }

        /// <summary>
        /// scene is passed by ref because talking to an NPC replaces it. gold is passed by ref so
        /// kill rewards reach the caller. mainItems is the shared inventory that pickups increment.
        /// mainMagicks is handed to LevelUp so it can unlock new magicks.
        /// </summary>
        public void Update(GameTime gametime, PlayerIndex pIndex, Map map, ref Scene scene, TEA.Sound sound, List<Item> mainItems, List<Magick> mainMagicks, ref int gold) {
            // Input is sampled once, so every check in this frame sees the same key and button
            // state.
            KeyboardState keyState = Keyboard.GetState();
            GamePadState padState = GamePad.GetState(pIndex);

            // FindAll returns a new list, so this reassigns items rather than trimming the old
            // list. An item used up last frame disappears before anything indexes it.
            items = items.FindAll(i1 => i1.count > 0);

            // Keeps the selection valid after removals. Example: three items with selectedItem 2,
            // and one runs out. Count becomes 2 and selectedItem drops to 1. An empty list forces
            // 0, and every later read of items[selectedItem] first checks Count.
            if (items.Count > 0) {
                if (selectedItem > items.Count - 1) {
                    selectedItem = items.Count - 1;
                }
            }
            else {
                selectedItem = 0;
            }

            // Each timer loses the frame's elapsed milliseconds and is floored at 0, so "== 0"
            // means ready. TimeSpan.Milliseconds is only the millisecond component, which equals
            // the total for frames shorter than a second.
            switchTimer -= gametime.ElapsedGameTime.Milliseconds;
            if (switchTimer <= 0) { switchTimer = 0; }

            recoverTimer -= gametime.ElapsedGameTime.Milliseconds;
            if (recoverTimer <= 0) { recoverTimer = 0; }

            recastTimer -= gametime.ElapsedGameTime.Milliseconds;
            if (recastTimer <= 0) { recastTimer = 0; }

            chargeTimer -= gametime.ElapsedGameTime.Milliseconds;
            if (chargeTimer <= 0) { chargeTimer = 0; }

            // Stamina regenerates every 300 ms by 1% of buffedSp, truncated, and never by less
            // than 1. Examples: buffedSp 250 gives +2, 100 gives +1, and 50 gives 0.5, which
            // truncates to 0, so the else branch adds 1. Either way sp is capped at buffedSp.
            if (recoverTimer == 0) {
                recoverTimer = 300;

                if (((int)(buffedSp * 0.01f)) > 0) {
                    sp += (int)(buffedSp * 0.01f);
                    if (sp >= buffedSp) {
                        sp = buffedSp;
                    }
                }
                else {
                    sp += 1;
                    if (sp >= buffedSp) {
                        sp = buffedSp;
                    }
                }
            }


            // attackTimer gates the input block below. slideTimer limits the forward lunge to the
            // start of a swing.
            attackTimer -= gametime.ElapsedGameTime.Milliseconds;
            if (attackTimer <= 0) { attackTimer = 0; }

            slideTimer -= gametime.ElapsedGameTime.Milliseconds;
            if (slideTimer <= 0) { slideTimer = 0; }

            // While above 0, enemy weapon hits and self-targeted magicks are skipped, and the
            // sprite flickers.
            invincibleTimer -= gametime.ElapsedGameTime.Milliseconds;
            if (invincibleTimer <= 0) { invincibleTimer = 0; }

            flashTimer -= gametime.ElapsedGameTime.Milliseconds;
            if (flashTimer <= 0) { flashTimer = 0; }

            // While charging, the tint alternates between two greens every 150 ms, and each change
            // costs 1 power. From white, the first test sets dark green and starts the timer, so
            // the second test is skipped. When the timer next expires, only the second test
            // matches and sets light green. Example: power 40 sustains about 6 seconds of charge
            // before the check below ends it.
            if (isCharging) {
                if (flashTimer == 0) {
                    if (flashColor == Color.White || flashColor == new Color(200, 255, 200)) {
                        flashColor = new Color(100, 200, 100);
                        flashTimer = 150;

                        power -= 1;
                        if (power <= 0) { power = 0; }
                    }
                }
                if (flashTimer == 0 && (flashColor == Color.White || flashColor == new Color(100, 200, 100))) {
                    flashColor = new Color(200, 255, 200);
                    flashTimer = 150;

                    power -= 1;
                    if (power <= 0) { power = 0; }
                }
            }
            else if (invincibleTimer > 0) {
                if (flashTimer == 0) {
                    if (flashColor == Color.White || flashColor == new Color(255, 255, 255)) {
                        flashColor = new Color(200, 200, 200);
                        flashTimer = 50;
                    }
                }
                if (flashTimer == 0) {
                    if (flashColor == Color.White || flashColor == new Color(200, 200, 200)) {
                        flashColor = new Color(255, 255, 255);
                        flashTimer = 50;
                    }
                }
            }
            else {
                // With no charge and no invincibility the tint is reset, so the next flicker
                // always starts from white.
                flashColor = Color.White;
                flashTimer = 0;
            }

            // Charging ends as soon as the drain in the tint cycle empties power. Charging can
            // only start at 32 or more.
            if (power == 0) {
                isCharging = false;
            }

            //Attacking

            if (attackTimer == 0) {
                // The R key or both triggers count toward fleeing, but only while the map has
                // enemies. This whole block runs only while attackTimer is 0, so a swing, pickup
                // or talk freezes movement and every other action until it expires.
                if (keyState.IsKeyDown(Keys.R) || (padState.IsButtonDown(Buttons.LeftTrigger) && padState.IsButtonDown(Buttons.RightTrigger))) {
                    if (map.enemies.Count > 0) {
                        battleFleeTimer += gametime.ElapsedGameTime.Milliseconds;
                    }
                }
                // The count is cleared when either trigger is up and either R is up or a flash is
                // running. So holding both triggers keeps counting even while flashing, but
                // holding R alone does not.
                if (padState.IsButtonUp(Buttons.LeftTrigger) || padState.IsButtonUp(Buttons.RightTrigger)) {
                    if (keyState.IsKeyUp(Keys.R) || flashTimer != 0) {
                        battleFleeTimer = 0;
                    }
                }
                if (Main.currentState != Main.CurrentState.Battle) { battleFleeTimer = 0; }

                // Movement speed scaled by both weapons, with slot 1 counted at half. With both
                // changeSpeed values at 0 this equals walkSpeed. The result is also the step used
                // to push the player out of tiles later in the frame.
                buffedSpeed = walkSpeed * (1 + weapons[0].changeSpeed + (weapons[1].changeSpeed / 2));

                // The four directions are tested independently, so diagonals move on both axes at
                // full speed. The last matching test sets the animation, so up plus right ends as
                // "WalkEast".
                if (keyState.IsKeyDown(Keys.Up) || padState.ThumbSticks.Left.Y > 0.5f) {
                    pos.Y -= buffedSpeed;
                    currentAnimation = "WalkNorth";
                }

                if (keyState.IsKeyDown(Keys.Down) || padState.ThumbSticks.Left.Y < -0.5f) {
                    pos.Y += buffedSpeed;
                    currentAnimation = "WalkSouth";
                }

                if (keyState.IsKeyDown(Keys.Left) || padState.ThumbSticks.Left.X < -0.5f) {
                    pos.X -= buffedSpeed;
                    currentAnimation = "WalkWest";
                }

                if (keyState.IsKeyDown(Keys.Right) || padState.ThumbSticks.Left.X > 0.5f) {
                    pos.X += buffedSpeed;
                    currentAnimation = "WalkEast";
                }

                // Only one cooldown covers all selection keys, so after any change all of them
                // wait for switchTimer.
                if (switchTimer == 0) {

                    // Steps backward through items and wraps to the last entry. It is keyboard
                    // only and has the shorter 150 ms cooldown.
                    if (keyState.IsKeyDown(Keys.W)) {
                        selectedItem--;
                        if (items.Count > 0) {
                            if (selectedItem < 0) {
                                selectedItem = items.Count - 1;
                            }
                        }
                        else {
                            selectedItem = 0;
                        }

                        switchTimer = 150;
                    }
                    // Steps forward through items and wraps to 0 past the end. Example: with 2
                    // items, selections go 0, 1, 0.
                    if (keyState.IsKeyDown(Keys.S) || padState.IsButtonDown(Buttons.LeftShoulder)) {
                        selectedItem++;
                        if (items.Count > 0) {
                            if (selectedItem > items.Count - 1) {
                                selectedItem = 0;
                            }
                        }
                        else {
                            selectedItem = 0;
                        }

                        switchTimer = 300;
                    }
                    // Steps forward through magicks with wrap. An empty list keeps the index at 0.
                    if (keyState.IsKeyDown(Keys.D) || padState.IsButtonDown(Buttons.RightShoulder)) {
                        selectedMagick++;
                        if (magicks.Count > 0) {
                            if (selectedMagick > magicks.Count - 1) {
                                selectedMagick = 0;
                            }
                        }
                        else {
                            selectedMagick = 0;
                        }

                        switchTimer = 300;
                    }
                    // Weapon switching is refused while charging, so the weapon that was charged
                    // is the one that releases. With two slots the index alternates 0 and 1.
                    if (keyState.IsKeyDown(Keys.X) || padState.IsButtonDown(Buttons.RightStick)) {
                        if (!isCharging) {
                            selectedWeapon++;
                            if (selectedWeapon > weapons.Length - 1) {
                                selectedWeapon = 0;
                            }

                            switchTimer = 300;
                        }
                    }
                }


                // Set by a pickup or a talk so that the same press does not also start an attack
                // further down.
                bool interacted = false;
                // Pickups happen only while exploring, with no scene running and the scene
                // cooldown at 0.
                if (keyState.IsKeyDown(Keys.Space) || padState.IsButtonDown(Buttons.A)) {
                    if (Main.currentState == Main.CurrentState.Explore) {
                        if (!scene.on) {
                            if (scene.timer == 0) {

                                // After Remove the index is decremented so the loop re-examines
                                // the slot that just shifted down. Example: map items 0 and 1 both
                                // overlap the player. Removing 0 makes i -1, the loop increments
                                // it to 0, and the former item 1 is tested.
                                for (int i = 0; i < map.items.Count; i++) {

                                    if (collision.Intersects(map.items[i].collision)) {
                                        // Matching is by name. Every inventory entry with that
                                        // name gains 1, each with its own floating label. The map
                                        // item is removed even when no entry matches.
                                        foreach (Item item in mainItems) {
                                            if (item.name == map.items[i].name) {
                                                item.Add(1);

                                                map.counters.Add(new Counter(map.items[i].name ?? "", pos + new Vector2(0, -32), Color.White));
                                            }
                                        }

                                        map.items.Remove(map.items[i--]);
                                        interacted = true;
                                        // The 500 ms lockout stops a held press from collecting
                                        // again or falling through to the talk and attack checks.
                                        attackTimer = 500;
                                    }
                                }
                            }
                        }
                    }
                }

                // Talking only happens if no pickup occurred this frame, and the pickup's lockout
                // also blocks it through attackTimer.
                if (keyState.IsKeyDown(Keys.Space) || padState.IsButtonDown(Buttons.A)) {
                    if (interacted == false) {
                        if (attackTimer == 0) {
                            if (Main.currentState == Main.CurrentState.Explore) {
                                if (!scene.on) {

                                    if (scene.timer == 0) {
                                        // Every overlapping NPC that is not done is processed. If
                                        // several overlap, the last one processed leaves its scene
                                        // in place.
                                        foreach (Npc npc in map.npcs) {
                                            if (!npc.isDone && collision.Intersects(npc.collision)) {

                                                try {
                                                    // A non-empty scene string starts that scene with a
                                                    // 500 ms input lockout. An empty string gives a
                                                    // default Scene and no lockout.
                                                    if (npc.scenes[npc.scenePlace] != "") {
                                                        scene = new Scene(npc.scenes[npc.scenePlace]);
                                                        attackTimer = 500;
                                                    }
                                                    else {
                                                        scene = new Scene();
                                                        attackTimer = 0;
                                                    }

                                                    interacted = true;
                                                }
                                                catch {
                                                    //scenePlace may point past the end of the npc's scenes
                                                }

                                                // This is set for each touched NPC, and the pickup
                                                // and talk checks require scene.timer 0, so they
                                                // stay blocked until it is cleared.
                                                scene.timer = 300;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Any attack press cancels flee progress, even when the swing itself does not
                // happen.
                if (keyState.IsKeyDown(Keys.Space) || padState.IsButtonDown(Buttons.A)) {
                    battleFleeTimer = 0;

                    if (interacted == false) {
                        if (attackTimer == 0) {
                            // A swing needs sp of at least the weapon's weight, and the weight is
                            // paid afterwards. With too little stamina the press does nothing.
                            if (sp >= weapons[selectedWeapon].weight) {

                                // Releasing a charge sets a bonus of attack*2 + attack*(power/32 +
                                // 1). Example: attack 3 and power 64 give 6 + 3*3 = 15 extra
                                // damage. The bonus stays until the reset at the end of Update.
                                if (isCharging) {
                                    isCharging = false;
                                    weapons[selectedWeapon].attackCharge = weapons[selectedWeapon].attack * 2 + (weapons[selectedWeapon].attack * ((power / 32) + 1));
                                }

                                // pos is the sprite's bottom-center, so the box is placed from it
                                // in the facing direction. Example for a 32 by 32 frame at (100,
                                // 200) with range 20: South (84, 200, 32, 20), North (84, 148, 32,
                                // 20), East (116, 168, 20, 32), West (64, 168, 20, 32).
                                if (currentAnimation.Contains("South")) {
                                    weapons[selectedWeapon].attackCollision = new Rectangle((int)pos.X - animations[currentAnimation].result.Width / 2, (int)pos.Y, 32, weapons[selectedWeapon].range);
                                }
                                if (currentAnimation.Contains("North")) {
                                    weapons[selectedWeapon].attackCollision = new Rectangle((int)pos.X - animations[currentAnimation].result.Width / 2, (int)pos.Y - animations[currentAnimation].result.Height - weapons[selectedWeapon].range, 32, weapons[selectedWeapon].range);
                                }
                                if (currentAnimation.Contains("East")) {
                                    weapons[selectedWeapon].attackCollision = new Rectangle((int)pos.X + animations[currentAnimation].result.Width / 2, (int)pos.Y - animations[currentAnimation].result.Height, weapons[selectedWeapon].range, 32);
                                }
                                if (currentAnimation.Contains("West")) {
                                    weapons[selectedWeapon].attackCollision = new Rectangle((int)pos.X - animations[currentAnimation].result.Width / 2 - weapons[selectedWeapon].range, (int)pos.Y - animations[currentAnimation].result.Height, weapons[selectedWeapon].range, 32);
                                }

                                // Keeps the direction and swaps the state to Swing. The facing
                                // chosen above therefore decides both the animation and the
                                // hitbox.
                                currentAnimation = currentAnimation.Replace("Walk", "Swing");
                                currentAnimation = currentAnimation.Replace("Run", "Swing");
                                currentAnimation = currentAnimation.Replace("Stand", "Swing");

                                // Lockout length is frameRate*(maxFrames + 1) + 200. Example:
                                // frameRate 40 and maxFrames 1 give 280 ms. The weapon's animation
                                // table must contain the Swing key.
                                attackTimer = weapons[selectedWeapon].animations[currentAnimation].frameRate * (weapons[selectedWeapon].animations[currentAnimation].maxFrames + 1) + 200;
                                weapons[selectedWeapon].animations[currentAnimation].Reset();

                                // Cannot go negative given the check above. The floor keeps sp at
                                // 0 or more if that check changes.
                                sp -= weapons[selectedWeapon].weight;
                                if (sp < 0) { sp = 0; }

                                // Starts a 50 ms forward lunge, applied in the slide section
                                // below.
                                slideTimer = 50;

                                //Particle
                                if (weapons[selectedWeapon].particleTex != null) {
                                    // Only weapons with a particle texture fire a projectile. Its
                                    // collisions are handled in the weapons section below.
                                    weapons[selectedWeapon].particles.Add(new Particle(weapons[selectedWeapon].pos, currentAnimation, 5, weapons[selectedWeapon].range));
                                }

                                sound.PlaySfx(weapons[selectedWeapon].attackSound);
                            }
                        }
                    }
                }

                //Charging

                if (keyState.IsKeyDown(Keys.RightAlt) || padState.IsButtonDown(Buttons.Y)) {
                    // Charging needs at least 32 power. Once started, the tint cycle drains it and
                    // ends the charge at 0.
                    battleFleeTimer = 0;

                    if (power >= 32) {
                        if (!isCharging) {
                            isCharging = true;
                        }
                    }
                }

                //Magick

                if (keyState.IsKeyDown(Keys.LeftAlt) || padState.IsButtonDown(Buttons.X)) {
                    battleFleeTimer = 0;

                    // Casting needs the recast cooldown at 0, a non-empty list and enough mp for
                    // the selected magick.
                    if (recastTimer == 0) {
                        if (magicks.Count > 0) {
                            if (mp >= magicks[selectedMagick].mpCost) {
                                // fireType chooses the spread. 1 fires one particle forward. 2
                                // fires a pair with offsets -18 and 18. 3 fires that pair plus a
                                // centre particle. 4 fires along all four axes. 5 fires left and
                                // right only. Any other value spawns nothing, but the recast time
                                // and mp cost below still apply.
                                if (magicks[selectedMagick].fireType == 1) {
                                    magicks[selectedMagick].particles.Add(new Particle(pos, currentAnimation, magicks[selectedMagick].speed, magicks[selectedMagick].castLife));
                                }
                                if (magicks[selectedMagick].fireType == 2) {
                                    magicks[selectedMagick].particles.Add(new Particle(pos, -18, currentAnimation, magicks[selectedMagick].speed, magicks[selectedMagick].castLife));
                                    magicks[selectedMagick].particles.Add(new Particle(pos, 18, currentAnimation, magicks[selectedMagick].speed, magicks[selectedMagick].castLife));
                                }
                                if (magicks[selectedMagick].fireType == 3) {
                                    magicks[selectedMagick].particles.Add(new Particle(pos, -18, currentAnimation, magicks[selectedMagick].speed, magicks[selectedMagick].castLife));
                                    magicks[selectedMagick].particles.Add(new Particle(pos, currentAnimation, magicks[selectedMagick].speed, magicks[selectedMagick].castLife));
                                    magicks[selectedMagick].particles.Add(new Particle(pos, 18, currentAnimation, magicks[selectedMagick].speed, magicks[selectedMagick].castLife));
                                }
                                if (magicks[selectedMagick].fireType == 4) {
                                    magicks[selectedMagick].particles.Add(new Particle(pos, currentAnimation, new Vector2(magicks[selectedMagick].speed, 0), magicks[selectedMagick].castLife));
                                    magicks[selectedMagick].particles.Add(new Particle(pos, currentAnimation, new Vector2(-magicks[selectedMagick].speed, 0), magicks[selectedMagick].castLife));
                                    magicks[selectedMagick].particles.Add(new Particle(pos, currentAnimation, new Vector2(0, magicks[selectedMagick].speed), magicks[selectedMagick].castLife));
                                    magicks[selectedMagick].particles.Add(new Particle(pos, currentAnimation, new Vector2(0, -magicks[selectedMagick].speed), magicks[selectedMagick].castLife));
                                }
                                if (magicks[selectedMagick].fireType == 5) {
                                    magicks[selectedMagick].particles.Add(new Particle(pos, currentAnimation, new Vector2(magicks[selectedMagick].speed, 0), magicks[selectedMagick].castLife));
                                    magicks[selectedMagick].particles.Add(new Particle(pos, currentAnimation, new Vector2(-magicks[selectedMagick].speed, 0), magicks[selectedMagick].castLife));
                                }

                                // Both the cooldown and the cost come from the selected magick and
                                // are applied once per cast, whatever the number of particles.
                                recastTimer = magicks[selectedMagick].recastTime;
                                mp -= magicks[selectedMagick].mpCost;

                                sound.PlaySfx(magicks[selectedMagick].attackSound);
                            }
                        }
                    }
                }

                if (keyState.IsKeyDown(Keys.LeftControl) || padState.IsButtonDown(Buttons.B)) {
                    battleFleeTimer = 0;

                    if (recastTimer == 0) {
                        // Item use shares recastTimer with magicks. An item whose count hits 0
                        // here is dropped by the next frame's FindAll.
                        if (items.Count > 0) {
                            if (items[selectedItem].count > 0) {
                                // The item receives the player itself, so it can change the
                                // player's stats directly.
                                items[selectedItem].Use(this);

                                recastTimer = 750;

                                sound.PlaySfx(items[selectedItem].useSound);

                                // Labels appear only for positive recovery values. The HP label
                                // sits at the player and the MP label 16 px to the right.
                                if (items[selectedItem].hpRecover > 0) { map.counters.Add(new Counter(Math.Abs(items[selectedItem].hpRecover), pos, Color.YellowGreen)); }
                                if (items[selectedItem].mpRecover > 0) { map.counters.Add(new Counter(Math.Abs(items[selectedItem].mpRecover), pos + new Vector2(16, 0), Color.BlueViolet)); }
                            }
                        }
                    }
                }
            }

            //Weapons

            foreach (Weapon w in weapons) {
                // Projectiles of both weapons are tested, not only the selected one. Each one is
                // checked against every tile in all three layers, so the cost per frame grows with
                // particles times tiles. A particle touching several collidable tiles adds one
                // explosion and one sound per tile.
                foreach (Particle pa in w.particles) {
                    // The loop bounds come from GetLowerBound and GetUpperBound, so the scan
                    // covers the whole 3D array whatever its size.
                    Tile[,,] tiles = map.tiles;
                    int uboundX = tiles.GetUpperBound(0);
                    int uboundY = tiles.GetUpperBound(1);
                    int uboundZ = tiles.GetUpperBound(2);

                    for (int x1 = tiles.GetLowerBound(0); x1 <= uboundX; x1++) {
                        for (int y1 = tiles.GetLowerBound(1); y1 <= uboundY; y1++) {
                            for (int z1 = tiles.GetLowerBound(2); z1 <= uboundZ; z1++) {
                                Tile tile = tiles[x1, y1, z1];
                                if (tile.collidable) {
                                    if (tile.collision.Intersects(pa.collision)) {
                                        pa.isDone = true;

                                        w.explosions.Add(new Explosion(w.explosionType, currentAnimation, pa.pos));

                                        sound.PlaySfx(w.hitSound);
                                    }
                                }
                            }
                        }
                    }

                    // Only enemies with invincibleTimer 0 can be hit. Each hit adds 1 power up to
                    // maxPower, which is how charging becomes available.
                    foreach (Enemy enemy in map.enemies) {
                        if (enemy.invincibleTimer == 0) {
                            if (pa.collision.Intersects(enemy.collision)) {
                                power += 1;
                                if (power > maxPower) { power = maxPower; }

                                // Damage includes any charge bonus released by the last swing. hp
                                // is floored at 0.
                                enemy.hp -= w.attack + w.attackCharge;
                                if (enemy.hp <= 0) {
                                    enemy.hp = 0;
                                }
                                if (enemy.hp == 0) {
                                    map.rand.Next(enemy.itemReward.Length);
                                    // Drops come from the enemy's reward list when its first entry
                                    // is non-empty.
                                    if (enemy.itemReward[0] != "") {
                                        map.SpawnItem(enemy.itemReward, enemy.pos);
                                    }
                                }
                                // 300 ms of enemy invulnerability keeps one overlap from dealing
                                // damage on every frame.
                                enemy.invincibleTimer = 300;

                                // Bravery falls by the damage dealt and stunResist falls by the
                                // weapon's stun. Either reaching 0 starts the enemy's stun timer,
                                // unless it is already running. Example: stunResist 5 and stun 2
                                // give 3, then 1, then 0 on the third hit.
                                enemy.bravery -= w.attack + w.attackCharge;
                                if (enemy.bravery <= 0) {
                                    enemy.bravery = 0;
                                }
                                enemy.stunResist -= w.stun;
                                if (enemy.stunResist <= 0) { enemy.stunResist = 0; }
                                if (enemy.stunResist == 0 || enemy.bravery == 0) {
                                    if (enemy.recoverTimer == 0) {
                                        enemy.recoverTimer = enemy.stunRate;
                                    }
                                }

                                // Marking the particle done does not stop this loop, so one
                                // particle can still strike other overlapping enemies this frame.
                                pa.isDone = true;

                                w.explosions.Add(new Explosion(w.explosionType, currentAnimation, pa.pos));

                                // The damage label appears at the enemy and the stun label 16 px
                                // to its right.
                                if (w.attack != 0) { map.counters.Add(new Counter(Math.Abs(w.attack + w.attackCharge), enemy.pos, Color.White)); }
                                if (w.stun != 0) { map.counters.Add(new Counter(Math.Abs(w.stun), enemy.pos + new Vector2(16, 0), Color.Yellow)); }

                                sound.PlaySfx(w.hitSound);

                                // A killing hit grants the enemy's xp and gold and shows a gold
                                // label.
                                if (enemy.hp <= 0) {
                                    xp += enemy.xp;
                                    gold += enemy.goldReward;

                                    map.counters.Add(new Counter("+" + enemy.goldReward + " G", enemy.pos + new Vector2(16, 0), new Color(255, 255, 0)));
                                }

                                // At most one level is gained per hit, because LevelUp raises
                                // neededXp only once per call. Any remaining surplus is checked
                                // again on the next hit.
                                if (xp >= neededXp) {
                                    LevelUp(map, ref mainMagicks);
                                }
                            }
                        }
                    }

                    // NPC hits use the same damage but give no power, xp or gold. hp is clamped to
                    // 0..maxHp, so a negative attack would heal up to maxHp. At 0 hp one name is
                    // picked at random from itemNames and spawned with the NPC's spawnChance.
                    foreach (Npc npc in map.npcs) {
                        if (!npc.isDone) {
                            if (npc.attackable) {
                                if (npc.invincibleTimer == 0) {
                                    if (pa.collision.Intersects(npc.collision)) {

                                        npc.hp -= w.attack + w.attackCharge;
                                        if (npc.hp <= 0) { npc.hp = 0; }
                                        if (npc.hp >= npc.maxHp) { npc.hp = npc.maxHp; }
                                        if (npc.hp == 0) {
                                            if (npc.itemNames[0] != "") {
                                                map.SpawnItem(npc.itemNames[map.rand.Next(npc.itemNames.Length)], npc.spawnChance, npc.pos);
                                            }
                                        }

                                        npc.invincibleTimer = 300;

                                        pa.isDone = true;

                                        w.explosions.Add(new Explosion(w.explosionType, currentAnimation, pa.pos));

                                        sound.PlaySfx(w.hitSound);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //Magicks

            foreach (Magick m in magicks) {
                // Non-self magicks collide with tiles, enemies and attackable NPCs. Self magicks
                // affect only the player.
                foreach (Particle particle in m.particles) {
                    if (!m.self) {
                        Tile[,,] tiles = map.tiles;
                        int uboundX = tiles.GetUpperBound(0);
                        int uboundY = tiles.GetUpperBound(1);
                        int uboundZ = tiles.GetUpperBound(2);

                        for (int x1 = tiles.GetLowerBound(0); x1 <= uboundX; x1++) {
                            for (int y1 = tiles.GetLowerBound(1); y1 <= uboundY; y1++) {
                                for (int z1 = tiles.GetLowerBound(2); z1 <= uboundZ; z1++) {
                                    Tile tile = tiles[x1, y1, z1];
                                    if (tile.collidable) {
                                        if (tile.collision.Intersects(particle.collision)) {
                                            particle.isDone = true;

                                            m.explosions.Add(new Explosion(m.explosionType, currentAnimation, particle.pos));

                                            sound.PlaySfx(m.hitSound);
                                        }
                                    }
                                }
                            }
                        }

                        foreach (Enemy enemy in map.enemies) {
                            if (enemy.invincibleTimer == 0) {
                                if (particle.collision.Intersects(enemy.collision)) {
                                    power += 1;
                                    if (power > maxPower) { power = maxPower; }

                                    // Magick hits reduce hp and mp but do not touch bravery or
                                    // stunResist. hp and mp are clamped to 0..max, so a negative
                                    // damage value heals.
                                    enemy.hp -= m.hpDamage;
                                    if (enemy.hp <= 0) {
                                        enemy.hp = 0;
                                    }
                                    if (enemy.hp == 0) {
                                        map.rand.Next(enemy.itemReward.Length);
                                        if (enemy.itemReward[0] != "") {
                                            map.SpawnItem(enemy.itemReward, enemy.pos);
                                        }
                                    }
                                    if (enemy.hp >= enemy.maxHp) {
                                        enemy.hp = enemy.maxHp;
                                    }

                                    enemy.mp -= m.mpDamage;
                                    if (enemy.mp <= 0) {
                                        enemy.mp = 0;
                                    }
                                    if (enemy.mp >= enemy.maxMp) {
                                        enemy.mp = enemy.maxMp;
                                    }

                                    enemy.invincibleTimer = 300;

                                    particle.isDone = true;

                                    m.explosions.Add(new Explosion(m.explosionType, currentAnimation, particle.pos));

                                    map.counters.Add(new Counter(Math.Abs(m.hpDamage), enemy.pos, Color.White));

                                    sound.PlaySfx(m.hitSound);

                                    // A magick kill grants xp only. No gold is added and no gold
                                    // label is shown.
                                    if (enemy.hp <= 0) {
                                        xp += enemy.xp;
                                    }

                                    if (xp >= neededXp) {
                                        LevelUp(map, ref mainMagicks);
                                    }
                                }
                            }
                        }

                        // Same handling as the weapon-particle NPC branch, but with the magick's
                        // hpDamage.
                        foreach (Npc npc in map.npcs) {
                            if (!npc.isDone) {
                                if (npc.attackable) {
                                    if (npc.invincibleTimer == 0) {
                                        if (particle.collision.Intersects(npc.collision)) {

                                            npc.hp -= m.hpDamage;
                                            if (npc.hp <= 0) { npc.hp = 0; }
                                            if (npc.hp >= npc.maxHp) { npc.hp = npc.maxHp; }
                                            if (npc.hp == 0) {
                                                if (npc.itemNames[0] != "") {
                                                    map.SpawnItem(npc.itemNames[map.rand.Next(npc.itemNames.Length)], npc.spawnChance, npc.pos);
                                                }
                                            }

                                            npc.invincibleTimer = 300;

                                            particle.isDone = true;

                                            m.explosions.Add(new Explosion(m.explosionType, currentAnimation, particle.pos));

                                            sound.PlaySfx(m.hitSound);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // A self magick acts on the player only when not invincible. It is clamped to
                    // 0..buffed for hp and mp, so negative damage heals. It then sets 600 ms of
                    // invincibility and shows its label in the same colour as item healing.
                    if (m.self) {
                        if (invincibleTimer == 0) {
                            if (particle.collision.Intersects(collision)) {
                                hp -= m.hpDamage;
                                if (hp <= 0) { hp = 0; }
                                if (hp >= buffedHp) { hp = buffedHp; }

                                this.mp -= m.mpDamage;
                                if (this.mp <= 0) { this.mp = 0; }
                                if (this.mp >= buffedMp) { this.mp = buffedMp; }

                                invincibleTimer = 600;

                                map.counters.Add(new Counter(Math.Abs(m.hpDamage), pos, Color.YellowGreen));
                            }
                        }
                    }
                }
            }

            //Slide

            if (attackTimer > 0) {
                // During the first 50 ms of a swing the player lunges forward by 1.5 × walkSpeed
                // per frame, ignoring weapon speed. Example: walkSpeed 2 moves 3 px per frame
                // toward the facing in the animation name.
                if (slideTimer > 0) {
                    if (currentAnimation.Contains("South")) {
                        pos.Y += (walkSpeed * 1.5f);
                    }
                    if (currentAnimation.Contains("North")) {
                        pos.Y -= (walkSpeed * 1.5f);
                    }
                    if (currentAnimation.Contains("East")) {
                        pos.X += (walkSpeed * 1.5f);
                    }
                    if (currentAnimation.Contains("West")) {
                        pos.X -= (walkSpeed * 1.5f);
                    }
                }

                // The melee hitbox is tested on every frame of attackTimer, not only the first.
                // The 300 ms invulnerability set on a hit limits how often one swing can land.
                // Ranged weapons skip this and rely on their particles.
                foreach (Npc npc in map.npcs) {
                    if (!npc.isDone) {
                        if (npc.attackable) {
                            if (npc.invincibleTimer == 0) {
                                if (!weapons[selectedWeapon].isRanged) {
                                    if (weapons[selectedWeapon].attackCollision.Intersects(npc.collision)) {
                                        npc.hp -= weapons[selectedWeapon].attack + weapons[selectedWeapon].attackCharge;
                                        if (npc.hp <= 0) { npc.hp = 0; }
                                        if (npc.hp == 0) {
                                            if (npc.itemNames[0] != "") {
                                                map.SpawnItem(npc.itemNames[map.rand.Next(npc.itemNames.Length)], npc.spawnChance, npc.pos);
                                            }
                                        }

                                        npc.invincibleTimer = 300;

                                        sound.PlaySfx(weapons[selectedWeapon].hitSound);
                                    }
                                }
                            }
                        }
                    }
                }

                // Same effects as a particle hit, but taken from the selected weapon's hitbox. hp
                // is also capped at maxHp here.
                foreach (Enemy enemy in map.enemies) {
                    if (enemy.invincibleTimer == 0) {
                        if (!weapons[selectedWeapon].isRanged) {
                            if (weapons[selectedWeapon].attackCollision.Intersects(enemy.collision)) {
                                power += 1;
                                if (power > maxPower) { power = maxPower; }

                                enemy.hp -= weapons[selectedWeapon].attack + weapons[selectedWeapon].attackCharge;
                                if (enemy.hp <= 0) {
                                    enemy.hp = 0;
                                }
                                if (enemy.hp == 0) {
                                    map.rand.Next(enemy.itemReward.Length);
                                    if (enemy.itemReward[0] != "") {
                                        map.SpawnItem(enemy.itemReward, enemy.pos);
                                    }
                                }
                                if (enemy.hp >= enemy.maxHp) {
                                    enemy.hp = enemy.maxHp;
                                }
                                enemy.invincibleTimer = 300;

                                enemy.bravery -= weapons[selectedWeapon].attack + weapons[selectedWeapon].attackCharge;
                                if (enemy.bravery <= 0) {
                                    enemy.bravery = 0;
                                }
                                enemy.stunResist -= weapons[selectedWeapon].stun;
                                if (enemy.stunResist <= 0) { enemy.stunResist = 0; }
                                if (enemy.stunResist == 0 || enemy.bravery == 0) {
                                    if (enemy.recoverTimer == 0) {
                                        enemy.recoverTimer = enemy.stunRate;
                                    }
                                }

                                map.counters.Add(new Counter(Math.Abs(weapons[selectedWeapon].attack + weapons[selectedWeapon].attackCharge), enemy.pos, Color.White));

                                sound.PlaySfx(weapons[selectedWeapon].hitSound);

                                if (enemy.hp <= 0) {
                                    xp += enemy.xp;
                                    gold += enemy.goldReward;

                                    map.counters.Add(new Counter("+" + enemy.goldReward + " G", enemy.pos + new Vector2(16, 0), new Color(255, 255, 0)));
                                }

                                if (xp >= neededXp) {
                                    LevelUp(map, ref mainMagicks);
                                }
                            }
                        }
                    }
                }
            }

            //Enemies

            foreach (Enemy enemy in map.enemies) {
                // An enemy's slot-0 hitbox hurts only while that enemy is mid-attack and the
                // player is not invincible. Charging halves the damage: an attack of 6 costs 3 hp.
                if (enemy.attackTimer > 0 && invincibleTimer == 0) {
                    if (enemy.weapons[0].attackCollision.Intersects(collision)) {
                        if (isCharging) {
                            hp -= enemy.weapons[0].attack / 2;

                            map.counters.Add(new Counter(Math.Abs(enemy.weapons[0].attack) / 2, pos, Color.Pink));
                        }
                        else {
                            hp -= enemy.weapons[0].attack;

                            map.counters.Add(new Counter(Math.Abs(enemy.weapons[0].attack), pos, Color.Pink));
                        }
                        // hp is floored at 0 here. This method takes no further action when it
                        // reaches 0.
                        if (hp <= 0) { hp = 0; }

                        // 600 ms of invincibility, which also starts the grey flicker above.
                        invincibleTimer = 600;
                    }
                }

                // Enemy magick particles are tested without checking invincibleTimer. Each
                // overlapping particle damages the player and is marked done.
                foreach (Magick m in enemy.magicks) {
                    foreach (Particle particle in m.particles) {
                        if (particle.collision.Intersects(collision)) {
                            hp -= m.hpDamage;
                            if (hp <= 0) { hp = 0; }

                            invincibleTimer = 600;

                            particle.isDone = true;

                            m.explosions.Add(new Explosion(m.explosionType, currentAnimation, particle.pos));

                            map.counters.Add(new Counter(Math.Abs(m.hpDamage), pos, Color.Pink));

                            sound.PlaySfx(m.hitSound);
                        }
                    }
                }
            }

            //Animation

            if (padState.ThumbSticks.Left.Y > -0.5f && padState.ThumbSticks.Left.Y < 0.5f && padState.ThumbSticks.Left.X > -0.5f && padState.ThumbSticks.Left.X < 0.5f && keyState.IsKeyUp(Keys.Up) && keyState.IsKeyUp(Keys.Down) && keyState.IsKeyUp(Keys.Left) && keyState.IsKeyUp(Keys.Right)) {
                // With no direction input, walking and running become standing. A swing stays
                // visible until attackTimer runs out.
                currentAnimation = currentAnimation.Replace("Walk", "Stand");
                currentAnimation = currentAnimation.Replace("Run", "Stand");

                if (attackTimer == 0) {
                    currentAnimation = currentAnimation.Replace("Swing", "Stand");
                }
            }

            // The position is the sprite's bottom-center. X is kept within [W/2, size.X − W/2] and
            // Y within [H, size.Y]. Example: a 32 by 32 frame on a map 640 wide limits X to
            // 16..624.
            if (pos.X <= animations[currentAnimation].result.Width / 2) { pos.X = animations[currentAnimation].result.Width / 2; }
            if (pos.Y <= animations[currentAnimation].result.Height) { pos.Y = animations[currentAnimation].result.Height; }
            if (pos.X + animations[currentAnimation].result.Width / 2 >= map.size.X) { pos.X = map.size.X - animations[currentAnimation].result.Width / 2; }
            if (pos.Y >= map.size.Y) { pos.Y = map.size.Y; }

            // Each weapon copies the player's animation name and position every frame, which is
            // why both tables share keys.
            animations[currentAnimation].Animate(gametime);
            foreach (Weapon w in weapons) {
                w.currentAnimation = currentAnimation;

                w.pos = pos;

                w.Update(gametime);
            }

            foreach (Magick m in magicks) {
                m.Update(gametime);
            }

            // The hitbox is the lower half of the frame, inset 3 px on each side. Example: a 32 by
            // 32 frame at (100, 200) gives (87, 184, 26, 16). It is built after movement and
            // before the tile push-out, and it is not rebuilt after the push.
            collision = new Rectangle((int)pos.X + 3 - animations[currentAnimation].result.Width / 2, (int)pos.Y - animations[currentAnimation].result.Height / 2, animations[currentAnimation].result.Width - 6, animations[currentAnimation].result.Height / 2);

            //Collision

            {
            // For each collidable tile the hitbox overlaps, the player is pushed by buffedSpeed
            // away from the tile's centre line. If pos.X lies inside the tile's width the push is
            // vertical; otherwise, if pos.Y lies inside its height, the push is horizontal.
            // Example: tile (96, 160, 32, 32) and pos (110, 170) move Y up, since 170 is below the
            // middle at 176. A position exactly on the centre line is not moved.
            Tile[,,] tiles = map.tiles;
            int uboundX = tiles.GetUpperBound(0);
            int uboundY = tiles.GetUpperBound(1);
            int uboundZ = tiles.GetUpperBound(2);

            for (int x1 = tiles.GetLowerBound(0); x1 <= uboundX; x1++) {
                for (int y1 = tiles.GetLowerBound(1); y1 <= uboundY; y1++) {
                    for (int z1 = tiles.GetLowerBound(2); z1 <= uboundZ; z1++) {
                        Tile tile = tiles[x1, y1, z1];
                        if (tile.collidable) {
                            if (tile.collision.Intersects(collision)) {
                                if (pos.X > tile.collision.X && pos.X < tile.collision.X + tile.collision.Width) {
                                    if (pos.Y < tile.collision.Y + tile.collision.Height / 2) {
                                        pos.Y -= buffedSpeed;
                                    }
                                    if (pos.Y > tile.collision.Y + tile.collision.Height / 2) {
                                        pos.Y += buffedSpeed;
                                    }
                                }
                                else if (pos.Y > tile.collision.Y && pos.Y < tile.collision.Y + tile.collision.Height) {
                                    if (pos.X < tile.collision.X + tile.collision.Width / 2) {
                                        pos.X -= buffedSpeed;
                                    }
                                    if (pos.X > tile.collision.X + tile.collision.Width / 2) {
                                        pos.X += buffedSpeed;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            }

            // The charge bonus is cleared once charging and the swing are both over. A projectile
            // still in flight after that deals only the base attack.
            if (!isCharging && attackTimer == 0) {
                foreach (Weapon w in weapons) {
                    w.attackCharge = 0;
                }
            }
        }

        /// <summary>
        /// Scripted walking. The letters N, S, E and W in text_1[phase] are each followed for one
        /// 32-unit step of walkTimer. Other characters move nothing but still advance the timer.
        /// Example: "NNE" at walkSpeed 2 gives 16 frames for each letter, 48 frames in all. At the
        /// last letter the player stands, done_moving is set and walkPlace resets to 0.
        /// </summary>
        public void UpdateScene(GameTime gametime, ref Scene scene) {
            if (scene.text_1[scene.phase][walkPlace] == 'N') {
                currentAnimation = "WalkNorth";

                // Movement truncates walkSpeed to an integer, and the timer below uses the same
                // truncated amount.
                pos.Y -= (int)walkSpeed;
            }
            if (scene.text_1[scene.phase][walkPlace] == 'S') {
                currentAnimation = "WalkSouth";

                pos.Y += (int)walkSpeed;
            }
            if (scene.text_1[scene.phase][walkPlace] == 'E') {
                currentAnimation = "WalkEast";

                pos.X += (int)walkSpeed;
            }
            if (scene.text_1[scene.phase][walkPlace] == 'W') {
                currentAnimation = "WalkWest";

                pos.X -= (int)walkSpeed;
            }
            if (walkSpeed != 0) {
                walkTimer += (int)walkSpeed;
            }
            // With zero speed the timer advances by 1 per frame, so each letter still finishes
            // after 32 frames without moving.
            if (walkSpeed == 0) {
                walkTimer++;
            }

            if (walkTimer >= 32) {
                walkTimer = 0;

                if (walkPlace < scene.text_1[scene.phase].Length - 1) {
                    walkPlace++;
                }
                else {
                    walkPlace = scene.text_1[scene.phase].Length - 1;

                    currentAnimation = currentAnimation.Replace("Walk", "Stand");

                    scene.done_moving = true;

                    walkPlace = 0;
                }
            }

            animations[currentAnimation].Animate(gametime);
            foreach (Weapon w in weapons) {
                w.currentAnimation = currentAnimation;

                w.pos = pos;

                w.Update(gametime);
            }

            // Unlike the Update hitbox this one uses the full frame width, with no 3 px inset.
            collision = new Rectangle((int)pos.X - animations[currentAnimation].result.Width / 2, (int)pos.Y - animations[currentAnimation].result.Height / 2, animations[currentAnimation].result.Width, animations[currentAnimation].result.Height / 2);
        }

        /// <summary>
        /// World positions become screen positions by subtracting the camera and adding (320, 240),
        /// so the camera point lands at that screen spot. The origin (W/2, H) anchors the frame's
        /// bottom-center at pos. A layer depth of 1/pos.Y gives smaller values lower on the map: y
        /// 200 gives 0.005 and y 400 gives 0.0025. The resulting order depends on the sort mode the
        /// caller's batch uses.
        /// </summary>
        public void Draw(SpriteBatch batch, Camera camera, Map map) {
            if (!isHidden) {
                batch.Draw(tex, new Vector2(320 + (int)pos.X - (int)camera.pos.X, 240 + (int)pos.Y - (int)camera.pos.Y), animations[currentAnimation].result, flashColor, 0f, new Vector2(animations[currentAnimation].result.Width / 2, animations[currentAnimation].result.Height), 1f, SpriteEffects.None, 1f / pos.Y);

                // Because && binds tighter than ||, the test reads: (South and not Swing) or
                // SwingEast or SwingNorth. Those cases get a depth 0.000001 above the player's and
                // every other case one just below, which places the weapon on one side of the body
                // sprite or the other.
                if (weapons[selectedWeapon] != null) {
                    if (weapons[selectedWeapon].currentAnimation.Contains("South") && !weapons[selectedWeapon].currentAnimation.Contains("Swing") || weapons[selectedWeapon].currentAnimation.Contains("SwingEast") || weapons[selectedWeapon].currentAnimation.Contains("SwingNorth")) {
                        batch.Draw(weapons[selectedWeapon].tex, new Vector2(320 + (int)pos.X - (int)camera.pos.X, 240 + (int)pos.Y - (int)camera.pos.Y), weapons[selectedWeapon].animations[currentAnimation].result, Color.White, 0, weapons[selectedWeapon].animations[currentAnimation].origin, 1f, SpriteEffects.None, (1f / pos.Y) + 0.000001f);
                    }
                    else {
                        batch.Draw(weapons[selectedWeapon].tex, new Vector2(320 + (int)pos.X - (int)camera.pos.X, 240 + (int)pos.Y - (int)camera.pos.Y), weapons[selectedWeapon].animations[currentAnimation].result, Color.White, 0, weapons[selectedWeapon].animations[currentAnimation].origin, 1f, SpriteEffects.None, (1f / pos.Y) - 0.000001f);
                    }
                }
            }
        }

        /// <summary>
        /// All magick particles and all weapon explosions are drawn, but projectiles are drawn only
        /// for the selected weapon, and only when it has a particle texture.
        /// </summary>
        public void DrawParticles(SpriteBatch batch, Camera camera) {
            foreach (Magick m in magicks) {
                m.Draw(batch, camera);
            }

            foreach (Weapon w in weapons) {
                foreach (Explosion e in w.explosions) {
                    e.Draw(batch, camera, w.explosionTex);
                }
            }

            if (weapons[selectedWeapon].particleTex != null) {
                foreach (Particle pa in weapons[selectedWeapon].particles) {
                    pa.Draw(batch, camera, weapons[selectedWeapon].particleTex);
                }
            }
        }

        /// <summary>
        /// levelXp keeps the threshold just crossed and neededXp grows by (int)(20 × (level − 1) ×
        /// 1.25) using the new level. Tracing from 20: level 2 adds 25 for 45, level 3 adds 50 for
        /// 95, level 4 adds 75 for 170. xp itself is not reduced.
        /// </summary>
        public void LevelUp(Map map, ref List<Magick> main_magicks) {
            map.counters.Add(new Counter("Level Up!", pos, Color.White));

            level += 1;

            levelXp = neededXp;

            neededXp += (int)((20 * (level - 1)) * 1.25f);

            // A milestone every 5 levels from 5 to 45 cycles item slots, magick slots and
            // powerLevel. Each milestone shows a banner 32 px above the player.
            if (level == 5) {
                maxItems = 2;

                map.counters.Add(new Counter("Item Up!", (pos + new Vector2(0, -32)), Color.White));
            }
            if (level == 10) {
                maxMagicks = 2;

                map.counters.Add(new Counter("Magick Up!", (pos + new Vector2(0, -32)), Color.White));
            }
            if (level == 15) {
                powerLevel = 2;

                map.counters.Add(new Counter("Power Up!", (pos + new Vector2(0, -32)), Color.White));
            }
            if (level == 20) {
                maxItems = 3;

                map.counters.Add(new Counter("Item Up!", (pos + new Vector2(0, -32)), Color.White));
            }
            if (level == 25) {
                maxMagicks = 3;

                map.counters.Add(new Counter("Magick Up!", (pos + new Vector2(0, -32)), Color.White));
            }
            if (level == 30) {
                powerLevel = 3;

                map.counters.Add(new Counter("Power Up!", (pos + new Vector2(0, -32)), Color.White));
            }
            if (level == 35) {
                maxItems = 4;

                map.counters.Add(new Counter("Item Up!", (pos + new Vector2(0, -32)), Color.White));
            }
            if (level == 40) {
                maxMagicks = 4;

                map.counters.Add(new Counter("Magick Up!", (pos + new Vector2(0, -32)), Color.White));
            }
            if (level == 45) {
                powerLevel = 4;

                map.counters.Add(new Counter("Power Up!", (pos + new Vector2(0, -32)), Color.White));
            }

            // Unlocks run only when the shared list already has at least one magick. Each check is
            // "greater than", so Wind Slash arrives at level 9 and each later magick two levels
            // after the one before, up to Shock Ball at 33. The name check prevents duplicates,
            // and the cumulative checks add any missed unlock on a later level-up.
            if (main_magicks.Count > 0) {
                if (level > 8) {
                    if (!main_magicks.Exists(m1 => m1.name == "Wind Slash")) {
                        main_magicks.Add(new Magick("Wind Slash"));
                    }
                }
                if (level > 10) {
                    if (!main_magicks.Exists(m1 => m1.name == "Rock Blast")) {
                        main_magicks.Add(new Magick("Rock Blast"));
                    }
                }
                if (level > 12) {
                    if (!main_magicks.Exists(m1 => m1.name == "Lightning Bolt")) {
                        main_magicks.Add(new Magick("Lightning Bolt"));
                    }
                }
                if (level > 14) {
                    if (!main_magicks.Exists(m1 => m1.name == "Fire Storm")) {
                        main_magicks.Add(new Magick("Fire Storm"));
                    }
                }
                if (level > 16) {
                    if (!main_magicks.Exists(m1 => m1.name == "High Cure")) {
                        main_magicks.Add(new Magick("High Cure"));
                    }
                }
                if (level > 18) {
                    if (!main_magicks.Exists(m1 => m1.name == "Aura Gust")) {
                        main_magicks.Add(new Magick("Aura Gust"));
                    }
                }
                if (level > 20) {
                    if (!main_magicks.Exists(m1 => m1.name == "Barrier Bomb")) {
                        main_magicks.Add(new Magick("Barrier Bomb"));
                    }
                }
                if (level > 22) {
                    if (!main_magicks.Exists(m1 => m1.name == "Gemini Bolt")) {
                        main_magicks.Add(new Magick("Gemini Bolt"));
                    }
                }
                if (level > 24) {
                    if (!main_magicks.Exists(m1 => m1.name == "Black Fire")) {
                        main_magicks.Add(new Magick("Black Fire"));
                    }
                }
                if (level > 26) {
                    if (!main_magicks.Exists(m1 => m1.name == "Theta Cure")) {
                        main_magicks.Add(new Magick("Theta Cure"));
                    }
                }
                if (level > 28) {
                    if (!main_magicks.Exists(m1 => m1.name == "Brave Tornado")) {
                        main_magicks.Add(new Magick("Brave Tornado"));
                    }
                }
                if (level > 30) {
                    if (!main_magicks.Exists(m1 => m1.name == "Seismic Split")) {
                        main_magicks.Add(new Magick("Seismic Split"));
                    }
                }
                if (level > 32) {
                    if (!main_magicks.Exists(m1 => m1.name == "Shock Ball")) {
                        main_magicks.Add(new Magick("Shock Ball"));
                    }
                }
            }

            // Max values grow while current and buffed values stay as they are. UpdateStats clamps
            // current values against the buffed ones.
            maxHp += 2;

            maxMp += 2;

            maxSp += 3;
        }

        /// <summary>
        /// Clamps hp, mp and sp down to their buffed limits only. Values below zero are left
        /// untouched.
        /// </summary>
        public void UpdateStats() {
            if (hp > buffedHp) {
                hp = buffedHp;
            }
            if (mp > buffedMp) {
                mp = buffedMp;
            }
            if (sp > buffedSp) {
                sp = buffedSp;
            }
        }
    }
}
