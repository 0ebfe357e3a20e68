/*
 * A text control that draws its background, tinted gray while focused, and its text in FontColor,
 * either wrapped inside its bounds by OddsNEnds.WordWrap or on one vertically centered line.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace TwinStickShooter
{
    class XNALabel : XNAControl
    {
        bool WordWrap;
        public char newline;

        public XNALabel(ContentManager Content, int id, Vector2 position, Vector2 size, string text, bool wordWrap) : base(Content)
        {
            ID = id;
            Position = position;
            Size = size;
            Text = text;
            TexturePath = (@"Form\Label");
            WordWrap = wordWrap;
        }

        public override void Draw(SpriteBatch sb, Vector2? parentPos)
        {
            // Stores the offset for this draw; parentPos must not be null, since reading Value of
            // an empty nullable throws.
            ParentPos = parentPos.Value;

            if (Visible)
                {
                    if (focus)
                        sb.Draw(Image, new Rectangle((int)(Position.X + ParentPos.X), (int)(Position.Y + ParentPos.Y), (int)Size.X, (int)Size.Y), Color.Gray);
                    else
                        sb.Draw(Image, new Rectangle((int)(Position.X + ParentPos.X), (int)(Position.Y + ParentPos.Y), (int)Size.X, (int)Size.Y), Color.White);
                    if (WordWrap && sf != null && Text != null)
                    {
                        // Wrapping uses the label's full rectangle and passes the newline
                        // character through unchanged.
                        OddsNEnds.WordWrap(sf, sb, Text, new Rectangle((int)(Position.X + ParentPos.X), (int)(Position.Y + ParentPos.Y), (int)Size.X, (int)Size.Y),
                            0, 0, FontColor, newline);
                    }
                    else if (sf != null && Text != null)
                    {
                        // One-line text is vertically centered: with Size.Y 34 and a text height
                        // of 20 it starts 17 - 10 = 7 pixels below the label's top.
                        sb.DrawString(sf, Text, new Vector2(Position.X + ParentPos.X,
                           Position.Y + ParentPos.Y + Size.Y / 2 - sf.MeasureString(Text).Y / 2), FontColor);
                    }
                }
        }
    }
}
