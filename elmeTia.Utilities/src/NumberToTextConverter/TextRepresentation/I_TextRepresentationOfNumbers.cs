namespace elmeTia.Utilities.NumberToTextConverter.TextRepresentation
{
    /// <summary>
    /// Word tables read by the conversion algorithm. Every word carries its own separating space,
    /// and an index with no word holds an empty string.
    /// </summary>
    public interface I_TextRepresentationOfNumbers
    {
        string Zero { get; }
        /// <summary>Index 0..9.</summary>
        string[] Ones { get; }
        /// <summary>Index 0..9 for 10..19.</summary>
        string[] Teens { get; }
        /// <summary>Index 0..9 for 0, 10, 20 .. 90.</summary>
        string[] Tens { get; }
        /// <summary>Index 0..9 for 0, 100, 200 .. 900.</summary>
        string[] Hundrets { get; }
        /// <summary>[thousands, millions, billions] by [form for 1, for 2 to 4, for the rest].</summary>
        string[,] OrderOfMagnitude { get; }
    }
}
