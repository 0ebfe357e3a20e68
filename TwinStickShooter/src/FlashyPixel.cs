/*
 * A collectible pixel that drifts out under friction, flashes through six colours while fading,
 * and is awarded to the first player in the list it touches. Its sprite is found by matching Value
 * against FlashieNumbers, whose indexes line up with the static txtrFlashies array filled by
 * LoadFlashies. LoadFlashies must run, and Value must be one of those numbers, before Update,
 * Draw, Width or Height are used.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;
using System.Collections.Generic;

namespace TwinStickShooter
{
    class FlashyPixel
    {
        public Vector2 Position, Velocity;
        float Friction;
        int Timer, MaxTimer = 600;
        float Rotation;

        public int Width { get { return txtrFlashies[MatchValue()].Width; } }
        public int Height { get { return txtrFlashies[MatchValue()].Height; } }

        public static int[] FlashieNumbers = { 1, 3, 7, 11, 13, 17, 19, 23, 27, 29, 31, 37, 41, 57, 400 };
        public static Texture2D[] txtrFlashies;

        public int Value, MaxSpeed = 15, MinSpeed = 2;

        public FlashyPixel(Random r)
        {
            // Random angle of 0 to 6.27 radians in hundredths, just under a full turn.
            Rotation = r.Next(0, 628) / 100f;

            // Float division here: a 33 ms frame gives 0.5 * 2.0625, about 1.03 speed lost per
            // update.
            Friction = 0.5f * (GlobalStuff.TargetElapsedTime.Milliseconds / 16f);
        }

        public int MatchValue()
        {
            for (int i = 0; i < FlashieNumbers.Length; i++)
            {
                if (FlashieNumbers[i] == Value)
                    return i;
            }
            // Callers index txtrFlashies with this result, so an unmatched Value throws there.
            return -1;
        }

        public bool Update(ref List<Player> Player)
        {
            Timer++;
            Position += Velocity * (GlobalStuff.TargetElapsedTime.Milliseconds / 16f);

            float Speed = 0;
            if (Velocity.Length() > 0)
            {
                Speed = Velocity.Length() - Friction;
                if (Speed < 0)
                {
                    Speed = 0;
                    // On stopping, lifetime shifts by -90 to 89 frames, so pixels from one cluster
                    // do not all fade out together.
                    Timer += new Random().Next(-90, 90);
                }
                Velocity = OddsNEnds.NormalizeWithoutNA(Velocity) * Speed;
            }

            // Only the first touching player in list order receives Value in Score and Flashies.
            for (int i = 0; i < Player.Count; i++)
            {
                int ArrayCoord = MatchValue();
                if (OddsNEnds.IsColliding(Player[i].txtrPlayer, Player[i].rctCollide, Player[i].Rotation, txtrFlashies[ArrayCoord], new Rectangle((int)Position.X, (int)Position.Y, txtrFlashies[ArrayCoord].Width, txtrFlashies[ArrayCoord].Height), Rotation, OddsNEnds.CollisionType.Circular, 1.1f))
                {
                    Player[i].Score += Value;
                    Player[i].Flashies += Value;
                    return true;
                }
            }

            if (Timer >= MaxTimer)
                return true;

            return false;
        }

        public void Draw(SpriteBatch sb)
        {
            Color Flash;

            // Colour changes every 3 updates over an 18-update cycle; a Timer made negative by the
            // jitter gives a negative index and falls through to white.
            int colorIndex = Timer / 3 % 6;
            if (colorIndex == 0)
                Flash = new Color(0f, 0f, 1f);
            else if (colorIndex == 1)
                Flash = new Color(0f, 1f, 0f);
            else if (colorIndex == 2)
                Flash = new Color(1f, 0f, 0f);
            else if (colorIndex == 3)
                Flash = new Color(1f, 0f, 1f);
            else if (colorIndex == 4)
                Flash = new Color(1f, 1f, 0f);
            else if (colorIndex == 5)
                Flash = new Color(0f, 1f, 1f);
            else
                Flash = new Color(1f, 1f, 1f);


            int ArrayCoord = MatchValue();
            // Colour bytes become 0 to 1 floats so alpha can be set; alpha is sqrt(1 - Timer/600),
            // so Timer 450 gives 0.5.
            sb.Draw(txtrFlashies[ArrayCoord], Position, null, new Color(Flash.R / 255f, Flash.G / 255f, Flash.B / 255f, (float)Math.Sqrt(1 - (float)Timer / MaxTimer)), Rotation, new Vector2(txtrFlashies[ArrayCoord].Width / 2, txtrFlashies[ArrayCoord].Height / 2), new Vector2(1, 1), SpriteEffects.None, 0);

        }

        public static void LoadFlashies()
        {
            txtrFlashies = new Texture2D[FlashieNumbers.Length];
            for (int i = 0; i < txtrFlashies.Length; i++)
                txtrFlashies[i] = GlobalStuff.Content.Load<Texture2D>("txtrFlashies//Flashies" + FlashieNumbers[i]);
        }
    }
}
