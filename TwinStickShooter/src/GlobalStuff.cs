/*
 * Holds game-wide state as static fields shared across the program: difficulty, fade, music, pause
 * and game-over flags, per-player gamepad history and join status, plus the content manager,
 * graphics device and frame time that loaders such as LoadGun and LoadFlashies read.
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
    struct GlobalStuff
    {
        public static int Difficulty;
        public static bool FadingOut;
        public static float FadeCount;
        public static bool HoldMusic;
        public static bool GameOver, HoldScore;
        public static bool GameCompleted;
        public static GamePadState[] PrevGS;
        public static bool[] PlayerJoined;
        public static bool Online, Paused;
        public static ContentManager Content;
        public static GraphicsDevice graphicsDevice;
        public static TimeSpan TargetElapsedTime;
        public static int SongToPlayNext = 0;
    }
}
