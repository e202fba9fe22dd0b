/*
 * Builds the words for an int by three-digit groups, right to left, prepending each piece so the
 * text reads from the highest group down. The lowest group is spelled as hundreds, tens and ones.
 * Each higher group adds its digits and a word from OrderOfMagnitude, whose row is the group (0
 * for thousands upward) and whose column picks the grammatical form. Pieces are joined with no
 * separator, so spacing comes from the table entries.
 */
using System;
using System.Text;
using elmeTia.Utilities.NumberToTextConverter.TextRepresentation;

namespace elmeTia.Utilities.NumberToTextConverter.ConversionAlghoritms
{
    public class ClP_NumberConverterAlghoritm : I_NumberConverterAlghoritm
    {
        public string TextConvert(int vrpNumber, I_TextRepresentationOfNumbers vrpRepresentationOfNumbers)
        {
            var resultBuilder = new StringBuilder();
            if (vrpNumber == 0)
                return vrpRepresentationOfNumbers.Zero;

            var ones = vrpNumber % 10;
            // tens holds the last two digits, not the tens digit, which lets the 11–19 test work
            // on it; e.g. 345 gives ones 5, tens 45, hundrets 3.
            var tens = vrpNumber % 100;
            var hundrets = vrpNumber % 1000 / 100;

            //jeżeli po dywizji przez 100 wypadnie liczba w przedziale 11 do 19, przypisz z tablicy dziesiątek
            if (tens > 10 && tens < 20)
                resultBuilder.Insert(0, vrpRepresentationOfNumbers.Teens[ones]);
            else 
            {
                //dopisz jedności i dziesiątki w przeciwnym przypadku
                resultBuilder.Insert(0, vrpRepresentationOfNumbers.Ones[ones]);
                resultBuilder.Insert(0, vrpRepresentationOfNumbers.Tens[tens / 10]);
            }

            // Inserted even when the digit is 0, as Hundrets[0]; for 2345 the text so far is
            // Hundrets[3] Tens[4] Ones[5].
            resultBuilder.Insert(0, vrpRepresentationOfNumbers.Hundrets[hundrets]);
            vrpNumber /= 1000;

            //rozpocznij pętlę dla części z rzędu tysięcy, milionów i miliardów
            var numberIndex = 0;
            while (vrpNumber > 0)
            {
                ones = vrpNumber % 10;
                tens = vrpNumber % 100;
                hundrets = vrpNumber % 1000 / 100;

                // hasHundrets is true whenever the group is non-zero, and lastTwoZero whenever the
                // group is below 10, so its hundreds and tens digits are zero.
                var hasHundrets = vrpNumber % 1000 != 0;
                var lastTwoZero = ((vrpNumber % 1000) / 10 == 0);

                //000 000 001
                if (lastTwoZero)
                {
                    // A lone 1 adds only the column 0 word with no digit word; a group of 0 adds
                    // nothing, so 1 000 000 gets no thousands word, while 2345 gets Ones[2] before
                    // OrderOfMagnitude[0,1].
                    if (ones == 1)
                    {
                        resultBuilder.Insert(0, vrpRepresentationOfNumbers.OrderOfMagnitude[numberIndex, 0]);
                    }
                    else if (ones >= 2 && ones <= 4)
                    {
                        resultBuilder.Insert(0, vrpRepresentationOfNumbers.OrderOfMagnitude[numberIndex, 1]);
                    }

                    else if (hasHundrets)
                    {
                        resultBuilder.Insert(0, vrpRepresentationOfNumbers.OrderOfMagnitude[numberIndex, 2]);
                    }
                    if (ones > 1)
                    {
                        resultBuilder.Insert(0, vrpRepresentationOfNumbers.Ones[ones]);
                    }

                }
                else
                {
                    //000 000 011 - 000 000 019
                    if (tens >= 10 && tens < 20)
                    {
                        // Here 10 itself maps to Teens[0], unlike the lowest group, where 10
                        // becomes Tens[1] followed by Ones[0].
                        resultBuilder.Insert(0, vrpRepresentationOfNumbers.OrderOfMagnitude[numberIndex, 2]);
                        resultBuilder.Insert(0, vrpRepresentationOfNumbers.Teens[tens % 10]);
                    }
                    //000 000 204 - 000 000 504
                    else if (ones >= 2 && ones <= 4)
                    {
                        resultBuilder.Insert(0, vrpRepresentationOfNumbers.OrderOfMagnitude[numberIndex, 1]);
                        resultBuilder.Insert(0, vrpRepresentationOfNumbers.Ones[ones]);
                        resultBuilder.Insert(0, vrpRepresentationOfNumbers.Tens[tens / 10]);
                    }
                    //000 000 105 - 000 000 905
                    // 000 000 201 - 000 000 901
                    else if (hasHundrets)
                    {
                        // Always true when reached, since a group of 10 or more is non-zero; e.g.
                        // 21 000 takes column 2 with Tens[2] and Ones[1].
                        resultBuilder.Insert(0, vrpRepresentationOfNumbers.OrderOfMagnitude[numberIndex, 2]);
                        resultBuilder.Insert(0, vrpRepresentationOfNumbers.Ones[ones]);
                        resultBuilder.Insert(0, vrpRepresentationOfNumbers.Tens[tens / 10]);
                    }

                    resultBuilder.Insert(0, vrpRepresentationOfNumbers.Hundrets[hundrets]);
                }
                // int.MaxValue has three groups above the lowest, so OrderOfMagnitude needs rows 0
                // to 2.
                numberIndex++;
                vrpNumber = vrpNumber / 1000;
            }
            return resultBuilder.ToString().Trim();
        }
    }
}
