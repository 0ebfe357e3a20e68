/*
 * A container control that draws its background, title and child controls and, while visible,
 * turns gamepad and keyboard input into focus moves and clicks. Update is meant to run once per
 * frame with the previous frame's pad and keyboard states, which it compares with fresh ones to
 * catch new presses. Focus lands only on controls whose exact type is XNAButton, and FocusedID
 * doubles as an index into Controls, so each ID needs to match its list position.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace TwinStickShooter
{
    class XNAForm : XNAControl
    {
        /// <summary>
        /// Counts Update calls since the last focus move; starting at 100 lets the first press act
        /// at once, and the &gt; 15 test limits held input to one move per 16 calls.
        /// </summary>
        int ClickTimer = 100;
        /// <summary>
        /// -1 means no button has focus yet; clicks are ignored until a move sets it.
        /// </summary>
        public int FocusedID = -1;
        public List<XNAControl> Controls = new List<XNAControl>();

        public XNAForm(ContentManager Content, int id, Vector2 position, Vector2 size, string text) : base(Content)
        {
            ID = id;
            Position = position;
            Size = size;
            Text = text;

            TexturePath = (@"Form\Form");
        }

        public XNAForm(ContentManager Content, int id, Vector2 position, Vector2 size, string text, string texturePath) : base(Content)
        {
            ID = id;
            Position = position;
            Size = size;
            Text = text;
            TexturePath = texturePath;
        }

        public ButtonCommand Update(GamePadState PreviousGPS, KeyboardState PreviousKS, PlayerIndex player)
        {

            if (Visible)
            {
                ClickTimer++;

                GamePadState gamepadstate = GamePad.GetState(player);
                KeyboardState k = Keyboard.GetState();

                #region Move focus
                // Moving down walks Controls in order: the focused control loses focus and the
                // next XNAButton after it gains it. If the focused button was last, the pass ends
                // with nothing focused, so the while loop runs again and drops to the first
                // button.
                if ((gamepadstate.ThumbSticks.Left.Y < -.15f || gamepadstate.IsButtonDown(Buttons.DPadDown) || k.IsKeyDown(Keys.Down)) && ClickTimer > 15)
                {
                    ClickTimer = 0;
                    bool focusMoved = false;

                    while (!focusMoved)
                    {
                        bool focusReset = false;

                        foreach (XNAControl control in Controls.ToArray())
                        {
                            if (control.focus)
                            {
                                control.focus = !control.focus;
                                focusReset = true;
                            }
                            else if (control.GetType() == typeof(XNAButton) && focusReset)
                            {
                                control.focus = true;
                                focusMoved = true;
                                FocusedID = control.ID;
                                break;
                            }
                        }

                        // Reached when no control held focus, as on the first press or after
                        // wrapping past the last button.
                        if (!focusReset)
                        {
                            // Autolooped back around to first button
                            foreach (XNAControl control in Controls.ToArray())
                            {
                                if (control.GetType() == typeof(XNAButton))
                                {
                                    control.focus = true;
                                    focusMoved = true;
                                    FocusedID = control.ID;
                                    break;
                                }
                            }
                        }
                    }
                }

                // Moving up scans backward from FocusedID as an index. With FocusedID at -1 the
                // scan is empty and focus goes to the last button; at the first button focus is
                // cleared and the next pass wraps to the last. A down move resets ClickTimer
                // first, so holding both directions moves only down.
                if ((gamepadstate.ThumbSticks.Left.Y > .15f || gamepadstate.IsButtonDown(Buttons.DPadUp) || k.IsKeyDown(Keys.Up)) && ClickTimer > 15)
                {
                    ClickTimer = 0;
                    bool focusMoved = false;

                    while (!focusMoved)
                    {
                        bool focusReset = false;

                        for (int i = FocusedID; i >= 0; i--)
                        {
                            if (Controls[i].GetType() == typeof(XNAButton))
                            {
                                if (Controls[i].focus)
                                {
                                    Controls[i].focus = !Controls[i].focus;
                                    focusReset = true;
                                }
                                else if (Controls[i].GetType() == typeof(XNAButton) && focusReset)
                                {
                                    Controls[i].focus = true;
                                    focusMoved = true;
                                    FocusedID = Controls[i].ID;
                                    break;
                                }
                            }
                        }

                        if (!focusReset)
                        {
                            // Autolooped back around to last button
                            for (int i = Controls.Count - 1; i >= 0; i--)
                            {
                                if (Controls[i].GetType() == typeof(XNAButton))
                                {
                                    Controls[i].focus = true;
                                    focusMoved = true;
                                    FocusedID = Controls[i].ID;
                                    break;
                                }
                            }
                        }
                    }
                }

                #endregion
                
                // A press counts only on the frame it goes down against the caller's previous
                // state, so holding A or Enter clicks once.
                if (FocusedID != -1 && ((gamepadstate.IsButtonDown(Buttons.Start) && PreviousGPS.IsButtonUp(Buttons.Start)) ||
                    (gamepadstate.IsButtonDown(Buttons.A) && PreviousGPS.IsButtonUp(Buttons.A)) || (k.IsKeyDown(Keys.Enter) && PreviousKS.IsKeyUp(Keys.Enter))))
                {
                    Controls[FocusedID].OnClick();
                    return ButtonCommand.AorStart;
                }

                // Back, B and Escape also call OnClick on the focused control; the caller tells
                // the two apart by the returned command.
                if (FocusedID != -1 && ((gamepadstate.IsButtonDown(Buttons.Back) && PreviousGPS.IsButtonUp(Buttons.Back)) ||
                    (gamepadstate.IsButtonDown(Buttons.B) && PreviousGPS.IsButtonUp(Buttons.B)) || (k.IsKeyDown(Keys.Escape) && PreviousKS.IsKeyUp(Keys.Escape))))
                {
                    Controls[FocusedID].OnClick();
                    return ButtonCommand.BorBack;
                }
            }

            return ButtonCommand.None;
        }

        public override void Draw(SpriteBatch sb, Vector2? parentPos)
        {
            if (Visible)
            {
                // ParentPos comes from the base class; the parentPos argument is not read here.
                sb.Draw(Image, new Rectangle((int)(Position.X + ParentPos.X), (int)(Position.Y + ParentPos.Y), (int)Size.X, (int)Size.Y), Color.White);

                if (sf != null && Text != null)
                {
                    // Centers the title across the form's width, e.g. a 200-wide form at X 100
                    // with 60-wide text starts it at 100 + 100 - 30 = 170, at the form's top edge.
                    sb.DrawString(sf, Text, new Vector2((int)(Position.X + Size.X / 2 - sf.MeasureString(Text).X / 2),
                        (int)(Position.Y + ParentPos.Y)), Color.Black);
                }

                // Children get the form's Position as their parent offset, so their positions are
                // relative to the form's corner.
                foreach (XNAControl c in Controls.ToArray())
                    c.Draw(sb, new Vector2(Position.X, Position.Y));
            }
        }
    }
}
