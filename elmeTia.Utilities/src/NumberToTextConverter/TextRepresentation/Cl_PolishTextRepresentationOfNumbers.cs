/*
 * Word tables for Polish numbers, read through I_TextRepresentationOfNumbers by index.
 */
namespace elmeTia.Utilities.NumberToTextConverter.TextRepresentation
{
    /// <summary>
    /// Polish number words. Each word begins with a space, the result is trimmed by the algorithm.
    /// </summary>
    public class Cl_PolishTextRepresentationOfNumbers : I_TextRepresentationOfNumbers
    {
        /// <summary>
        /// Unlike the table words, Zero has no leading space.
        /// </summary>
        public string Zero
        {
            get { return "zero"; }
        }

        /// <summary>
        /// Index 0 is empty so a zero digit adds no word, e.g. 20 gives " dwadzieścia" from Tens[2]
        /// plus the empty Ones[0].
        /// </summary>
        public string[] Ones { get; } =
            { "", " jeden", " dwa", " trzy", " cztery", " pięć", " sześć", " siedem", " osiem", " dziewięć" };

        public string[] Teens { get; } =
            { " dziesięć", " jedenaście", " dwanaście", " trzynaście", " czternaście", " piętnaście", " szesnaście", " siedemnaście", " osiemnaście", " dziewiętnaście" };

        public string[] Tens { get; } =
            { "", " dziesięć", " dwadzieścia", " trzydzieści", " czterdzieści", " pięćdziesiąt", " sześćdziesiąt", " siedemdziesiąt", " osiemdziesiąt", " dziewięćdziesiąt" };

        public string[] Hundrets { get; } =
            { "", " sto", " dwieście", " trzysta", " czterysta", " pięćset", " sześćset", " siedemset", " osiemset", " dziewięćset" };

        /// <summary>
        /// The column picks the form: 2 000 uses [0,1] " tysiące", 5 000 uses [0,2] " tysięcy", 1
        /// 000 000 uses [1,0] " milion".
        /// </summary>
        public string[,] OrderOfMagnitude { get; } =
        {
            { " tysiąc", " tysiące", " tysięcy" },
            { " milion", " miliony", " milionów" },
            { " miliard", " miliardy", " miliardów" }
        };
    }
}
