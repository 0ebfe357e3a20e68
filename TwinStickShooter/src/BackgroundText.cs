/*
 * Runs the attract-mode text shown behind the player: a fading "Press Start" prompt, then a chain
 * of help, credit and story texts. Each text is a DrawingText that fades in, holds and fades out.
 * When one finishes, Update reads the showing state to choose and append the next text, advances
 * showing, and removes the finished one. The story lines at the end are picked in order by
 * CurrentText. Nothing moves until other code clears ShowPressStart after the first Update. Draw
 * renders the prompt while showing is still PressStart, then every live text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace TwinStickShooter
{
    class BackgroundText
    {
        /// <summary>
        /// Index of the next story line to add once the credit texts are done. Values 0 to 16
        /// select an entry; from 17 on nothing more is added.
        /// </summary>
        public int CurrentText = 0;
        public List<DrawingText> Texts;
        /// <summary>
        /// Raised on the first Update. While it stays true Update does nothing further, so the
        /// sequence starts only once other code clears it.
        /// </summary>
        public bool ShowPressStart;
        public enum Showing { PressStart, Highscore, Controls, Instructions, Boarder, Online, TwoPlayers, CreatedBy, MusicBy };
        /// <summary>
        /// Records which text was added last, and so decides which text follows when the current
        /// one finishes.
        /// </summary>
        public Showing showing = Showing.PressStart;
        public Vector2 Position;
        /// <summary>
        /// Frames counted by Update. 0 marks the first call, and 30 ends the press-start fade.
        /// </summary>
        public int Counter = 0;
        /// <summary>
        /// Alpha of the press-start prompt. It stays 1 until the fade begins.
        /// </summary>
        public float FadeCounter = 1f;

        public int Highscore = 1000;

        public BackgroundText()
        {
            Texts = new List<DrawingText>();
        }

        public void Update(Vector2 PlayerPosition)
        {

            // First call only: remembers the player position as the prompt's anchor and raises
            // ShowPressStart.
            if (Counter == 0) { ShowPressStart = true; Counter++; Position = PlayerPosition; }
            if (!ShowPressStart)
            {
                Counter++;

                if (showing == Showing.PressStart)
                {
                    // The prompt fades linearly; for example, Counter 15 gives (30 - 15) / 30 =
                    // 0.5 alpha.
                    if (Counter < 30)
                    {
                        //draw press start
                        FadeCounter = ((float)(30 - Counter)) / 30;

                    }
                    else
                    {
                        // At frame 30 the prompt gives way to a high-score text. When that text
                        // ends the controls text follows.
                        showing = Showing.Highscore;
                        Texts.Add(new DrawingText(new string[] { "Highscore: " + Highscore.ToString() }, PlayerPosition));
                    }
                }

                // The bound is read from Texts.Count on every pass, so a text appended inside the
                // loop is also updated in the same frame.
                for (int i = 0; i < Texts.Count; i++)
                {
                    // True means the text has passed its MaxCounter. The next text is chosen from
                    // showing, then the finished one is removed.
                    if (Texts[i].Update())
                    {

                        if (showing == Showing.Highscore)
                        {
                            Texts.Add(new DrawingText(new string[] { "Controls:", "Left Thumbstick moves", "Right Thumbstick shoots" }, PlayerPosition));
                            showing = Showing.Controls;
                        }
                        else if (showing == Showing.Controls)
                        {
                            Texts.Add(new DrawingText(new string[] { "Other Players?", "Press Start" }, PlayerPosition));
                            showing = Showing.Instructions;
                        }
                        else if (showing == Showing.Instructions)
                        {
                            Texts.Add(new DrawingText(new string[] { "It's simple", "Kill Enemies", "Collect the sparklies and the gold." }, PlayerPosition));
                            showing = Showing.Online;
                        }
                        else if (showing == Showing.TwoPlayers)
                        {

                            // Moves on without adding any text.
                            showing = Showing.Online;
                        }
                        else if (showing == Showing.Online)
                        {
                            Texts.Add(new DrawingText(new string[] { "Created By:", "Jordan Reyes" }, PlayerPosition));
                            showing = Showing.CreatedBy;
                        }
                        else if (showing == Showing.CreatedBy)
                        {
                            Texts.Add(new DrawingText(new string[] { "Music By:", "Casey Marlow" }, PlayerPosition));
                            showing = Showing.MusicBy;
                        }
                        else
                        {
                            
                            // counter rises by one at each test below, so the k-th branch matches
                            // CurrentText k. With CurrentText 2, the first two tests fail and the
                            // third adds the syrup line.
                            int counter = 0;
                            // Story lines stay 468 frames, instead of DrawingText's default of
                            // 240.
                            int MaxCounter = 468;
                            #region All the drawing text and positions
                            if (CurrentText == counter++)
                            {
                                DrawingText dt = new DrawingText(new string[] { "Abmastrophy" }, PlayerPosition);
                                dt.MaxCounter = MaxCounter;
                                Texts.Add(dt);
                                CurrentText++;
                            }
                            else if (CurrentText == counter++)
                            {
                                DrawingText dt = new DrawingText(new string[] { "Have you ever gone to your local", "Waffle House", "and wondered..." }, PlayerPosition);
                                dt.MaxCounter = MaxCounter;
                                Texts.Add(dt);
                                CurrentText++;
                            }
                            else if (CurrentText == counter++)
                            {
                                DrawingText dt = new DrawingText(new string[] { "What exactly is going on", "in that bottle of syrup?" }, PlayerPosition);
                                dt.MaxCounter = MaxCounter;
                                Texts.Add(dt);
                                CurrentText++;
                            }
                            else if (CurrentText == counter++)
                            {
                                DrawingText dt = new DrawingText(new string[] { "Of course you have.", "We all have." }, PlayerPosition);
                                dt.MaxCounter = MaxCounter;
                                Texts.Add(dt);
                                CurrentText++;
                            }
                            else if (CurrentText == counter++)
                            {
                                DrawingText dt = new DrawingText(new string[] { "A long time ago", "this information was known to all" }, PlayerPosition);
                                dt.MaxCounter = MaxCounter;
                                Texts.Add(dt);
                                CurrentText++;
                            }
                            else if (CurrentText == counter++)
                            {
                                DrawingText dt = new DrawingText(new string[] { "Over the years", "it was almost lost" }, PlayerPosition);
                                dt.MaxCounter = MaxCounter;
                                Texts.Add(dt);
                                CurrentText++;
                            }
                            else if (CurrentText == counter++)
                            {
                                DrawingText dt = new DrawingText(new string[] { "The truth will now", "be revealed" }, PlayerPosition);
                                dt.MaxCounter = MaxCounter;
                                Texts.Add(dt);
                                CurrentText++;
                            }
                            else if (CurrentText == counter++)
                            {
                                DrawingText dt = new DrawingText(new string[] { "Our protagonist is the Sugar", "that makes the syrup taste so sweet" }, PlayerPosition);
                                dt.MaxCounter = MaxCounter;
                                Texts.Add(dt);
                                CurrentText++;
                            }
                            else if (CurrentText == counter++)
                            {
                                DrawingText dt = new DrawingText(new string[] { "The bad guys", "are trying to get rid of the sugar" }, PlayerPosition);
                                dt.MaxCounter = MaxCounter;
                                Texts.Add(dt);
                                CurrentText++;
                            }
                            else if (CurrentText == counter++)
                            {
                                DrawingText dt = new DrawingText(new string[] { "Why?", "Bad tasting syrup wouldn't get eaten.", "And who wants to be eaten?" }, PlayerPosition);
                                dt.MaxCounter = MaxCounter;
                                Texts.Add(dt);
                                CurrentText++;
                            }
                            else if (CurrentText == counter++)
                            {
                                DrawingText dt = new DrawingText(new string[] { "Sugar", "as we all know", "is very nimble" }, PlayerPosition);
                                dt.MaxCounter = MaxCounter;
                                Texts.Add(dt);
                                CurrentText++;
                            }
                            else if (CurrentText == counter++)
                            {
                                DrawingText dt = new DrawingText(new string[] { "To fight the agility", "Sometimes the Anti-Syrupians have to call", "Big Momma", "for some help" }, PlayerPosition);
                                dt.MaxCounter = MaxCounter;
                                Texts.Add(dt);
                                CurrentText++;
                            }
                            else if (CurrentText == counter++)
                            {
                                DrawingText dt = new DrawingText(new string[] { "It's no easy task", "to get rid of Big Momma" }, PlayerPosition);
                                dt.MaxCounter = MaxCounter;
                                Texts.Add(dt);
                                CurrentText++;
                            }
                            else if (CurrentText == counter++)
                            {
                                DrawingText dt = new DrawingText(new string[] { "Killing Big Momma causes quite a scene" }, PlayerPosition);
                                dt.MaxCounter = MaxCounter;
                                Texts.Add(dt);
                                CurrentText++;
                            }
                            else if (CurrentText == counter++)
                            {
                                DrawingText dt = new DrawingText(new string[] { "More enemies come so", "the Sugar needs to become even more agile" }, PlayerPosition);
                                dt.MaxCounter = MaxCounter;
                                Texts.Add(dt);
                                CurrentText++;
                            }
                            else if (CurrentText == counter++)
                            {
                                DrawingText dt = new DrawingText(new string[] { "At the end of the day", "The sugar prevails", "And the syrup tastes sweet like it should." }, PlayerPosition);
                                dt.MaxCounter = MaxCounter;
                                Texts.Add(dt);
                                CurrentText++;
                            }
                            else if (CurrentText == counter++)
                            {
                                DrawingText dt = new DrawingText(new string[] { "So fight your way to flavor!" }, PlayerPosition);
                                dt.MaxCounter = MaxCounter;
                                Texts.Add(dt);
                                CurrentText++;
                            }
                            #endregion
                        }
                        // The successor is appended before the removal. i-- keeps the loop on the
                        // element that shifted into slot i. After the last story line nothing is
                        // appended, so the list empties and no text ever finishes again.
                        Texts.Remove(Texts[i]);
                        i--;
                    }
                }
            }
        }

        public void Draw(SpriteBatch sb, SpriteFont font, Vector2 MinPosition, Vector2 MaxPosition)
        {
            // The prompt is drawn only while showing is still PressStart, at FadeCounter alpha.
            if (showing == Showing.PressStart)
            {
                string[] strings = new string[] { "Press Start to Begin or Back to Exit" };

                for (int i = 0; i < strings.Length; i++)
                {
                    // Centred on the stored Position, then clamped between MinPosition and
                    // MaxPosition on each axis.
                    float x = Math.Min(Math.Max(Position.X - font.MeasureString(strings[i]).X / 2, MinPosition.X), MaxPosition.X); 
                    // String i sits (Length - 1 - i) line heights below the centred Y, so the
                    // first string is lowest. With one string, it is Position.Y minus half its
                    // height.
                    float y = Math.Min(Math.Max(Position.Y - font.MeasureString(strings[i]).Y / 2 + font.MeasureString(strings[i]).Y * (strings.Length - 1 - i), MinPosition.Y), MaxPosition.Y); 

                    sb.DrawString(font, strings[i], new Vector2(x, y), new Color(1f, 1f, 1f, FadeCounter));

                }

            }
            for (int i = 0; i < Texts.Count; i++)
            {
                Texts[i].Draw(sb, font);
            }
        }
    }
}

/// <summary>
/// A block of centred lines anchored at Position. It fades in, holds, fades out and then reports
/// itself done. BackgroundText owns each one and removes it when Update returns true.
/// </summary>
class DrawingText
{
    public string[] Text;
    public Vector2 Position;
    /// <summary>
    /// Frames since creation, advanced once per Update.
    /// </summary>
    public int Counter;
    public float FadeCounter = 0;
    /// <summary>
    /// MinFade is the fade-in length and MaxFade the fade-out length, both in frames.
    /// </summary>
    public float MinFade = 30;
    public float MaxFade = 30;

    /// <summary>
    /// Frame count after which Update returns true. BackgroundText sets 468 for story lines.
    /// </summary>
    public int MaxCounter = 240;
    public DrawingText(string[] Text, Vector2 Position)
    {
        this.Text = Text;
        this.Position = Position;


    }

    public bool Update()
    {
        Counter++;
        // Fade-in reduces to Counter / MinFade; frame 15 of 30 gives 0.5, reaching 1 at frame 30.
        // Middle frames keep that value. In the fade-out window alpha is (MaxCounter - Counter) /
        // MaxFade, which falls from 1 to 0 at MaxCounter.
        if (Counter <= MinFade)
            //first fade = esoteric
            FadeCounter = 1 - (MinFade - Counter) / MinFade;
        //the middle has no fade counter
        else if (Counter >= MaxCounter - MaxFade && Counter <= MaxCounter)
        {
            //this is the last fade = exoteric
            FadeCounter = (MaxCounter - Counter) / MaxFade;
        }
        else if (Counter > MaxCounter)
        {
            // Done on the first call after MaxCounter, so a default text lasts 241 Update calls.
            return true;//you are DONE!
        }
        return false;
    }

    public void Draw(SpriteBatch sb, SpriteFont font)
    {
        for (int i = 0; i < Text.Length; i++)
        {
            sb.DrawString(font, Text[i], Position - new Vector2((font.MeasureString(Text[i]).X / 2), -font.MeasureString(Text[i]).Y / 2 + font.MeasureString(Text[i]).Y * (Text.Length - 1 - i)), new Color(1f, 1f, 1f, FadeCounter));

        }
    }
}
