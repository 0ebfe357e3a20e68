/*
 * Moves one projectile along its facing angle each frame and reports when its lifetime is over.
 * Speed, range and texture come from the BulletType it holds, and the velocity of whatever fired
 * it (ParentVelocity) is added on top, so the shooter's movement carries into the bullet.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;

namespace TwinStickShooter
{
    class Bullet
    {
        public Vector2 Position, Velocity, ParentVelocity, TotalVelocity;
        public float Rotation;
        Vector2 Origin;

        public BulletType bulletType;
        int frame;

        public Rectangle rctCollide { get { return new Rectangle((int)Position.X, (int)Position.Y, bulletType.txtrBullet.Width, bulletType.txtrBullet.Height); } }

        public float Scale = 1f;

        public Bullet(BulletType bulletType, Vector2 Origin, float rotation)
        {
            Position = Origin;
            this.Origin = Origin;
            this.bulletType = bulletType;
            this.Rotation = rotation;

        }

        public bool Update()
        {
            Velocity = new Vector2(bulletType.Speed * (float)Math.Cos(Rotation), bulletType.Speed * (float)Math.Sin(Rotation));
            TotalVelocity = Velocity + ParentVelocity;
            Position += TotalVelocity;

            // Lifetime is counted in frames, not distance: with Range 600 and Speed 10 the bound
            // is 60, so the 62nd Update returns true after moving once more.
            if (frame > bulletType.Range / bulletType.Speed)
                return true;
            else
                frame++;

            return false;
        }

        public void Draw(SpriteBatch sb)
        {
            sb.Draw(bulletType.txtrBullet, Position, null, Color.White, Rotation, new Vector2(bulletType.txtrBullet.Width / 2, bulletType.txtrBullet.Height / 2), Scale, SpriteEffects.None, 0);
        }
    }
}
