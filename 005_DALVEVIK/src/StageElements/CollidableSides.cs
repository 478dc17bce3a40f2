namespace DALVEVIK.StageElements
{
    /// <summary>
    /// Values of SAPRectangle.Collidable as the SAP collision reads them. None puts no one-sided
    /// restriction on a box (it blocks from every side); a single side blocks only the crossing
    /// SAP.collition tests for it; Nothing reports the contact without blocking.
    /// </summary>
    public static class CollidableSides
    {
        public const byte None = 0;
        public const byte Left = 1;
        public const byte Right = 2;
        public const byte Top = 4;
        public const byte Bottom = 8;
        public const byte Nothing = 16;
    }

    /// <summary>
    /// Collidable values for the blocks: NONE while they stand, ALL once broken or collected.
    /// </summary>
    public static class Collidable
    {
        public const byte NONE = CollidableSides.None;
        public const byte ALL = CollidableSides.Left | CollidableSides.Right | CollidableSides.Top | CollidableSides.Bottom;
    }

    /// <summary>
    /// Collidable values for the cat's box.
    /// </summary>
    public static class CollitionTypes
    {
        public const byte SOLID = Collidable.ALL;
    }
}
