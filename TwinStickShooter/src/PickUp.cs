/*
 * Models one item lying on the map. It drifts with a velocity that friction slows each frame,
 * expires after a frame countdown unless its type is permanent, and is drawn pulsing through a
 * shader effect. Update moves the item and, when asked, tests it against the players in order. The
 * first collision applies the item through AddPickUp and reports whether it was consumed. For a
 * local player the event is also queued as network text. AddPickUp changes gold, health, shield,
 * score, guns and upgrades, and can ask GlobalStuff to fade to another song.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace TwinStickShooter
{
    class PickUp
    {
        /// <summary>
        /// Sent with the network event so the item can be named in it.
        /// </summary>
        public string Key;

        public PickUpType PickUpType;
        public float Scale = 1.0f;

        public Vector2 Position;
        public Vector2 Velocity;

        int Timer;
        /// <summary>
        /// Counted down once per Update. It also scales the fade alpha in Draw.
        /// </summary>
        int MaxTimer = 300; //5 seconds
        public int MaxSpeed = 15;
        public int MinSpeed = 2;
        float Friction;
        int DrawFrame;

        public int Width { get { return PickUpType.txtrPickUp.Width; } }
        public int Height { get { return PickUpType.txtrPickUp.Height; } }

        public Rectangle rctCollide
        {
            get { return new Rectangle((int)Position.X, (int)Position.Y, PickUpType.txtrPickUp.Width, PickUpType.txtrPickUp.Height); }
        }

        public PickUp(PickUpType PickUpType)
        {
            this.PickUpType = PickUpType;
            this.Timer = MaxTimer;
            // Speed lost per Update, scaled by frame length over 16 ms. A 16 ms target gives 1; a
            // 33 ms target gives about 2.06.
            Friction = 1f * GlobalStuff.TargetElapsedTime.Milliseconds/16;
        }

        public bool Update(ref List<Player> Player, bool CheckCollide)
        {
            Timer--;
            // The same 16 ms scaling keeps the distance per second roughly independent of the
            // frame rate.
            Position += Velocity * (float)GlobalStuff.TargetElapsedTime.Milliseconds/16;
            float speed = 0f;
            if (Velocity.Length() > 0)
            {
                // Speed falls by Friction each frame and stops at 0 while the direction is kept. A
                // length of 5 with friction 1 becomes 4, and the item stops after five frames.
                speed = Velocity.Length() - Friction;
                if (speed < 0)
                {
                    speed = 0;
                }
                Velocity = OddsNEnds.NormalizeWithoutNA(Velocity) * speed;
            }

            if (CheckCollide)
            {

                for (int i = 0; i < Player.Count; i++)
                {
                    //if it's ice and i've already been iced.. i dont want to be iced
                    //if it's fire and i've already been burnt... i dont wanna get burnt!
                    if ((PickUpType.strTexture != "Ice" || !Player[i].TempUpgradeNames.Contains("Iced")) && (PickUpType.strTexture != "Fire" || !Player[i].Fired))
                    {


                        // Otherwise the item skips this player and may still hit a later one in
                        // the list.
                        if (OddsNEnds.IsColliding(Player[i].txtrPlayer, Player[i].rctCollide, Player[i].Rotation, PickUpType.txtrPickUp, rctCollide, 0, OddsNEnds.CollisionType.Circular, 1.1f))
                        {

                            if (Player[i].Local)
                            {

                                bool consumed = false;
                                Player p = Player[i];
                                // The entry is read into a local, passed by ref and stored back,
                                // so any replacement AddPickUp makes to p is kept in the list.
                                if (AddPickUp(PickUpType, ref p)) consumed = true;
                                Player[i] = p;

                                // Event format is ^, player key, *Pl*, online frame, *PU*, texture
                                // name, *, item key; for example ^A*Pl*12*PU*Ice*7. It is queued
                                // only while WindowsNetwork.Online is set.
                                string data = "^" + p.Key + "*Pl*" + p.OnlineFrame + "*PU*" + PickUpType.strTexture + "*" + Key;
                                WindowsNetwork.AddToData(data);
                                // Returns at the first colliding player, so an item is applied at
                                // most once per frame.
                                return consumed;
                            }
                            else
                            {
                                // For a remote player the effect lands on a fresh Player, so
                                // Player[i] is untouched. Only the returned consumed flag is used.
                                Player Dummie = new Player(GlobalStuff.Content.Load<Texture2D>("txtrPlayer\\Player"), new PlayerData(), PlayerIndex.One);
                                return AddPickUp(PickUpType, ref Dummie);
                            }
                        }
                    }
                }
            }
            // True tells the caller to remove the item. Permanent types never expire here.
            if (Timer <= 0 && !PickUpType.Forever)
                return true;
            else return false;
        }

        /// <summary>
        /// Returns true when the item should be consumed. Fire and Ice change the player but still
        /// return false. A shotgun the player already owns, or an automatic already owned, also
        /// returns false.
        /// </summary>
        public static bool AddPickUp(PickUpType pu, ref Player pl)
        {
            if (pu.Equals(PickUpType.Gold))
            {
                pl.Gold += pu.Value;
                pl.Score += 5;
                return true;
            }
            else if (pu.Equals(PickUpType.Health10))
            {
                // Adds a tenth of MaxHealth, capped; with MaxHealth 100, Health 95 becomes 105 and
                // is then cut to 100.
                pl.Health += pl.MaxHealth / 10;
                pl.Score += 50;
                if (pl.Health > pl.MaxHealth)
                    pl.Health = pl.MaxHealth;
                return true;
            }
            else if (pu.Equals(PickUpType.ShotGun))
            {
                if (!pl.BulletTypes.Contains(BulletType.LoadGun("ShotGun")))
                {
                    if (pl.Gun.Equals(BulletType.LoadGun("Pistol")))
                    {


                        // The song index is only ever raised here: after the automatic has set 2,
                        // a shotgun leaves it at 2. Setting FadingOut with FadeCount 1 starts the
                        // switch.
                        if (GlobalStuff.SongToPlayNext < 1)
                        {
                            GlobalStuff.SongToPlayNext = 1;
                            GlobalStuff.FadingOut = true;
                            GlobalStuff.FadeCount = 1f;
                        }
                        pl.BulletTypes.Add(BulletType.LoadGun("ShotGun"));
                        pl.Gun = BulletType.LoadGun("ShotGun");
                        pl.Score += 50;
                    }


                    // Reached whether or not the current gun was the pistol, so the item is
                    // consumed either way.
                    return true;
                }
            }
            else if (pu.Equals(PickUpType.SpeedBoots))
            {
                if (pl.AddUpgrade("SpeedyBoots", false))
                    return true;
                return false;
            }
            else if (pu.Equals(PickUpType.Shield10))
            {
                pl.Shield += 100f;
                pl.Score += 50;
                return true;
            }
            else if (pu.Equals(PickUpType.Fire))
            {
                // Health drops by the item's Value without a lower bound here.
                pl.Fired = true;
                pl.Health -= pu.Value;
                pl.Score -= 50;
            }
            else if (pu.Equals(PickUpType.Ice))
            {
                if (!pl.TempUpgradeNames.Contains("Iced"))
                {


                    pl.AddTempUpgrade("Iced", false);
                    pl.Score -= 50;
                }
            }
            else if (pu.Equals(PickUpType.LoadPickUp("Shield50")))
            {
                pl.Shield += 500f;
                pl.Score += 50;
                return true;
            }
            else if (pu.Equals(PickUpType.LoadPickUp("Automatic")))
            {
                if (!pl.BulletTypes.Contains(BulletType.LoadGun("Automatic")))
                {

                    if (GlobalStuff.SongToPlayNext < 2)
                    {
                        GlobalStuff.SongToPlayNext = 2;
                        GlobalStuff.FadingOut = true;
                        GlobalStuff.FadeCount = 1f;
                    }
                    pl.BulletTypes.Add(BulletType.LoadGun("Automatic"));
                    pl.Gun = BulletType.LoadGun("Automatic");
                    pl.Score += 50;
                    return true;
                }
            }
            return false;
        }

        public void Draw(SpriteBatch sb, Effect effect, Vector2 MapPosition)
        {
            DrawFrame++;
            // The scale oscillates between 0.75 and 1.0 with a period of 30 frames.
            Scale = .875f + (float)Math.Sin((DrawFrame / 30f) * 3.14 * 2) / 8;

            float alpha;
            if (!PickUpType.Forever)
                alpha = (float)Math.Sqrt((float)Timer / MaxTimer);
            else alpha = 1;
            // Ends the caller's batch and opens a new one with this effect. The caller must
            // already have begun a batch and must end the one left open.
            sb.End();

            // IEEERemainder rounds to the nearest multiple, so the value runs from about -0.5 to
            // 0.5. For example, DrawFrame 20 gives 20 - 31 = -11, then -11 / 30 ≈ -0.37.
            effect.Parameters["frame"].SetValue((float)Math.IEEERemainder(DrawFrame, 31) / 30);
            effect.CurrentTechnique = effect.Techniques["ColorSlidePulse"];

            // Translating by MapPosition maps the item's world position onto the screen.
            sb.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, effect, Matrix.CreateTranslation(new Vector3(MapPosition, 0)));
            // The origin is the texture centre, so Position is the drawn centre and the scale
            // pulses around it.
            sb.Draw(PickUpType.txtrPickUp, Position, null, new Color(1f, .8f, 1f, alpha), 0f, new Vector2(PickUpType.txtrPickUp.Width / 2, PickUpType.txtrPickUp.Height / 2), Scale, SpriteEffects.None, 0f);
        }
    }
}
