using System;
using System.Globalization;
using Galdetor.Data;
using Galdetor.Data.Functions;
using Galdetor.Xml.Elements;

namespace Galdetor.Configuration
{
    /// <summary>
    /// Class for parsing the mathexpression and function extracted from a 'DataFunction' element in the xml
    /// </summary>
    public class MathFunctionParser
    {
        /// <summary>
        /// Gets the data function for the given element
        /// </summary>
        /// <param name="dataFunctionElement">dataFunctionElement holding the manipulation function for the corresponding configuration item</param>
        /// <returns>dataFunction</returns>
        public IDataFunction GetDataFunction(DataFunctionElement dataFunctionElement)
        {
            FunctionType type = this.DetermineFunctionType(dataFunctionElement);

            IDataFunction dataFunction = null;
            switch (type)
            {
                case FunctionType.SPECIAL:
                    dataFunction = this.CreateSpecialDataFunction(dataFunctionElement);
                    break;
                case FunctionType.SINGLE_BYTE:
                    string mathExpressionSingle = dataFunctionElement.MathExpression.Replace(" ", "");
                    dataFunction = this.CreateSingleByteFunction(mathExpressionSingle, dataFunctionElement.ValueFormat, FunctionType.SINGLE_BYTE);
                    break;
                case FunctionType.DOUBLE_BYTE:
                    string mathExpressionDouble = dataFunctionElement.MathExpression.Replace(" ", "");
                    dataFunction = this.CreateDoubleByteFunction(mathExpressionDouble, dataFunctionElement.ValueFormat);
                    break;
                case FunctionType.QUAD_BYTE:
                    string mathExpressionQuad = dataFunctionElement.MathExpression.Replace(" ", "");
                    dataFunction = this.CreateQuadByteFunction(mathExpressionQuad, dataFunctionElement.ValueFormat);
                    break;
            }

            return dataFunction;
        }

        private FunctionType DetermineFunctionType(DataFunctionElement dataFunctionElement)
        {
            // Any function number of 0 or more selects a special function, whatever the math
            // expression says.
            if (dataFunctionElement.FunctionNumber > -1)
            {
                return FunctionType.SPECIAL;
            }

            string mathExpression = dataFunctionElement.MathExpression;
            // The type follows the letters used, checked from most to fewest: A, B, C and D mean
            // four bytes; A and B mean two; A alone means one.
            if (mathExpression.Contains("A") && mathExpression.Contains("B") && mathExpression.Contains("C") && mathExpression.Contains("D"))
            {
                return FunctionType.QUAD_BYTE;
            }
            else if (mathExpression.Contains("A") && mathExpression.Contains("B"))
            {
                return FunctionType.DOUBLE_BYTE;
            }
            else if (mathExpression.Contains("A"))
            {
                return FunctionType.SINGLE_BYTE;
            }

            return FunctionType.UNDEFINED;
        }

        private IDataFunction CreateSpecialDataFunction(DataFunctionElement dataFunctionElement)
        {
            IDataFunction dataFunction = null;

            string format = dataFunctionElement.ValueFormat;
            // An unlisted number returns null. For numbers 4, 10, 12, 13 and 14 an argument that
            // is missing or not a number makes int.Parse throw.
            switch (dataFunctionElement.FunctionNumber)
            {
                case 0:
                    dataFunction = new SpecialDataFunction0(format);
                    break;
                case 1:
                    dataFunction = new SpecialDataFunction1(format);
                    break;
                case 2:
                    dataFunction = new SpecialDataFunction2(format);
                    break;
                case 3:
                    dataFunction = new SpecialDataFunction3();
                    break;
                case 4:
                    int nbrOfBits = int.Parse(dataFunctionElement.FunctionArgument);
                    dataFunction = new SpecialDataFunction4(nbrOfBits);
                    break;
                case 5:
                    dataFunction = new SpecialDataFunction5();
                    break;
                case 6:
                    dataFunction = new SpecialDataFunction6();
                    break;
                case 7:
                    dataFunction = new SpecialDataFunction7();
                    break;
                case 8:
                    dataFunction = new SpecialDataFunction8();
                    break;
                case 9:
                    dataFunction = new SpecialDataFunction9();
                    break;
                case 10:
                    // Argument format: "<index>,<delimiter>". Only the first comma splits, so the
                    // delimiter cannot itself be a comma.
                    string[] arguments = dataFunctionElement.FunctionArgument.Split(',');
                    int selectionIndex = int.Parse(arguments[0]);
                    string delimiter = arguments[1];
                    dataFunction = new SpecialDataFunction10(selectionIndex, delimiter);
                    break;
                case 11:
                    dataFunction = new SpecialDataFunction11();
                    break;
                case 12:
                    int bitNbr = int.Parse(dataFunctionElement.FunctionArgument);
                    dataFunction = new SpecialDataFunction12(bitNbr);
                    break;
                case 13:
                    int bitNbr13 = int.Parse(dataFunctionElement.FunctionArgument);
                    dataFunction = new SpecialDataFunction13(bitNbr13);
                    break;
                case 14:
                    int index = int.Parse(dataFunctionElement.FunctionArgument);
                    dataFunction = new SpecialDataFunction14(index);
                    break;
                case 15:
                    dataFunction = new SpecialDataFunction15();
                    break;
                case 16:
                    dataFunction = new SpecialDataFunction16();
                    break;
            }

            return dataFunction;
        }

        /// <summary>
        /// The mathExpressions has the following syntax:
        /// A = data byte at element offset in the dataarray
        /// x = the multiplyer value for A
        /// + = the added value for A
        /// 
        /// So an example of a mathExpression is: A x 3.4 + 90.2, meaning x = 3.4 and + = 90.2
        /// </summary>
        private IDataFunction CreateSingleByteFunction(string mathExpression, string format, FunctionType type)
        {
            int startIndex = mathExpression.IndexOf("sgn");
            bool twoComplementEnabled = false;
            if (startIndex > -1)
            {
                twoComplementEnabled = true;
            }
            else
            {
                startIndex = 0;
            }

            // The multiplier search starts at "sgn" when present, so an 'x' before it is not used.
            startIndex = mathExpression.IndexOf('x', startIndex);
            double multiplyer = 1;
            if (startIndex > -1)
            {
                multiplyer = this.SeparateDoubleFromString(startIndex + 1, mathExpression);
            }

            // When there is no 'x', startIndex is -1, so the '+' search starts from position 0.
            startIndex = mathExpression.IndexOf('+', startIndex + 1);
            double addValue = 0;
            if (startIndex > -1)
            {
                addValue = this.SeparateDoubleFromString(startIndex + 1, mathExpression);
            }

            // For example, "Ax3.4+90.2" gives multiplier 3.4 and add value 90.2; a bare "A" gives
            // 1 and 0.
            return new SingleByteFunction(twoComplementEnabled, multiplyer, addValue, format);
        }

        /// <summary>
        /// The mathExpressions has the following syntax:
        /// A = gemiddelde temperatuur, B = vuilcijfer
        /// B x 3.4 + (A x 2.0 + 90.2) = ((B x ('3.4' + ('A x 2.0')) + '90.2') + sgn( '0', '65535' )
        /// </summary>
        private IDataFunction CreateDoubleByteFunction(string mathExpression, string format)
        {
            int startIndex = mathExpression.IndexOf("sgn");
            bool twoComplementEnabled = false;
            if (startIndex > -1)
            {
                twoComplementEnabled = true;
            }
            else
            {
                startIndex = 0;
            }

            // The scale and offset are read only after the "B." term; anything before it does not
            // change them.
            startIndex = mathExpression.IndexOf("B.");
            double multiplyer = this.GetMultiplyFactor(mathExpression, startIndex);

            startIndex = mathExpression.IndexOf("B.");
            double addValue = this.GetAddValue(mathExpression, startIndex);

            byte[] byteOffsetsDouble = new byte[2];
            // Each term's offset is the digit right after the letter and dot, as in "A.0". Only
            // one digit is read, so offsets are 0 to 9.
            byteOffsetsDouble[0] = this.GetByteOffset(mathExpression.Substring(mathExpression.IndexOf("A."), 3));
            byteOffsetsDouble[1] = this.GetByteOffset(mathExpression.Substring(mathExpression.IndexOf("B."), 3));

            return new DoubleByteFunction(byteOffsetsDouble, twoComplementEnabled, multiplyer, addValue, format);
        }

        /// <summary>
        /// The mathExpressions has the following syntax:
        /// A = LSB, D = MSB
        /// (D x 65536x4 + C x 65536x3 + B x 65536x2 + A) x 3.4 + 90.2 = ((((D' x ('65536' x '4') + ('C' x '65536'x'3')) + ('B' x '65536'x'2')) + 'A') x '3.4') + '90.2'
        /// </summary>
        private IDataFunction CreateQuadByteFunction(string mathExpression, string format)
        {
            bool twoComplementEnabled = false;
            if (mathExpression.IndexOf("sgn") >= 0)
                twoComplementEnabled = true;

            // Scale and offset are taken after the "D." term, which is the most significant byte.
            int startIndex = mathExpression.IndexOf("D.");
            double multiplyer = this.GetMultiplyFactor(mathExpression, startIndex);

            startIndex = mathExpression.IndexOf("D.");
            double addValue = this.GetAddValue(mathExpression, startIndex);

            byte[] byteOffsetsQuad = new byte[4];
            byteOffsetsQuad[0] = this.GetByteOffset(mathExpression.Substring(mathExpression.IndexOf("A."), 3));
            byteOffsetsQuad[1] = this.GetByteOffset(mathExpression.Substring(mathExpression.IndexOf("B."), 3));
            byteOffsetsQuad[2] = this.GetByteOffset(mathExpression.Substring(mathExpression.IndexOf("C."), 3));
            byteOffsetsQuad[3] = this.GetByteOffset(mathExpression.Substring(mathExpression.IndexOf("D."), 3));

            return new QuadByteFunction(byteOffsetsQuad, twoComplementEnabled, multiplyer, addValue, format);
        }

        /// <summary>
        /// Parses the mathExpression to the multiplyFactor. Multiplyfactors start at the parserIndex with a 'x'
        /// </summary>
        /// <param name="mathExpression">mathExpression containing the multiplyfactor</param>
        /// <param name="parserIndex">startIndex</param>
        /// <returns>the mulyfactor as double</returns>
        private double GetMultiplyFactor(string mathExpression, int parserIndex)
        {
            double multiplyer = 1;
            if (parserIndex > -1)
            {
                // Skips two characters past the letter and dot, so the offset digit is not read as
                // part of the factor.
                parserIndex = mathExpression.IndexOf('x', parserIndex + 2);
                if (parserIndex > -1)
                {
                    multiplyer = this.SeparateDoubleFromString(parserIndex + 1, mathExpression);
                }
            }
            return multiplyer;
        }

        /// <summary>
        /// Parses the mathExpresion to the addvalue. Addvalues start at the parserIndex with a '+'
        /// </summary>
        /// <param name="mathExpression">mathExpression containing the addvalue</param>
        /// <param name="parserIndex">startIndex</param>
        /// <returns>the addvalue</returns>
        private double GetAddValue(string mathExpression, int parserIndex)
        {
            double addValue = 0;
            if (parserIndex > -1)
            {
                parserIndex = mathExpression.IndexOf('+', parserIndex + 2);
                if (parserIndex > -1)
                {
                    addValue = this.SeparateDoubleFromString(parserIndex + 1, mathExpression);
                }
            }
            return addValue;
        }

        /// <summary>
        /// Gets the byteoffset from the given string
        /// </summary>
        /// <param name="byteConfiguration">the character to be parsed</param>
        /// <returns>the byteoffset as byte</returns>
        private byte GetByteOffset(string byteConfiguration)
        {
            // Takes the last character, for example "B.1" gives 1. Anything that is not a digit
            // makes byte.Parse throw.
            return byte.Parse(byteConfiguration.Substring(byteConfiguration.Length - 1, 1));
        }

        /// <summary>
        /// Parses the given text to a double value. The scanning is done from the start index to the first character that is not a 
        /// number, a punctuation of a dot or a comma.
        /// </summary>
        /// <param name="startIndex">start index</param>
        /// <param name="textWithDouble">the text</param>
        /// <returns>a double</returns>
        private double SeparateDoubleFromString(int startIndex, string textWithDouble)
        {
            // Reads characters while they are digits, dots or commas, after an optional leading
            // minus sign. Invariant culture means ',' is a group separator, not a decimal mark.
            int maxLength = textWithDouble.Length - startIndex;
            int doubleLength = 0;

            for (int index = 0; index < maxLength; index++)
            {
                int charIndex = index + startIndex;
                if (char.IsNumber(textWithDouble, charIndex))
                {
                    doubleLength++;
                }
                else if (textWithDouble[charIndex] == '.' || textWithDouble[charIndex] == ',' || (index == 0 && textWithDouble[charIndex] == '-'))
                {
                    doubleLength++;
                }
                else if (textWithDouble.IndexOfAny(new char[] { '.', ',' }, charIndex) == 0)
                {
                    doubleLength++;
                }
                else break;
            }

            // A term with nothing numeric after it gives an empty substring, and double.Parse
            // throws.
            return double.Parse(textWithDouble.Substring(startIndex, doubleLength), CultureInfo.InvariantCulture);
        }
    }
}
