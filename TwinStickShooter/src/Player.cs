/*
 * Holds one player's state (health and shield, level progress, gold upgrades, gun stats and
 * bullets) and turns local input into movement, shooting and network records. Update runs once per
 * frame: it ages temporary upgrades, clears per-frame flags, calls UpdateInput, then advances and
 * prunes bullets. The Total* properties combine the current gun with the player's stat points,
 * scaled by GunPercent, and with permanent upgrades. Only a Local player reads devices, queues
 * data through WindowsNetwork and advances OnlineFrame; any other player just moves by whatever
 * VelocityDirection already holds. Draw leaves a sprite batch open that the caller must end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TwinStickShooter
{
    class Player
    {
        public bool ControllerDisconnected;
        public bool HitByEnemy;
        public PlayerData playerData;
        public string Key;
        public float Shield;

        int health;
        public int Health
        {
            get { return health; }
            set
            {
                // Losses are multiplied by Difficulty and taken from Shield first, with any excess
                // coming off health; gains skip the shield. For example, with health 1000, Shield
                // 50 and Difficulty 3, assigning 980 gives a loss of 60, so Shield reaches -10,
                // health becomes 990 and Shield is reset to 0.
                int loss = health - value;
                if (loss > 0)
                    loss *= GlobalStuff.Difficulty;
                if (Shield >= 0 && loss > 0)
                {
                    Shield -= loss;
                    if (Shield < 0)
                    {
                        health -= (int)-Shield;
                        Shield = 0;
                    }
                }
                else
                {
                    health -= loss;
                }
                // Every assignment, gains included, marks the player as hit; Hit's setter ignores
                // this for non-local players.
                Hit = true;
            }
        }

        bool hit;
        public bool Hit
        {
            get { return hit; }
            set
            {
                // Non-local players never change hit.
                if (Local)
                    hit = value;
            }
        }

        public float TotalPlayerSpeed
        {
            get
            {
                // TempSpeedChange is rebuilt each frame in Update, so this sum reflects only
                // unexpired temporary upgrades.
                float result = TempSpeedChange + PlayerSpeed;
                for (int i = 0; i < Upgrades.Count; i++)
                    result += Upgrades[i].SpeedChange;
                return result;
            }
        }

        int level;
        public int Level
        {
            get { return level; }
            set
            {
                level = value;
                // Assigning Level or Flashies re-runs CheckLevel, and CheckLevel itself assigns
                // both through these setters, so one large Flashies gain can climb several levels
                // at once.
                CheckLevel();
            }
        }
        int flashies;
        public int Flashies
        {
            get { return flashies; }
            set
            {
                flashies = value;
                CheckLevel();
            }
        }

        public int LevelFlashes
        {
            get
            {
                // Level/2 is integer division, so the exponent grows only every second level, and
                // the max terms add nothing until Level passes 13, 21 and 31. Level 1 needs 100
                // flashies, Level 13 needs e^6*100/13 ≈ 3103, and Level 14 needs e^7*100/(14+27) ≈
                // 2674.
                return (int)((Math.Pow(Math.E, Level / 2) * 100) /
                    (Level + Math.Max(0, Math.Pow(Level, 2) - 169) + Math.Max(0, Math.Pow(Level, 3) - 9261) + Math.Max(0, Math.Pow(Level, 4) - 923521)));
            }
        }

        public bool Local = true;

        public int ShotTime, ShotTimeMax;
        /// <summary>
        /// GunPercent scales the player's stat points: each point adds 20% of the gun's base value
        /// in the Total* properties below.
        /// </summary>
        public float Damage, GunPercent = 0.2f;
        public int Range;
        public float Spread;
        public float BulletSpeed;
        public int BulletCount;
        public float Scale = 1;

        public List<Vector2> GunPositions;

        public bool Fired;

        public int TotalShotTime { get
        {
            // A higher ShotTimeMax shortens the delay between shots; with ShotTimeMax 5 and a gun
            // ShotTime of 20, the delay is 20/(5*0.2+1) = 10 frames.
            return (int)((1f / (ShotTimeMax * GunPercent + 1)) * (Gun.ShotTime)); } }
        public float TotalDamage { get
        {
            // Damage points and upgrade bonuses add flatly to the gun's damage instead of scaling
            // it.
            float result = Damage + Gun.Damage;
            for (int i = 0; i < Upgrades.Count; i++)
                result += Upgrades[i].Damage;
            return result; } }
        public int TotalRange { get { return (int)((Range * GunPercent + 1) * (Gun.Range)); } }
        public float TotalSpread { get { return (Spread * GunPercent + 1) * (Gun.Spread); } }
        public float TotalBulletSpeed { get { return (BulletSpeed * GunPercent + 1) * (Gun.Speed); } }
        /// <summary>
        /// The count is rounded up, so even one point adds a bullet: BulletCount 1 with a
        /// one-bullet gun gives ceil(1.2) = 2.
        /// </summary>
        public int TotalBulletCount { get { return (int)Math.Ceiling((BulletCount * GunPercent + 1) * (Gun.BulletCount)); } }

        public int MaxHealth = 1000;

        public List<BulletType> BulletTypes;
        public BulletType Gun;

        public List<Upgrade> Upgrades;
        public List<string> UpgradeNames;

        public List<TemporaryUpgrade> TempUpgrades;
        public List<string> TempUpgradeNames;
        public float TempSpeedChange;

        public float PlayerSpeed = 5;
        public int UpgradeStage = 0;
        public int Gold;
        public int GoldUpgradeCount { get
        {
            // Gold cost of the next gold upgrade by stage; after stage 3 the cost is 0, which
            // stops further upgrades because UpdateInput requires a positive cost.
            if (UpgradeStage == 0) return 150;
            else if (UpgradeStage == 1) return 150;
            else if (UpgradeStage == 2) return 200;
            else if (UpgradeStage == 3) return 600;
            else return 0;
        } }

        int score;
        public int Score { get { return score; } set {
            // While HoldScore is set, every change is ignored. Otherwise gains are multiplied by
            // max(1, Difficulty/2), losses apply unscaled, and the score never drops below 0; at
            // Difficulty 4, +10 becomes +20.
            if (!GlobalStuff.HoldScore)
            {
                float val = (value - score);
                if (val > 0)
                    val *= Math.Max(1f, (GlobalStuff.Difficulty / 2f));
                score += (int)val;
                if (score < 0)
                    score = 0;
            }
        } }
        public Rectangle rctCollide { get { return new Rectangle((int)Position.X, (int)Position.Y, txtrPlayer.Width, txtrPlayer.Height); } }

        public float Rotation;
        public Vector2 Position;
        public Vector2 VelocityDirection;

        public Texture2D txtrPlayer;
        public List<Bullet> Bullets;

        public bool[] BossShowed = new bool[10];
        public Texture2D CrossHair;
        public bool UsingController;
        Vector2 MousePosition;

        /// <summary>
        /// Frames of holding needed for a gold upgrade: 180 at 16 ms frames, while 33 ms frames
        /// give 180/(33/16) = 180/2 = 90 in integer math.
        /// </summary>
        public int UpgradeTimeMax = (180 / (GlobalStuff.TargetElapsedTime.Milliseconds / 16));
        public int CurrentUpgradeTime;

        int frame;
        public int OnlineFrame;

        public KeyboardState PrevKS;
        public GamePadState PrevGS;

        public PlayerIndex playerIndex = PlayerIndex.One;

        public int EnemiesKilled;

        Random random;
        public Player(Texture2D PlayerTexture, PlayerData playerData, PlayerIndex playerIndex)
        {
            this.playerIndex = playerIndex;
            GunPositions = new List<Vector2>();
            GunPositions.Add(new Vector2());
            TempUpgradeNames = new List<string>();
            TempUpgrades = new List<TemporaryUpgrade>();
            UpgradeNames = new List<string>();
            Upgrades = new List<Upgrade>();
            BulletTypes = new List<BulletType>();
            BulletTypes.Add(BulletType.LoadGun("Pistol"));
            Gun = BulletTypes[0];
            random = new Random();
            this.playerData = playerData;
            txtrPlayer = PlayerTexture;
            Bullets = new List<Bullet>();
            CrossHair = GlobalStuff.Content.Load<Texture2D>("Windows//CrossHair");
            // Level is assigned through its setter, which also runs CheckLevel; the player starts
            // at MaxHealth with the loaded Pistol as the only gun.
            health = MaxHealth;
            Level = 1;
        }

        void CheckLevel()
        {
            if (Flashies >= LevelFlashes)
            {
                // The surplus above the threshold carries over into the next level's count.
                Flashies -= LevelFlashes;
                Level++;
            }
        }

        public void AddTempUpgrade(string UpgradeType, bool SendOnline)
        {
            TemporaryUpgrade Upgrade = TemporaryUpgrade.LoadTempUpgrade(UpgradeType);
            // TempUpgradeNames and TempUpgrades are parallel lists, so the same index is removed
            // from both; an upgrade that is already active is replaced by the newly loaded copy.
            if (TempUpgradeNames.Contains(Upgrade.Name))
            {
                int index = TempUpgradeNames.IndexOf(Upgrade.Name);
                TempUpgrades.Remove(TempUpgrades[index]);
                TempUpgradeNames.Remove(TempUpgradeNames[index]);
            }
            TempUpgradeNames.Add(Upgrade.Name);
            TempUpgrades.Add(Upgrade);

            if (Local && SendOnline)
            {
                // Records start with '^' and separate their fields with '*': key, "Pl",
                // OnlineFrame, a tag (TU here) and the upgrade name.
                WindowsNetwork.AddToData("^" + Key + "*Pl*" + OnlineFrame + "*TU*" + UpgradeType);
            }
        }

        public bool AddUpgrade(string UpgradeType, bool SendOnline)
        {
            Upgrade Upgrade = Upgrade.LoadUpgrade(UpgradeType);
            // A permanent upgrade applies at most once per name; a repeat returns false and
            // changes nothing.
            if (!UpgradeNames.Contains(Upgrade.Name))
            {
                if (Upgrade.GunPositions != null && Upgrade.GunPositions.Count > 0)
                    GunPositions = Upgrade.GunPositions;
                if (Upgrade.strPlayerTexture != null && Upgrade.strPlayerTexture != "")
                    txtrPlayer = GlobalStuff.Content.Load<Texture2D>("txtrPlayer\\" + Upgrade.strPlayerTexture);
                MaxHealth += Upgrade.Health;
                // This goes through the Health setter, so a positive bonus adds directly, a
                // negative one is scaled by Difficulty and hits Shield first, and Hit is set
                // either way.
                Health += Upgrade.Health;
                UpgradeNames.Add(Upgrade.Name);
                Upgrades.Add(Upgrade);
                if (Local && SendOnline)
                {
                    WindowsNetwork.AddToData("^" + Key + "*Pl*" + OnlineFrame + "*U*" + UpgradeType);
                }
                return true;
            }
            return false;
        }

        public void Update(Vector2 MapPosition)
        {
            // Clearing HitByEnemy here lets Enemy.Update apply contact damage again, so only one
            // enemy hit lands between two Player updates.
            HitByEnemy = false;
            GamePadState gs = GamePad.GetState(playerIndex);
            KeyboardState ks = Keyboard.GetState();
            MouseState ms = Mouse.GetState();
            TempSpeedChange = 0;
            for(int i=0; i<TempUpgrades.Count; i++)
            {
                // Each entry is read out, decremented and written back into the list. Expired
                // entries are removed from both parallel lists, and i steps back so the next entry
                // is not skipped.
                TemporaryUpgrade Upgrade = TempUpgrades[i];
                Upgrade.Duration--;
                TempUpgrades[i] = Upgrade;
                if (TempUpgrades[i].Duration <= 0)
                {
                    TempUpgradeNames.Remove(TempUpgrades[i].Name);
                    TempUpgrades.Remove(TempUpgrades[i]);
                    i--;
                    continue;
                }
                TempSpeedChange += TempUpgrades[i].SpeedChange;
            }
            frame++;
            Hit = false;
            // ShotTime counts down every frame; UpdateInput fires once it reaches 0 or below and
            // resets it to TotalShotTime.
            ShotTime --;
            UpdateInput(gs, ks, ms, MapPosition);
            for (int i = 0; i < Bullets.Count; i++)
            {
                Bullet bullet = Bullets[i];
                // A bullet whose Update returns true is removed, and i-- keeps the following
                // bullet from being skipped.
                if (bullet.Update())
                {
                    Bullets.Remove(bullet);
                    i--;
                }
            }
        }

        public void UpdateInput(GamePadState gs, KeyboardState ks, MouseState ms, Vector2 MapPosition)
        {
            string networkData = "";
            if (Local)
            {
                PrevKS = ks;
                // Upgrading needs both triggers at 0.9 or more, or Space, held continuously with
                // enough gold and a positive cost; letting go resets the countdown.
                if (((gs.Triggers.Left >= 0.9f && gs.Triggers.Right >= 0.9f) || ks.IsKeyDown(Keys.Space)) && Gold >= GoldUpgradeCount && GoldUpgradeCount > 0)
                {
                    Upgrading = true;
                    CurrentUpgradeTime--;
                    if (CurrentUpgradeTime <= 0)
                    {
                        Gold -= GoldUpgradeCount;
                        UpgradeStage++;
                        // UpgradeStage is raised first, so stage 0 buys "GoldUpgrade1".
                        AddUpgrade("GoldUpgrade" + UpgradeStage, true);
                        CurrentUpgradeTime = UpgradeTimeMax;
                    }
                }
                else
                {
                    Upgrading = false;
                    CurrentUpgradeTime = UpgradeTimeMax;
                }
                if (gs.IsConnected) UsingController = true;
                else
                {
                    UsingController = false;
                    // The mouse position is stored in map space by subtracting the map offset;
                    // Draw's translation adds it back for the crosshair.
                    MousePosition = new Vector2(ms.X, ms.Y) - MapPosition;
                }
                Vector2 VelocityDirection = new Vector2();
                // A 0.15 dead zone ignores small stick movement. XNA thumbstick Y points up, so it
                // is negated for screen coordinates, where Y grows downward.
                if (gs.ThumbSticks.Left.Length() >= 0.15f)
                {
                    VelocityDirection = OddsNEnds.NormalizeWithoutNA(gs.ThumbSticks.Left);
                    VelocityDirection.Y *= -1;
                }
                else
                {
                    if (ks.IsKeyDown(Keys.Left) || ks.IsKeyDown(Keys.A) || gs.IsButtonDown(Buttons.DPadLeft))
                    {
                        VelocityDirection.X += -1;
                    }
                    if (ks.IsKeyDown(Keys.Right) || ks.IsKeyDown(Keys.D) || gs.IsButtonDown(Buttons.DPadRight))
                    {
                        VelocityDirection.X += 1;
                    }
                    if (ks.IsKeyDown(Keys.Up) || ks.IsKeyDown(Keys.W) || gs.IsButtonDown(Buttons.DPadUp))
                    {
                        VelocityDirection.Y -= 1;
                    }
                    if (ks.IsKeyDown(Keys.Down) || ks.IsKeyDown(Keys.S) || gs.IsButtonDown(Buttons.DPadDown))
                    {
                        VelocityDirection.Y += 1;
                    }
                }
                // Normalizing keeps diagonal keyboard movement at the same speed as straight
                // movement.
                VelocityDirection = OddsNEnds.NormalizeWithoutNA(VelocityDirection);
                this.VelocityDirection = VelocityDirection;
            }

            // Speed is scaled by frame length relative to 16 ms; Milliseconds is an integer, so a
            // 33 ms frame moves 33/16.0 = 2.0625 times the base distance. Non-local players also
            // move here, using the direction they already hold.
            Position += TotalPlayerSpeed * (GlobalStuff.TargetElapsedTime.Milliseconds / 16.0f) * VelocityDirection;
            Rotation = OddsNEnds.ATan(VelocityDirection);
            // send movement data
            if (Math.IEEERemainder(frame, 1) == 0)
            {
                // frame is an integer, so its remainder by 1 is always 0 and this movement record
                // is built every frame.
                networkData = "^" + Key + "*Pl*" + OnlineFrame + "*Pos*" + (int)(Position.X) + "*" + (int)(Position.Y) + "*" + VelocityDirection.X + "*" + VelocityDirection.Y + "*" + Rotation;
            }
            if (ShotTime <= 0 && Local)
            {
                // This local VelocityDirection is the aim, separate from the movement field. The
                // right stick takes priority; otherwise a held left mouse button aims from the
                // player toward the cursor.
                Vector2 VelocityDirection = new Vector2();
                if (gs.ThumbSticks.Right.Length() >= 0.15f)
                {
                    VelocityDirection = OddsNEnds.NormalizeWithoutNA(gs.ThumbSticks.Right);
                    VelocityDirection.Y *= -1;
                }
                else
                    if (ms.LeftButton == ButtonState.Pressed)
                    {
                        VelocityDirection = OddsNEnds.NormalizeWithoutNA(new Vector2(MousePosition.X, MousePosition.Y) - Position);
                    }
                
                              
                if (VelocityDirection != Vector2.Zero)
                {
                    ShotTime = TotalShotTime;
                    // A shot rebuilds the movement record from the movement field
                    // (this.VelocityDirection), then appends one "S" record per gun position.
                    networkData = "^" + Key + "*Pl*" + OnlineFrame + "*Pos*" + (int)(Position.X) + "*" + (int)(Position.Y) + "*" + this.VelocityDirection.X + "*" + this.VelocityDirection.Y + "*" + Rotation;
                    for (int i = 0; i < GunPositions.Count; i++)
                    {
                        // Rotates each gun offset by the player's Rotation with the standard 2D
                        // rotation formula, so the guns turn with the sprite.
                        Vector2 offset = new Vector2((float)Math.Cos(Rotation) * GunPositions[i].X - (float)Math.Sin(Rotation) * GunPositions[i].Y,
                            (float)Math.Sin(Rotation) * GunPositions[i].X + (float)Math.Cos(Rotation) * GunPositions[i].Y);
                        networkData += "^" + Key + "*Pl*" + OnlineFrame + "*S*" + TotalBulletSpeed + "*" + (int)(offset.X) + "*" + (int)(offset.Y);
                        for (int j = 0; j < TotalBulletCount; j++)
                        {
                            // Every bullet costs one point of score, which the Score setter
                            // applies unscaled.
                            Score--;
                            // The spread is drawn in thousandths: TotalSpread 0.1 gives
                            // Random.Next(-100, 100)/1000, an offset from -0.1 up to 0.099 radians
                            // added after PiOver2 is subtracted from the aim angle. Each angle is
                            // also appended to the record.
                            float BulletRotation = OddsNEnds.ATan(VelocityDirection) - MathHelper.PiOver2 + random.Next((int)(-TotalSpread * 1000f), (int)(TotalSpread * 1000f)) / 1000f;
                            networkData += "*" + BulletRotation;
                            Vector2 Velocity = new Vector2((float)Math.Cos(BulletRotation), (float)Math.Sin(BulletRotation));
                            // Each bullet gets its own BulletType built from the current totals,
                            // with damage divided by max(1, Difficulty/2).
                            Bullet bullet = new Bullet(new BulletType(TotalBulletCount, TotalDamage / Math.Max(1,(GlobalStuff.Difficulty / 2)), TotalRange, TotalBulletSpeed, TotalShotTime, TotalSpread, Gun.strTexture, Gun.txtrBullet), Position + offset,
                                OddsNEnds.ATan(Velocity) - MathHelper.PiOver2);
                            // ParentVelocity is the player's speed along the bullet's own
                            // direction, not the player's movement.
                            bullet.ParentVelocity = TotalPlayerSpeed * Velocity;
                            Bullets.Add(bullet);
                        }
                    }
                }
            }
            if (Local)
            {
                // Only a local player queues the record, and OnlineFrame advances once per
                // UpdateInput call.
                WindowsNetwork.AddToData(networkData);
                OnlineFrame++;
            }
        }

        public void Draw(SpriteBatch sb, Effect effect, Vector2 MapPosition)
        {
            // frame/50 drives the ColorSlide technique, which applies to the crosshair and the
            // player sprite only.
            effect.Parameters["frame"].SetValue(frame / 50f);
            effect.CurrentTechnique = effect.Techniques["ColorSlide"];
            sb.Begin(SpriteSortMode.Texture, BlendState.NonPremultiplied, null, null, null, effect, Matrix.CreateTranslation(new Vector3(MapPosition, 0)));
            if (!UsingController)
                sb.Draw(CrossHair, MousePosition - new Vector2(CrossHair.Width / 2, CrossHair.Height / 2), Color.White);

            // The sprite is drawn around the texture centre, while rctCollide starts at Position.
            sb.Draw(txtrPlayer, Position,
                null, Color.White, Rotation, new Vector2(txtrPlayer.Width / 2, txtrPlayer.Height / 2), Scale, SpriteEffects.None, 0);
            sb.End();
            // The plain batch is left open after the bullets, so the caller can keep drawing in
            // map space and must End it; Enemy.Draw likewise expects an open batch.
            sb.Begin(SpriteSortMode.Texture, BlendState.NonPremultiplied, null, null, null, null, Matrix.CreateTranslation(new Vector3(MapPosition, 0)));
            foreach (var item in Bullets)
            {
                item.Draw(sb);
            }
        }


        /// <summary>
        /// Set by UpdateInput while the upgrade input is held with enough gold.
        /// </summary>
        public bool Upgrading;
    }
}
