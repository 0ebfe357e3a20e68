/*
 * Shows a timed studio splash screen. Update measures seconds from its own first call and returns
 * true once more than 8 seconds have passed. Draw uses that elapsed time to choose one of two
 * textures. It fades the first texture in over two seconds and fires buzz sounds around the
 * texture switches. Draw reads the ElapsedTime that Update set, so Update must run first each
 * frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace TwinStickShooter
{
    class SplashScreen
    {

        /// <summary>
        /// Seconds after the first Update call at which Update starts returning true. Draw's own
        /// schedule ends at 8.0 regardless of this value.
        /// </summary>
        public float TotalTime = 8f;
        public float ElapsedTime;
        /// <summary>
        /// Zero means not started. Update stores the game time of its first call here and measures
        /// from it.
        /// </summary>
        public float StartTime = 0;


        public Texture2D Tap;
        public Texture2D HouseOfWaffles;

        public SoundEffectInstance Buzz;
        public SoundEffectInstance Buzz2;

        /// <summary>
        /// Shared by all three buzz cues. It is set when a cue plays, so each cue fires once in its
        /// 0.1 s window. It is cleared in the gap that follows, so the next cue can fire.
        /// </summary>
        bool buzzPlayed = false;

        public SplashScreen()
        {

            Tap = GlobalStuff.Content.Load<Texture2D>("TAP\\Tap");
            HouseOfWaffles = GlobalStuff.Content.Load<Texture2D>("TAP\\THF");

            SoundEffect sf = GlobalStuff.Content.Load<SoundEffect>("TAP\\Buzz");
            Buzz = sf.CreateInstance();

            SoundEffect sf2 = GlobalStuff.Content.Load<SoundEffect>("TAP\\Buzz2");
            Buzz2 = sf2.CreateInstance();

        }

        public bool Update(GameTime gameTime)
        {
            if( StartTime == 0 )StartTime = (float)gameTime.TotalGameTime.TotalSeconds;
            ElapsedTime = (float)(gameTime.TotalGameTime.TotalSeconds - StartTime);
            if (ElapsedTime > TotalTime)
                return true;
            return false;
        }

        public void Draw(SpriteBatch sb,Viewport view, SpriteFont font)
        {
            if (ElapsedTime < 2.0)
            {

                // Alpha is ElapsedTime / 2, so the texture fades from clear to opaque by 2 s; at 1
                // s it is half transparent. The 1024x700 rectangle is centred on the viewport.
                sb.Draw(Tap, new Rectangle( view.Width/2 - 512, view.Height/2 - 350,1024,700), new Color(1f,1f,1f,ElapsedTime/2.0f)); 

            }
            else if (ElapsedTime < 3.0)
            {
                sb.Draw(HouseOfWaffles, new Rectangle( view.Width/2 - 512, view.Height/2 - 350,1024,700), Color.White);
            }
            else if (ElapsedTime < 4.5)
            {
                sb.Draw(Tap, new Rectangle( view.Width/2 - 512, view.Height/2 - 350,1024,700), Color.White); 

            }
            else if (ElapsedTime < 8.0)
            {

                sb.Draw(HouseOfWaffles, new Rectangle(view.Width / 2 - 512, view.Height / 2 - 350, 1024, 700), Color.White);
                string str = "http://studio.example";
                // Centred horizontally, with its top two text heights above the bottom of the
                // title-safe area.
                sb.DrawString(font, str, new Vector2(view.Width / 2 - font.MeasureString(str).X / 2, view.TitleSafeArea.Y + view.TitleSafeArea.Height - font.MeasureString(str).Y * 2), Color.White);

            }


            // A 0.1 s window lasts several frames, so without the flag the cue would restart every
            // frame inside it.
            if (ElapsedTime > 2 && ElapsedTime < 2.1)
            {

                if (!buzzPlayed)
                {
                    Buzz2.Play();
                    buzzPlayed = true;
                }
            }
            if (ElapsedTime > 2.1 && ElapsedTime < 2.5)
            {

                 buzzPlayed = false;
            }
            if (ElapsedTime > 2.8 && ElapsedTime < 2.9)
            {
                if (!buzzPlayed)
                {
                    Buzz.Play();
                    buzzPlayed = true;
                }
            }
            if (ElapsedTime > 3.1 && ElapsedTime < 3.5)
            {

                buzzPlayed = false;
            }
            if (ElapsedTime > 4.5 && ElapsedTime < 4.6)
            {

                if (!buzzPlayed)
                {
                    Buzz2.Play();
                    buzzPlayed = true;
                }
            }
        }
    }
}
