/*
 * Moves one enemy toward a player, resolves hits between it and every player's bullets and bodies,
 * and draws it with an optional shader. Update is called once per frame with the shared player
 * list. It picks or keeps a chase target, subtracts bullet damage, and awards score and kill
 * counts to the shooting player. It returns true when the enemy dies so the caller can drop it.
 * Draw needs a sprite batch already begun with the map translation, and it may end and restart
 * that batch around its own sprite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TwinStickShooter
{
    class Enemy
    {
        public bool Killed;
        public Vector2 ExplodingBulletVelocity;

        public EnemyType EnemyType;

        public float Health;

        private float Scale = 1;

        public float Rotation;
        public Vector2 Position;
        public Vector2 Velocity;

        public int Frame;
        public int DrawFrame;

        public string Key;

        public Player Chasee;

        Random random;

        /// <summary>
        /// The collision box puts Position at the top-left corner and uses the full texture size.
        /// </summary>
        public Rectangle rctCollide { get { return new Rectangle((int)Position.X, (int)Position.Y, EnemyType.txtrEnemy.Width, EnemyType.txtrEnemy.Height); } }
        public Enemy(EnemyType EnemyType, Random random, float MaxSpeed)
        {
            this.random = random;
            Health = EnemyType.Health;
            this.EnemyType = EnemyType;
            // Speed rises by 0.5 for each difficulty step above 1 and is then capped at MaxSpeed;
            // for example, a base of 3 at difficulty 3 becomes 4, or MaxSpeed if that is lower.
            this.EnemyType.Speed += 0.5f * (GlobalStuff.Difficulty - 1);
            this.EnemyType.Speed = Math.Min(this.EnemyType.Speed, MaxSpeed);
        }

        public bool Update(ref List<Player> Player)
        {
            Frame++;
            // Pulses between 0.75 and 1.0 over a 30-frame cycle: the sine term ranges over ±1, and
            // dividing by 8 gives ±0.125 around 0.875.
            Scale = 0.875f - (float)Math.Sin(((float)Frame / 30) * 6.28f) / 8;
            Vector2 Difference = new Vector2();
            // The first target is a random player, so Player must not be empty here.
            if (Chasee == null)
                Chasee = Player[random.Next(0, Player.Count)];
            Difference = Chasee.Position - Position;
            for (int p = 0; p < Player.Count; p++)
            {
                // The enemy switches target only when another player is more than 100 units nearer
                // than the current one, which stops it flipping between two players at similar
                // distances; online play drops the margin to 0.
                int ChaseMargin = 100;
                if (GlobalStuff.Online)
                    ChaseMargin = 0;
                // chase the closest player
                if (Chasee == null || (Player[p].Position - Position).Length() < Difference.Length() - ChaseMargin)
                {
                    Chasee = Player[p];
                    Difference = Player[p].Position - Position;
                }
                else
                {
                    Difference = Chasee.Position - Position;
                }
                // bullet collision
                for (int i = 0; i < Player[p].Bullets.Count; i++)
                {
                    Bullet bullet = Player[p].Bullets[i];
                    float Multiple = 1.1f;
                    // Enemies shorter than 32 pixels pass a larger factor (1.4 instead of 1.1) to
                    // the circular test.
                    if (EnemyType.txtrEnemy.Height < 32)
                        Multiple = 1.4f;
                    if (OddsNEnds.IsColliding(bullet.bulletType.txtrBullet, bullet.rctCollide, 0, EnemyType.txtrEnemy, rctCollide, Rotation, OddsNEnds.CollisionType.Circular, Multiple))
                    {
                        Health -= bullet.bulletType.Damage;
                        Player[p].Score += (int)bullet.bulletType.Damage;
                        // A non-local player's bullet can never bring health below 1 here, so only
                        // a local player's hit can make Update report the kill.
                        if (Health <= 0 && !Player[p].Local)
                            Health = 1;
                        ExplodingBulletVelocity = bullet.Velocity;
                        // The bullet is removed and the loop then breaks, so at most one of each
                        // player's bullets hits per frame and iteration does not go on over the
                        // shrunken list.
                        Player[p].Bullets.Remove(bullet);
                        if (Health <= 0)
                        {
                            Player[p].Score += EnemyType.Experience;
                            Player[p].EnemiesKilled++;
                            if (EnemyType.OnKill != null)
                                EnemyType.OnKill();
                            return true;
                        }
                        else
                            break;
                    }
                }
                // player collision
                if (!Player[p].HitByEnemy && OddsNEnds.IsColliding(Player[p].txtrPlayer, Player[p].rctCollide, Player[p].Rotation, EnemyType.txtrEnemy, rctCollide, Rotation, OddsNEnds.CollisionType.Circular, 0.9f))
                {
                    // HitByEnemy lets each player take contact damage only once until
                    // Player.Update clears it, even if several enemies overlap. The damage passes
                    // through Player.Health's setter, which scales it by difficulty and drains
                    // shield first.
                    Player[p].Health -= EnemyType.Damage;
                    Player[p].HitByEnemy = true;
                }
            }
            // Movement is a constant Speed along the normalized direction to the target, with no
            // frame-time scaling.
            Velocity = EnemyType.Speed * OddsNEnds.NormalizeWithoutNA(Difference);
            Position += EnemyType.Speed * OddsNEnds.NormalizeWithoutNA(Difference);
            // Difference is local, so flipping Y affects only the angle passed to ATan.
            Difference.Y *= -1;
            Rotation = OddsNEnds.ATan(Difference);
            return false;
        }

        public void Draw(SpriteBatch sb, Effect effect, Vector2 MapPosition)
        {
            DrawFrame++;
            if (EnemyType.Effect != null && EnemyType.Effect != "")
            {
                // The caller's batch must be open here with the same map translation, because it
                // is ended so a batch carrying the effect can be begun.
                sb.End();
                // IEEERemainder rounds the quotient to the nearest integer, so DrawFrame maps to
                // -15..15 and the parameter to -0.5..0.5; DrawFrame 40 gives 9/30 = 0.3, and
                // DrawFrame 20 gives -11/30.
                effect.Parameters["frame"].SetValue((float)Math.IEEERemainder(DrawFrame, 31) / 30);
                effect.CurrentTechnique = effect.Techniques[EnemyType.Effect];
                sb.Begin(SpriteSortMode.Texture, BlendState.NonPremultiplied, null, null, null, effect, Matrix.CreateTranslation(new Vector3(MapPosition, 0)));
            }

            sb.Draw(EnemyType.txtrEnemy, Position,
                null, new Color(EnemyType.R, EnemyType.G, EnemyType.B), Rotation, new Vector2(EnemyType.txtrEnemy.Width / 2, EnemyType.txtrEnemy.Height / 2), Scale, SpriteEffects.None, 0);

            if (EnemyType.Effect != null && EnemyType.Effect != "")
            {
                sb.End();
                // Restarts a plain batch with the same translation so the caller can keep drawing
                // without the effect.
                sb.Begin(SpriteSortMode.Texture, BlendState.NonPremultiplied, null, null, null, null, Matrix.CreateTranslation(new Vector3(MapPosition, 0)));
            }
        }
    }
}
