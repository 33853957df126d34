/*
 * Builds index pairs for nested or pairwise loops and steps through lists cyclically, wrapping
 * from the last item to the first and back.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MiveMex.Utils;

public static class Utils_List
{
    /// <summary>
    /// Every (i, j) combination in row order: counts 2 and 2 give (0,0), (0,1), (1,0), (1,1), and a
    /// zero count gives none.
    /// </summary>
    public static List<IndexCouple> GetDoubleLoopIndexCouples(int count0, int count1)
    {
        List<IndexCouple> indexCouples = new List<IndexCouple>();
        for (int i = 0; i < count0; i++)
        {
            for (int j = 0; j < count1; j++)
            {
                indexCouples.Add(new IndexCouple(i, j));
            }
        }
        return indexCouples;
    }

    /// <summary>
    /// Each unordered pair once, with the first index below the second and no self pairs: count 3
    /// gives (0,1), (0,2), (1,2).
    /// </summary>
    public static List<IndexCouple> GetSingleLoopIndexCouples(int count)
    {
        List<IndexCouple> indexCouples = new List<IndexCouple>();
        List<int> ints = Enumerable.Range(0, count).ToList();
        while (ints.Any())
        {
            int startIndex = ints[0];
            ints.RemoveAt(0);
            foreach (int index in ints)
            {
                indexCouples.Add(new IndexCouple(startIndex, index));
            }
        }
        return indexCouples;
    }

    public static int GetNextIndex(this IList Objects, int index)
    {
        return (index != Objects.Count - 1) ? index + 1 : 0;
    }

    public static int GetPrevIndex(this IList Objects, int index)
    {
        return (index != 0) ? index - 1 : Objects.Count - 1;
    }


    /// <summary>
    /// Finds the element with IndexOf, so when the list holds duplicates the neighbour of the first
    /// match is returned.
    /// </summary>
    public static T GetNextElement<T>(this List<T> Elements, T element) => Elements[Elements.GetNextIndex(Elements.IndexOf(element))];
    public static T GetPrevElement<T>(this List<T> Elements, T element) => Elements[Elements.GetPrevIndex(Elements.IndexOf(element))];

}
