/*
 * Mutable pair of integer indices produced by the Utils_List pairing helpers.
 */
namespace MiveMex.Utils;

public struct IndexCouple
{
    public int index0;
    public int index1;

    public IndexCouple(int index0, int index1)
    {
        this.index0 = index0;
        this.index1 = index1;
    }
}
