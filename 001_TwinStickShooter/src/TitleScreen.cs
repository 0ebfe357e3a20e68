namespace TwinStickShooter
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Media;

    public enum ButtonCommand
    {
        None,
        AorStart,
        BorBack
    }

    internal enum Showing
    {
        PressStart,
        Controls,
        Instructions,
        TwoPlayers,
        Online,
        CreatedBy,
        MusicBy
    }
}
