/*
 * Builds a random list of items in which regular items (include true) separate runs of distractor
 * items (include false), with no run longer than maxConsecutiveDistractors. Items go into
 * alternating regular and distractor buckets. These are flattened in the order regular 0,
 * distractor 0, regular 1, distractor 1, and so on, ending with the last regular bucket. Each item
 * gets a brochure index drawn from 0 to numBrochures-1. Passing a seeded Random makes the output
 * reproducible.
 */
using System;
using System.Collections.Generic;

public class PromotionalSequenceFactory
{
    private Random random;

    public PromotionalSequenceFactory(Random random = null)
    {
        this.random = random ?? new Random();
    }

    public List<PromotionalSequenceItem> Generate(int numRegularItems, int numDistractorItems, int maxConsecutiveDistractors, int numBrochures)
    {
        if (numRegularItems < 1)
        {
            throw new ArgumentOutOfRangeException("numRegularItems", numRegularItems, "Must be >= 1");
        }
        if (numDistractorItems < 0)
        {
            throw new ArgumentOutOfRangeException("numDistractorItems", numDistractorItems, "Must be >= 0");
        }
        if (maxConsecutiveDistractors < 1)
        {
            throw new ArgumentOutOfRangeException("maxConsecutiveDistractors", maxConsecutiveDistractors, "Must be >= 1");
        }
        if (numBrochures < 1)
        {
            throw new ArgumentOutOfRangeException("numBrochures", numBrochures, "Must be >= 1");
        }
        // Each distractor bucket holds at most maxConsecutiveDistractors, and there are never more
        // distractor buckets than regular items, so more distractors than this could not be
        // placed.
        if (numDistractorItems > numRegularItems * maxConsecutiveDistractors)
        {
            throw new ArgumentOutOfRangeException("numDistractorItems", numDistractorItems, "Exceeds capacity that would respect numRegularItems and maxConsecutiveDistractors");
        }

        // The bucket count is bounded by both totals. For example, 5 regular and 3 distractor
        // items give numSlots 2: four regular buckets and three distractor buckets. With no
        // distractors numSlots is -1, which leaves one regular bucket and no distractor buckets.
        int numSlots = Math.Min(numRegularItems - 1, numDistractorItems - 1);

        List<PromotionalSequenceItem>[] regularSlots = new List<PromotionalSequenceItem>[1 + numSlots + 1];
        for (int i = 0; i < regularSlots.Length; i += 1)
        {
            regularSlots[i] = new List<PromotionalSequenceItem>();
        }
        List<PromotionalSequenceItem>[] distractorSlots = new List<PromotionalSequenceItem>[numSlots + 1];
        for (int i = 0; i < distractorSlots.Length; i += 1)
        {
            distractorSlots[i] = new List<PromotionalSequenceItem>();
        }

        int regularItemsLeft = numRegularItems;
        int distractorItemsLeft = numDistractorItems;

        // The final bucket and buckets 1 to n-2 each get one item, so every distractor bucket is
        // followed by a regular item. Bucket 0 gets none, so the list may open with distractors
        // but always ends with a regular item.
        regularSlots[regularSlots.Length-1].Add(makeItem(distractor: false, numBrochures: numBrochures));
        regularItemsLeft -= 1;

        for (int i = 1; i < regularSlots.Length-1; i += 1)
        {
            regularSlots[i].Add(makeItem(distractor: false, numBrochures: numBrochures));
            regularItemsLeft -= 1;
        }

        List<int> availableDistractorSlotIndices = new List<int>();
        for (int i = 0; i < distractorSlots.Length; i += 1)
        {
            availableDistractorSlotIndices.Add(i);
        }

        // This loop ends because there are min(R, D) distractor buckets of capacity
        // maxConsecutiveDistractors, which the check above makes at least numDistractorItems. A
        // full bucket leaves the pool, which keeps each run within the limit. A bucket left empty
        // just joins its neighbouring regular items.
        while (distractorItemsLeft > 0)
        {
            int distractorSlotIndex = availableDistractorSlotIndices[random.Next(availableDistractorSlotIndices.Count)];
            distractorSlots[distractorSlotIndex].Add(makeItem(distractor: true, numBrochures: numBrochures));
            distractorItemsLeft -= 1;

            if (distractorSlots[distractorSlotIndex].Count >= maxConsecutiveDistractors)
            {
                availableDistractorSlotIndices.Remove(distractorSlotIndex);
            }
        }

        // The leftover regular items (numRegularItems minus the buckets already seeded, 2 in the
        // 5/3 example) go to any regular bucket, bucket 0 included.
        while (regularItemsLeft > 0)
        {
            int regularSlotIndex = random.Next(regularSlots.Length);
            regularSlots[regularSlotIndex].Add(makeItem(distractor: false, numBrochures: numBrochures));
            regularItemsLeft -= 1;
        }

        List<PromotionalSequenceItem> items = new List<PromotionalSequenceItem>();
        for (int i = 0; i < distractorSlots.Length; i += 1)
        {
            items.AddRange(regularSlots[i]);
            items.AddRange(distractorSlots[i]);
        }
        items.AddRange(regularSlots[regularSlots.Length-1]);
        return items;
    }

    private PromotionalSequenceItem makeItem(bool distractor, int numBrochures)
    {
        // A distractor is simply an item with include false. Brochures are drawn independently for
        // each item.
        return new PromotionalSequenceItem(brochureNum: random.Next(numBrochures), include: !distractor);
    }
}
