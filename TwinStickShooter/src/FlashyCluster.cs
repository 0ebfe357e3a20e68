/*
 * Groups the FlashyPixel pickups spawned at one position and updates them together. Each pixel
 * whose Update reports it is finished, collected or expired, is dropped, and the cluster reports
 * itself done once none remain. Flashies is not created here, so the owner must assign the list
 * before Update or Draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Collections.Generic;

namespace TwinStickShooter
{
    class FlashyCluster
    {
        public List<FlashyPixel> Flashies;
        public Vector2 Position;
        public float MaxDistance;

        public FlashyCluster(Vector2 Position)
        {
            this.Position = Position;
        }

        public bool Update(ref List<Player> Player)
        {
            for (int i = 0; i < Flashies.Count; i++)
            {
                if (Flashies[i].Update(ref Player))
                {
                    Flashies.Remove(Flashies[i]);
                    // Step back so the element shifted into slot i is not skipped.
                    i--;
                }
            }

            if (Flashies.Count == 0) return true;

            return false;
        }

        public void Draw(SpriteBatch sb)
        {
            for (int i = 0; i < Flashies.Count; i++)
            {
                Flashies[i].Draw(sb);
            }
        }
    }
}
