/*
 * Base for on-screen controls that draw a textured box with centred text and raise a click event
 * carrying their ID. The first instance loads one SpriteFont shared by all controls. Image stays
 * unset until TexturePath is assigned, because its setter calls Reset to load it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TwinStickShooter
{
    abstract class XNAControl
    {
        public event Click click;
        public delegate void Click(object Sender, int Index);

        private ContentManager Content;
        public static SpriteFont sf;

        public int ID;
        public bool focus;
        public XNAControl Parent = null;

        public Vector2 ParentPos;

        protected Color c = Color.White;

        public Color FontColor = Color.Black;
        public Vector2 Position, Size;

        public bool Visible = true;
        public string Text;

        private string texturePath;
        protected Texture2D Image;
        public string TexturePath { get { return texturePath; } set { texturePath = value; Reset(); } }



        public XNAControl(ContentManager content)
        {
            Content = content;
            // The font is loaded only once, and every later control reuses the static sf.
            if(sf==null)
                sf = Content.Load<SpriteFont>("Kootenay");
        }

        public virtual void Draw(SpriteBatch sb, Vector2? parentPos)
        {
            // A null parentPos draws the control in absolute screen coordinates.
            if (parentPos.HasValue)
                ParentPos = parentPos.Value;
            else
                ParentPos = Vector2.Zero;
                if (Visible)
                {
                    // Focused controls are tinted gray instead of white.
                    if(focus)
                    sb.Draw(Image, new Rectangle((int)(Position.X + ParentPos.X), (int)(Position.Y + ParentPos.Y), (int)Size.X, (int)Size.Y), Color.Gray);
                    else
                        sb.Draw(Image, new Rectangle((int)(Position.X + ParentPos.X), (int)(Position.Y + ParentPos.Y), (int)Size.X, (int)Size.Y), Color.White);
                    if(sf != null && Text != null)
                    {

                        // Centres the text by subtracting half its measured size from the
                        // control's centre, cast to whole pixels.
                        sb.DrawString(sf, Text, new Vector2((int)(Position.X + ParentPos.X + Size.X / 2 - sf.MeasureString(Text).X/2), 
                            (int)(Position.Y + ParentPos.Y + Size.Y / 2 - sf.MeasureString(Text).Y/2)), FontColor);
                    }
                   
                }
            
        }

        public virtual void Reset()
        {
            Image = Content.Load<Texture2D>(texturePath);
        }

        public virtual void ButtonPressed(object Sender, GamePadState gp)
        {
            XNAControl Control = (XNAControl)Sender;
            // Clicks only while A is pressed in the given state. Sender must be an XNAControl, and
            // it is Sender's OnClick that runs, not necessarily this control's.
            if(gp.Buttons.A == ButtonState.Pressed)
                Control.OnClick();
        }

        public virtual void OnClick()
        {
            // Raises click with this control's ID, so a handler must be attached before this runs.
            click(this, ID);
        }
    }
}
