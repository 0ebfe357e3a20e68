/*
 * Odds and ends the game shares: vector helpers, circular collisions, word-wrapped text, the
 * message boxes drawn over the game, and the save and load of data through XNA's storage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace TwinStickShooter
{
    class OddsNEnds
    {
        public enum CollisionType { Circular }

        // Vector2.Normalize gives NaN for a zero vector; this gives the zero vector.
        public static Vector2 NormalizeWithoutNA(Vector2 vector)
        {
            if (vector == Vector2.Zero)
                return Vector2.Zero;
            return Vector2.Normalize(vector);
        }

        // The rotation that turns an up-facing sprite toward the vector, in screen coordinates.
        public static float ATan(Vector2 vector)
        {
            return (float)Math.Atan2(vector.Y, vector.X) + MathHelper.PiOver2;
        }

        // The rectangles' X and Y are the sprites' centres. Circular: the textures' circles overlap
        // once the sum of their radii is scaled by multiple.
        public static bool IsColliding(Texture2D a, Rectangle aRect, float aRotation, Texture2D b, Rectangle bRect, float bRotation, CollisionType type, float multiple)
        {
            float aRadius = (a.Width + a.Height) / 4f;
            float bRadius = (b.Width + b.Height) / 4f;
            float distance = Vector2.Distance(new Vector2(aRect.X, aRect.Y), new Vector2(bRect.X, bRect.Y));
            return distance < (aRadius + bRadius) * multiple;
        }

        // Breaks the text at newline and at the spaces that keep each line within the width.
        static List<string> WrapLines(SpriteFont font, string text, float width, char newline)
        {
            List<string> lines = new List<string>();
            foreach (string paragraph in text.Replace("\r\n", "\n").Split('\n', newline))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string longer = line == "" ? word : line + " " + word;
                    if (line != "" && font.MeasureString(longer).X > width)
                    {
                        lines.Add(line);
                        line = word;
                    }
                    else
                        line = longer;
                }
                lines.Add(line);
            }
            return lines;
        }

        // Draws the text inside bounds, padding pixels in from its edges and lineSpacing pixels
        // between lines.
        public static void WordWrap(SpriteFont font, SpriteBatch sb, string text, Rectangle bounds, int padding, int lineSpacing, Color color, char newline)
        {
            Vector2 position = new Vector2(bounds.X + padding, bounds.Y + padding);
            foreach (string line in WrapLines(font, text, bounds.Width - 2 * padding, newline))
            {
                sb.DrawString(font, line, position, color);
                position.Y += font.LineSpacing + lineSpacing;
            }
        }

        public static void SaveData(StorageDevice device, Type type, object data, string name)
        {
            IAsyncResult result = device.BeginOpenContainer(name, null, null);
            result.AsyncWaitHandle.WaitOne();
            using (StorageContainer container = device.EndOpenContainer(result))
            using (Stream stream = container.CreateFile(name + ".xml"))
            {
                new XmlSerializer(type).Serialize(stream, data);
            }
        }

        // Ends the storage device selector and reads the saved object, or null when none is saved.
        public static object LoadData(IAsyncResult selector, ref StorageDevice device, Type type, string name)
        {
            device = StorageDevice.EndShowSelector(selector);
            if (device == null)
                return null;
            IAsyncResult result = device.BeginOpenContainer(name, null, null);
            result.AsyncWaitHandle.WaitOne();
            using (StorageContainer container = device.EndOpenContainer(result))
            {
                if (!container.FileExists(name + ".xml"))
                    return null;
                using (Stream stream = container.OpenFile(name + ".xml", FileMode.Open))
                {
                    return new XmlSerializer(type).Deserialize(stream);
                }
            }
        }

        public class MessageBox
        {
            public class Trigger
            {
                public delegate void Activate(MessageBox parent);

                public Vector2 Position;
                public Activate OnActivate;
                public Buttons Button;
                public Keys Key;
            }

            const int FrameMax = 10;
            const float MaxTextWidth = 640;

            public int boarderWidth = 12;
            public Vector2 Size;
            public int Frame;
            public bool Open, Closing;

            GraphicsDevice graphicsDevice;
            Texture2D background;
            bool centreOnScreen;
            SpriteFont font;
            List<Trigger> triggers = new List<Trigger>();
            List<string> lines;
            KeyboardState prevKeys;

            string text;
            // A token such as []*Y[] stands for a controller button and is shown as its letter.
            public string Text
            {
                get { return text; }
                set
                {
                    text = value;
                    lines = WrapLines(font, text.Replace("[]*", "(").Replace("[]", ")"), MaxTextWidth, '\n');
                    Size = Vector2.Zero;
                    foreach (string line in lines)
                        Size.X = Math.Max(Size.X, font.MeasureString(line).X);
                    Size.Y = lines.Count * font.LineSpacing;
                    Size += new Vector2(boarderWidth * 2);
                }
            }

            // Without a background texture the box is drawn in plain colours. A box not centred on
            // the screen is drawn at its top left corner.
            public MessageBox(GraphicsDevice graphicsDevice, string text, Texture2D background, bool centreOnScreen, SpriteFont font, ContentManager content)
            {
                this.graphicsDevice = graphicsDevice;
                this.centreOnScreen = centreOnScreen;
                this.font = font;
                this.background = background;
                if (background == null)
                {
                    this.background = new Texture2D(graphicsDevice, 1, 1);
                    this.background.SetData(new Color[] { Color.White });
                }
                Text = text;
            }

            public void AddTrigger(Vector2 position, Trigger.Activate activate, Buttons button, Keys key)
            {
                Trigger trigger = new Trigger();
                trigger.Position = position;
                trigger.OnActivate = activate;
                trigger.Button = button;
                trigger.Key = key;
                triggers.Add(trigger);
            }

            public bool Show()
            {
                if (Open)
                    return false;
                Open = true;
                Closing = false;
                Frame = 0;
                return true;
            }

            public bool Close()
            {
                if (!Open || Closing)
                    return false;
                Closing = true;
                return true;
            }

            public void Update(GamePadState now, GamePadState before, KeyboardState keys)
            {
                if (Open && !Closing)
                {
                    if (Frame < FrameMax)
                        Frame++;
                    foreach (Trigger trigger in triggers.ToArray())
                    {
                        if (!Open || Closing)
                            break;
                        if ((now.IsButtonDown(trigger.Button) && before.IsButtonUp(trigger.Button)) || (keys.IsKeyDown(trigger.Key) && prevKeys.IsKeyUp(trigger.Key)))
                            trigger.OnActivate(this);
                    }
                }
                prevKeys = keys;
            }

            // A closing box shrinks as it is drawn, since a caller may stop updating it once closed.
            public void Draw(SpriteBatch sb)
            {
                if (Open && Closing && --Frame <= 0)
                {
                    Frame = 0;
                    Closing = false;
                    Open = false;
                }
                if (!Open)
                    return;
                float scale = (float)Frame / FrameMax;
                Vector2 size = Size * scale;
                Vector2 corner = Vector2.Zero;
                if (centreOnScreen)
                    corner = new Vector2(graphicsDevice.Viewport.Width, graphicsDevice.Viewport.Height) / 2 - size / 2;
                sb.Draw(background, new Rectangle((int)corner.X, (int)corner.Y, (int)size.X, (int)size.Y), Color.LightGray * 0.9f);
                int inset = (int)(boarderWidth / 2 * scale);
                sb.Draw(background, new Rectangle((int)corner.X + inset, (int)corner.Y + inset, (int)size.X - inset * 2, (int)size.Y - inset * 2), Color.Black * 0.85f);
                Vector2 position = corner + new Vector2(boarderWidth);
                foreach (string line in lines)
                {
                    sb.DrawString(font, line, position, Color.White * scale);
                    position.Y += font.LineSpacing;
                }
            }
        }
    }
}
