/*
 * Builds row and column label strings for a grid: plain numbers, repeated letters (A…Z, AA, BB…)
 * or running letters (A…Z, AA, AB…). Optional prefixes and suffixes come last. For running
 * letters, GetFirstChars uses GetDigitCount and MapIndexToDomain to find the leading letters for
 * the first label. GetLabelsIncremented then emits runs of final letters, and UpdateCharsList
 * moves the leading letters on between runs. Starting numbers are 1-based; the letter methods
 * convert them to 0-based indexes.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using MiveMex.GH_Custom;

namespace MiveMex.Architecture
{
    public class GridPreview
    {
        public GH_Linetype GH_Linetype = new GH_Linetype();
        public double TextSize;
        public double OffsetDist;
        public int StartingRowNumber = 1;
        public int StartingColumnNumber = 1;
        public bool IsColumnNumbers;
        public bool IsRowNumbers = true;
        public bool FirstRowMinY = true;
        public bool FirstColumnMinX = true;
        public bool AreLabelsRepeated;
        public bool AreLabelsParallelToGrid;

        public string PrefixRow = string.Empty;
        public string PrefixColumn = string.Empty;
        public string SuffixRow = string.Empty;
        public string SuffixColumn = string.Empty;

        public void GetGridLabelList(int rowCount, int columnCount,  out List<string> RowLabels, out List<string> ColumnLabels)
        {
            // Numbers take priority; AreLabelsRepeated is shared, so it chooses the letter style
            // for rows and columns alike.
            if (IsRowNumbers)
            {
                RowLabels = GetLabelsNumbered(StartingRowNumber, rowCount);
            }
            else if (AreLabelsRepeated)
            {
                RowLabels = GetLabelsRepeated(StartingRowNumber, rowCount);
            }
            else
            {
                RowLabels = GetLabelsIncremented(StartingRowNumber, rowCount);
            }

            if (IsColumnNumbers)
            {
                ColumnLabels = GetLabelsNumbered(StartingColumnNumber, columnCount);
            }
            else if (AreLabelsRepeated)
            {
                ColumnLabels = GetLabelsRepeated(StartingColumnNumber, columnCount);
            }
            else
            {
                ColumnLabels = GetLabelsIncremented(StartingColumnNumber, columnCount);
            }

            // Adding affixes is skipped only when both the prefix and the suffix are empty.
            if (PrefixRow != string.Empty || SuffixRow != string.Empty)
            {
                AddPrefixSuffixToLabels(ref RowLabels, PrefixRow, SuffixRow);
            }

            if (PrefixColumn != string.Empty || SuffixColumn != string.Empty)
            {
                AddPrefixSuffixToLabels(ref ColumnLabels, PrefixColumn, SuffixColumn);
            }
        }

        private static void AddPrefixSuffixToLabels(ref List<string> Labels, string prefix, string suffix)
        {
            for (int i = 0; i < Labels.Count; i++)
            {
                Labels[i] = prefix + Labels[i] + suffix;
            }
        }

        private static List<string> GetLabelsNumbered(int startingNumber, int totalCount)
        {
            List<string> labelList = new List<string>();

            // Example: start 1, count 3 gives "1","2","3"; a count of 0 gives an empty list.
            int lastIndex = startingNumber + totalCount;

            for (int i = startingNumber; i < lastIndex; i++)
            {
                string label = i.ToString();
                labelList.Add(label);
            }

            return labelList;
        }

        public static List<string> GetLabelsRepeated(int firstIndex, int totalCount)
        {
            List<string> labelList = new List<string>();

            firstIndex--;

            // The repeat count comes from the starting index: start 30 gives index 29 and repeat
            // 2, so the first label is "DD".
            int repeatCount = firstIndex / charCount + 1;
            int lastIndex = firstIndex + totalCount;

            for (int i = firstIndex; i < lastIndex; i++)
            {
                int charAsInt = (i % charCount) + int_CharA;

                string label = new string(Enumerable.Repeat((char)charAsInt, repeatCount).ToArray());
                labelList.Add(label);

                // After Z, the next letter is repeated once more; from start 1, labels 26 to 28
                // are "Z","AA","BB".
                if (charAsInt == int_CharZ) repeatCount++;
            }

            return labelList;
        }

        /// <summary>
        /// Example: start 28, count 3 gives index 27 with leading letters ['A'] and final-letter
        /// offset 1. So the labels are "AB","AC","AD".
        /// </summary>
        public static List<string> GetLabelsIncremented(int firstIndex, int totalCount)
        {
            firstIndex--;

            int indexInCharInterval;
            List<char> FirstChars = GetFirstChars(firstIndex, out indexInCharInterval);
            List<string> labelList = new List<string>();

            int lastIndex = totalCount + firstIndex;

            while (firstIndex < lastIndex)
            {
                int remainingCharsCount = lastIndex - firstIndex;
                // Each run ends at Z or when the requested count is reached; only the first run
                // starts mid-alphabet.
                int runEnd = Math.Min(indexInCharInterval + remainingCharsCount, charCount);

                for (int letterIndex = indexInCharInterval; letterIndex < runEnd; letterIndex++)
                {
                    char lastChar = (char)(letterIndex + int_CharA);
                    string label = new string(new List<char>(FirstChars) { lastChar }.ToArray());
                    labelList.Add(label);

                    firstIndex++;
                }

                UpdateCharsList(ref FirstChars);
                indexInCharInterval = 0;
            }

            return labelList;
        }

        /// <summary>
        /// Returns how many letters a 0-based index needs: 0–25 gives 1, 26–701 gives 2 and
        /// 702–18277 gives 3. The loop stops after five tries and returns 5 if no range has matched
        /// by then.
        /// </summary>
        public static int GetDigitCount(int firstIndex)
        {
            bool isIntervalFound = false;

            int indexDigitCount = 0;
            int safetyNet = 0;

            double prevIntervalEnd = 0;
            while (!isIntervalFound && safetyNet < 5)
            {
                double intervalEnd = Math.Pow(charCount, indexDigitCount + 1) + prevIntervalEnd;

                isIntervalFound = firstIndex >= prevIntervalEnd && firstIndex < intervalEnd;

                prevIntervalEnd = intervalEnd;
                indexDigitCount++;
                safetyNet++;
            }

            return indexDigitCount;
        }

        /// <summary>
        /// Subtracts the number of all shorter labels, 26 + 676 + … for each extra letter. Index 27
        /// with 2 letters becomes 1 within the two-letter labels.
        /// </summary>
        public static void MapIndexToDomain(int digitCount, ref int indexToMap)
        {
            int offset = 0;
            for (int power = 0; power < digitCount; power++)
            {
                int AtoZRangeSize = Convert.ToInt32(Math.Pow(charCount, power));

                if (AtoZRangeSize != 1) //first digit display from 0 - 25, no need to add offset to first digit.
                {
                    offset += AtoZRangeSize;
                }
            }

            indexToMap = indexToMap - offset;
        }

        public static List<char> FirstCharList(int digitCount, int mappedIndex)
        {
            List<char> lettersList = new List<char>();

            for (int power = digitCount - 1; power >= 0; power--)
            {
                int AtoZRangeSize = Convert.ToInt32(Math.Pow(charCount, power));

                int charAsInt = (mappedIndex / AtoZRangeSize) + int_CharA;
                lettersList.Add((char)charAsInt);
            }

            return lettersList;
        }

        /// <summary>
        /// Counts like an odometer in base 26: a Z becomes A and carries to the letter on its left.
        /// When every letter carries, one A is added. ['A','Z'] becomes ['B','A'] and ['Z'] becomes
        /// ['A','A'].
        /// </summary>
        public static void UpdateCharsList(ref List<char> FirstChars)
        {
            FirstChars.Reverse(); //Reverse back

            bool shouldAddAtEnd = true;
            for (int i = 0; i < FirstChars.Count; i++)
            {
                int charAtoZIndex = FirstChars[i] - int_CharA;

                if (FirstChars[i] == 'Z')
                {
                    FirstChars[i] = 'A';
                }
                else
                {
                    FirstChars[i] = (char)(charAtoZIndex + 1 + int_CharA);
                    shouldAddAtEnd = false;
                    break;
                }
            }

            if (shouldAddAtEnd)
                FirstChars.Add('A');

            FirstChars.Reverse(); //set front back
        }

        /// <summary>
        /// Returns every letter except the last. The out value is where the last letter starts
        /// (0–25); for one-letter labels it is just firstIndex.
        /// </summary>
        public static List<char> GetFirstChars(int firstIndex, out int indexInCharInterval)
        {
            int digitCount = GetDigitCount(firstIndex);

            int mappedIndex = firstIndex;
            MapIndexToDomain(digitCount, ref mappedIndex);
            indexInCharInterval = firstIndex;

            List<char> firstChars = new List<char>();
            for (int i = digitCount - 1; i >= 1; i--)
            {
                int charAtoZRangeSize = Convert.ToInt32(Math.Pow(charCount, i));
                int AtoZIndex = mappedIndex / charAtoZRangeSize;

                int charAsInt = AtoZIndex + int_CharA;
                firstChars.Add((char)charAsInt);

                mappedIndex = mappedIndex - (charAtoZRangeSize * AtoZIndex);
                // After the lowest leading letter is taken off, the remainder is where the final
                // letter starts.
                indexInCharInterval = mappedIndex;
            }

            return firstChars;
        }


        /// <summary>
        /// ASCII codes of 'A' and 'Z'. Static initializers run in text order, so these must stay
        /// above charCount for it to be 26.
        /// </summary>
        static readonly int int_CharA = 65;
        static readonly int int_CharZ = 90;
        static readonly int charCount = int_CharZ - int_CharA + 1;
    }
}
