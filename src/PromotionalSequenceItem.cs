/// <summary>
/// Immutable pairing of a brochure index with whether the entry is regular or a distractor.
/// </summary>
public class PromotionalSequenceItem
{
    public readonly int brochureNum;
    public readonly bool include;

    public PromotionalSequenceItem(int brochureNum, bool include)
    {
        this.brochureNum = brochureNum;
        this.include = include;
    }
}
