/*
 * A control that stores its id, position, size and caption and uses the marble button texture;
 * XNAForm moves keyboard and gamepad focus only onto controls of exactly this type.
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
    class XNAButton : XNAControl
    {
        public XNAButton(ContentManager Content, int id, Vector2 position, Vector2 size, string text) : base(Content)
        {
            ID = id;
            Position = position;
            Size = size;
            Text = text;
            
            TexturePath = (@"Form\MarbleButton(144x34)");
        }
    }
}
