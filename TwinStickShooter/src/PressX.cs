/*
 * Declares two enumerations: a public set of button commands and an internal set of values naming
 * what is being shown.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;



namespace TwinStickShooter
{
    public enum ButtonCommand
    {
        /// <summary>
        /// None is the first member, so it has the value zero and is the default for this type.
        /// </summary>
        None,
        AorStart,
        BorBack,
    }

    enum Showing
    {
        PressStart,
        Highscore,
        Controls,
        Instructions,
        TwoPlayers,
        Online,
        CreatedBy,
        MusicBy,
    }
}
