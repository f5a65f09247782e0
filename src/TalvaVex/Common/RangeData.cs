namespace TalvaVex.Common
{
    // Where a bound name lies: its sheet, columns Left..Right and rows Top..Bottom (Right and Bottom exclusive).
    public class RangeData
    {
        public int WorksheetIndex;
        public int Left;
        public int Right;
        public int Top;
        public int Bottom;
        public string Name;
    }
}
